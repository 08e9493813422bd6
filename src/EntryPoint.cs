/*
 * Starts and stops the plugin inside the Resto front host. The constructor configures a Serilog
 * logger with a Sentry sink and an iiko sink, tags Sentry events with the host terminal and
 * restaurant, initializes the NewPay plugin context and the view session, and then hands a shared
 * stack of disposables to Main.Run. Startup exceptions are caught and written to the host log, so
 * the constructor never throws. Dispose undoes this in reverse order: it stops Main, disposes each
 * stacked subscription, shuts down the view session and finally flushes Serilog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Awesome.Iiko.ViewSession;
using Plugin.Extension;
using Plugin.NewPay;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Serilog;

namespace Plugin
{
    /// <summary>
    /// Точка входа во фронт-плагин
    /// </summary>
    [PluginLicenseModuleId(21016318)]
    public sealed class EntryPoint : IFrontPlugin
    {
        /// <summary>
        /// Handed to Main.Run. Because it is a stack, Dispose releases the entries in the reverse
        /// of the order they were pushed.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions;

        public EntryPoint()
        {
            this.subscriptions = new Stack<IDisposable>();

            try
            {
                // The logger is built first, so that Serilog calls made by the later steps and the
                // start message reach the sinks.
                this.InitializeComponents();
                ViewSession.Initialize();
                Main.Run(this.subscriptions);

                Log.Warning(
                    "Start project:{ProjectName}, version:{ReleaseVersion}, env:{ReleaseType}",
                    "iiko-fps",
                    "0.8.4",
                    "dev");
            }
            catch (Exception e)
            {
                // Errors here go to the host log, because the Serilog logger may be what failed or
                // may not exist yet.
                Resto.Front.Api.PluginContext.Log.Error(e.Message, e);
            }
        }

        private void InitializeComponents()
        {
            InitializeLogger();
            Plugin.NewPay.PluginContext.Initialize();
        }

        private static void InitializeLogger()
        {
            // The enriched properties travel on each event, and the DefaultTags below repeat them
            // as Sentry tags.
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("ProjectName", "iiko-fps")
                .Enrich.WithProperty("SourceName", "plugin")
                .Enrich.WithProperty("ReleaseVersion", "0.8.4")
                .Enrich.WithProperty("ReleaseType", "dev")
                .WriteTo.Sentry(options =>
                {
                    options.Dsn = "https://00000000000000000000000000000000@sentry.example/1";
                    options.SendDefaultPii = true;
                    options.StackTraceMode = Sentry.StackTraceMode.Enhanced;
                    // Only Information and above become breadcrumbs, and only Warning and above
                    // become Sentry events, so the start message at Warning is sent as an event.
                    options.MaxBreadcrumbs = 300;
                    options.Environment = "dev";
                    options.Release = "0.8.4";
                    options.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Information;
                    options.MinimumEventLevel = Serilog.Events.LogEventLevel.Warning;

                    options.DefaultTags.Add("ProjectName", "iiko-fps");
                    options.DefaultTags.Add("SourceName", "plugin");
                    options.DefaultTags.Add("ReleaseVersion", "0.8.4");
                    options.DefaultTags.Add("ReleaseType", "dev");

                    // Host operations are queried while the logger is built. An exception from
                    // them ends InitializeLogger and is caught by the constructor.
                    AddIikoTags(options);
                })
                .WriteTo.IikoSink()
                .CreateLogger();
        }

        private static void AddIikoTags(Sentry.Serilog.SentrySerilogOptions options)
        {
            var terminal = Resto.Front.Api.PluginContext.Operations.GetHostTerminal();
            options.DefaultTags.Add("TerminalId", terminal.Id.ToString());
            options.DefaultTags.Add("TerminalName", terminal.Name);

            var restaurant = Resto.Front.Api.PluginContext.Operations.GetHostRestaurant();
            options.DefaultTags.Add("CompanyName", restaurant.CompanyName);
            options.DefaultTags.Add("DepartmentId", restaurant.DepartmentId.ToString());
        }

        public void Dispose()
        {
            // An InvalidComObjectException is ignored without logging. Any other exception is
            // logged and shutdown continues.
            try
            {
                Main.Stop();
            }
            catch (InvalidComObjectException)
            {
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error(e.Message, e);
            }

            while (this.subscriptions.Any())
            {
                // Each dispose has its own try, so one failing subscription does not stop the rest
                // from being released.
                try
                {
                    this.subscriptions.Pop().Dispose();
                }
                catch (InvalidComObjectException)
                {
                }
                catch (Exception e)
                {
                    Resto.Front.Api.PluginContext.Log.Error(e.Message, e);
                }
            }

            try
            {
                ViewSession.Shutdown();
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error(e.Message, e);
            }

            // Serilog is flushed after the other steps so that anything they logged is sent. The
            // closing message then goes to the host log, since Serilog is closed.
            Log.CloseAndFlush();
            Resto.Front.Api.PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
