// Stand-in for the update server, the heartbeat and the admin portal that EikonUpdater calls. It
// serves the packages that packages.xml in its folder names, and computes every answer from the
// request and that folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using AdminPortal.ModelsClient;
using Mono.Security.X509;

namespace UpdateServer
{
    /// <summary>
    /// An HTTP server on 127.0.0.1. Plain requests are the update-server calls and the package
    /// downloads (/files/name). A CONNECT request makes it the proxy: it ends the TLS itself, with a
    /// certificate it makes for the host asked for, and answers the heartbeat and admin-portal calls.
    /// The folder's packages.xml holds one
    /// &lt;Package file="" name="" type="CORE|ADDON|EIKONDM" id="" version="" platform="x86|x64"/&gt;
    /// per package.
    /// </summary>
    public sealed class Server : IDisposable
    {
        private static readonly Dictionary<string, X509Certificate2> _certificates = new Dictionary<string, X509Certificate2>();
        private readonly TcpListener _listener;
        private readonly string _folder;

        public Server(string folder, int port)
        {
            _folder = folder;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public string Url { get; }

        /// <summary>
        /// The registrations received, as decrypted.
        /// </summary>
        public List<SerializableRegistrationInfo> Registrations { get; } = new List<SerializableRegistrationInfo>();

        public void Dispose()
        {
            _listener.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    var request = new Request(stream);
                    if (request.Method == "CONNECT")
                    {
                        Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                        var tls = new SslStream(stream);
                        tls.AuthenticateAsServer(CertificateFor(request.Target.Split(':')[0]), false, SslProtocols.Tls12, false);
                        stream = tls;
                        request = new Request(stream);
                    }
                    Answer(request, stream);
                    stream.Flush();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[UpdateServer] " + e.Message);
                }
            }
        }

        private void Answer(Request request, Stream stream)
        {
            string path = request.Path.ToLowerInvariant();
            if (path.StartsWith("/files/"))
            {
                string file = Path.Combine(_folder, Path.GetFileName(request.Path));
                if (!File.Exists(file))
                {
                    Reply(stream, "404 Not Found", null);
                    return;
                }
                Write(stream, "HTTP/1.1 200 OK\r\nContent-Length: " + new FileInfo(file).Length + "\r\nConnection: close\r\n\r\n");
                using (var content = File.OpenRead(file))
                {
                    content.CopyTo(stream);
                }
                return;
            }
            try
            {
                const string portal = "/apps/desktopdeployment/api/public/";
                switch (path)
                {
                    case "/api/write/installation/register":
                        Register(Read<byte[]>(request), stream);
                        break;
                    case "/api/installation/checkupdateex":
                        var offer = Newer(Read<CheckUpdateInfoEx>(request).InstalledPackageInfo).Select(ToPackageInfo).ToList();
                        Reply(stream, offer.Count == 0 ? "204 No Content" : "200 OK", offer.Count == 0 ? null : Json(offer));
                        break;
                    case "/api/installation/newaddons":
                        Reply(stream, "200 OK", Json(NewAddOns(Read<GetNewAddonsInfo>(request).InstalledPackageInfo)));
                        break;
                    case "/api/package/getlatestaddon":
                        var wanted = Read<GetLatestAddOnInfo>(request);
                        var addOn = Latest(wanted.CorePackagePlatform, wanted.AddOnStringId, null);
                        Reply(stream, addOn == null ? "404 Not Found" : "200 OK", addOn == null ? null : Json(ToPackageInfo(addOn)));
                        break;
                    case "/network.xml":
                        // Reached through the proxy, so the machine is on the internet.
                        Reply(stream, "200 OK", Encoding.UTF8.GetBytes("<Heartbeat network=\"1\"/>"));
                        break;
                    case portal + "package/getlatesteikondm":
                        var eikonDM = Latest(Read<string>(request), null, "EIKONDM");
                        Reply(stream, eikonDM == null ? "404 Not Found" : "200 OK", eikonDM == null ? null : Encoding.UTF8.GetBytes(FileUrl(eikonDM)));
                        break;
                    case portal + "package/getlatestpackages":
                        Reply(stream, "200 OK", Json(Newer(Read<GetLatestPackagesInfo>(request).InstalledPackageInfo).Select(ToPackageInfo).ToList()));
                        break;
                    case portal + "package/getlatestupgradeaddons":
                        var installed = Read<InstalledPackagesInfo>(request);
                        var addOns = (installed.AddonStringIdList ?? new List<string>()).Select(id => Latest(installed.PackagePlatform, id, null));
                        Reply(stream, "200 OK", Json(addOns.Where(p => p != null).Select(ToPackageInfo).ToList()));
                        break;
                    default:
                        Reply(stream, "404 Not Found", null);
                        break;
                }
            }
            catch (Exception e) when (!(e is IOException))
            {
                // A body that does not read, deserialize or decrypt.
                Reply(stream, "400 Bad Request", Encoding.UTF8.GetBytes(e.Message));
            }
        }

        private void Register(byte[] encrypted, Stream stream)
        {
            var registration = new SymmetricEncryption().Decrypt(encrypted);
            if (registration == null)
            {
                throw new InvalidDataException("the registration does not decrypt");
            }
            lock (Registrations)
            {
                Registrations.Add(registration);
            }
            var id = Guid.NewGuid();
            Console.WriteLine("[UpdateServer] registered {0}, installation {1}, as {2}", registration.MachineName, registration.InstallationGuid, id);
            Reply(stream, "200 OK", Json(id));
        }

        private sealed class Package
        {
            public string File;
            public string Name;
            public string Type;
            public string StringId;
            public Version Version;
            public string Platform;

            public bool IsAddOn
            {
                get { return Type != "CORE" && Type != "EIKONDM"; }
            }
        }

        private List<Package> ReadIndex()
        {
            return XDocument.Load(Path.Combine(_folder, "packages.xml")).Root.Elements("Package").Select(e => new Package
            {
                File = (string)e.Attribute("file"),
                Name = (string)e.Attribute("name"),
                Type = ((string)e.Attribute("type")).ToUpperInvariant(),
                StringId = (string)e.Attribute("id"),
                Version = ParseVersion((string)e.Attribute("version")),
                Platform = (string)e.Attribute("platform")
            }).ToList();
        }

        /// <summary>
        /// The CORE packages and the installed add-ons of the installation's platform whose version
        /// is above the installed one (all of them when none is installed).
        /// </summary>
        private IEnumerable<Package> Newer(InstalledPackagesInfo installed)
        {
            var addOns = installed.AddonStringIdList ?? new List<string>();
            var version = ParseVersion(installed.Version);
            return ReadIndex().Where(p => SamePlatform(p, installed.PackagePlatform) && p.Version > version &&
                (p.Type == "CORE" || addOns.Contains(p.StringId)));
        }

        /// <summary>
        /// The add-ons of the platform that are not installed.
        /// </summary>
        private List<PackageInfoForGetNewAddons> NewAddOns(InstalledPackagesInfo installed)
        {
            var addOns = installed.AddonStringIdList ?? new List<string>();
            return ReadIndex().Where(p => p.IsAddOn && SamePlatform(p, installed.PackagePlatform) && !addOns.Contains(p.StringId))
                .Select(p => new PackageInfoForGetNewAddons
                {
                    PackageName = p.Name,
                    FileName = p.File,
                    Url = FileUrl(p),
                    Version = p.Version.ToString(),
                    PackageType = p.Type,
                    StringID = p.StringId,
                    Checksum = Hash(MD5.Create(), p)
                }).ToList();
        }

        /// <summary>
        /// The highest version of the platform's package with the given string id or type.
        /// </summary>
        private Package Latest(string platform, string stringId, string type)
        {
            return ReadIndex().Where(p => SamePlatform(p, platform) && (stringId == null || p.StringId == stringId) && (type == null || p.Type == type))
                .OrderByDescending(p => p.Version).FirstOrDefault();
        }

        /// <summary>
        /// Missing parts count as 0, so 4.1 equals 4.1.0; nothing installed is 0.0.0.0.
        /// </summary>
        private static Version ParseVersion(string text)
        {
            var version = string.IsNullOrEmpty(text) ? new Version() : new Version(text);
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }

        private static bool SamePlatform(Package package, string platform)
        {
            return string.Equals(package.Platform, platform, StringComparison.OrdinalIgnoreCase);
        }

        private PackageInfo ToPackageInfo(Package package)
        {
            return new PackageInfo
            {
                Name = package.File,
                Url = FileUrl(package),
                PackageType = package.Type,
                StringId = package.StringId,
                Checksum = Hash(MD5.Create(), package),
                Sha256 = Hash(SHA256.Create(), package)
            };
        }

        private string FileUrl(Package package)
        {
            return Url + "/files/" + Uri.EscapeDataString(package.File);
        }

        private string Hash(HashAlgorithm algorithm, Package package)
        {
            using (algorithm)
            using (var content = File.OpenRead(Path.Combine(_folder, package.File)))
            {
                return string.Concat(algorithm.ComputeHash(content).Select(b => b.ToString("x2")));
            }
        }

        private static X509Certificate2 CertificateFor(string host)
        {
            lock (_certificates)
            {
                X509Certificate2 certificate;
                if (!_certificates.TryGetValue(host, out certificate))
                {
                    var key = new RSACryptoServiceProvider(2048);
                    var builder = new X509CertificateBuilder(3)
                    {
                        SerialNumber = new byte[] { 1 },
                        IssuerName = "CN=" + host,
                        SubjectName = "CN=" + host,
                        NotBefore = DateTime.UtcNow.AddDays(-1),
                        NotAfter = DateTime.UtcNow.AddYears(1),
                        SubjectPublicKey = key,
                        Hash = "SHA256"
                    };
                    // SslStream takes the private key only from a PKCS#12 blob under Mono.
                    var pkcs12 = new PKCS12 { Password = host };
                    pkcs12.AddCertificate(new Mono.Security.X509.X509Certificate(builder.Sign(key)));
                    pkcs12.AddPkcs8ShroudedKeyBag(key);
                    certificate = new X509Certificate2(pkcs12.GetBytes(), host);
                    _certificates[host] = certificate;
                }
                return certificate;
            }
        }

        private static T Read<T>(Request request)
        {
            return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(new MemoryStream(request.Body));
        }

        private static byte[] Json(object value)
        {
            var buffer = new MemoryStream();
            new DataContractJsonSerializer(value.GetType()).WriteObject(buffer, value);
            return buffer.ToArray();
        }

        private static void Reply(Stream stream, string status, byte[] body)
        {
            body = body ?? new byte[0];
            Write(stream, "HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(body, 0, body.Length);
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// One HTTP request: its request line, headers and a body of Content-Length bytes.
        /// </summary>
        private sealed class Request
        {
            public readonly string Method;
            public readonly string Target;
            public readonly string Path;
            public readonly byte[] Body;

            public Request(Stream stream)
            {
                var head = new StringBuilder();
                while (head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
                {
                    int b = stream.ReadByte();
                    if (b < 0)
                    {
                        throw new EndOfStreamException("the connection closed inside a request");
                    }
                    head.Append((char)b);
                }
                var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                var requestLine = lines[0].Split(' ');
                Method = requestLine[0];
                Target = requestLine[1];
                Path = Target.Split('?')[0];
                var headers = lines.Skip(1).Select(l => l.Split(new[] { ':' }, 2)).ToDictionary(h => h[0].Trim().ToLowerInvariant(), h => h[1].Trim());
                string value;
                if (headers.TryGetValue("expect", out value) && value.ToLowerInvariant() == "100-continue")
                {
                    Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                }
                Body = new byte[headers.TryGetValue("content-length", out value) ? int.Parse(value) : 0];
                for (int read = 0, n; read < Body.Length; read += n)
                {
                    n = stream.Read(Body, read, Body.Length - read);
                    if (n == 0)
                    {
                        throw new EndOfStreamException("the connection closed inside a request body");
                    }
                }
            }
        }
    }
}
