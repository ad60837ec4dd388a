// The server stand-in as a program: the login and channel servers on the ports of Settings/Server.ini, answering from
// Settings/ServerReplies.txt, and the resource server on the ports Settings/Hosts.ini maps the client's hosts to.
// Usage: dotnet run --project stubs/GameServer [dataRoot]   (default: the Data folder beside the program)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

string data = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "Data"));
var ini = new INIParser();
ini.Open(Path.Combine(data, "Settings", "Server.ini"));
var script = GameServer.ReplyScript.Load(Path.Combine(data, "Settings", "ServerReplies.txt"));
var servers = new List<IDisposable>();
foreach (string section in new[] { "Login", "Channel" })
{
    int port = ini.ReadValue(section, "port", 0);
    var server = new GameServer.GameServer(port);
    script.Apply(server);
    server.OnRequest = r => Console.WriteLine($"{section} server: request {r.Command} ({r.Packet.Length} bytes) on {r.Path}");
    servers.Add(server);
    Console.WriteLine($"{section} server on ws://127.0.0.1:{port}/{section.ToLowerInvariant()}");
}
foreach (int port in File.ReadAllLines(Path.Combine(data, "Settings", "Hosts.ini"))
    .Where(l => l.Contains('=') && !l.TrimStart().StartsWith(";"))
    .Select(l => int.Parse(l.Substring(l.LastIndexOf(':') + 1)))
    .Distinct())
{
    servers.Add(new GameServer.ResourceServer(Path.Combine(data, "ResourceServer"), port));
    Console.WriteLine($"Resource server on http://127.0.0.1:{port}/ serving {Path.Combine(data, "ResourceServer")}");
}
Console.WriteLine("Press Ctrl+C to stop.");
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
stop.Wait();
servers.ForEach(s => s.Dispose());
