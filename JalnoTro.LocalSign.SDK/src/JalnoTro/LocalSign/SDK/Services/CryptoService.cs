/*
 * Signs data with an RSA private key supplied as DER-encoded PKCS#1 bytes, hashing with SHA-512
 * and producing a PKCS#1 v1.5 signature.
 */
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace JalnoTro.LocalSign.SDK.Services
{
    static class CryptoService
    {
        public static byte[] CreateSignature(byte[] input, byte[] key)
        {
            // The bytes must parse as the PKCS#1 RSAPrivateKey sequence; its eight key values are
            // copied into the CRT parameters BouncyCastle signs with.
            RsaPrivateKeyStructure keys = new RsaPrivateKeyStructure(new Org.BouncyCastle.Asn1.Asn1InputStream(key).ReadObject() as Org.BouncyCastle.Asn1.Asn1Sequence);
            RsaPrivateCrtKeyParameters privKey = new RsaPrivateCrtKeyParameters(keys.Modulus, keys.PublicExponent, keys.PrivateExponent, keys.Prime1, keys.Prime2, keys.Exponent1, keys.Exponent2, keys.Coefficient);
            // The digest identifier is embedded in the signed DigestInfo, so verifiers must also
            // use SHA-512.
            RsaDigestSigner sigHandler = new RsaDigestSigner(new Sha512Digest());

            // True selects signing mode with the private key.
            sigHandler.Init(true, privKey);
            sigHandler.BlockUpdate(input, 0, input.Length);
            
            return sigHandler.GenerateSignature();
        }
    }
}
