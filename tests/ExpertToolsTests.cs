using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using com.zalrenex;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The expert tools (Blocks V7 and Debug menus) as their handlers join the program's
    /// classes. The expert level is set on the controller directly, behind the password.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class ExpertToolsTests : IDisposable
    {
        private readonly AvelourMain _main;
        private readonly ApplicationController _controller;

        public ExpertToolsTests()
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

        private static T field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        private void call(string handler)
        {
            typeof(AvelourMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_main, new object[] { null, EventArgs.Empty });
        }

        /// <summary>The first logger of the Blocks V7 list, opened as OnAddBlockInList opens it (without its window).</summary>
        private static CDeviceWeb newLogger(out string name, ModemType modem = ModemType.None)
        {
            int next;
            VirtualLoggerEntry entry = VirtualLoggerCatalog.GetQuickMenuEntries(0, out next).First(e => !e.IsSeparator && e.Modem == modem);
            name = entry.DisplayName;
            IJIDevice d = IJIDevice.createFromDescUid(entry.FullDescUid);
            d.setDeviceLoaded(DateTime.Now, null);
            d.setOrigin(DeviceOrigin.NEW_CONFIG);
            CDeviceWeb c = new CDeviceWeb(d);
            c.setDisplayName(name);
            c.getDeviceModel().getCurrentParams().fromFiles(null, null, false);
            c.getTemplatedParams().addMissingBaseTemplates();
            return c;
        }

        private static ICollection<string> blocks(CDeviceWeb c)
        {
            return ((NewParamsHolder)c.getTemplatedParams().getParamsHolder()).getBlocks().Keys;
        }

        [Fact]
        public void AVirtualLoggerOfTwoBlocksIsSavedAsBszAndLoadedBack()
        {
            // the menu lists the catalog's loggers once opened
            call("OnMenuOpen_V7_Click");
            Assert.Contains(field<ToolStripMenuItem>(_main, "blocsV7ToolStripMenuItem").DropDownItems.Cast<ToolStripItem>(), i => i.Tag is string);

            string name;
            CDeviceWeb first = newLogger(out name);
            Assert.Equal(new[] { "Box", "GsmBox", "send" }, blocks(first).OrderBy(b => b, StringComparer.Ordinal));
            Assert.True(first.getTemplatedParams().setValue("Box.period", 30, true));
            // Save bson config writes toConfigFile's content; Load bson config reads it back with fromConfigFile
            byte[] bsz = first.getNParams().toConfigFile().getContent();

            CDeviceWeb second = newLogger(out name);
            Assert.Equal(15d, Convert.ToDouble(second.getTemplatedParams().getValue("Box.period", true)));
            second.getNParams().fromConfigFile(new MemoryFile("/sys.ijsz", bsz));
            Assert.Equal(30d, Convert.ToDouble(second.getTemplatedParams().getValue("Box.period", true)));
            Assert.Equal(blocks(first).OrderBy(b => b), blocks(second).OrderBy(b => b));
        }

        /// <summary>
        /// Every logger of the Blocks V7 list builds (the boards it names are described),
        /// and one with an LTE modem is saved as .bsz and loaded back into another.
        /// </summary>
        [Fact]
        public void EachBlocksV7LoggerBuildsAndOneWithAModemIsSavedAsBszAndLoadedBack()
        {
            int next;
            foreach (VirtualLoggerEntry entry in VirtualLoggerCatalog.GetQuickMenuEntries(0, out next).Where(e => !e.IsSeparator))
                Assert.True(IJIDevice.createFromDescUid(entry.FullDescUid) != null, entry.DisplayName);

            string name;
            CDeviceWeb first = newLogger(out name, ModemType.LTE);
            Assert.Equal("BLUE-LTE", name);
            Assert.True(first.getTemplatedParams().setValue("Box.apn", "lte.m2m", true));
            byte[] bsz = first.getNParams().toConfigFile().getContent();
            CDeviceWeb second = newLogger(out name, ModemType.LTE);
            second.getNParams().fromConfigFile(new MemoryFile("/sys.ijsz", bsz));
            Assert.Equal("lte.m2m", second.getTemplatedParams().getValue("Box.apn", true));
        }

        [Fact]
        public void TheDebugSavesWriteTheConfigurationAsIniAndJson()
        {
            string name;
            CDeviceWeb logger = newLogger(out name);
            logger.getTemplatedParams().setValue("Box.period", 20, true);
            string dir = Path.Combine(TestHost.Folder, "expertSaves");
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);

            // Save ini files (SaveAvelourConfig, "files from the current configuration")
            logger.getDeviceModel().saveIniFiles(dir, true, true);
            Assert.Contains("period=20", File.ReadAllText(Path.Combine(dir, "conf")));
            // Save Json configuration (exportJsonConfigButton_Click)
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(logger.getDeviceModel().getCurrentParams().toDictionary());
            Assert.Equal(20L, Newtonsoft.Json.Linq.JObject.Parse(json).Value<long>("Box.period"));
        }

        [Fact]
        public void NewConfigurationIsOfferedAtTheBlocksLevelOnly()
        {
            ToolStripMenuItem item = field<ToolStripMenuItem>(_main, "nouvelleConfigurationToolStripMenuItem");
            setLevel(ApplicationController.DATED_ADMIN_EXPERT);
            call("fichierToolStripMenuItem_DropDownOpening");
            Assert.True(item.Available);
            setLevel(0);
            call("fichierToolStripMenuItem_DropDownOpening");
            Assert.False(item.Available);
        }
        [Fact]
        public void ABlockTemplateIsMadeFromTwoLinkedBlocks()
        {
            string name;
            CDeviceWeb logger = newLogger(out name);
            string userTemplates = Path.Combine(LocalDirectory.getApplicationDataPath(), "userTemplates");
            if (Directory.Exists(userTemplates)) Directory.Delete(userTemplates, true);
            // two blocks of the page's "+" (NEW_BLOCK), the second fed by the first
            NewParamsHolder holder = (NewParamsHolder)logger.getParams();
            string a = holder.addBlock("Threshold"), b = holder.addBlock("Threshold");
            logger.getTemplatedParams().setValue(a + ".level", 12, true);
            logger.getTemplatedParams().setValue(b + ".in1", a + ".out1", true);

            // CREATE_BLOCK_TEMPLATE with both blocks, then EDITION_MODE_END, as IjiWebSocketService runs them
            BlockTemplatesHelper helper = logger.getTemplatesHelper();
            Dictionary<string, BlockNode> build = helper.startEditTemplate(new[] { a, b });
            helper.updateEditedTemplateFromCurrentValues(build);
            bool isGlobal = string.IsNullOrEmpty(logger.getDeviceModel().getCurrentParams().getTemplatedParams().getTemplatesVariant());
            helper.writeEditedBlockTemplate("twolevels", "Two levels", "two thresholds", "process", isGlobal);
            helper.stopEditTemplate("twolevels");
            Assert.Null(helper.getCurrent());

            string folder = Path.Combine(userTemplates, isGlobal ? "twolevels" : Path.Combine("oldv4", "twolevels"));
            Newtonsoft.Json.Linq.JObject config = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(folder, "config.json")));
            Assert.Equal(12d, (double)config.SelectToken("options.Threshold0.options.level.default"));
            Assert.Equal("='Threshold0|out1'", (string)config.SelectToken("options.Threshold1.options.in1.calc"));
            Assert.Contains("twolevels=Two levels", File.ReadAllText(Path.Combine(folder, "config-.ini")));
        }
    }
}
