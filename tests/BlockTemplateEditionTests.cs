using System;
using System.IO;
using System.Linq;
using System.Reflection;
using com.zalrenex;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder;
using Newtonsoft.Json.Linq;
using WebSockets.Common;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The edition of a block template from the device page (EDIT_BLOCK_TEMPLATE, then
    /// EDITION_MODE_END), the expert level set on the controller directly, behind the password.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class BlockTemplateEditionTests : IDisposable
    {
        private readonly AvelourMain _main;
        private readonly ApplicationController _controller;
        private readonly string _pair = Path.Combine(TestHost.Folder, "UserHardwareConfig", "oldv4", "Pair");

        public BlockTemplateEditionTests()
        {
            TestHost.UseTestFolder();
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
            // a block template of two thresholds, the first one's level set to 5 by the template
            Directory.CreateDirectory(Path.Combine(_pair, "Templates"));
            File.WriteAllText(Path.Combine(_pair, "localinfostranslations-.ini"), "Pair=Pair of thresholds\n");
            File.WriteAllText(Path.Combine(_pair, "TemplateInfos.json"),
                "{ \"ath\": \"Pair\", \"aio\": \"process\", \"fst\": { \"t1\": { \"nib\": \"Threshold\", \"sot\": { \"level\": { \"defaultvalue\": \"5\" } } }, \"t2\": { \"nib\": \"Threshold\" } } }");
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
            com.zalrenex.units.UnitHelper.DefaultUnitsProvider = Settings.Instance;
            com.zalrenex.units.UnitHelper.DefaultTimezoneProvider = Settings.Instance;
            _main = ViewServices.getInstance().createApp();
            _controller = ControllerServices.getInstance().getApplication();
            typeof(ApplicationController).GetField("_expertMode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_controller, ApplicationController.SUPER_SUPER_EXPERT);
        }

        public void Dispose()
        {
            typeof(ApplicationController).GetField("_expertMode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_controller, 0);
            _main.Dispose();
            Directory.Delete(_pair, true);
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
        }

        /// <summary>A message of the device page, as its socket hands it on (OnTextFrame).</summary>
        private static void page(IjiWebSocketService service, string type, string data)
        {
            string msg = new JObject { { "type", type }, { "ackId", type }, { "data", data } }.ToString();
            typeof(BaseWebService).GetMethod("OnTextFrame", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { msg });
        }

        /// <summary>The first logger of the Blocks V7 list, opened as OnAddBlockInList opens it.</summary>
        private static CDeviceWeb newLogger()
        {
            int next;
            VirtualLoggerEntry entry = VirtualLoggerCatalog.GetQuickMenuEntries(0, out next).First(e => !e.IsSeparator);
            IJIDevice d = IJIDevice.createFromDescUid(entry.FullDescUid);
            d.setDeviceLoaded(DateTime.Now, null);
            d.setOrigin(DeviceOrigin.NEW_CONFIG);
            CDeviceWeb logger = new CDeviceWeb(d);
            logger.getDeviceModel().getCurrentParams().fromFiles(null, null, false);
            return logger;
        }

        [Fact]
        public void TheEditedBlockTemplateStartsFromTheValuesItSets()
        {
            // the first logger of the Blocks V7 list, with a block of the template
            CDeviceWeb logger = newLogger();
            logger.getTemplatedParams().addMissingBaseTemplates();
            string pair = ((NewParamsHolder)logger.getParams()).addBlock("Pair");
            string folder = Path.Combine(LocalDirectory.getApplicationDataPath(), "userTemplates", "oldv4", "Pair");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);

            // the device page's socket (its frames go nowhere)
            IjiWebSocketService service = new IjiWebSocketService(new MemoryStream(), null, "", new WebSocketLogger(), "confId=" + Uri.EscapeDataString(logger.getUniqueViewId()));
            logger.setWebService(service);
            service.setController(logger);

            // the block's edit button: its contained blocks, with the values the template gives them
            page(service, "EDIT_BLOCK_TEMPLATE", pair);
            Assert.Equal(5d, Convert.ToDouble(logger.getTemplatedParams().getValue("t1.level", true)));
            // OK: the template is written from the edited values
            page(service, "EDITION_MODE_END", new JObject { { "id", "Pair" }, { "label", "Pair of thresholds" }, { "description", "" }, { "family", "process" } }.ToString());
            JObject config = JObject.Parse(File.ReadAllText(Path.Combine(folder, "config.json")));
            Assert.Contains(5d, config.SelectTokens("options.*.options.level.default").Select(t => (double)t));
        }

        /// <summary>
        /// OK of a template made from two blocks when its folder cannot be written (a file stands
        /// where the userTemplates folder goes): the template is not made, and the two blocks stay.
        /// </summary>
        [Fact]
        public void ATemplateThatCannotBeWrittenLeavesItsBlocks()
        {
            CDeviceWeb logger = newLogger();
            NewParamsHolder holder = (NewParamsHolder)logger.getParams();
            string a = holder.addBlock("Threshold"), b = holder.addBlock("Threshold");
            string userTemplates = Path.Combine(LocalDirectory.getApplicationDataPath(), "userTemplates");
            if (Directory.Exists(userTemplates)) Directory.Delete(userTemplates, true);
            File.WriteAllText(userTemplates, "");
            try
            {
                IjiWebSocketService service = new IjiWebSocketService(new MemoryStream(), null, "", new WebSocketLogger(), "confId=" + Uri.EscapeDataString(logger.getUniqueViewId()));
                logger.setWebService(service);
                service.setController(logger);
                page(service, "CREATE_BLOCK_TEMPLATE", new JArray(a, b).ToString());
                page(service, "EDITION_MODE_END", new JObject { { "id", "twolevels" }, { "label", "Two levels" }, { "description", "" }, { "family", "process" } }.ToString());
                Assert.Null(logger.getTemplatesHelper().getCurrent());
                Assert.Contains(a, holder.getBlocks().Keys);
                Assert.Contains(b, holder.getBlocks().Keys);
            }
            finally
            {
                File.Delete(userTemplates);
            }
        }

        /// <summary>
        /// A util block (family "util") on a logger: its fieldType says whether the field it
        /// describes is a group, a calculated field or a boolean one, and each only that.
        /// </summary>
        [Fact]
        public void AUtilBlockTellsTheTypeOfItsField()
        {
            CDeviceWeb logger = newLogger();
            NewParamsHolder holder = (NewParamsHolder)logger.getParams();
            string util = holder.addBlock(new JsonTemplateParser().parseString(
                "{ \"ath\": \"Field\", \"aio\": \"util\", \"fst\": { \"fieldType\": { \"ndt\": \"string\" } } }", null, "TemplateInfos.json"));
            var kinds = new System.Collections.Generic.List<string>();
            foreach (string type in new[] { "group", "calc", "bool" })
            {
                Assert.True(logger.getTemplatedParams().setValue(util + ".fieldType", type, true));
                BlockNode block = holder.getBlocks()[util];
                Assert.True(UtilBlockHelper.isUtilBlock(block));
                kinds.Add(type + ":" + UtilBlockHelper.isGroup(block) + UtilBlockHelper.isCalc(block) + UtilBlockHelper.isBool(block));
            }
            Assert.Equal(new[] { "group:TrueFalseFalse", "calc:FalseTrueFalse", "bool:FalseFalseTrue" }, kinds);
        }
    }
}
