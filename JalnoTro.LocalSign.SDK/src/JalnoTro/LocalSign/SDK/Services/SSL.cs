/*
 * Manages LocalSign's localhost TLS certificate in the LocalMachine stores. ValidateCerts accepts
 * a certificate only if it is in My with its private key, its thumbprint is also in Root, and it
 * is inside its validity period. GenerateSelfSignedSSLCert first clears old certificates and the
 * binding through RemoveCertFromStores. It then creates an RSA certificate with BouncyCastle, adds
 * it to My until the store reports its key, copies it into Root and binds it with netsh.
 * Certificates are recognised only by their exact subject DN, and every store access opens and
 * closes the store through _withStore.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using BcX509 = Org.BouncyCastle.X509;

namespace JalnoTro.LocalSign.SDK.Services
{
    /// <summary>What ValidateCerts found, from nothing to do to a certificate to make.</summary>
    public enum CertNotificationLevel
    {
        NO_ACTION_NEEDED,
        /// <summary>
        /// Valid now, but no valid certificate outlives the next 30 days.
        /// </summary>
        CERT_EXPIRING_SOON,
        CERT_INVALID
    }

    /// <summary>
    /// LocalSign's self-signed certificate for localhost: kept with its private key in
    /// LocalMachine\My, trusted through LocalMachine\Root and bound to Utils.Port with netsh.
    /// </summary>
    public class SSL
    {
        /// <summary>
        /// Matching compares DER encodings of this name, so changing it makes certificates made
        /// before the change invisible to ValidateCerts and RemoveCertFromStores.
        /// </summary>
        private const string SubjectName = "CN=localhost, O=JalnoTro LocalSign";
        private const string AppId = "{5b6e9e0c-7d1a-4c4e-9a43-2f0f4f6d3b21}";

        public CertNotificationLevel ValidateCerts()
        {
            var certs = _findLocalSignCerts(StoreName.My).Where(c => c.HasPrivateKey).ToList();
            var trusted = _findLocalSignCerts(StoreName.Root).Select(c => c.Thumbprint).ToList();
            // Validity is checked against local time: NotBefore at or before now, NotAfter
            // strictly after.
            var valid = certs.Where(c => trusted.Contains(c.Thumbprint) && c.NotBefore <= DateTime.Now && c.NotAfter > DateTime.Now).ToList();

            if (!valid.Any())
            {
                return CertNotificationLevel.CERT_INVALID;
            }

            // Example: one valid certificate expiring in 20 days gives CERT_EXPIRING_SOON; add
            // another expiring in 40 days and the result is NO_ACTION_NEEDED, since one
            // certificate beyond 30 days is enough.
            return valid.Any(c => c.NotAfter > DateTime.Now.AddDays(30))
                ? CertNotificationLevel.NO_ACTION_NEEDED
                : CertNotificationLevel.CERT_EXPIRING_SOON;
        }

        /// <summary>Requires admin rights: writes the machine stores and the port binding.</summary>
        public void GenerateSelfSignedSSLCert()
        {
            // Clearing first leaves the new certificate as the only one with this subject.
            RemoveCertFromStores();

            // Mono's store hands some keys back without their private part; such a certificate is
            // made again with a new key.
            X509Certificate2 cert = null;
            // At most ten tries. The loop stops once My lists the thumbprint with a private key;
            // after ten failures the last certificate added goes on regardless.
            for (var attempt = 0; attempt < 10 && !(cert != null && _findLocalSignCerts(StoreName.My).Any(c => c.Thumbprint == cert.Thumbprint && c.HasPrivateKey)); attempt++)
            {
                if (cert != null)
                {
                    // The previous attempt's certificate is removed before a new key is made, so
                    // My keeps only the newest one from this loop.
                    _withStore(StoreName.My, store => store.Remove(cert));
                }
                cert = _createCertificate();
                _withStore(StoreName.My, store => store.Add(cert));
            }

            // Root gets a copy built from the raw bytes, so only the public certificate is trusted
            // there, without the key.
            _withStore(StoreName.Root, store => store.Add(new X509Certificate2(cert.RawData)));

            // Binds on all IPv4 addresses at Utils.Port. Success is judged from the command's text
            // output.
            var output = new CMD().Run("netsh", $"http add sslcert ipport=0.0.0.0:{Utils.Port} certhash={cert.Thumbprint} appid={AppId}");
            if (!output.Contains("successfully"))
            {
                throw new LocalSignException("Binding the certificate to port " + Utils.Port + " failed: " + output);
            }
            LoggingSerivce.Info("Installed and bound the self-signed certificate " + cert.Thumbprint);
        }

        /// <summary>A new key pair and a certificate for localhost that carries its private key.</summary>
        private static X509Certificate2 _createCertificate()
        {
            // This one SecureRandom feeds the key, the serial, the signature and the PKCS#12 save.
            var random = new SecureRandom();
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair keys = keyGenerator.GenerateKeyPair();

            var name = new X509Name(SubjectName);
            var generator = new BcX509.X509V3CertificateGenerator();
            // The serial is a random 120-bit prime.
            generator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            // Backdated one day so clock or time-zone differences do not make the certificate not
            // yet valid; it runs ten years.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(10));
            generator.SetPublicKey(keys.Public);
            // The localhost DNS name and the server-auth usage are what TLS clients check on a
            // server certificate.
            generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.DnsName, "localhost")));
            generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.IdKPServerAuth));
            BcX509.X509Certificate bcCert = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private, random));

            // Through PKCS#12 so that the certificate carries its private key into the store.
            var pkcs12 = new Pkcs12StoreBuilder().Build();
            pkcs12.SetKeyEntry("localhost", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(bcCert) });
            // A throwaway password: the PFX lives only in memory and is read straight back with it
            // below.
            var password = Guid.NewGuid().ToString();
            byte[] pfx;
            using (var stream = new MemoryStream())
            {
                pkcs12.Save(stream, password.ToCharArray(), random);
                pfx = stream.ToArray();
            }

            // MachineKeySet keeps the key with the machine stores; PersistKeySet keeps it after
            // this object is gone; Exportable allows the ExportParameters(true) call below.
            var cert = new X509Certificate2(pfx, password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
            // Type.GetType("Mono.Runtime") returns non-null only when running on Mono.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Mono's store finds a certificate's key in the machine key container named by the
                // hex SHA-256 of the certificate's TBS part; its Add does not write it there.
                var container = new CspParameters
                {
                    KeyContainerName = BitConverter.ToString(SHA256.Create().ComputeHash(bcCert.GetTbsCertificate())).Replace("-", ""),
                    Flags = CspProviderFlags.UseMachineKeyStore
                };
                using (var key = new RSACryptoServiceProvider(container))
                {
                    // Copies the full private parameters into the named container; PersistKeyInCsp
                    // keeps them there after the provider is disposed.
                    key.ImportParameters(((RSA)cert.PrivateKey).ExportParameters(true));
                    key.PersistKeyInCsp = true;
                }
            }

            return cert;
        }

        public void RemoveCertFromStores()
        {
            foreach (var storeName in new[] { StoreName.My, StoreName.Root })
            {
                _withStore(storeName, store =>
                {
                    // The store here is open read-write, unlike the overload that opens it
                    // ReadOnly, because certificates are removed.
                    foreach (var cert in _findLocalSignCerts(store))
                    {
                        store.Remove(cert);
                    }
                });
            }

            // The output is not checked, so a missing binding on a first install does not stop the
            // removal.
            new CMD().Run("netsh", $"http delete sslcert ipport=0.0.0.0:{Utils.Port}");
        }

        private static X509Certificate2[] _findLocalSignCerts(StoreName storeName)
        {
            X509Certificate2[] certs = null;
            // The lambda assigns the result out of the callback before the store closes.
            _withStore(storeName, store => certs = _findLocalSignCerts(store), OpenFlags.ReadOnly);
            return certs;
        }

        private static X509Certificate2[] _findLocalSignCerts(X509Store store)
        {
            // Raw subject bytes must equal the encoded SubjectName, so a certificate whose CN
            // matches but whose other parts differ is not matched.
            return store.Certificates.Cast<X509Certificate2>()
                .Where(c => c.SubjectName.RawData.SequenceEqual(new X509Name(SubjectName).GetDerEncoded()))
                .ToArray();
        }

        private static void _withStore(StoreName storeName, Action<X509Store> action, OpenFlags flags = OpenFlags.ReadWrite)
        {
            var store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(flags);
            try
            {
                action(store);
            }
            finally
            {
                // The finally block closes the store even when the action throws.
                store.Close();
            }
        }
    }
}
