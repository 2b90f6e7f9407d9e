/*
 * Round-trips the dock and Argos settings through their static data objects and Load, and checks
 * that an unreadable settings file leaves the current settings in place. Both tests replace the
 * shared static data object before calling Load, so a passing Load shows the values came from
 * disk.
 */
using System.IO;
using System.Reflection;
using SOLLATRA.SeaTag.SeaLib.Docks;
using SOLLATRA.SeaTag.SeaLib.Tags;
using Xunit;

namespace SOLLATRA.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void DockAndArgosSettingsAreSavedAndReadBack()
        {
            DockConfig.data.DockCommPort = "COM5";
            DockConfig.data.ArgosTableLocked = true;
            DockConfig.Save();
            DockConfig.data = new DockConfigData();
            Assert.True(DockConfig.Load());
            Assert.Equal("COM5", DockConfig.data.DockCommPort);
            Assert.True(DockConfig.data.ArgosTableLocked);

            var radio = new Transmitter();
            ArgosConfig.data.Radios.Add(radio);
            radio.Hex_ID = "A1B2C3D";
            radio.TX_Days = 12;
            radio.Start = "2024-03-07 10:30:00";
            radio.Notes = "shelf";
            ArgosConfig.data = new ArgosConfigData();
            Assert.True(ArgosConfig.Load());
            Transmitter back = ArgosConfig.data.Radios.Find(t => t.Hex_ID == "A1B2C3D");
            Assert.NotNull(back);
            Assert.Equal(12, back.TX_Days);
            Assert.Equal("2024-03-07 10:30:00", back.Start);
            Assert.Equal("shelf", back.Notes);
        }

        [Fact]
        public void UnreadableDockSettingsKeepTheCurrentOnes()
        {
            // ConfigFileName is a non-public static property, read through reflection so the test
            // damages exactly the file that Load reads.
            string file = (string)typeof(DockConfig).GetProperty("ConfigFileName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            DockConfig.data = new DockConfigData { DockCommPort = "COM9" };
            // The malformed text makes Load return false, and the COM9 data set just before must
            // survive unchanged.
            File.WriteAllText(file, "<not settings");
            Assert.False(DockConfig.Load());
            Assert.Equal("COM9", DockConfig.data.DockCommPort);
            File.Delete(file);
        }
    }
}
