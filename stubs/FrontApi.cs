// Stand-in of the point-of-sale host's API, which no registry serves: only what the plugin calls.
using System;
using System.IO;
using System.Reactive.Subjects;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public static class PluginContext
    {
        public static HostLog Log { get; set; }

        public static Operations Operations { get; set; }

        public static Notifications Notifications { get; set; }
    }

    public sealed class HostLog(TextWriter writer)
    {
        public void Info(string message) => writer.WriteLine("INFO " + message);

        public void Warn(string message) => writer.WriteLine("WARN " + message);

        public void Error(string message, Exception exception) =>
            writer.WriteLine($"ERROR {message} {exception?.GetType().Name}: {exception?.Message}");
    }

    public sealed record Terminal(Guid Id, string Name);

    public sealed record Restaurant(string CompanyName, Guid DepartmentId);

    public sealed record Operations(Terminal Terminal, Restaurant Restaurant)
    {
        public Terminal GetHostTerminal() => this.Terminal;

        public Restaurant GetHostRestaurant() => this.Restaurant;
    }

    public sealed record Order(int Number, string Status);

    public sealed class Notifications
    {
        public Subject<Order> OrderChanged { get; } = new();
    }
}

namespace Resto.Front.Api.Attributes
{
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
        }
    }
}
