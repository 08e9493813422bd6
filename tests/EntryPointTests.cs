/*
 * Runs the plugin's start and stop against the stubbed host context and captures the host log in a
 * StringWriter. The first test checks the whole log and a Sentry event at start. The second checks
 * that, with Operations null, the host log begins with the error.
 */
using System;
using System.IO;
using Resto.Front.Api;
using Sentry;
using Xunit;

namespace Plugin.Tests
{
    // One class, so its tests run one at a time: they share static contexts.
    public sealed class EntryPointTests
    {
        private readonly StringWriter hostLog = new StringWriter();

        [Fact]
        public void StartAndStopWriteTheHostLogAndTheStartEvent()
        {
            PluginContext.Log = new HostLog(this.hostLog);
            PluginContext.Operations = new Operations(new Terminal(Guid.NewGuid(), "Cash 1"), new Restaurant("Demo LLC", Guid.NewGuid()));
            PluginContext.Notifications = new Notifications();
            var lastEvent = SentrySdk.LastEventId;

            var plugin = new EntryPoint();
            // Starting the plugin must send a Sentry event, so LastEventId differs from the value
            // read before construction.
            Assert.NotEqual(lastEvent, SentrySdk.LastEventId);
            PluginContext.Notifications.OrderChanged.OnNext(new Order(7, "New"));
            Serilog.Log.Error(new InvalidOperationException("declined"), "Payment {Number} failed", 7);
            plugin.Dispose();
            // This order is sent after Dispose, so it must not reach the log, and no observer may
            // remain on the subject.
            PluginContext.Notifications.OrderChanged.OnNext(new Order(7, "Closed"));
            Assert.False(PluginContext.Notifications.OrderChanged.HasObservers);

            // The blank last line stands for the newline that WriteLine adds after the final
            // entry. Serilog renders string values quoted and numbers bare.
            Assert.Equal(
                """
                INFO Payment module starts on terminal "Cash 1"
                WARN Start project:"iiko-fps", version:"0.8.4", env:"dev"
                INFO Order 7 is "New"
                ERROR Payment 7 failed InvalidOperationException: declined
                INFO Payment module stops on terminal "Cash 1"
                INFO Plugin stopped.

                """,
                this.hostLog.ToString());
        }

        [Fact]
        public void FailedStartGoesToTheHostLogOnly()
        {
            PluginContext.Log = new HostLog(this.hostLog);
            PluginContext.Operations = null;

            new EntryPoint().Dispose();

            Assert.StartsWith("ERROR Object reference not set", this.hostLog.ToString());
        }
    }
}
