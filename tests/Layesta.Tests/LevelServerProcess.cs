// Runs the built level-server stand-in (stubs/LevelServer) on a free loopback port with its own data folder,
// and signs a test game in to it.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Layesta.Tests
{
    public class LevelServerProcess : IDisposable
    {
        public readonly string Data = Path.Combine(Path.GetTempPath(), "levelserver-test-" + Guid.NewGuid().ToString("N"));
        public string Levels => Path.Combine(Data, "levels");
        public string Origin { get; private set; }
        Process process;

        /// <summary>A server knowing one user: token "token-alice", Id "1", Username "alice".</summary>
        public LevelServerProcess()
        {
            Directory.CreateDirectory(Levels);
            File.WriteAllText(Path.Combine(Data, "users.json"), "{\"token-alice\":{\"Id\":\"1\",\"Username\":\"alice\",\"UserTag\":\"Dev\"}}");
        }

        /// <summary>The guid the server gives the level at this path under its levels folder.</summary>
        public static string LevelGuid(string rel) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(rel))).ToString();

        /// <summary>Ratings, downloads and creation times the server starts with (its state.json).</summary>
        public void Seed(JObject state) => File.WriteAllText(Path.Combine(Data, "state.json"), state.ToString());

        public JObject State => JObject.Parse(File.ReadAllText(Path.Combine(Data, "state.json")));

        public LevelServerProcess Start(string linkSeconds = "600")
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "LevelServer"))) dir = dir.Parent;
            var dll = Path.Combine(dir.FullName, "stubs", "LevelServer", "bin", "Debug", "net10.0", "LevelServer.dll");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var info = new ProcessStartInfo("dotnet", "\"" + dll + "\"") { RedirectStandardOutput = true, UseShellExecute = false };
            info.Environment["LEVELSERVER_PORT"] = port.ToString();
            info.Environment["LEVELSERVER_DATA"] = Data;
            info.Environment["LEVELSERVER_LINK_SECONDS"] = linkSeconds;
            process = Process.Start(info);
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("LevelServer listening")) { }
            if (line == null) throw new InvalidOperationException("the level server did not start");
            process.StandardOutput.ReadToEndAsync();
            Origin = "http://127.0.0.1:" + port;
            using (var http = new HttpClient()) http.GetAsync(Origin + "/billboard/android/0").Wait(); // its first answer takes longest
            return this;
        }

        /// <summary>Points the game at the server, in English; signs it in with the token unless it is null.</summary>
        public Game Game(string token = "token-alice")
        {
            var g = new Game();
            g.Env["LAYESTA_SERVICE_ORIGIN"] = Origin;
            var settings = Path.Combine(g.Home, "persistent", "Settings");
            Directory.CreateDirectory(settings);
            File.WriteAllText(Path.Combine(settings, "Preferences.json"), "{\"Language\":1}");
            if (token != null)
                File.WriteAllText(Path.Combine(settings, "UserInfo.json"), "{\"AccessToken\":\"" + token + "\",\"Id\":\"1\",\"Username\":\"alice\"}");
            return g;
        }

        public void Dispose()
        {
            if (process != null && !process.HasExited) process.Kill(true);
            process?.Dispose();
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
