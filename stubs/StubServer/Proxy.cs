// Stand-in for the network between the program and the outside servers it names: an HTTP proxy on
// 127.0.0.1 that answers every request itself. Plain requests come with an absolute URL; https
// hosts arrive by CONNECT and get TLS with a certificate for them from the local CA (start.sh).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;

namespace StubServer
{
    class Request
    {
        public string Method, Host, Path, Scheme;
        public NameValueCollection Query = new NameValueCollection();
        public NameValueCollection Headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
        public NameValueCollection Form = new NameValueCollection();
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public byte[] Body = new byte[0];

        public string Url { get { return Scheme + "://" + Host + Path; } }
    }

    class Response
    {
        public int Status = 200;
        public string ContentType = "application/json;charset=UTF-8";
        public byte[] Body;

        public static Response Text(string text, string type = "application/json;charset=UTF-8", int status = 200)
        {
            return new Response { Status = status, ContentType = type, Body = Encoding.UTF8.GetBytes(text) };
        }
    }

    static class Program
    {
        static X509Certificate2 certificate;

        static void Main(string[] args)
        {
            // args: port, certificate (pfx, password "stub"), data folders
            int port = int.Parse(args[0]);
            certificate = new X509Certificate2(args[1], "stub");
            var servers = new Servers();
            for (int i = 2; i < args.Length; i++)
            {
                servers.Load(args[i]);
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("stand-in server on 127.0.0.1:{0}", port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, servers)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client, Servers servers)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    string tunnel = null;
                    Request req;
                    while ((req = ReadRequest(stream)) != null)
                    {
                        if (req.Method == "CONNECT")
                        {
                            tunnel = req.Path.Split(':')[0];
                            Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                            var ssl = new SslStream(stream, false);
                            ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                            stream = ssl;
                            continue;
                        }
                        if (req.Path.StartsWith("http"))
                        {
                            var uri = new Uri(req.Path);
                            req.Scheme = uri.Scheme;
                            req.Host = uri.Host;
                            req.Path = uri.AbsolutePath;
                            req.Query = HttpUtility.ParseQueryString(uri.Query);
                        }
                        else
                        {
                            req.Scheme = tunnel == null ? "http" : "https";
                            req.Host = tunnel ?? (req.Headers["Host"] ?? "").Split(':')[0];
                        }
                        Answer(stream, servers.Handle(req));
                    }
                }
                catch (Exception e)
                {
                    if (!(e is IOException))
                    {
                        Console.WriteLine(e);
                    }
                }
            }
        }

        static void Answer(Stream stream, Response rsp)
        {
            var head = string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: keep-alive\r\n\r\n",
                rsp.Status, rsp.Status == 200 ? "OK" : "Error", rsp.ContentType, rsp.Body.Length);
            Write(stream, Encoding.ASCII.GetBytes(head));
            Write(stream, rsp.Body);
        }

        static void Write(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        static Request ReadRequest(Stream stream)
        {
            string line = ReadLine(stream);
            if (string.IsNullOrEmpty(line))
            {
                return null;
            }
            var parts = line.Split(' ');
            var req = new Request { Method = parts[0], Path = parts[1] };
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int colon = line.IndexOf(':');
                req.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            // Only a Content-Length body is read; a chunked body is left unread, unlike HTTP/1.1
            // servers, which must accept chunked transfer coding.
            int length = int.Parse(req.Headers["Content-Length"] ?? "0");
            req.Body = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = stream.Read(req.Body, read, length - read);
                if (n <= 0)
                {
                    throw new IOException("body cut short");
                }
                read += n;
            }
            if (req.Method != "CONNECT" && !req.Path.StartsWith("http"))
            {
                int q = req.Path.IndexOf('?');
                req.Query = HttpUtility.ParseQueryString(q < 0 ? "" : req.Path.Substring(q));
                req.Path = q < 0 ? req.Path : req.Path.Substring(0, q);
            }
            ReadForm(req);
            return req;
        }

        static void ReadForm(Request req)
        {
            string type = req.Headers["Content-Type"] ?? "";
            if (type.StartsWith("application/x-www-form-urlencoded"))
            {
                req.Form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(req.Body), Encoding.UTF8);
            }
            else if (type.StartsWith("multipart/form-data"))
            {
                // Parts are split on the boundary; the body is read as Latin-1 so bytes map one to one.
                string boundary = "--" + type.Substring(type.IndexOf("boundary=") + 9);
                var latin = Encoding.GetEncoding("ISO-8859-1");
                foreach (var part in latin.GetString(req.Body).Split(new[] { boundary }, StringSplitOptions.None))
                {
                    int split = part.IndexOf("\r\n\r\n");
                    if (split < 0)
                    {
                        continue;
                    }
                    string headers = part.Substring(0, split);
                    string content = part.Substring(split + 4, part.Length - split - 6);
                    string name = Between(headers, "name=\"", "\"");
                    if (headers.Contains("filename="))
                    {
                        req.Files[name] = latin.GetBytes(content);
                    }
                    else
                    {
                        req.Form[name] = Encoding.UTF8.GetString(latin.GetBytes(content));
                    }
                }
            }
        }

        static string Between(string s, string start, string end)
        {
            int i = s.IndexOf(start) + start.Length;
            return s.Substring(i, s.IndexOf(end, i) - i);
        }

        static string ReadLine(Stream stream)
        {
            var sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == '\n')
                {
                    return sb.ToString().TrimEnd('\r');
                }
                sb.Append((char)b);
            }
            return sb.Length > 0 ? sb.ToString() : null;
        }
    }
}
