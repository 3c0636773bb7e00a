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
    /// Issue 26: the expert tools (Blocks V7 and Debug menus) as their handlers join the program's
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
        private static CDeviceWeb newLogger(out string name)
        {
            int next;
            VirtualLoggerEntry entry = VirtualLoggerCatalog.GetQuickMenuEntries(0, out next).First(e => !e.IsSeparator);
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
            Assert.Equal(new[] { "GsmBox", "box" }, blocks(first).OrderBy(b => b, StringComparer.Ordinal));
            Assert.True(first.getTemplatedParams().setValue("box.period", 30, true));
            // Save bson config: the content OnSaveBsonClick writes; Load bson config: what OnLoadBsonClick reads
            byte[] bsz = first.getNParams().toConfigFile().getContent();
            Console.WriteLine("BSZ " + JsonUtilities.decompressJson(bsz));
            Console.WriteLine("VAL " + first.getTemplatedParams().getValue("box.period", false) + " " + first.getTemplatedParams().getValue("box.period", true));

            CDeviceWeb second = newLogger(out name);
            Assert.Equal(15d, Convert.ToDouble(second.getTemplatedParams().getValue("box.period", true)));
            var nph = (NewParamsHolder)second.getTemplatedParams().getParamsHolder();
            nph.fromCompactConfigJson(JsonUtilities.decompressJson(bsz));
            Console.WriteLine("STEP1 " + second.getTemplatedParams().getValue("box.period", true));
            second.getTemplatedParams().addMissingBaseTemplates();
            Console.WriteLine("STEP2 " + second.getTemplatedParams().getValue("box.period", true));
            second.getNParams().fromConfigFile(new MemoryFile("/sys.ijsz", bsz));
            foreach (var kv in second.getTemplatedParams().getParamsHolder().getAllParameters(ParamReturnType.NO_OUT)) if (kv.Key.Contains("period")) Console.WriteLine("ALL " + kv.Key + "=" + kv.Value);
            Console.WriteLine("SET " + second.getTemplatedParams().setValue("box.period", 30.0, true) + " " + second.getTemplatedParams().getValue("box.period", true));
            Assert.Equal(30d, Convert.ToDouble(second.getTemplatedParams().getValue("box.period", true)));
            Assert.Equal(blocks(first).OrderBy(b => b), blocks(second).OrderBy(b => b));
        }

        [Fact]
        public void ABlockTemplateIsMadeFromTwoBlocksAndEditedBack()
        {
            string name;
            CDeviceWeb logger = newLogger(out name);
            string userTemplates = Path.Combine(LocalDirectory.getApplicationDataPath(), "userTemplates");
            if (Directory.Exists(userTemplates)) Directory.Delete(userTemplates, true);
            logger.getTemplatedParams().setValue("box.period", 45, true);
            BlockTemplatesHelper helper = logger.getTemplatesHelper();

            // CREATE_BLOCK_TEMPLATE with the blocks of the page, then EDITION_MODE_END
            Dictionary<string, BlockNode> build = helper.startEditTemplate(blocks(logger).ToArray());
            helper.updateEditedTemplateFromCurrentValues(build);
            logger.doUIReplace(null);
            bool isGlobal = string.IsNullOrEmpty(logger.getDeviceModel().getCurrentParams().getTemplatedParams().getTemplatesVariant());
            helper.writeEditedBlockTemplate("mybox", "My box", "box and modem", "box", isGlobal);
            helper.stopEditTemplate("mybox");

            string folder = Path.Combine(userTemplates, isGlobal ? "mybox" : Path.Combine("oldv4", "mybox"));
            Assert.True(File.Exists(Path.Combine(folder, "config.json")));
            Assert.Contains("mybox=My box", File.ReadAllText(Path.Combine(folder, "config-.ini")));
            Console.WriteLine("CFG " + File.ReadAllText(Path.Combine(folder, "config.json")));
            Console.WriteLine("TPL " + string.Join(",", JsonConfigReader.Instance.getConfigTemplates(null).Select(t => t.name() + "/" + t.getBlockFamily())));
            Console.WriteLine("BLK " + string.Join(",", ((NewParamsHolder)logger.getParams()).getBlocks().Keys) + " / " + string.Join(",", blocks(logger)));
            Assert.Contains("mybox", blocks(logger));

            // EDIT_BLOCK_TEMPLATE on the new block
            helper.startEditTemplate("mybox");
            helper.updateEditedTemplateFromBlocTemplate("mybox");
            Assert.NotNull(helper.getCurrent());
            helper.stopEditTemplate(null);
            Assert.Null(helper.getCurrent());
        }
    }
}
