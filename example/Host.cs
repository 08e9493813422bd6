#:project ../src/Plugin.csproj
// The host's part: it loads the plugin, changes an order and unloads it.
using Resto.Front.Api;

PluginContext.Log = new HostLog(Console.Out);
PluginContext.Operations = new Operations(new Terminal(Guid.NewGuid(), args[0]), new Restaurant(args[1], Guid.NewGuid()));
PluginContext.Notifications = new Notifications();

var plugin = new Plugin.EntryPoint();
PluginContext.Notifications.OrderChanged.OnNext(new Order(1, "New"));
PluginContext.Notifications.OrderChanged.OnNext(new Order(1, "Closed"));
plugin.Dispose();
