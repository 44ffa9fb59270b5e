// Stand-in for the app store's server, which can't be reached here. A server on 127.0.0.1 that the
// installer reaches as its proxy (http_proxy): it tunnels each CONNECT and serves HTTPS in it with its own
// certificate for api.appstore.example and appstore.example, which openssl makes on the first start as
// appstore.crt (with appstore.key and appstore.pfx) beside this program. Plain HTTP gets 404. Its answers
// are computed from a catalogue folder:
//   https://api.appstore.example/v1/products/dock/autoinstall/{revitVersion}/{key}: the apps of store.xml
//     for that Revit version whose Keys attribute holds the key;
//   https://api.appstore.example/v1/products/dock/list: the apps of store.xml for every Revit version;
//   https://appstore.example/{path}: the file at that path in the catalogue folder, 404 where there is none.
// Usage: AppStore.exe <port> <catalogue folder>
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace AppStore
{
    internal static class Program
    {
        private static string catalogue;
        private static X509Certificate2 certificate;

        private static void Main(string[] args)
        {
            catalogue = Path.GetFullPath(args[1]);
            certificate = LoadOrMakeCertificate(Path.GetDirectoryName(typeof(Program).Assembly.Location));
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
            using (Stream network = client.GetStream())
            {
                Stream stream = network;
                string[] request = ReadHead(stream, out string host);
                if (request[0] == "CONNECT")
                {
                    byte[] established = Encoding.ASCII.GetBytes("HTTP/1.0 200 Connection established\r\n\r\n");
                    network.Write(established, 0, established.Length);
                    var tls = new SslStream(network);
                    tls.AuthenticateAsServer(certificate);
                    stream = tls;
                    request = ReadHead(stream, out host);
                }

                byte[] body = null;
                string scheme = stream is SslStream ? "https://" : "http://";
                if (request.Length == 3 && Uri.TryCreate(request[1].StartsWith("/") ? scheme + host + request[1] : request[1], UriKind.Absolute, out Uri url))
                {
                    body = Answer(url);
                }
                Console.WriteLine($"{request[0]} {(request.Length > 1 ? request[1] : "")} {(body == null ? 404 : 200)}");
                string head = body == null ? "HTTP/1.0 404 Not Found" : "HTTP/1.0 200 OK";
                byte[] header = Encoding.ASCII.GetBytes($"{head}\r\nContent-Length: {body?.Length ?? 0}\r\nConnection: close\r\n\r\n");
                stream.Write(header, 0, header.Length);
                stream.Write(body ?? new byte[0], 0, body?.Length ?? 0);
                stream.Flush();
            }
        }

        /// <summary>
        /// Reads a request's line and headers: the line's parts, and the Host header
        /// </summary>
        private static string[] ReadHead(Stream stream, out string host)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            string[] request = (reader.ReadLine() ?? "").Split(' ');
            string line;
            host = "";
            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
            {
                if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                {
                    host = line.Substring(5).Trim();
                }
            }
            return request;
        }

        /// <summary>
        /// The certificate and key in appstore.pfx in the folder, made with openssl where there is none
        /// </summary>
        private static X509Certificate2 LoadOrMakeCertificate(string folder)
        {
            string pfx = Path.Combine(folder, "appstore.pfx"), key = Path.Combine(folder, "appstore.key"), crt = Path.Combine(folder, "appstore.crt");
            if (!File.Exists(pfx))
            {
                OpenSsl($"req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=appstore.example -addext subjectAltName=DNS:api.appstore.example,DNS:appstore.example -keyout \"{key}\" -out \"{crt}\"");
                OpenSsl($"pkcs12 -export -in \"{crt}\" -inkey \"{key}\" -out \"{pfx}\" -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            }
            return new X509Certificate2(pfx, "");
        }

        private static void OpenSsl(string arguments)
        {
            using (Process openssl = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                string error = openssl.StandardError.ReadToEnd();
                openssl.WaitForExit();
                if (openssl.ExitCode != 0)
                {
                    throw new InvalidOperationException("openssl " + arguments + ": " + error);
                }
            }
        }

        private static byte[] Answer(Uri url)
        {
            if (url.Scheme != Uri.UriSchemeHttps)
            {
                return null;
            }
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
