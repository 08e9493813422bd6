/*
 * Passes each Serilog event, rendered to text, to the host's log, with the host call picked by
 * level. The extension method adds this sink to a logger configuration.
 */
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Plugin.Extension
{
    /// <summary>
    /// Writes each event to the host log, read at each event.
    /// </summary>
    public sealed class IikoSink : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            // This is read for each event, so a log set after the logger is built is still used.
            var log = Resto.Front.Api.PluginContext.Log;
            var message = logEvent.RenderMessage();
            // Fatal also lands here, with the exception. Verbose, Debug and Information all reach
            // Info.
            if (logEvent.Level >= LogEventLevel.Error)
            {
                log.Error(message, logEvent.Exception);
            }
            else if (logEvent.Level == LogEventLevel.Warning)
            {
                log.Warn(message);
            }
            else
            {
                log.Info(message);
            }
        }
    }

    public static class IikoSinkExtensions
    {
        public static LoggerConfiguration IikoSink(this LoggerSinkConfiguration writeTo)
        {
            return writeTo.Sink(new IikoSink());
        }
    }
}
