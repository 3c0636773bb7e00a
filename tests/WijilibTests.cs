using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using com.zalrenex;
using com.zalrenex.binary;
using com.zalrenex.comport;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.actions.impl;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// Part 008 (wijilib): languages, directory listings, YModem reception, device state and the
    /// JSON configuration reader.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class WijilibTests
    {
        [Fact]
        public void LanguageGivesSetDateCommandWithItsDate()
        {
            ILanguage language = new T0203();
            string command = language.getCommand(Commands.Set_RTC, new DateTime(2024, 3, 5, 14, 7, 9));
            Assert.Equal("setdate 05/03/2024 14:07:09", command);
        }

        [Fact]
        public void DirectoryListingIsReadFromItsFixedColumns()
        {
            string listing = "ls /DATA\r\n"
                + " 2024/03/05 14:07:09      512 m_0001.bin\r\n"
                + " 2023/12/31 23:59:58        0 ARCHIVE/\r\n"
                + "# ";
            var dir = new DirStruct("/DATA/", listing, false, new BaseLanguage.DirectoryInterpreter(null));

            List<FileStruct> files = dir.getFiles();
            Assert.Equal(2, files.Count);
            Assert.Equal("m_0001.bin", files[0].getName());
            Assert.Equal(512, files[0].getSize());
            Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9), files[0].getDate());
            Assert.Equal("ARCHIVE/", files[1].getName());
            Assert.Equal(0, files[1].getSize());
            Assert.True(dir.Exists("m_0001.bin"));
        }

        [Fact]
        public void YModemReceivesAFileFromTheStream()
        {
            byte[] content = Encoding.ASCII.GetBytes("level;12.5\r\nlevel;12.7\r\n");
            var com = new ScriptedCom(YModemSender.Batch("m_0001.bin", content, false));
            var ymodem = new YModemProtocol(com) { MaxTimeOut = 50, MaxErrors = 3 };
            // As BaseFileAction.ReceiveFile does, the caller names the container it receives into.
            var files = new List<FileContainer> { new FileContainer("m_0001.bin", null) };

            codesRetour result = ymodem.YmodemRx(files);

            Assert.Equal(codesRetour.Z_OK, result);
            Assert.Equal("m_0001.bin", ymodem.CurrentFile);
            Assert.Equal(content, ((MemoryStream)files[0].Stream).ToArray());
        }

        [Fact]
        public void YModemRejectsADataBlockWithABadCrc()
        {
            byte[] content = Encoding.ASCII.GetBytes("level;12.5\r\n");
            var com = new ScriptedCom(YModemSender.Batch("m_0002.bin", content, true));
            var ymodem = new YModemProtocol(com) { MaxTimeOut = 50, MaxErrors = 3 };
            var files = new List<FileContainer>();

            codesRetour result = ymodem.YmodemRx(files);

            Assert.NotEqual(codesRetour.Z_OK, result);
            Assert.True(files.Count == 0 || files[0].Stream == null || files[0].Stream.Length == 0);
            // The receiver answered the bad block with NAK.
            Assert.Contains((byte)0x15, com.Written);
        }

        [Fact]
        public void DeviceStateIsReadFromTheVersionReplyAndPicksItsLanguage()
        {
            string reply = "GET VERSION INFO\r\n"
                + "SERIAL NUMBER: IJT0203A12345678\r\n"
                + "FIRMWARE TYPE: 0129/02 01\r\n"
                + "FIRMWARE VERSION: 21.03, built 2023 01 15\r\n"
                + "# ";
            var state = new DeviceState();

            int lines = state.interpretDatas("GET VERSION INFO", reply);

            Assert.True(lines >= 3);
            Assert.Equal("IJT0203A12345678", state.SerialNumber);
            Assert.Equal("IJT0203", state.DeviceType);
            Assert.Equal(21.03m, state.FirmwareRevision);
            Assert.Equal(129, state.FirmwareTypePCBNum);
            Assert.IsType<T0203_21>(state.Language);
        }

        [Fact]
        public void JsonConfigReaderReadsBoardTypesAndATemplate()
        {
            inTemporaryFolder(root =>
            {
                writeBoardTypes(root, "{ \"boards\": { \"IJB01\": { \"firmware\": \"129\", \"periphs\": [ { \"name\": \"modem\", \"id\": 3 }, { \"name\": \"sht\", \"id\": 5 } ] } },\n"
                    + "  \"inputs\": { } }");
                string templates = Path.Combine(root, "Templates");
                string logger = writeTemplate(Path.Combine(templates, "Logger"), "{ }");
                string user = Path.Combine(root, "User");
                Directory.CreateDirectory(user);

                JsonConfigReader reader = JsonConfigReader.Instance;
                reader.ReadBoardsInfos(true, root);
                IBoardInfos board = reader.getBoardInfo("IJB01");
                Assert.NotNull(board);
                Assert.Equal(new[] { "modem", "sht" }, board.getPeripherals().Select(p => p.name()).ToArray());

                reader.ReadConfigTemplates(true, templates, user);
                List<IBlockInfo> blocks = reader.getConfigTemplates((string)null);
                Assert.Contains(blocks, b => b.getDirectory() == logger);
            });
        }

        /// <summary>
        /// Runs body on a new temporary folder, then deletes it; the reader takes the test
        /// folder's boards and templates again.
        /// </summary>
        private static void inTemporaryFolder(Action<string> body)
        {
            TestHost.UseTestFolder();
            string root = Path.Combine(Path.GetTempPath(), "avelour-wijilib-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            try
            {
                body(root);
            }
            finally
            {
                Directory.Delete(root, true);
                JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
                JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            }
        }

        /// <summary>
        /// BoardTypes.json and the translation file the reader loads beside it.
        /// </summary>
        private static void writeBoardTypes(string root, string json)
        {
            File.WriteAllText(Path.Combine(root, "BoardTypes.json"), json);
            File.WriteAllText(Path.Combine(root, "localboardinfostranslations-.ini"), "");
        }

        /// <summary>
        /// A template folder as the reader takes it: its TemplateInfos.json, its translations and
        /// its Templates folder.
        /// </summary>
        private static string writeTemplate(string folder, string infos)
        {
            Directory.CreateDirectory(Path.Combine(folder, "Templates"));
            File.WriteAllText(Path.Combine(folder, "TemplateInfos.json"), infos);
            File.WriteAllText(Path.Combine(folder, "localinfostranslations-.ini"), "");
            return folder;
        }

        /// <summary>
        /// A logger template holding one file (its name and text), read as the program reads the
        /// templates.
        /// </summary>
        private static IBlockInfo readLoggerTemplate(string root, string fileName, string text)
        {
            string logger = writeTemplate(Path.Combine(root, "Templates", "Logger"), "{ }");
            Directory.CreateDirectory(Path.Combine(root, "User"));
            File.WriteAllText(Path.Combine(logger, "Templates", fileName), text);
            JsonConfigReader reader = JsonConfigReader.Instance;
            reader.ReadConfigTemplates(true, Path.Combine(root, "Templates"), Path.Combine(root, "User"));
            return reader.getConfigTemplates((string)null).Single(b => b.getDirectory() == logger);
        }

        /// <summary>
        /// A line that gives the bytes of a script to the reader and keeps what is written.
        /// </summary>
        private class ScriptedCom : ICom
        {
            private readonly Queue<byte> _toRead;
            public readonly List<byte> Written = new List<byte>();

            public ScriptedCom(IEnumerable<byte> script)
            {
                _toRead = new Queue<byte>(script);
            }

            public bool IsConnected => true;
            public bool Connect() => true;
            public bool Disconnect() => true;
            public int DataAvailable() => _toRead.Count;

            public int ReadByte(int timeout)
            {
                if (_toRead.Count > 0)
                    return _toRead.Dequeue();
                System.Threading.Thread.Sleep(Math.Min(timeout, 20));
                return -1;
            }

            public int Read(int timeout, byte[] buffer, int offset, int length)
            {
                int n = 0;
                while (n < length && _toRead.Count > 0)
                    buffer[offset + n++] = _toRead.Dequeue();
                if (n == 0)
                    System.Threading.Thread.Sleep(Math.Min(timeout, 20));
                return n;
            }

            public byte[] Read(int timeout)
            {
                var buffer = new byte[_toRead.Count];
                Read(timeout, buffer, 0, buffer.Length);
                return buffer;
            }

            public bool Write(byte[] datas) => Write(datas, 0, datas.Length);

            public bool Write(byte[] datas, int begin, int length)
            {
                for (int i = begin; i < begin + length; i++)
                    Written.Add(datas[i]);
                return true;
            }

            public bool WriteByte(byte data)
            {
                Written.Add(data);
                return true;
            }
        }

        /// <summary>
        /// The bytes a YModem batch sender gives for one file: header block 0, 128-byte data
        /// blocks, EOT, and the empty block 0 that ends the batch (CRC-16/XMODEM).
        /// </summary>
        private static class YModemSender
        {
            public static List<byte> Batch(string name, byte[] content, bool badDataCrc)
            {
                var bytes = new List<byte>();
                var header = new byte[128];
                byte[] info = Encoding.ASCII.GetBytes(name + "\0" + content.Length + "\0");
                Array.Copy(info, header, info.Length);
                bytes.AddRange(Block(0, header, false));

                var data = new byte[128];
                for (int i = 0; i < data.Length; i++)
                    data[i] = 0x1A;
                Array.Copy(content, data, content.Length);
                // A receiver gives up after its errors: the bad block is offered again and again.
                int copies = badDataCrc ? 6 : 1;
                for (int i = 0; i < copies; i++)
                    bytes.AddRange(Block(1, data, badDataCrc));

                if (!badDataCrc)
                {
                    bytes.Add(0x04);
                    bytes.AddRange(Block(0, new byte[128], false));
                }
                return bytes;
            }

            private static IEnumerable<byte> Block(byte number, byte[] data, bool badCrc)
            {
                ushort crc = Crc16(data);
                if (badCrc)
                    crc ^= 0x5555;
                var block = new List<byte> { 0x01, number, (byte)~number };
                block.AddRange(data);
                block.Add((byte)(crc >> 8));
                block.Add((byte)crc);
                return block;
            }

            private static ushort Crc16(byte[] data)
            {
                int crc = 0;
                foreach (byte b in data)
                {
                    crc ^= b << 8;
                    for (int i = 0; i < 8; i++)
                        crc = (crc & 0x8000) != 0 ? (crc << 1) ^ 0x1021 : crc << 1;
                }
                return (ushort)crc;
            }
        }

        [Fact]
        public void AGeneralDisconnectNoticeOfTheLinkIsRecognised()
        {
            // The link-wide notice has no sensor name: an empty name, which the action's waiting
            // box compares with its own link.
            Assert.Equal(string.Empty, BaseUnsollicitedSensorDisconnectEvent.isDisconnect("\uFF37\uFF29\uFF2A\uFF29\uFF1A\u5207\u65AD"));
            Assert.Null(BaseUnsollicitedSensorDisconnectEvent.isDisconnect("\uFF37\uFF29\uFF2A\uFF29 OK"));
        }

        [Fact]
        public void AWildcardReadOfTwoFilesWithoutSizesAndItsCrcReplySplitIntoBothFiles()
        {
            // As getOneFileWithRead splits a "cat *.txt" reply and reads the "crc *.txt" reply
            // whose last line has no line break.
            var files = GetFileAction.FileInfo.getFilesInfos("%%%   a.txt\r\nhello\r\nEND\r\n%%%   b.txt\r\nworld\r\nEND\r\n");
            Assert.Equal(new[] { "a.txt", "b.txt" }, files.Select(f => f.filename));
            Assert.Equal(new[] { "hello\r\n", "world\r\n" }, files.Select(f => f.content));
            Assert.True(GetFileAction.FileInfo.setCrcs(files, "crc *.txt\na.txt\n CRC01:7E1D0F\nb.txt\n CRC01:7E2C3A"));
        }

        /// <summary>
        /// A text template "list(name:text,...)" (TemplateFileTextHelper) defines one
        /// field per entry by its bare name, reads a file of its lines and writes them back.
        /// </summary>
        [Fact]
        public void AListTemplateReadsAndWritesItsLines()
        {
            AdvancedFormatter list = AdvancedFormatter.getFormatter("list(a#bool:Alpha,b:Beta,c:Gamma)", AdvancedFormatter.TYPE_NORMAL);
            var fields = new Dictionary<string, IFieldInfo>();
            list.updateConfigInfos(fields, true, null);
            Assert.Contains("a", fields.Keys);
            var dic = new SimpleDicImpl();
            Assert.True(list.UnFormat(dic, "Alpha\nGamma"));
            Assert.Equal(new object[] { true, false, true }, new[] { dic.get("a"), dic.get("b"), dic.get("c") });
            Assert.Equal("Alpha\nGamma", list.Format(dic));
        }

        /// <summary>
        /// A template file with fixed text content and an encoding (TemplateInfos.json
        /// "files": "nxx", "ixb") writes that text in its encoding, accents included.
        /// </summary>
        [Fact]
        public void FixedTemplateContentIsWrittenInTheFilesEncoding()
        {
            inTemporaryFolder(root =>
            {
                writeTemplate(Path.Combine(root, "Notes"),
                    "{ \"ath\": \"Notes\", \"aio\": \"process\", \"files\": { \"/notes.txt\": { \"nxx\": \"txt:Relevé\", \"ixb\": \"utf-8\" } } }");
                JsonConfigReader.Instance.ReadConfigTemplates(true, root, Path.Combine(root, "User"));
                var block = (BlockInfo)JsonConfigReader.Instance.getConfigTemplates((string)null).Single(b => b.name() == "Notes");
                Assert.Equal("Relevé", Encoding.UTF8.GetString(block.getFilesInfos()["/notes.txt"].getContent(null)));
            });
        }

        /// <summary>
        /// BoardTypes.json with its inputs before its boards, a peripheral named in capitals
        /// and an input linked to another by "data": the boards are read and each peripheral gets
        /// its input definition, whose merged view with its links keeps its own default file.
        /// </summary>
        [Fact]
        public void BoardTypesLinksPeripheralsToTheirInputsInAnyOrder()
        {
            inTemporaryFolder(root =>
            {
                writeBoardTypes(root, "{ \"inputs\": { \"level\": { \"period\": 1, \"data\": [ \"temp\" ], \"conf_default\": \"/level.sh\" }, \"temp\": { \"period\": 2 } },\n"
                    + "  \"boards\": { \"0011/01\": { \"periphs\": [ \"Level\" ] } } }");
                JsonConfigReader.Instance.ReadBoardsInfos(true, root);
                IInOutInfos io = JsonConfigReader.Instance.getBoardInfo("0011/01").getPeripherals()[0].getInOutInfos();
                Assert.Equal(new[] { 1 }, io.getDataIds());
                Assert.Equal(new[] { 2 }, io.getLinks().Select(l => l.getDataIds()[0]).ToArray());
                // the merged view keeps the input's own default configuration file
                Assert.Equal("/level.sh", io.getWithChildrenInfos().getDefaultConfigFile());
            });
        }

        /// <summary>
        /// A variant folder without templates gives an empty list, and the reload of the
        /// changed templates (showValues' reload button) leaves a shipped template that a user
        /// template replaces replaced.
        /// </summary>
        [Fact]
        public void TemplateReloadKeepsUserReplacementsAndEmptyVariants()
        {
            TestHost.UseTestFolder();
            string shipped = Path.Combine(TestHost.Folder, "HardwareConfig"), user = Path.Combine(TestHost.Folder, "UserHardwareConfig");
            string variant = Path.Combine(shipped, "EmptyVariant"), replacing = Path.Combine(user, "Threshold");
            Directory.CreateDirectory(variant);
            File.WriteAllText(Path.Combine(variant, "TemplateVariant.json"), "{ }");
            Directory.CreateDirectory(Path.Combine(replacing, "Templates"));
            foreach (string file in new[] { "TemplateInfos.json", "localinfostranslations-.ini" })
                File.Copy(Path.Combine(shipped, "Threshold", file), Path.Combine(replacing, file));
            try
            {
                JsonConfigReader.Instance.ReadConfigTemplates(true, shipped, user);
                Assert.Empty(JsonConfigReader.Instance.getConfigTemplates("EmptyVariant"));
                JsonConfigReader.Instance.UpdateChangedConfigs();
                Assert.Equal(new[] { replacing }, JsonConfigReader.Instance.getConfigTemplates((string)null)
                    .Where(b => b.name() == "Threshold").Select(b => b.getDirectory()).ToArray());
            }
            finally
            {
                Directory.Delete(variant, true);
                Directory.Delete(replacing, true);
                JsonConfigReader.Instance.ReadConfigTemplates(true, shipped, user);
            }
        }

        /// <summary>
        /// An entry of an application list saved from a page (the DB message) on a first
        /// start, without a user folder: it is stored with its id, and its value is found by id and
        /// its id by value.
        /// </summary>
        [Fact]
        public void ACustomAppDbEntryIsStoredAndFoundByItsIdAndValue()
        {
            TestHost.UseTestFolder();
            string user = JsonConfigReader.Instance.UserTemplatesPath, kept = user + ".kept";
            if (Directory.Exists(user))
                Directory.Move(user, kept);
            try
            {
                var entry = new Newtonsoft.Json.Linq.JObject { ["label"] = "Home mail", ["value"] = "home@example.com" };
                string id = (string)JsonConfigReader.setCustomAppDbValue("testApps", entry)["id"];
                Assert.Equal("home@example.com", JsonConfigReader.findAppValue("testApps", id));
                Assert.Equal(id, JsonConfigReader.findAppIdNameByValue("testApps", "home@example.com").Key);
            }
            finally
            {
                if (Directory.Exists(user))
                    Directory.Delete(user, true);
                if (Directory.Exists(kept))
                    Directory.Move(kept, user);
            }
        }

        /// <summary>
        /// A shell template writing its field with an integer format, given a decimal value: the
        /// file cannot be written, and its content is not handed on as empty.
        /// </summary>
        [Fact]
        public void AFileTemplateThatCannotBeWrittenFailsInsteadOfGivingAnEmptyFile()
        {
            inTemporaryFolder(root =>
            {
                IBlockFileInfo file = readLoggerTemplate(root, "level.sh.ext", "level={level:D}\n").getFiles().Single();
                SimpleDicImpl dic = new SimpleDicImpl();
                dic["level"] = 12;
                Assert.Equal("level=12\r\n", Encoding.ASCII.GetString(file.getFileContent(dic, null, null)));
                dic["level"] = 12.5;
                Assert.Throws<FormatException>(() => file.getFileContent(dic, null, null));
            });
        }

        /// <summary>
        /// An ini template naming its section with an integer format, given a decimal value: the
        /// file cannot be written, and its content is not handed on as empty.
        /// </summary>
        [Fact]
        public void AnIniTemplateThatCannotBeWrittenFailsInsteadOfGivingAnEmptyFile()
        {
            inTemporaryFolder(root =>
            {
                IBlockFileInfo file = readLoggerTemplate(root, "alarm.ini.ext", "[alarm{n:D}]\nlevel=5\n").getFiles().Single();
                SimpleDicImpl dic = new SimpleDicImpl();
                dic["n"] = 2;
                Assert.Contains("[alarm2]", Encoding.ASCII.GetString(file.getFileContent(dic, null, null)));
                dic["n"] = 2.5;
                Assert.Throws<FormatException>(() => file.getFileContent(dic, null, null));
            });
        }

        /// <summary>
        /// A repeated (.multi) shell template whose lines all carry a condition, read as the
        /// program reads a device's files: the file's one repetition is matched and the match ends
        /// (a later pass that takes no line stops it), it does not pass again forever.
        /// </summary>
        [Fact]
        public void AMultiShellTemplateWithConditionalLinesEndsItsMatch()
        {
            inTemporaryFolder(root =>
            {
                IBlockInfo block = readLoggerTemplate(root, "alarm.sh.multi", "<<<on\nlevel={level}\n<<<\n");
                ConfigFile[] files = { ConfigFile.getConfigFile("/alarm.sh", Encoding.ASCII.GetBytes("level=12\n")) };
                SimpleDicImpl dic = new SimpleDicImpl();
                var match = System.Threading.Tasks.Task.Run(() => block.Match(files, dic, true, null));
                Assert.True(match.Wait(20000), "the match of the repeated template never ends");
                Assert.NotNull(match.Result);
            });
        }
    }
}
