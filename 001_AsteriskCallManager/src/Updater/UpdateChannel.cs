/*
 * Update channels; ApplicationUpdater puts the lowercased name into the feed address.
 */
namespace AsteriskCallManager.Updater
{
    public enum UpdateChannel
    {
        Stable,
        Beta,
        Alpha
    }
}
