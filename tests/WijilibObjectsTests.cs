using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.zalrenex.parser;
using com.zalrenex.wijilib.bin;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.comport;
using FTD2XX_NET;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// Parts 010 and 002: the params holder over a template, COM ports (FTDICom through the
    /// FTD2XX stand-in). The FTDI setting is process-wide: with the logger tests, one at a time.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class WijilibObjectsTests
    {
        public WijilibObjectsTests()
        {
            TestHost.UseTestFolder();
        }

        /// <summary>
        /// A device end on a loopback socket: connections closed without a byte are the driver's
        /// probes; on a real connection each line received is answered with "OK " and the line.
        /// </summary>
        private static void runDevice(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        StringBuilder line = new StringBuilder();
                        int b;
                        while ((b = stream.ReadByte()) >= 0)
                        {
                            if (b == '\r')
                            {
                                byte[] answer = Encoding.ASCII.GetBytes("OK " + line + "\r\n");
                                stream.Write(answer, 0, answer.Length);
                                line.Clear();
                            }
                            else
                            {
                                line.Append((char)b);
                            }
                        }
                    }
                }
            }
            catch (SocketException)
            {
                // listener stopped
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        [Fact]
        public void FtdiComFindsDeviceAndExchangesLine()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            string oldSetting = Environment.GetEnvironmentVariable(FTDI.PortsSetting);
            Environment.SetEnvironmentVariable(FTDI.PortsSetting, "FTTEST01=" + port);
            Thread device = new Thread(() => runDevice(listener));
            device.IsBackground = true;
            device.Start();
            FTDICom com = null;
            try
            {
                string[] serials = FTDICom.getDeviceSerials();
                Assert.Equal(new string[] { "FTDI FTTEST01" }, serials);

                com = new FTDICom(serials[0]);
                Assert.True(com.Connect());
                Assert.True(com.IsConnected);
                Assert.True(com.Write(Encoding.ASCII.GetBytes("sn\r")));

                StringBuilder answer = new StringBuilder();
                int b;
                while ((b = com.ReadByte(1000)) >= 0 && b != '\n')
                {
                    answer.Append((char)b);
                }
                Assert.Equal("OK sn\r", answer.ToString());

                Assert.True(com.Disconnect());
                Assert.False(com.IsConnected);
            }
            finally
            {
                if (com != null)
                {
                    com.Dispose();
                }
                Environment.SetEnvironmentVariable(FTDI.PortsSetting, oldSetting);
                listener.Stop();
            }
        }

        /// <summary>
        /// A params holder needs no board reader nor context operation for a plain template.
        /// </summary>
        private class PlainHelper : IParamsHolderHelper
        {
            public ValueElement DoContextOperation(ContextOperatorInfo operatorInfo, MathElement[] op, IContext context, IBlockInfo template) => null;
            public IBoardInfosReader getBoardsInfoReader() => null;
            public string getTemplatesVariant() => null;
            public string getTemplateEdit() => null;
        }

        /// <summary>
        /// A template of the logger family (keys as W names them) with a byte level (default 5, 0..255) and a mode out
        /// of a list.
        /// </summary>
        private static NewParamsHolder holderWithLogger(out string block)
        {
            return holderWithFields(" \"level\": { \"" + W.V.ndt + "\": \"u8\", \"defaultvalue\": \"5\" },"
                + " \"mode\": { \"" + W.V.ndt + "\": \"string\", \"enumeration\": [ \"slow\", \"fast\" ] }", out block);
        }

        /// <summary>
        /// A template of the logger family whose fields are the given JSON members.
        /// </summary>
        private static NewParamsHolder holderWithFields(string fields, out string block)
        {
            string json = "{ \"" + W.V.ath + "\": \"Logger\", \"" + W.V.aio + "\": \"logger\", \"" + W.V.fst + "\": { " + fields + " } }";
            com.zalrenex.wijilib.config.BlockInfo template = new JsonTemplateParser().parseString(json, null, "Logger.json");
            Assert.NotNull(template);
            // As JsonConfigReader does once a template is read: the field types set their rules.
            template.updateFieldsInfos();
            var holder = new NewParamsHolder(new PlainHelper());
            holder.setAvailableTemplates(new List<IBlockInfo> { template });
            block = holder.addBlock("Logger");
            Assert.NotNull(block);
            return holder;
        }

        [Fact]
        public void ParamsHolderGivesChangesAndCommitsAValue()
        {
            string block;
            NewParamsHolder holder = holderWithLogger(out block);
            Assert.Equal(5d, holder.getValue(block + ".level", ParamReturnType.ALL));

            holder.beginTRansaction(TransactionOrigin.UI);
            Assert.True(holder.setValue(block + ".level", 42d, true, false));
            ITransaction transaction = holder.commitTransaction();

            Assert.NotEmpty(transaction.changedValues());
            Assert.Equal(42d, holder.getValue(block + ".level", ParamReturnType.ALL));
        }

        [Fact]
        public void FieldRulesRejectABadValue()
        {
            string block;
            NewParamsHolder holder = holderWithLogger(out block);

            holder.beginTRansaction(TransactionOrigin.UI);
            holder.setValue(block + ".level", 300d, true, false);
            holder.setValue(block + ".mode", "medium", true, false);
            holder.commitTransaction();

            // Above the maximum of a u8 the value is brought back to 255; a text out of the list
            // gives way to the list's first entry.
            Assert.Equal(255d, holder.getValue(block + ".level", ParamReturnType.ALL));
            Assert.Equal("slow", holder.getValue(block + ".mode", ParamReturnType.ALL));
        }

        [Fact]
        public void BackChangesOfTwoDevicesBothCommitLater()
        {
            string block;
            NewParamsHolder first = holderWithLogger(out block), second = holderWithLogger(out block);
            var firstDone = new ManualResetEvent(false);
            var secondDone = new ManualResetEvent(false);
            first.beginTRansaction(TransactionOrigin.BACK);
            ((CommitLaterTransaction)first.getTransaction()).TimeElapsed += (s, e) => firstDone.Set();
            second.beginTRansaction(TransactionOrigin.BACK);
            ((CommitLaterTransaction)second.getTransaction()).TimeElapsed += (s, e) => secondDone.Set();

            // The second device goes on changing until the first one's quiet time ends, then
            // stops: its own quiet time must end too.
            for (int i = 0; i < 200 && !firstDone.WaitOne(50); i++)
                second.beginTRansaction(TransactionOrigin.BACK);
            Assert.True(firstDone.WaitOne(0));
            Assert.True(secondDone.WaitOne(10000));
        }

        [Fact]
        public void DataIdsOfOneTypeGetChannelsNoOtherTakes()
        {
            // a takes channels 0..2 and c channel 5: b (no channel) goes to 3; d (two channels)
            // finds 4 alone free before c, so it goes to 6, 7.
            string block;
            NewParamsHolder holder = holderWithFields(
                " \"a\": { \"" + W.V.ndt + "\": \"ch\", \"dataId\": \"a\", \"" + W.V.pbr + "\": { \"dataIdDt\": 5, \"dataIdCh\": 0, \"dataIdChSize\": 3 } },"
                + " \"b\": { \"" + W.V.ndt + "\": \"ch\", \"dataId\": \"b\", \"" + W.V.pbr + "\": { \"dataIdDt\": 5 } },"
                + " \"c\": { \"" + W.V.ndt + "\": \"ch\", \"dataId\": \"c\", \"" + W.V.pbr + "\": { \"dataIdDt\": 5, \"dataIdCh\": 5 } },"
                + " \"d\": { \"" + W.V.ndt + "\": \"ch\", \"dataId\": \"d\", \"" + W.V.pbr + "\": { \"dataIdDt\": 5, \"dataIdChSize\": 2 } }",
                out block);
            DataIdController ids = holder.getDataIds();
            Assert.Equal(3, ids.outChannel(block + ".b"));
            Assert.Equal(6, ids.outChannel(block + ".d"));
        }

        [Fact]
        public void AListMixingAnExpressionAndPlainItemsKeepsThemAll()
        {
            string block;
            NewParamsHolder holder = holderWithFields(
                " \"mode\": { \"" + W.V.ndt + "\": \"string\", \"enumeration\": [ \"='slow'\", \"fast\" ] }", out block);

            holder.beginTRansaction(TransactionOrigin.UI);
            holder.setValue(block + ".mode", "fast", true, false);
            holder.commitTransaction();

            Assert.Equal("fast", holder.getValue(block + ".mode", ParamReturnType.ALL));
        }

        [Fact]
        public void PrefixedNameReadsTheField()
        {
            string block;
            NewParamsHolder holder = holderWithLogger(out block);

            // A text placeholder may name a field with a return-type prefix, e.g. "{~Logger1.level}".
            Assert.Equal(5d, holder.getValue("~" + block + ".level", ParamReturnType.ALL));
        }

        [Fact]
        public void ATableFieldSplitsItsColumnTitlesBesideALongerTag()
        {
            // As the device page opens a report table: its titles from the "column" tag, which a
            // "columnwidth" tag does not turn into a list of its own.
            string block;
            NewParamsHolder holder = holderWithFields(
                " \"times\": { \"" + W.V.ndt + "\": \"report\", \"" + W.V.pbr + "\": { \"column\": \"hour,minute\", \"columnwidth\": \"40\" } }", out block);
            IFieldInfoWithContext def = holder.getDefinition(block + ".times");

            Assert.Equal(new[] { "hour", "minute" }, def.getTags().getValueArrayOrByDelimiter("column", ",", def.getMathContext()));
        }

        [Fact]
        public void WildcardNamesFindTheFieldsTheyDescribe()
        {
            string block;
            NewParamsHolder holder = holderWithLogger(out block);

            // As the templates' "//count/" reads them: a pattern ending with the field's last
            // letters finds it; one differing after a '?', or whose letter after a '*' does not
            // follow in the name, finds nothing.
            Assert.Single(holder.getOptionNodes("*.*vel"));
            Assert.Empty(holder.getOptionNodes("*.l?x"));
            Assert.Empty(holder.getOptionNodes("*.m*m"));
        }
    }
}
