/*
 * Checks module selection by GetDevicesModulesToLoad and hardware typing by TopologyService in the
 * system device's topology. Matched edits named values given as id/value pairs, runs module
 * selection and returns the host, so the chosen modules can be read back through DriveModule and
 * Board. Topology sets the root domain and the drive reference under Drive_New before running
 * TopologyService. HardwareType has no domain in front, so tests prepend the domain they set or
 * the kernel's DomainId.
 */
using System;
using Xunit;

namespace Tests
{
    public class TopologyTests
    {
        private const string DriveTemp = "ATVLIFT#SystemDeviceModule#SystemDeviceModule.CD.ParameterModel|MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|";
        private const string DriveModule = DriveTemp + "ATB#DeviceModuleToLoad";
        private const string DriveMode = DriveTemp + "PRM#Drive_Identification|ATB#Drive_IsStandardMode";
        private const string HardwareType = "#SystemDeviceModule#SystemDeviceModule.CD.ParameterModel|MDL#Topology|CFG#Drive_New|PRM#Drive_Identification|ATB#Drive_HardwareType";

        private static string Board(string id)
        {
            // For example, Board("RsxOB1") reads DeviceModuleToLoad of CFG#RsxOB1_Temp nested
            // under Drive_Temp.
            return DriveTemp + "CFG#" + id + "_Temp|ATB#DeviceModuleToLoad";
        }

        private static Host Matched(params string[] idValues)
        {
            Host host = new Host(d =>
            {
                // Arguments come in id, value pairs; each id is located with Host.Find and its
                // value attribute replaced.
                for (int i = 0; i < idValues.Length; i += 2)
                {
                    Host.Find(d, idValues[i]).SetAttributeValue("value", idValues[i + 1]);
                }
            });
            host.Run("GetDevicesModulesToLoad");
            return host;
        }

        private static Host Topology(string domain, string reference)
        {
            Host host = new Host(d =>
            {
                d.SetAttributeValue("domain", domain);
                // The reference is looked up inside Drive_New, not anywhere in the document.
                Host.Find(Host.Find(d, "Drive_New"), "Drive_Reference").SetAttributeValue("value", reference);
            });
            host.Run("TopologyService");
            return host;
        }

        [Fact]
        public void ExpertSwitchModeLoadsExpertDriveModule()
        {
            Host host = new Host();
            // The sample SwitchMode gives mode NO and the expert module with no suffix, and
            // exactly one loaded module starts with AtvLiftDtm.
            object[] loaded = host.Run("GetDevicesModulesToLoad");
            Assert.Equal("NO", host.Value(DriveMode));
            Assert.Equal("AtvLiftDtm.Drive.V5.4IEXX", host.Value(DriveModule));
            Assert.Single(loaded, m => ((string)m).StartsWith("AtvLiftDtm.", StringComparison.Ordinal));
        }

        [Fact]
        public void OptionAndEncoderBoardsLoadTheirModules()
        {
            Host host = Matched();
            Assert.Equal("RsxDtm.OB.Ethernet.v1", host.Value(Board("RsxOB1")));
            Assert.Equal("RsxDtm.OB.None.v1", host.Value(Board("RsxOB2")));
            Assert.Equal("RsxDtm.EB.Resolver.v1", host.Value(Board("RsxEB")));
        }

        [Fact]
        public void TopologyServiceSetsHardwareTypeFromReference()
        {
            // The letter after ATV71 sets the type: H here, W and P in the prefix test below.
            Host host = Topology("ATV71", "ATV71HU15M3");
            Assert.Equal("Type H", host.Value("ATV71" + HardwareType));
        }

        [Fact]
        public void OtherSwitchModeLoadsStandardDriveModule()
        {
            // An empty SwitchMode is enough to set mode YES and pick the Standard module.
            Host host = Matched("SwitchMode", string.Empty);
            Assert.Equal("YES", host.Value(DriveMode));
            Assert.Equal("AtvLiftDtm.Drive.V5.4IEXX.Standard", host.Value(DriveModule));
        }

        [Fact]
        public void ModeAlreadySetIsKept()
        {
            Host host = Matched("Drive_IsStandardMode", "YES");
            Assert.Equal("YES", host.Value(DriveMode));
            // A preset YES is kept and not written again, since no print line sets it.
            Assert.DoesNotContain("ATB#Drive_IsStandardMode =", host.Printed.ToString());
            Assert.Equal("AtvLiftDtm.Drive.V5.4IEXX.Standard", host.Value(DriveModule));
        }

        [Fact]
        public void MissingSwitchModeLeavesModeEmptyAndLoadsNoDrive()
        {
            Host host = new Host(d => Host.Find(d, "SwitchMode").Remove());
            host.Run("GetDevicesModulesToLoad");
            // With SwitchMode removed, neither the mode nor the module is set.
            Assert.Equal(string.Empty, host.Value(DriveMode));
            Assert.Equal(string.Empty, host.Value(DriveModule));
        }

        [Fact]
        public void VersionChoosesAmongDriveModules()
        {
            // The version picks V5.3IEXX, and SwitchMode STANDARD then adds the .Standard suffix.
            Assert.Equal("AtvLiftDtm.Drive.V5.3IEXX", Matched("Drive_Version", "V5.3IEXX").Value(DriveModule));
            Assert.Equal("AtvLiftDtm.Drive.V5.3IEXX.Standard",
                Matched("Drive_Version", "V5.3IEXX", "SwitchMode", "STANDARD").Value(DriveModule));
        }

        [Fact]
        public void ReferenceOutsideListOrUnknownVersionLoadsNoDrive()
        {
            // Neither the reference ATV71HU15M3 nor the version V5.5IEXX finds a drive module.
            Assert.Equal(string.Empty, Matched("Drive_Reference", "ATV71HU15M3").Value(DriveModule));
            Assert.Equal(string.Empty, Matched("Drive_Version", "V5.5IEXX").Value(DriveModule));
        }

        [Fact]
        public void NoneBasicAndExtendedIOHaveNoStandardModule()
        {
            foreach (string cardType in new[] { "0", "5", "6" })
            {
                // Card types 0, 5 and 6 in standard mode load nothing. In the default mode, 5 and
                // 6 load BasicIO and ExtendedIO.
                Host host = Matched("RsxOB1_CardType", cardType, "RsxOB1_IsStandardMode", "YES");
                Assert.Equal(string.Empty, host.Value(Board("RsxOB1")));
            }
            Assert.Equal("RsxDtm.OB.BasicIO.v1", Matched("RsxOB1_CardType", "5").Value(Board("RsxOB1")));
            Assert.Equal("RsxDtm.OB.ExtendedIO.v1", Matched("RsxOB1_CardType", "6").Value(Board("RsxOB1")));
        }

        [Fact]
        public void EachSlotIsMatchedOnItsOwn()
        {
            // Standard mode on RsxOB1 adds .Standard there only, and RsxOB2 with card type 16 gets
            // the plain Ethernet module.
            Host host = Matched("RsxOB1_IsStandardMode", "YES", "RsxOB2_CardType", "16");
            Assert.Equal("RsxDtm.OB.Ethernet.v1.Standard", host.Value(Board("RsxOB1")));
            Assert.Equal("RsxDtm.OB.Ethernet.v1", host.Value(Board("RsxOB2")));
        }

        [Fact]
        public void HardwareTypeFollowsReferencePrefix()
        {
            Assert.Equal("Type W", Topology("ATV71", "ATV71WU15M3").Value("ATV71" + HardwareType));
            Assert.Equal("Type P", Topology("ATV71", "ATV71PU15M3").Value("ATV71" + HardwareType));
        }

        [Fact]
        public void OtherPrefixEmptyReferenceOrOtherDomainChangesNothing()
        {
            // ATV71LD27N4Z, an empty reference and the ATVLIFT domain each leave the type empty
            // and print no write to it.
            foreach (Host host in new[] { Topology("ATV71", "ATV71LD27N4Z"), Topology("ATV71", string.Empty), Topology("ATVLIFT", "ATV71HU15M3") })
            {
                Assert.Equal(string.Empty, host.Value(host.Kernel.DomainId + HardwareType));
                Assert.DoesNotContain("Drive_HardwareType", host.Printed.ToString());
            }
        }
    }
}
