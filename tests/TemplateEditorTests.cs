using System;
using System.IO;
using System.Net;
using System.Text;
using com.zalrenex;
using com.zalrenex.welrilio.view;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The template editor: its page served and filled by TemplateHttpServer from the data folder's
    /// templates, an edit saved by POST /Save, the descriptions re-read by /Refresh.
    /// </summary>
    public class TemplateEditorTests : IDisposable
    {
        private readonly string _template;

        public TemplateEditorTests()
        {
            TestHost.UseTestFolder();
            _template = Path.Combine(LocalDirectory.getApplicationDataPath(), "templates", "EditorTest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_template, "files"));
            File.WriteAllText(Path.Combine(_template, "config.json"), "{\"name\":\"Cuve\"}");
            File.WriteAllText(Path.Combine(_template, "files", "a.json"), "{\"a\":1}");
            File.WriteAllText(Path.Combine(_template, "config-fr.ini"), "Cuve=Cuve d'eau été");
        }

        public void Dispose()
        {
            try { Directory.Delete(_template, true); } catch { }
        }

        [Fact]
        public void TheEditorPageShowsATemplateAndSavesItsEdits()
        {
            string name = Path.GetFileName(_template);
            using (TemplateHttpServer server = new TemplateHttpServer(TestHost.Folder))
            using (WebClient web = new WebClient { Encoding = Encoding.UTF8 })
            {
                string url = "http://127.0.0.1:" + server.Port + "/";
                string page = web.DownloadString(url + "treema_json.html.iji?template=" + name);
                Assert.Contains("<option value='" + name + "' selected='1' >", page);
                Assert.Contains("{\"name\":\"Cuve\"}</script>", page);
                Assert.Contains("\"content\":\"{\\\"a\\\":1}\"", page);
                Assert.Contains("Cuve d'eau été", page);

                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                string saved = web.UploadString(url + "Save?template=" + name, "{\"config\":\"{\\\"name\\\":\\\"Réservoir\\\"}\",\"files:a.json\":\"{\\\"a\\\":2}\"}");
                Assert.Equal("{\"saved\":2}", saved);
                Assert.Equal("{\"name\":\"Réservoir\"}", File.ReadAllText(Path.Combine(_template, "config.json")));
                Assert.Equal("{\"a\":2}", File.ReadAllText(Path.Combine(_template, "files", "a.json")));

                Assert.StartsWith("[", web.DownloadString(url + "Refresh"));
            }
        }
    }
}
