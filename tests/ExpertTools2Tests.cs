using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using com.zalrenex;
using com.zalrenex.welrilio.view;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// Issue 26: more of the Debug menu's tools, as their handlers join the program's classes. The
    /// expert level is set on the controller directly, behind the password.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class ExpertTools2Tests : IDisposable
    {
        private readonly AvelourMain _main;
        private readonly ApplicationController _controller;

        public ExpertTools2Tests()
        {
            TestHost.UseTestFolder();
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
            com.zalrenex.units.UnitHelper.DefaultUnitsProvider = Settings.Instance;
            com.zalrenex.units.UnitHelper.DefaultTimezoneProvider = Settings.Instance;
            _main = ViewServices.getInstance().createApp();
            _controller = ControllerServices.getInstance().getApplication();
            setLevel(ApplicationController.SUPER_SUPER_EXPERT);
        }

        public void Dispose()
        {
            setLevel(0);
            _main.Dispose();
        }

        private void setLevel(int level)
        {
            typeof(ApplicationController).GetField("_expertMode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_controller, level);
        }

        private void call(string handler)
        {
            typeof(AvelourMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_main, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Debug > Generate Templates Translations (refeshJson) writes the translation keys of the
        /// base templates, the user's templates among them, as strings.&lt;lang&gt;.ini beside each; a
        /// second run updates the same file.
        /// </summary>
        [Fact]
        public void TemplateTranslationsAreWrittenBesideAUserTemplate()
        {
            string dir = Path.Combine(TestHost.Folder, "UserHardwareConfig", "Level2");
            Directory.CreateDirectory(Path.Combine(dir, "Templates"));
            File.WriteAllText(Path.Combine(dir, "TemplateInfos.json"), "{ \"ath\": \"Level2\", \"aio\": \"process\", \"fst\": { \"level\": { \"ndt\": \"double\", \"defaultvalue\": \"0\" } } }");
            File.WriteAllText(Path.Combine(dir, "localinfostranslations-.ini"), "Level2=Second level\n");
            try
            {
                JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
                call("refeshJson");
                Assert.Contains("$level", File.ReadAllText(Path.Combine(dir, "strings..ini")));
                call("refeshJson");
                Assert.Equal(new[] { "strings..ini" }, Directory.GetFiles(dir, "strings*").Select(Path.GetFileName).Where(f => f.EndsWith(".ini")));
            }
            finally
            {
                Directory.Delete(Path.Combine(TestHost.Folder, "UserHardwareConfig"), true);
                JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            }
        }
    }
}
