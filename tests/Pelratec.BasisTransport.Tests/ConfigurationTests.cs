/*
 * Checks how the registry-backed settings are loaded, saved and parsed. Each test first removes
 * the whole settings tree under the current user and then calls Load, so it starts from the
 * defaults. Values set in memory reach the registry only through Save. Load replaces them with
 * what is stored, so changes that weren't saved are lost. All tests share the static Configuration
 * state.
 */
using Microsoft.Win32;
using Xunit;

namespace Pelratec.BasisTransport.Tests
{
    /// <summary>
    /// Job 7 in Mono's registry; test.sh gives the test host a temporary HOME, where it lives.
    /// </summary>
    public class ConfigurationTests
    {
        public ConfigurationTests()
        {
            // Passing false keeps DeleteSubKeyTree from throwing when the tree doesn't exist yet.
            Registry.CurrentUser.DeleteSubKeyTree(Configuration.m_rootPath, false);
            Configuration.Load();
        }

        [Fact]
        public void DefaultsApplyWhileNothingIsStored()
        {
            Assert.Equal("COM1", Configuration.ComPort);
            Assert.Equal(57600, Configuration.MaxBaud);
            Assert.False(Configuration.PreservePins);
            Assert.True(Configuration.DetectRemovableMedia);
            Assert.Equal("", Configuration.SyncPath);
            Assert.Equal("NorthwindOfflineSeries.sdf", Configuration.SyncDatabaseFilename);
            Assert.Equal("_NorthwindTransportSync.dat", Configuration.SyncTagFilename);
        }

        [Fact]
        public void SavedValuesAreLoadedBackAndUnsavedOnesDropped()
        {
            Configuration.ComPort = "/dev/ttyS9";
            Configuration.PreservePins = true;
            Configuration.MaxBaud = 19200;
            Configuration.SyncPath = "/srv/sync";
            Configuration.Save();
            // The second Save overwrites the first: 38400 is the value read back, not 19200.
            Configuration.MaxBaud = 38400;
            Configuration.Save();

            Configuration.ComPort = "COM4";
            Configuration.DetectRemovableMedia = false;
            // COM4 and the cleared DetectRemovableMedia were never saved, so Load brings back the
            // stored port and the default true.
            Configuration.Load();

            Assert.Equal("/dev/ttyS9", Configuration.ComPort);
            Assert.True(Configuration.PreservePins);
            Assert.Equal(38400, Configuration.MaxBaud);
            Assert.Equal("/srv/sync", Configuration.SyncPath);
            Assert.True(Configuration.DetectRemovableMedia);
            // The port is stored as a string value in a subkey below the root path, not at the
            // root itself.
            Assert.Equal("/dev/ttyS9", Registry.CurrentUser.OpenSubKey(Configuration.m_rootPath + "\\SeldaZa").GetValue("ComPort"));
        }

        [Fact]
        public void ANumberBeyondADWordIsSavedAsTextWithTheItemsAfterIt()
        {
            // 123456789012 doesn't fit in 32 bits, so it is saved as text. The item set after it
            // must still be written.
            Configuration.MaxBaud = 123456789012;
            Configuration.SetString("After", "kept");
            Configuration.Save();
            Configuration.Load();

            Assert.Equal(123456789012, Configuration.MaxBaud);
            Assert.Equal("kept", Registry.CurrentUser.OpenSubKey(Configuration.m_rootPath).GetValue("After"));
        }

        [Fact]
        public void GettersReadTheirSpellings()
        {
            // "TRUE", "true", "Yes" and "1" read as true, while "FALSE", "no", "2" and "" read as
            // false. A stored number 3 reads as true. The lookup of "flag" finds the value saved
            // as "Flag", and a missing name gives false.
            foreach (string yes in new[] { "TRUE", "true", "Yes", "1" })
            {
                Configuration.SetString("Flag", yes);
                Assert.True(Configuration.GetBool("Flag"), yes);
            }
            foreach (string no in new[] { "FALSE", "no", "2", "" })
            {
                Configuration.SetString("Flag", no);
                Assert.False(Configuration.GetBool("Flag"), no);
            }
            Configuration.SetInt64("Flag", 3);
            Assert.True(Configuration.GetBool("flag"));
            Assert.False(Configuration.GetBool("Missing"));

            Configuration.SetString("Number", "abc");
            // Text that isn't a number reads as 0 rather than throwing.
            Assert.Equal(0, Configuration.GetInt64("Number"));
            Configuration.SetString("Number", "42");
            Assert.Equal(42, Configuration.GetInt64("Number"));
        }
    }
}
