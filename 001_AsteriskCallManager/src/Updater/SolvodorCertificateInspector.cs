using AsteriskCallManager.Security;

namespace AsteriskCallManager.Updater
{
    /// <summary>
    /// Trusts a file whose Authenticode signature Windows verifies.
    /// </summary>
    public class SolvodorCertificateInspector : ICertificateInspector
    {
        public bool IsTrusted(string filePath) => AuthenticodeTools.IsTrusted(filePath);
    }
}
