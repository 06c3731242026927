// Stand-in for the game's servers: the game server (version, prices, product ids), the asset server (song versions,
// each song's AssetConfig and its files) and the iOS version lookup, as one small HTTP proxy on 127.0.0.1. The game
// reaches it through HTTP_PROXY (README): a request names the game's whole address on its request line
// (http://game-server.example:6669/..., and https://itunes.apple.com/... and https://assets.example/... as a
// plain-HTTP proxy request: see WWW in stubs/UnityEngine/Runtime.cs), and is answered by host and path from the
// routes below. The answers are the data files in answers/; one whose file is missing answers 404. The asset server
// serves answers/assets/<bms>/, laid out as the files land under persistentDataPath (Song/song_<bms>.assetbundle,
// SongAcb/song_<bms>.acb, ...): AssetConfig_<bms> lists them with the size and MD5 each had when the server started,
// so a file altered after that fails the game's check.
// Start: dotnet run --project stubs/Server [-- PORT]   (port 8669 by default)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Musync.Server
{
    public sealed class StandInServer : IDisposable
    {
        readonly TcpListener listener;
        readonly string answers;
        readonly (string address, Func<Uri, byte[]> answer)[] routes;
        // each asset file's size and MD5 as the server published them at its start
        readonly Dictionary<string, (long size, string md5)> published = new Dictionary<string, (long, string)>();
        // the AssetConfig types 1-7: where a file of each lands, around the config's path
        static readonly (string prefix, string suffix)[] types =
        {
            ("/Scene/", ".assetbundle"), ("/SongBg/songBg_", ".assetbundle"), ("/SongInfo/songInfo_", ".assetbundle"),
            ("/Song/song_", ".assetbundle"), ("/Song/previews/preview_", ".assetbundle"), ("/Text/", ".assetbundle"), ("/SongAcb/song_", ""),
        };

        /// <summary>Listens on 127.0.0.1 (port 0: a free one) and answers from the folder (default: answers/ beside the program).</summary>
        public StandInServer(int port = 0, string answers = null)
        {
            this.answers = answers ?? Path.Combine(AppContext.BaseDirectory, "answers");
            // host[:port]/path the address starts with, and its answer (null: 404)
            routes = new (string, Func<Uri, byte[]>)[]
            {
                ("game-server.example:6669/musyncGrails/userProduct/getAndroidVersion2", url => Answer("getAndroidVersion2.txt")),
                ("game-server.example:6669/musyncGrails/userProduct/getProductPrice", url => Answer("getProductPrice.txt")),
                // the product ids bought: none, ever (unpaid)
                ("game-server.example:6669/musyncGrails/userProduct/getProductIdsIapppay", url => new byte[0]),
                ("itunes.apple.com/cn/lookup", url => Answer("lookup.json")),
                // https://assets.example/android<version>/ UpdateSong, AssetConfig_<bms>; <bms>/<file> at the baseSource given
                ("assets.example/android", url => Asset(url.AbsolutePath.Substring("/android".Length))),
            };
            var assets = Path.Combine(this.answers, "assets");
            if (Directory.Exists(assets))
                foreach (var file in Directory.GetFiles(assets, "*", SearchOption.AllDirectories))
                    published[file] = (new FileInfo(file).Length, Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(file))));
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Accept);
        }

        /// <summary>What HTTP_PROXY is set to for this server.</summary>
        public string Address { get { return "http://" + listener.LocalEndpoint; } }

        byte[] Answer(string file)
        {
            var path = Path.Combine(answers, file);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        byte[] Asset(string address)
        {
            var parts = address.Split('/', 2);
            if (parts.Length < 2) return null;
            if (parts[1] == "UpdateSong") return Answer("UpdateSong.json");
            if (!parts[1].StartsWith("AssetConfig_")) return Answer(Path.Combine("assets", parts[1]));
            var bms = parts[1].Substring("AssetConfig_".Length);
            var folder = Path.Combine(answers, "assets", bms);
            var assetBundles = new List<object>();
            foreach (var file in published.Keys.Where(f => f.StartsWith(folder + Path.DirectorySeparatorChar)).OrderBy(f => f, StringComparer.Ordinal))
            {
                var path = "/" + Path.GetRelativePath(folder, file).Replace('\\', '/');
                int type = Array.FindIndex(types, t => path.StartsWith(t.prefix) && path.EndsWith(t.suffix));
                if (type < 0) continue;
                var name = path.Substring(types[type].prefix.Length, path.Length - types[type].prefix.Length - types[type].suffix.Length);
                assetBundles.Add(new Dictionary<string, object>
                    { ["path"] = name, ["type"] = (type + 1).ToString(), ["size"] = published[file].size, ["MD5"] = published[file].md5 });
            }
            if (assetBundles.Count == 0) return null;
            return JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object>
                { ["baseSource"] = "http://assets.example/android" + parts[0] + "/" + bms, ["assetBundles"] = assetBundles });
        }

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        // One request a connection: the request line, the headers, a form body of Content-Length; then the answer.
        void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var request = (reader.ReadLine() ?? "").Split(' ');
                if (request.Length < 3) return;
                string host = "", line;
                int length = 0;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    var header = line.Split(':', 2);
                    if (header[0].Equals("Host", StringComparison.OrdinalIgnoreCase)) host = header[1].Trim();
                    if (header[0].Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) length = int.Parse(header[1]);
                }
                var form = new char[length];
                reader.ReadBlock(form, 0, length);

                // a proxy request names the whole address, a direct one only the path
                var url = new Uri(request[1].StartsWith("/") ? "http://" + host + request[1] : request[1]);
                var address = url.Authority + url.AbsolutePath;
                byte[] answer = null;
                foreach (var route in routes)
                    if (address.StartsWith(route.address)) { answer = route.answer(url); break; }
                var status = answer == null ? "404 Not Found" : "200 OK";
                answer = answer ?? new byte[0];
                Console.WriteLine(request[0] + " " + url + (length > 0 ? " " + new string(form) : "") + " -> " + status + ", " + answer.Length + " bytes");

                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: "
                    + answer.Length + "\r\nConnection: close\r\n\r\n"));
                stream.Write(answer);
            }
        }

        public void Dispose() { listener.Stop(); }

        public static void Main(string[] args)
        {
            using (var server = new StandInServer(args.Length > 0 ? int.Parse(args[0]) : 8669))
            {
                Console.WriteLine("stand-in server: HTTP_PROXY=" + server.Address);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
