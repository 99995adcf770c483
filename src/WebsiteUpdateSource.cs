/*
 * Holds the update base address and the version and executable addresses built from it. The
 * environment variable PUBGTOOL_UPDATE_URL, when set, replaces the base address.
 */
namespace PubgTool
{
    internal static class WebsiteUpdateSource
    {
        internal static readonly string BaseUrl = System.Environment.GetEnvironmentVariable("PUBGTOOL_UPDATE_URL") ?? "https://torretor.example/updates/pubg/";
        internal static readonly string VersionUrl = BaseUrl + "version.txt";
        internal static readonly string DownloadUrl = BaseUrl + "PubgTool.exe";
    }
}
