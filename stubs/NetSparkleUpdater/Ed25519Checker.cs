// Stand-in for NetSparkleUpdater.SignatureVerifiers.Ed25519Checker (NetSparkleUpdater):
// Ed25519 through BouncyCastle, the public key given as text or as a PEM/base64 file.
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace NetSparkleUpdater.SignatureVerifiers;

public class Ed25519Checker : ISignatureVerifier
{
    private readonly Ed25519PublicKeyParameters? _key;

    public Ed25519Checker(SecurityMode mode, string? publicKey = null, string? publicKeyFile = null)
    {
        SecurityMode = mode;
        if (string.IsNullOrEmpty(publicKey) && !string.IsNullOrEmpty(publicKeyFile))
        {
            var path = Path.IsPathRooted(publicKeyFile) ? publicKeyFile : Path.Combine(AppContext.BaseDirectory, publicKeyFile);
            if (!File.Exists(path)) path = publicKeyFile;
            if (File.Exists(path)) publicKey = File.ReadAllText(path);
        }
        _key = ReadKey(publicKey);
    }

    public SecurityMode SecurityMode { get; }

    private static Ed25519PublicKeyParameters? ReadKey(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        try
        {
            if (text.Contains("-----BEGIN"))
                return new PemReader(new StringReader(text)).ReadObject() as Ed25519PublicKeyParameters;
            var raw = Convert.FromBase64String(text.Trim());
            return raw.Length == 32 ? new Ed25519PublicKeyParameters(raw) : PublicKeyFactory.CreateKey(raw) as Ed25519PublicKeyParameters;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns a plain bool, and gives false when no key was read or when the signature is not
    /// base64; NetSparkleUpdater's checker returns a ValidationResult instead.
    /// </summary>
    public bool VerifySignature(string? signature, byte[] data)
    {
        if (_key == null || string.IsNullOrEmpty(signature)) return false;
        try
        {
            var signer = new Ed25519Signer();
            signer.Init(false, _key);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.VerifySignature(Convert.FromBase64String(signature));
        }
        catch (FormatException)
        {
            return false;
        }
    }
}
