// Stand-in for Windows' `netsh http add|delete sslcert`, which binds a certificate to a port for
// HTTP.sys. Mono's HttpListener instead reads ~/.config/.mono/httplistener/<port>.cer and .pvk (what
// `httpcfg -add` writes), and Mono's TLS clients trust roots kept as hashed PEM files in
// .mono/new-certs/Trust. So "add" takes the certificate by thumbprint from LocalMachine\My and writes
// those files; "delete" removes them for that port.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace NetshTool
{
    static class Netsh
    {
        static int Main(string[] args)
        {
            var options = args.Select(a => a.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0].ToLowerInvariant(), p => p[1]);
            if (args.Length < 3 || args[0] != "http" || args[2] != "sslcert" || !options.TryGetValue("ipport", out var ipport))
            {
                Console.WriteLine("Usage: netsh http add|delete sslcert ipport=<ip>:<port> [certhash=<thumbprint> appid={<guid>}]");
                return 1;
            }

            var port = ipport.Substring(ipport.LastIndexOf(':') + 1);
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");
            var cerPath = Path.Combine(folder, port + ".cer");
            var pvkPath = Path.Combine(folder, port + ".pvk");

            if (args[1] == "delete")
            {
                if (!File.Exists(cerPath))
                {
                    Console.WriteLine("SSL Certificate deletion failed, Error: 2\nThe system cannot find the file specified.");
                    return 1;
                }

                File.Delete(_trustPath(new X509Certificate2(cerPath)));
                File.Delete(cerPath);
                File.Delete(pvkPath);
                Console.WriteLine("SSL Certificate successfully deleted");
                return 0;
            }

            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            var cert = store.Certificates.Find(X509FindType.FindByThumbprint, options.TryGetValue("certhash", out var hash) ? hash : "", false)
                .Cast<X509Certificate2>().FirstOrDefault(c => c.HasPrivateKey);
            store.Close();
            if (args[1] != "add" || cert == null)
            {
                Console.WriteLine("SSL Certificate add failed, Error: 1312\nA specified logon session does not exist. It may already have been terminated.");
                return 1;
            }

            Directory.CreateDirectory(folder);
            File.WriteAllBytes(cerPath, cert.RawData);
            _writePvk(pvkPath, (RSA)cert.PrivateKey);

            var trustPath = _trustPath(cert);
            Directory.CreateDirectory(Path.GetDirectoryName(trustPath));
            File.WriteAllText(trustPath, "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(cert.RawData, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
            Console.WriteLine("SSL Certificate successfully added");
            return 0;
        }

        /// <summary>PVK file: its header, then the key as a private key blob, unencrypted.</summary>
        private static void _writePvk(string path, RSA key)
        {
            var csp = new RSACryptoServiceProvider();
            csp.ImportParameters(key.ExportParameters(true));
            var blob = csp.ExportCspBlob(true);
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                foreach (var field in new uint[] { 0xb0b5f11e, 0, 1, 0, 0, (uint)blob.Length })
                {
                    writer.Write(field);
                }
                writer.Write(blob);
            }
        }

        /// <summary>The machine trust file: named by the OpenSSL subject hash, as TLS looks it up.</summary>
        private static string _trustPath(X509Certificate2 cert)
        {
            var openssl = Process.Start(new ProcessStartInfo("openssl", "x509 -inform DER -noout -subject_hash")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            openssl.StandardInput.BaseStream.Write(cert.RawData, 0, cert.RawData.Length);
            openssl.StandardInput.Close();
            var subjectHash = openssl.StandardOutput.ReadToEnd().Trim();
            openssl.WaitForExit();
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ".mono", "new-certs", "Trust", subjectHash + ".0");
        }
    }
}
