// Stand-in for NetSparkleUpdater.Interfaces.ISignatureVerifier (NetSparkleUpdater).
using NetSparkleUpdater.Enums;

namespace NetSparkleUpdater.Interfaces;

public interface ISignatureVerifier
{
    SecurityMode SecurityMode { get; }

    // True when the base64 signature is valid for the data.
    bool VerifySignature(string? signature, byte[] data);
}
