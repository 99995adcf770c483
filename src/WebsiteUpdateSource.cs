/*
 * Holds the update base address and the version and executable addresses built from it.
 */
namespace PubgTool
{
    internal static class WebsiteUpdateSource
    {
        internal const string BaseUrl = "https://torretor.example/updates/pubg/";
        internal const string VersionUrl = BaseUrl + "version.txt";
        internal const string DownloadUrl = BaseUrl + "PubgTool.exe";
    }
}
