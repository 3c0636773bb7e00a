using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using com.zalrenex;
using com.zalrenex.parser;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The files the start reads (data/, copied beside Avelour.exe and so beside the tests):
    /// device descriptions through JsonConfigReader, as Program.Main reads them, and translations.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class StartFilesTests
    {
        private static readonly string Shipped = TestHost.Folder;

        public StartFilesTests()
        {
            TestHost.UseTestFolder();
            // As Program.Main reads them, from the shipped folder.
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(Shipped, "HardwareConfig"));
            JsonConfigReader.Instance.ReadStateInfos(true, Path.Combine(Shipped, "StateConfig"));
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(Shipped, "HardwareConfig"), Path.Combine(Shipped, "UserHardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
        }

        private static DeviceState versionReply(string sn, string firmwareType)
        {
            var state = new DeviceState();
            state.interpretDatas("GET VERSION INFO", "GET VERSION INFO\r\nSERIAL NUMBER: " + sn + "\r\nFIRMWARE TYPE: "
                + firmwareType + "\r\nFIRMWARE VERSION: 21.03, built 2023 01 15\r\n# ");
            return state;
        }

        [Fact]
        public void ShippedDescriptionsKnowTheGsmBoxAndTheLevelSensor()
        {
            DeviceState box = versionReply("IJT0203A12345678", "0073/01 01");
            DeviceState sensor = versionReply("IJM0112A1234567", "0011/01 01");
            Assert.True(DeviceInformations.isBridgeBox(box.DeviceType));
            Assert.True(DeviceInformations.isLevelSensor(sensor.DeviceType));
            IBoardInfos boxBoard = DeviceInformations.getBoardInfosReader().getBoardInfo(box.FirmwareCardVersion);
            IBoardInfos sensorBoard = DeviceInformations.getBoardInfosReader().getBoardInfo(sensor.FirmwareCardVersion);
            Assert.NotNull(boxBoard);
            Assert.Equal(new[] { "level", "temp" }, ((BoardInfos)sensorBoard).getInputs(false));

            // Each template of the "old" variant applies to its own device's boards only.
            List<IBlockInfo> old = JsonConfigReader.Instance.getConfigTemplates("old");
            IBlockInfo boxTemplate = old.Single(t => t.name() == "GsmBox");
            IBlockInfo sensorTemplate = old.Single(t => t.name() == "LevelSensor");
            var boxBoards = new DeviceBoards(new[] { boxBoard }, null, null);
            var sensorBoards = new DeviceBoards(new[] { sensorBoard }, null, null);
            Assert.True(boxTemplate.testForDevice(boxBoards, null));
            Assert.False(boxTemplate.testForDevice(sensorBoards, null));
            Assert.True(sensorTemplate.testForDevice(sensorBoards, null));
            Assert.False(sensorTemplate.testForDevice(boxBoards, null));
            // an empty board string leaves no boards, and so no firmware specific
            Assert.Null(new DeviceBoards("").getFirmwareSpecific());

            Assert.Contains(JsonConfigReader.Instance.getStatesInfos(), s => s.name() == "State" && s.getFields().ContainsKey("Batterie"));
        }

        private class PlainHelper : IParamsHolderHelper
        {
            public ValueElement DoContextOperation(ContextOperatorInfo operatorInfo, MathElement[] op, IContext context, IBlockInfo template) => null;
            public IBoardInfosReader getBoardsInfoReader() => JsonConfigReader.Instance;
            public string getTemplatesVariant() => "old";
            public string getTemplateEdit() => null;
        }

        [Fact]
        public void ParamsHolderFromTheShippedLevelSensorTemplateGivesTheDefaults()
        {
            var holder = new NewParamsHolder(new PlainHelper());
            holder.setAvailableTemplates(JsonConfigReader.Instance.getConfigTemplates("old"));
            string block = holder.addBlock("LevelSensor");
            Assert.NotNull(block);
            Assert.Equal(15d, holder.getValue(block + ".period", ParamReturnType.ALL));
            Assert.Equal(2000d, holder.getValue(block + ".height", ParamReturnType.ALL));
            Assert.Equal("Sensor height", JsonConfigReader.Instance.getConfigTemplate("LevelSensor", "old")
                .getFields()["height"].getTranslatedName(CultureInfo.InvariantCulture));
        }

        [Fact]
        public void EveryOfferedCultureHasTheMainWindowTexts()
        {
            // As LocalDirectory.BaseTranslation reads them from the data folder.
            var translations = com.zalrenex.resource.SimpleResourceManager.get("translation", Shipped, true);
            foreach (string culture in TranslationManager.PossibleCultures.Concat(new[] { "" }))
            {
                string types = translations.GetString("SavedList_Types", CultureInfo.GetCultureInfo(culture));
                Assert.Equal(4, types.Split('\n').Length);
                Assert.NotNull(translations.GetString("AvelourMain_Menu_File_Exit", CultureInfo.GetCultureInfo(culture)));
            }
            Assert.Equal("&Quitter", translations.GetString("AvelourMain_Menu_File_Exit", CultureInfo.GetCultureInfo("fr-FR")));
        }
    }
}
