// Stand-in for the game's servers: the game server (version, prices, product ids) and the iOS version lookup,
// as one small HTTP proxy on 127.0.0.1. The game reaches it through HTTP_PROXY (README): a request names the
// game's whole address on its request line (http://game-server.example:6669/..., and https://itunes.apple.com/...
// as a plain-HTTP proxy request: see WWW in stubs/UnityEngine/Runtime.cs), and is answered by host and path from
// the routes below. The answers are the data files in answers/; one whose file is missing answers 404.
// Start: dotnet run --project stubs/Server [-- PORT]   (port 8669 by default)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Musync.Server
{
    public sealed class StandInServer : IDisposable
    {
        readonly TcpListener listener;
        readonly string answers;
        readonly (string address, Func<Uri, byte[]> answer)[] routes;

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
            };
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
