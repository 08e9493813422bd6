/*
 * Initialize copies the host's operations and notifications into these properties and logs the
 * start with the host terminal's name. The properties stay null until Initialize runs.
 */
using Serilog;

namespace Plugin.NewPay
{
    /// <summary>
    /// The payment module's own context beside the host's.
    /// </summary>
    public static class PluginContext
    {
        public static Resto.Front.Api.Operations Operations { get; private set; }

        public static Resto.Front.Api.Notifications Notifications { get; private set; }

        public static void Initialize()
        {
            // The host's context must already be set: with Operations null, the log call below
            // throws.
            Operations = Resto.Front.Api.PluginContext.Operations;
            Notifications = Resto.Front.Api.PluginContext.Notifications;
            Log.Information("Payment module starts on terminal {TerminalName}", Operations.GetHostTerminal().Name);
        }
    }
}
