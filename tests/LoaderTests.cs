/*
 * Exercises the loader services: protocol id, export of a DeviceStructure, import through
 * LoaderConfigureDevices, instance data, the EDS path and the Modbus TCP channel list. Export and
 * import form a round trip. The exported structure's string is parsed back with
 * DeviceStructure.Parse and fed to a host stripped of its file elements, which is then exported
 * again and compared. Files renders one configuration's files as space-separated key=value pairs
 * in their stored order, so whole lists compare as one string.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.SysDev.System;
using Xunit;

namespace Tests
{
    public class LoaderTests
    {
        /// <summary>
        /// The {0} placeholder takes a parameter id of the drive's RAM configuration.
        /// </summary>
        private const string Ram = "ATVLIFT#DEV#Drive#DeviceModule.CD.ParameterModel|MDL#DeviceParameters|CFG#RAM|PRM#{0}|ATB#Value";

        private static string Files(DeviceStructure structure, int configuration)
        {
            return string.Join(" ", structure.Configuration[configuration].ConfigFiles.Select(f => f.Key + "=" + f.Value));
        }

        [Fact]
        public void ProtocolIsUmas()
        {
            Assert.Equal(new object[] { "MB_UMAS" }, new Host().Run("LoaderGetProtocolID"));
        }

        [Fact]
        public void ExportHoldsEachConfigurationsFilesAfterCopyingTheDriveIntoTheTopology()
        {
            Host host = new Host();
            DeviceStructure structure = (DeviceStructure)host.Run("GetDataToExport")[0];

            Assert.Equal(new[] { "0", "1", "2" }, structure.Configuration.Select(c => c.ConfigName));
            Assert.Equal("19.8.0.5=0102 19.48.0.0=0A0B0C 21.0.0.0=AA00", Files(structure, 0));
            Assert.Equal("19.8.0.5=0102 19.48.0.0=0A0B0C 21.0.0.0=AA01", Files(structure, 1));
            Assert.Equal("19.8.0.5=0102 19.8.0.6=03 19.48.0.0=0A0B0C", Files(structure, 2));
            Assert.Equal("30803", structure.DeviceID);
            Assert.Equal("0", structure.Slot);
            Assert.Equal("000100010002000200030054000400030005000C00060003", structure.CompatibilityData);
            // The printed line shows the export copying Drive_VCAL = 3 into Drive_Temp, and the
            // compatibility data above is taken with that value in place.
            Assert.Contains("|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VCAL = 3", host.Printed.ToString());
        }

        [Fact]
        public void CompatibilityDataIsEmptyWhenAnAttributeIsMissing()
        {
            Assert.Equal("000100010002000000030000000400000005000000060000", new Host().Run("GetCompatibilityData")[0]);
            // Removing Drive_VCAL empties the whole string instead of leaving a gap for that one
            // value.
            Assert.Equal(string.Empty, new Host(d => Host.Find(d, "Drive_VCAL").Remove()).Run("GetCompatibilityData")[0]);
        }

        [Fact]
        public void ImportStoresTheExportedFilesAndCopiesTheTopologyIntoRam()
        {
            string exported = new Host().Run("GetDataToExport")[0].ToString();
            Host target = new Host(d =>
            {
                // With every file element removed, the imported structure is the only source of
                // the files checked after the re-export.
                d.Descendants("file").Remove();
                Host.Find(d, "Drive_PRT").SetAttributeValue("value", "9");
                Host.Find(d, "Drive_C1CT").SetAttributeValue("value", "7");
            });

            Assert.Equal(new object[] { true }, target.Run("LoaderConfigureDevices", DeviceStructure.Parse(exported)));

            // The import writes each configuration file, as the Conf1 line shows. It also copies
            // the topology values PRT and C1CT set above into the drive's RAM, and NCV reads 12
            // without being set in this test.
            Assert.Contains("|CFG#Conf1 21.0.0.0.CONF1 V1 = AA01", target.Printed.ToString());
            Assert.Equal("9", target.Value(string.Format(Ram, "PRT")));
            Assert.Equal("7", target.Value(string.Format(Ram, "C1CT")));
            Assert.Equal("12", target.Value(string.Format(Ram, "NCV")));
            DeviceStructure again = (DeviceStructure)target.Run("GetDataToExport")[0];
            // Comparing all three configurations of both exports shows the files survive the round
            // trip unchanged and in the same order.
            Assert.Equal(Enumerable.Range(0, 3).Select(c => Files(DeviceStructure.Parse(exported), c)), Enumerable.Range(0, 3).Select(c => Files(again, c)));
        }

        [Fact]
        public void ImportWithoutSubDeviceFails()
        {
            // Without the Drive device, the import returns false even for an empty structure.
            Host host = new Host(d => Host.Find(d, "Drive").Remove());
            Assert.Equal(new object[] { false }, host.Run("LoaderConfigureDevices", new DeviceStructure()));
        }

        [Fact]
        public void InstanceDataListsEachConfigurationsParameters()
        {
            XElement dtm = XElement.Parse((string)new Host().Run("GetCurrentInstanceData")[0]);

            Assert.Equal("ATVLIFT", (string)dtm.Attribute("id"));
            XElement device = dtm.Element("device");
            Assert.Equal("Drive", (string)device.Attribute("id"));
            Assert.Equal(new[] { "Conf0", "Conf1", "Conf2" }, device.Elements("configuration").Select(c => (string)c.Attribute("id")));
            // HSP reads 50, 55 and 50 across the configurations, so a value taken from the wrong
            // configuration would show.
            Assert.Equal(new[] { "50", "55", "50" }, device.Elements("configuration")
                .Select(c => (string)c.Elements("parameter").Single(p => (string)p.Attribute("id") == "HSP").Attribute("value")));
        }

        [Fact]
        public void EdsPathIsTheOneTheShippedConfigurationNames()
        {
            // Goes four directories up from the test output folder into the source tree and points
            // the system's data attribute there.
            string folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/DefaultServiceCANopen"));
            Host host = new Host(d => d.Element("system").SetAttributeValue("data", folder));
            Assert.Equal(Path.Combine(folder, "EDS", "Drive.eds"), host.Run("SystemEDSFileProvider")[0]);
        }

        [Fact]
        public void ModbusTcpChannelsComeFromTheDriveUnderTheBusController()
        {
            Host host = new Host(d =>
            {
                XElement drive = Host.Find(d, "Drive");
                // Moves the Drive device under a new BusController device and gives it a service
                // of the named class. The drive element's ETH1 and ETH2 channels are expected back
                // joined by a comma.
                drive.Remove();
                drive.Add(new XElement("service", new XAttribute("class", "StandIn.GetModbusTCPChannelsOnSubDevice")));
                d.Element("system").Add(new XElement("device", new XAttribute("id", "BusController"), drive));
                d.Element("drive").Add(new XElement("channel", new XAttribute("value", "ETH1")), new XElement("channel", new XAttribute("value", "ETH2")));
            });

            Assert.Equal(new object[] { "ETH1,ETH2" }, host.Run("GetModbusTCPChannels"));
            // The unedited host yields one empty string, not an empty array.
            Assert.Equal(new object[] { string.Empty }, new Host().Run("GetModbusTCPChannels"));
        }

        /// <summary>
        /// An owner with only a kernel, used to build the channel service for an owner that is not
        /// a device.
        /// </summary>
        private class NoDevice : IServiceOwner
        {
            public IKernel Kernel { get; set; }
        }

        [Fact]
        public void ModbusTcpChannelsOfAnOwnerThatIsNoDeviceAreEmpty()
        {
            // The service type is looked up by name in the assembly of LoaderGetProtocolID. It is
            // then built through a constructor that may be non-public, with the NoDevice owner as
            // its only argument.
            Type type = typeof(ATV71SystemCommonServices.Loader.LoaderGetProtocolID).Assembly.GetType("ATV71SystemCommonServices.ProcessChannel.ATV71GetModbusTCPChannels");
            object service = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { new NoDevice { Kernel = new Host().Kernel } }, null);
            Assert.Equal(new object[] { string.Empty }, ((SynchronousService)service).Execute());
        }
    }
}
