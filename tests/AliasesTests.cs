using System.Collections.Generic;
using System.Windows.Forms;
using com.zalrenex.Windows.Forms;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.wijilib.config;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// Names added beside the first commit's ones reach the same values: the types the readers
    /// give are the ones the classic configuration window and the parameter holders test.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class AliasesTests
    {
        private static Dictionary<string, IFieldInfo> readFields(string fields)
        {
            TestHost.UseTestFolder();
            BlockInfo block = new JsonTemplateParser().parseString("{ \"ath\": \"T\", \"fst\": {" + fields + "} }", new BlockInfo(), "T.json");
            return block.getFields();
        }

        [Fact]
        public void TheTypeNamesTheReadersPassGiveTheirOwnKinds()
        {
            Dictionary<string, IFieldInfo> f = readFields(
                "\"i\": { \"ndt\": \"input\" }, \"o\": { \"ndt\": \"output\" }, \"l\": { \"ndt\": \"list\" }," +
                "\"c\": { \"ndt\": \"cron\" }, \"z\": { \"ndt\": \"timezone\" }, \"u\": { \"ndt\": \"u8\" }");
            Assert.Equal(ConfigType.inputType, f["i"].getType());
            Assert.Equal(ConfigType.outputType, f["o"].getType());
            Assert.Equal(ConfigType.listType, f["l"].getType());
            Assert.Equal(ConfigType.cronType, f["c"].getType());
            Assert.Equal(ConfigType.timezoneType, f["z"].getType());
            Assert.Equal(ConfigType.intType, f["u"].getType());
        }

        [Fact]
        public void EachFieldKindGetsItsOwnControlInTheConfigurationWindow()
        {
            Dictionary<string, IFieldInfo> f = readFields(
                "\"b\": { \"ndt\": \"boolean\" }, \"n\": { \"ndt\": \"u16\", \"minimum\": \"1\", \"maximum\": \"1440\" }," +
                "\"d\": { \"ndt\": \"double\" }, \"c\": { \"ndt\": \"cron\" }, \"z\": { \"ndt\": \"timezone\" }, \"t\": { \"ndt\": \"string8\" }");
            Control control(string name) => VConfigControlHelper.createBaseControl(null, new KeyValuePair<string, IFieldInfo>(name, f[name]), null, true, null);
            Assert.IsType<CheckBoxToggle>(control("b"));
            SelectAllUpDown n = Assert.IsType<SelectAllUpDown>(control("n"));
            Assert.Equal(0, n.DecimalPlaces);
            Assert.Equal(1440m, n.Maximum);
            Assert.Equal(2, Assert.IsType<SelectAllUpDown>(control("d")).DecimalPlaces);
            Assert.IsType<MultiCronTime>(control("c"));
            Assert.IsType<TimezoneChooserUser>(control("z"));
            Assert.IsType<SelectAllTextBox>(control("t"));
        }
        private static MultiCronTime cronField()
        {
            Dictionary<string, IFieldInfo> f = readFields("\"c\": { \"ndt\": \"cron\" }");
            return (MultiCronTime)VConfigControlHelper.createBaseControl(null, new KeyValuePair<string, IFieldInfo>("c", f["c"]), null, true, null);
        }

        [Fact]
        public void ACronFieldKeepsItsFirstTimeAndTakesANewSecondOne()
        {
            MultiCronTime field = cronField();
            field.Text = "0\t0\t12\t*\t*\t*\r\n0\t0\t18\t*\t*\t*";
            string[] lines = field.Text.Split(new[] { "\r\n" }, System.StringSplitOptions.None);
            Assert.Equal(2, lines.Length);
            // the configuration window sets the field again: its first time kept, the second one changed
            field.Text = lines[0] + "\r\n0\t0\t6\t*\t*\t*";
            MultiCronTime expected = cronField();
            expected.Text = lines[0] + "\r\n0\t0\t6\t*\t*\t*";
            Assert.Equal(expected.Text, field.Text);
        }

        [Fact]
        public void ACronFieldWhoseHourIsClearedStillGivesItsValue()
        {
            MultiCronTime field = cronField();
            field.Text = "0\t0\t12\t*\t*\t*";
            var rows = (SortedList<int, SimpleCronTime>)typeof(MultiCronTime).GetField("_innerCrons", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(field);
            var hour = (TextBox)typeof(SimpleCronTime).GetField("_txtHour", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(rows.Values[0]);
            // the user empties the hour box: the field's change reads its value
            hour.Text = "";
            MultiCronTime midnight = cronField();
            midnight.Text = "0\t0\t0\t*\t*\t*";
            Assert.Equal(midnight.Text, field.Text);
        }

        [Fact]
        public void ATimeFieldWithItsDaysFixedKeepsTheWholeTimeOfItsValue()
        {
            // as the window's time field with a forcedDays tag of 0: the hours box holds whole days
            TimeControl time = new TimeControl();
            time.MinimumValue = 0;
            time.MaximumValue = int.MaxValue;
            time.FixedDays = 0;
            // 1 day, 2 h, 3 mn and 4 s, as read from the device
            time.Text = "93784";
            Assert.Equal("93784", time.Text);
            Assert.Equal(System.TimeSpan.FromSeconds(93784), time.Value);
        }

        private class PlainHelper : IParamsHolderHelper
        {
            public com.zalrenex.parser.ValueElement DoContextOperation(com.zalrenex.parser.ContextOperatorInfo operatorInfo, com.zalrenex.parser.MathElement[] op, com.zalrenex.parser.IContext context, IBlockInfo template) => null;
            public IBoardInfosReader getBoardsInfoReader() => JsonConfigReader.Instance;
            public string getTemplatesVariant() => "oldv4";
            public string getTemplateEdit() => null;
        }

        [Fact]
        public void AnUnsetParameterReadWithoutDefaultGivesNothing()
        {
            TestHost.UseTestFolder();
            string shipped = System.IO.Path.Combine(TestHost.Folder, "HardwareConfig");
            JsonConfigReader.Instance.ReadBoardsInfos(true, shipped);
            JsonConfigReader.Instance.ReadConfigTemplates(true, shipped, System.IO.Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            var holder = new NewParamsHolder(new PlainHelper());
            holder.setAvailableTemplates(JsonConfigReader.Instance.getConfigTemplates("oldv4"));
            string block = holder.addBlock("LevelSensor");
            // As NewTemplatedParams.getValue(name, returnDefault) and TemplatedParams.getValue ask.
            Assert.Null(holder.getValue(block + ".gain", ParamReturnType.rawValue));
            Assert.Null(holder.getValue(block + ".gain", ParamReturnType.value));
            Assert.Null(holder.getValue(block + ".gain", ParamReturnType.VALUE));
            Assert.Equal(50d, holder.getValue(block + ".gain", ParamReturnType.default_));
            Assert.Equal(50d, holder.getValue(block + ".gain", ParamReturnType.VALUEORDEFAULT));
        }
    }
}
