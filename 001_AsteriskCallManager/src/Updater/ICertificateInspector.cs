namespace AsteriskCallManager.Updater
{
    /// <summary>
    /// Tells whether a downloaded installer carries a trusted signature.
    /// </summary>
    public interface ICertificateInspector
    {
        bool IsTrusted(string filePath);
    }
}
