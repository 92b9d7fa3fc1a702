/*
 * Tests Setting's save and load of set.ieyeset, and the licence reading in DorbeVan.License. Both
 * kinds of file sit in the folder of the assembly that defines Setting. These tests rewrite those
 * files there, so they share that folder's state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

using DorbeVan.License;
using Xunit;

namespace DorbeVan.Manager.Tests
{
    public class SettingTests
    {
        static string Beside(string file)
        {
            return Path.Combine(new FileInfo(typeof(Setting).Assembly.Location).DirectoryName, file);
        }

        [Fact]
        public void SaveThenLoadKeepsValuesAndStoresThePasswordEncrypted()
        {
            // Any zone other than the local one is picked, so a load that fell back to the local
            // zone would fail the last assert.
            TimeZoneInfo zone = TimeZoneInfo.GetSystemTimeZones().First(z => z.Id != TimeZoneInfo.Local.Id);
            var setting = new Setting { RecordCodec = 2, RecordVideoFPS = 12, RecordImageFormat = "png", OutputFolder = "/tmp/out", Lock = true, Password = "s3cret-word", TimeZone = zone };

            Assert.True(new Setting().Save(setting));
            // The password must not appear as plain text anywhere in the saved file, yet it loads
            // back intact below.
            Assert.DoesNotContain("s3cret-word", File.ReadAllText(Beside("set.ieyeset")));

            Setting loaded = new Setting().Load();
            Assert.Equal(2, loaded.RecordCodec);
            Assert.Equal(12, loaded.RecordVideoFPS);
            Assert.Equal("png", loaded.RecordImageFormat);
            Assert.Equal("/tmp/out", loaded.OutputFolder);
            Assert.True(loaded.Lock);
            Assert.Equal("s3cret-word", loaded.Password);
            Assert.Equal(zone.Id, loaded.TimeZone.Id);
        }

        [Fact]
        public void ASettingsFileOfAnotherVersionOrThatDoesNotParseLoadsAsDefaults()
        {
            var setting = new Setting { RecordCodec = 3 };
            Assert.True(new Setting().Save(setting));
            DataFile file = new DataFile().ReadObject(Beside("set.ieyeset"));
            // Raising the stored version by one makes Load treat the file as another version and
            // return defaults, compared here through RecordCodec.
            file.Version = setting.Version + 1;
            Assert.True(new DataFile().WriteObject(Beside("set.ieyeset"), file));

            Assert.Equal(new Setting().RecordCodec, new Setting().Load().RecordCodec);

            File.WriteAllText(Beside("set.ieyeset"), "not a settings file");
            Assert.Equal(new Setting().RecordCodec, new Setting().Load().RecordCodec);
            // Leaves a valid settings file in place after the garbled one.
            Assert.True(new Setting().Save(setting));
        }

        [Fact]
        public void NoLicenceVerifiesAndAGarbledLicenceReadsAsNull()
        {
            // With 11.lic deleted, no licence exists for product 11.
            File.Delete(Beside("11.lic"));
            Assert.False(LicenseManager.Verify(11));

            // The file itself is written, but its Data is not a licence, so ReadLicense gives null
            // and Verify fails.
            Assert.True(LicenseFile.Write(Beside("12.lic"), new LicenseFile { Version = 1, Software = 12, Data = "garbage" }));
            Assert.Null(LicenseManager.ReadLicense(12));
            Assert.False(LicenseManager.Verify(12));
        }
    }
}
