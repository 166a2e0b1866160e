/*
 * Device lists and settings go through the same DataContractSerializer round trip that the program
 * uses for its per-module XML files in the user app-data folder. The file names start with a
 * module address written with underscores.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using VallaVio;
using Xunit;

namespace EasySPP.Tests
{
    // Jobs of the program that need no WPF, through its own classes
    public class ProgramJobTests
    {
        /// <summary>
        /// FileMode.Create overwrites any file left by an earlier run. The read checks the root
        /// element name against T.
        /// </summary>
        static T WriteAndRead<T>(T value, string file)
        {
            // as RenbeliaUI.Close writes and RenbeliaUI.Select reads the per-module XML files
            string f = Helper.GetUserAppDataPath() + file;
            using (var fs = new FileStream(f, FileMode.Create))
                new DataContractSerializer(typeof(T)).WriteObject(fs, value);
            using (var fs = new FileStream(f, FileMode.Open))
            {
                XmlDictionaryReader r = XmlDictionaryReader.CreateTextReader(fs, new XmlDictionaryReaderQuotas());
                return (T)new DataContractSerializer(typeof(T)).ReadObject(r, true);
            }
        }

        [Fact]
        public void DevicesAndSettingsAreKeptPerModule()
        {
            // The Phone entry gets no link key, so after reading it back its key has to come back
            // invalid.
            var key = new LinkKey("00:11:22:33:44:55:66:77:88:99:AA:BB:CC:DD:EE:FF");
            var devices = new BindingList<Entry> { new Entry(Module.Sensor, "Sensor", key), new Entry(Module.Phone, "Phone") };
            devices[0].Channels = new List<byte> { 1 };
            var settings = new RenbeliaProperties { DeviceName = "Bench", ClassOfDevice = "00:1f:00", AllowIncoming = true };

            BindingList<Entry> read = WriteAndRead(devices, "00_1B_DC_0F_00_77_devices.xml");
            RenbeliaProperties readSettings = WriteAndRead(settings, "00_1B_DC_0F_00_77_properties.xml");

            Assert.Equal("00:1B:DC:00:00:01 Sensor", read[0].BdAddr + " " + read[0].Name);
            Assert.True(read[0].LinkKey.isValid);
            Assert.Equal(key.ToString(), read[0].LinkKey.ToString());
            // The channel list written as a List<byte> is compared element by element with a byte
            // array.
            Assert.Equal(new byte[] { 1 }, read[0].Channels);
            Assert.False(read[1].LinkKey.isValid);
            Assert.Equal("Bench 00:1f:00 True", readSettings.DeviceName + " " + readSettings.ClassOfDevice + " " + readSettings.AllowIncoming);
        }
    }
}
