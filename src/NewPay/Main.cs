using System;
using System.Collections.Generic;
using Serilog;

namespace Plugin.NewPay
{
    public static class Main
    {
        /// <summary>
        /// Logs order changes at Information, so Sentry events carry them as breadcrumbs.
        /// </summary>
        public static void Run(Stack<IDisposable> subscriptions)
        {
            subscriptions.Push(PluginContext.Notifications.OrderChanged.Subscribe(
                order => Log.Information("Order {Number} is {Status}", order.Number, order.Status)));
        }

        public static void Stop()
        {
            Log.Information("Payment module stops on terminal {TerminalName}", PluginContext.Operations.GetHostTerminal().Name);
        }
    }
}
