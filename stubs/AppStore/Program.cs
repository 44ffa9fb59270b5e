// Stand-in for the app store's server, which can't be reached here. An HTTP server on 127.0.0.1 that the
// installer reaches as its proxy (http_proxy), so requests arrive with absolute URLs. Its answers are
// computed from a catalogue folder:
//   http://api.appstore.example/v1/products/dock/autoinstall/{revitVersion}/{key}: the apps of store.xml
//     for that Revit version whose Keys attribute holds the key;
//   http://api.appstore.example/v1/products/dock/list: the apps of store.xml for every Revit version;
//   http://appstore.example/{path}: the file at that path in the catalogue folder, 404 where there is none.
// Usage: AppStore.exe <port> <catalogue folder>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace AppStore
{
    internal static class Program
    {
        private static string catalogue;

        private static void Main(string[] args)
        {
            catalogue = Path.GetFullPath(args[1]);
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine($"App store serving {catalogue} on 127.0.0.1:{args[0]}");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                string host = "", line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                    {
                        host = line.Substring(5).Trim();
                    }
                }

                byte[] body = null;
                if (request.Length == 3 && Uri.TryCreate(request[1].StartsWith("/") ? "http://" + host + request[1] : request[1], UriKind.Absolute, out Uri url))
                {
                    body = Answer(url);
                }
                Console.WriteLine($"{request[0]} {(request.Length > 1 ? request[1] : "")} {(body == null ? 404 : 200)}");
                string head = body == null ? "HTTP/1.0 404 Not Found" : "HTTP/1.0 200 OK";
                byte[] header = Encoding.ASCII.GetBytes($"{head}\r\nContent-Length: {body?.Length ?? 0}\r\nConnection: close\r\n\r\n");
                stream.Write(header, 0, header.Length);
                stream.Write(body ?? new byte[0], 0, body?.Length ?? 0);
            }
        }

        private static byte[] Answer(Uri url)
        {
            string[] path = url.AbsolutePath.Trim('/').Split('/');
            if (url.Host == "api.appstore.example" && string.Join("/", path.Take(3)) == "v1/products/dock")
            {
                XDocument store = XDocument.Load(Path.Combine(catalogue, "store.xml"));
                if (path.Length == 6 && path[3] == "autoinstall")
                {
                    store.Descendants("AvailableApps").Where(x => (string)x.Attribute("RevitVersion") != path[4]).Remove();
                    store.Descendants("AppDescription").Where(x => !((string)x.Attribute("Keys") ?? "").Split(' ').Contains(path[5])).Remove();
                    store.Descendants("AvailableApps").Where(x => !x.Descendants("AppDescription").Any()).Remove();
                }
                else if (path.Length != 4 || path[3] != "list")
                {
                    return null;
                }
                store.Descendants("AppDescription").Attributes("Keys").Remove();
                return Encoding.UTF8.GetBytes(store.ToString());
            }

            string file = Path.GetFullPath(Path.Combine(catalogue, Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/')));
            return url.Host == "appstore.example" && file.StartsWith(catalogue + Path.DirectorySeparatorChar) && File.Exists(file)
                ? File.ReadAllBytes(file) : null;
        }
    }
}
