using System.Resources;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Addresses of the pages served by the program's own HTTP server, and the translations of its
    /// user interface.
    /// </summary>
    public static class Avelour
    {
        public const int Port = 5004;

        public static readonly string BaseUrl = "http://localhost:" + Port + "/";

        // device, home and generic pages: "<page>?confId=..." (the device page is the root one)
        public static readonly string BaseConfigUrl = BaseUrl;

        // the user documentation, Docs/user beside the executable, routed "#/<lang>/<page>"
        public static readonly string HelpBaseUrl = BaseUrl + "Docs/user/";

        // the template editor's own server (TemplateHttpServer), set at start
        public static string TemplateBaseUrl;

        public static ResourceManager UITranslations
        {
            get { return Properties.Resources.ResourceManager; }
        }
    }
}
