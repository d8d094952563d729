// Stand-in for the vendor's server: serves the commands that LantaVel sends on 127.0.0.1 at the port of
// serversettings.json, over the store's data in store.json beside it.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

var settings = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "serversettings.json")));
using var server = new LantaVel.Server.StoreServer(Path.Combine(AppContext.BaseDirectory, "store.json"), settings.Value<int>("Port"), save: true);
server.Start();
Console.WriteLine($"Serving the store's data on {server.Url} (Ctrl+C stops)");
await System.Threading.Tasks.Task.Delay(-1);
