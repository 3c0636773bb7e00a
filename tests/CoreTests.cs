using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using com.zalrenex;
using com.zalrenex.Encryption;
using com.zalrenex.resource;
using Xunit;

namespace Avelour.Tests
{
    public enum TestUnitChoice { Metre, Foot }

    public class TestSubSettings
    {
        public string Host { get; set; }
        public int Port { get; set; }
    }

    public class TestSettings
    {
        public string Name { get; set; } = "TestSettings";
        public string Title { get; set; } = "default";
        public double Ratio { get; set; }
        public DateTime LastRun { get; set; }
        public TestUnitChoice Unit { get; set; }
        public bool Enabled;
        public List<string> Recent { get; set; } = new List<string>();
        public Dictionary<string, int> Counters { get; set; } = new Dictionary<string, int>();
        public TestSubSettings Server { get; set; } = new TestSubSettings();
    }

    /// <summary>
    /// Core jobs of part 004: settings files, translations, encryption of device files.
    /// </summary>
    public class CoreTests : IDisposable
    {
        private readonly string _dir;

        public CoreTests()
        {
            TestHost.UseTestFolder();
            _dir = Path.Combine(Path.GetTempPath(), "avelour-core-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch { }
        }

        [Fact]
        public void SettingsAreSavedAndLoadedBack()
        {
            SettingsLoaderSaver.setBasePath(_dir);
            TestSettings s = new TestSettings();
            s.Title = "Station 4";
            s.Ratio = 0.1 + 0.2;
            s.LastRun = new DateTime(2024, 3, 5, 14, 30, 15, 250, DateTimeKind.Utc);
            s.Unit = TestUnitChoice.Foot;
            s.Enabled = true;
            s.Recent.Add("a.zip");
            s.Recent.Add("b.iaz");
            s.Counters["runs"] = 7;
            s.Server.Host = "127.0.0.1";
            s.Server.Port = 2121;

            Assert.True(SettingsLoaderSaver.Save(s));
            Assert.True(File.Exists(SettingsLoaderSaver.GetFileName("TestSettings")));

            TestSettings back = SettingsLoaderSaver.Load<TestSettings>();
            Assert.NotNull(back);
            Assert.Equal("Station 4", back.Title);
            Assert.Equal(s.Ratio, back.Ratio);
            Assert.Equal(s.LastRun, back.LastRun);
            Assert.Equal(TestUnitChoice.Foot, back.Unit);
            Assert.True(back.Enabled);
            Assert.Equal(new[] { "a.zip", "b.iaz" }, back.Recent.ToArray());
            Assert.Equal(7, back.Counters["runs"]);
            Assert.Equal("127.0.0.1", back.Server.Host);
            Assert.Equal(2121, back.Server.Port);
        }

        [Fact]
        public void ForcedSettingsOverrideSavedOnesOnLoad()
        {
            SettingsLoaderSaver.setBasePath(_dir);
            TestSettings s = new TestSettings { Title = "saved" };
            s.Server.Port = 21;
            Assert.True(SettingsLoaderSaver.Save(s));

            TestSettings forced = new TestSettings { Title = "forced" };
            forced.Server.Port = 990;
            Assert.True(SettingsLoaderSaver.SaveToFile(forced, SettingsLoaderSaver.GetForceFileName("TestSettings")));

            TestSettings back = SettingsLoaderSaver.Load<TestSettings>();
            Assert.Equal("forced", back.Title);
            Assert.Equal(990, back.Server.Port);
            // the force file is kept: it applies on every load
            Assert.True(File.Exists(SettingsLoaderSaver.GetForceFileName("TestSettings")));
        }

        [Fact]
        public void TranslationIsFoundAndMissingOneReported()
        {
            File.WriteAllText(Path.Combine(_dir, "test-.ini"), "[texts]\r\nBase_Ok=OK\r\nBase_Title=Logger\r\n", Encoding.UTF8);
            File.WriteAllText(Path.Combine(_dir, "test-fr.ini"), "[texts]\r\nBase_Ok=D'accord\r\n", Encoding.UTF8);

            TranslationManager tm = new TranslationManager();
            tm.ResourceManagers.Clear();
            Assert.True(tm.AddResourceManager(SimpleResourceManager.get("test", _dir, true)));
            tm.Culture = new CultureInfo("fr-FR");

            // the culture's file first, then the neutral file
            Assert.Equal("D'accord", tm.t("Base_Ok"));
            Assert.Equal("Logger", tm.t("Base_Title"));

            // a missing key gives null, or the value given for that case
            Assert.Null(tm.t("Base_DoesNotExist"));
            Assert.Equal("fallback", tm.getTranslation("Base_DoesNotExist", "fallback"));
            Assert.Null(tm.tf("Base_DoesNotExist", 1));
        }

        private const string DeviceId = "IJ01234-56789012";

        [Fact]
        public void EncryptedContentRoundTripsWithDeviceKey()
        {
            byte[] content = Encoding.UTF8.GetBytes("[modem]\r\npassword=abc\r\n");
            byte[] key = Crypto.CreateKey(DeviceId);

            byte[] encrypted = Crypto.Encrypt(content, key, 23m, null);
            Assert.True(Crypto.ContainsEncryptionSignature(encrypted));
            Assert.NotEqual(content, encrypted);

            Assert.Equal(content, Crypto.Decrypt(encrypted, key));
            Assert.Null(Crypto.Decrypt(encrypted, Crypto.CreateKey("IJ01234-56789013")));
            Assert.False(Crypto.ContentHasPasswordEncryption(encrypted, DeviceId));
        }

        [Fact]
        public void ContentOfANewerEncryptionVersionIsNotDecrypted()
        {
            // a file written by a later firmware: its signature names an encryption this program lacks
            byte[] encrypted = Crypto.Encrypt(Encoding.UTF8.GetBytes("secret settings"), Crypto.CreateKey(DeviceId), 23m, null);
            encrypted[Crypto.BaseEncryptionSignature.Length] = (byte)'1';

            Assert.Null(Crypto.Decrypt(encrypted, DeviceId, Path.Combine(_dir, "cfg.zip")));
        }

        [Fact]
        public void PasswordEncryptedContentRoundTripsThroughDevicePassword()
        {
            byte[] content = Encoding.UTF8.GetBytes("secret settings");
            string salt = Crypto.GetCryptoImplByFirmwareRevision(23m).GetSalt();
            byte[] encrypted = Crypto.Encrypt(content, Crypto.CreateKey(DeviceId, salt, "Pa55word"), 23m, null);

            Assert.True(Crypto.ContentHasPasswordEncryption(encrypted, DeviceId));
            Assert.Null(Crypto.Decrypt(encrypted, Crypto.CreateKey(DeviceId, salt, "other")));

            DevicePasswordManager.SetPassword(DeviceId, "Pa55word", false);
            try
            {
                Assert.Equal(content, Crypto.Decrypt(encrypted, DeviceId, Path.Combine(_dir, "cfg.zip")));
            }
            finally
            {
                DevicePasswordManager.RemovePassword(DeviceId);
                DevicePasswordManager.RemovePassword(Crypto.GetPasswordManagerKey(DeviceId, Path.Combine(_dir, "cfg.zip")));
            }
        }
    }
}
