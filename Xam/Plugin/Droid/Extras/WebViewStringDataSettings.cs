/*
 * Default string-content settings: HTML as the MIME type and UTF-8 as the encoding.
 */
namespace Xam.Plugin.Droid.Extras
{
    public class WebViewStringDataSettings
    {
        public string MimeType { get; set; } = "text/html";

        public string EncodingType { get; set; } = "UTF-8";

        public string HistoryUri { get; set; } = "";
    }
}
