/*
 * Checks the host's drive identification and physical-topology services. Each test builds a Host,
 * optionally editing its XML description through the lambda, then runs CheckReference or
 * CheckPhysicalTopology and checks the returned array and the printed output. The helpers write
 * drive registers, card identification blocks and reference data into that XML. Modes reads back
 * the three values that CheckPhysicalTopology leaves in the system device's Environment states.
 * CheckReference returns one boolean; CheckPhysicalTopology returns two, the first telling whether
 * the topology matched.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    public class IdentificationTests
    {
        private const string CanOpen = "5acf9421-8950-4d76-845d-0dba019a4944";
        /// <summary>
        /// Reports carry the key of the differing value in parentheses, as in " (SPN)", or end the
        /// line with no key, as the unsupported drive VGP test checks.
        /// </summary>
        private const string Mismatch = "error MANDATORY_ERROR: The drive does not match the topology";
        /// <summary>
        /// The {0} placeholder takes one of the three names listed in Modes.
        /// </summary>
        private const string Mode = "ATVLIFT#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel|MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#{0}|ATB#value";

        /// <summary>
        /// Finds the first drive register with this address and sets its value, appending a new
        /// register element when none exists, so tests can both change sample registers and add
        /// ones the sample lacks. Every register needs an address attribute, because casting a
        /// missing attribute to int throws.
        /// </summary>
        private static void Register(XElement d, int address, int value)
        {
            XElement register = d.Element("drive").Elements("register").FirstOrDefault(r => (int)r.Attribute("address") == address);
            if (register == null)
            {
                register = new XElement("register", new XAttribute("address", address));
                d.Element("drive").Add(register);
            }
            register.SetAttributeValue("value", value);
        }

        /// <summary>Slot 1 or 2: the registers of slot 2 stand 40 above those of slot 1.</summary>
        private static void CardIdentification(XElement d, int cardType, string text, int slot = 1)
        {
            // Slot 1 keeps the card type in 3601; slot 2 moves it to 3641.
            Register(d, 3601 + 40 * (slot - 1), cardType);
            for (int i = 0; i < text.Length; i++)
            {
                // Each character goes into its own register as its char code, so "FIP311" fills
                // 3626 to 3631 in slot 1 and 3666 to 3671 in slot 2.
                Register(d, 3626 + 40 * (slot - 1) + i, text[i]);
            }
        }

        /// <summary>
        /// Builds a host whose drive reports the given reference and firmware. The first ppt under
        /// System_Current holds the ';'-separated list of supported patterns, by default the LD
        /// pair.
        /// </summary>
        private static Host Identification(string commercialReference, string firmware, string supported = "ATV71LD*N4Z;ATV71LD*M3Z")
        {
            return new Host(d =>
            {
                d.Element("drive").SetAttributeValue("commercialReference", commercialReference);
                d.Element("drive").SetAttributeValue("firmware", firmware);
                Host.Find(d, "System_Current").Descendants("ppt").First().SetAttributeValue("value", supported);
            });
        }

        private static string[] Modes(Host host)
        {
            // Returns the values in the order DowngradedCom, DowngradedMode, CompatibilityMode,
            // which every Modes assertion below relies on.
            return new[] { "DowngradedCom", "DowngradedMode", "CompatibilityMode" }.Select(p => host.Value(string.Format(Mode, p))).ToArray();
        }

        [Fact]
        public void ReferenceOfTheSampleDriveIsSupported()
        {
            Assert.Equal(new object[] { true }, new Host().Run("CheckReference"));
        }

        [Fact]
        public void SecondSupportedPatternMatchesOnFirmware0504()
        {
            // ATV71LD22M3Z misses the first default pattern but matches the second, ATV71LD*M3Z.
            Assert.Equal(new object[] { true }, Identification("ATV71LD22M3Z", "0504").Run("CheckReference"));
        }

        [Fact]
        public void FirmwareOutsideTheListIsRefused()
        {
            // The reference fits the first default pattern, so the refusal and the message come
            // from the firmware 0505 alone.
            Host host = Identification("ATV71LD27N4Z", "0505");
            Assert.Equal(new object[] { false }, host.Run("CheckReference"));
            Assert.Contains("error ERROR_USER_INFO: The drive's firmware version is not supported.", host.Printed.ToString());
        }

        [Fact]
        public void ReferenceMatchingNoSupportedPatternIsRefused()
        {
            // ATV71LD27N4 lacks the trailing Z that both default patterns end with.
            Assert.Equal(new object[] { false }, Identification("ATV71LD27N4", "0503").Run("CheckReference"));
        }

        [Fact]
        public void ReferenceOutsideTheLdRangeIsRefusedEvenWhenAPatternMatches()
        {
            // The catch-all pattern ATV71* matches ATV71HD27N4Z, yet the result is false, so the
            // LD range is checked apart from the pattern list.
            Assert.Equal(new object[] { false }, Identification("ATV71HD27N4Z", "0503", "ATV71*").Run("CheckReference"));
        }

        [Fact]
        public void CanOpenIdentityOtherThan71IsRefused()
        {
            Host host = new Host(d =>
            {
                // The protocol attribute selects the CANopen path, and the first canopen element
                // holds the identity, set here to 72.
                d.Element("drive").SetAttributeValue("protocol", CanOpen);
                d.Element("drive").Elements("canopen").First().SetAttributeValue("value", 72);
            });
            Assert.Equal(new object[] { false }, host.Run("CheckReference"));
        }

        [Fact]
        public void CanOpenWithoutTransparencyObjectShowsTheConnectError()
        {
            Host host = new Host(d =>
            {
                d.Element("drive").SetAttributeValue("protocol", CanOpen);
                // Removing the last canopen element yields the connection message rather than a
                // silent refusal.
                d.Element("drive").Elements("canopen").Last().Remove();
            });
            Assert.Equal(new object[] { false }, host.Run("CheckReference"));
            Assert.Contains("message Connection error: The drive does not answer through the CANopen transparency.", host.Printed.ToString());
        }

        [Fact]
        public void TopologyOfTheSampleDriveMatchesAndSetsNeutralModes()
        {
            Host host = new Host();
            Assert.Equal(new object[] { true, true }, host.Run("CheckPhysicalTopology"));
            Assert.Equal(new[] { "True", "NONE", "NUTRAL" }, Modes(host));
        }

        [Fact]
        public void MissingRegisterIsAMismatchWithItsKey()
        {
            // A missing register 3301 fails with key SPN. Only the first mode value turns False;
            // the other two keep their neutral values.
            Host host = new Host(d => d.Element("drive").Elements("register").First(r => (int)r.Attribute("address") == 3301).Remove());
            Assert.Equal(new object[] { false, true }, host.Run("CheckPhysicalTopology"));
            Assert.Contains(Mismatch + " (SPN)", host.Printed.ToString());
            Assert.Equal(new[] { "False", "NONE", "NUTRAL" }, Modes(host));
        }

        [Fact]
        public void DifferingSpnIsReportedWithItsKey()
        {
            // A present but different value, 8, fails with the same key as a missing register.
            Host host = new Host(d => Register(d, 3301, 8));
            Assert.Equal(new object[] { false, true }, host.Run("CheckPhysicalTopology"));
            Assert.Contains(Mismatch + " (SPN)", host.Printed.ToString());
        }

        [Fact]
        public void Fip311CardMatchesModelValue10()
        {
            Host host = new Host(d =>
            {
                // Card type 10 with text FIP311 in slot 1, against the model value 10 of RsxOB1.
                CardIdentification(d, 10, "FIP311");
                Host.Find(d, "RsxOB1_Current").Descendants("atb").First().SetAttributeValue("value", 10);
            });
            Assert.Equal(new object[] { true, true }, host.Run("CheckPhysicalTopology"));
        }

        [Fact]
        public void Fip301CardMatchesModelValue1010Only()
        {
            Host host = new Host(d =>
            {
                // Both slots carry FIP301. Slot 1 matches the model value 1010, but slot 2 is
                // compared with 10 and fails with key O2CT.
                CardIdentification(d, 10, "FIP301");
                CardIdentification(d, 10, "FIP301", 2);
                Host.Find(d, "RsxOB1_Current").Descendants("atb").First().SetAttributeValue("value", 1010);
                Host.Find(d, "RsxOB2_Current").Descendants("atb").First().SetAttributeValue("value", 10);
            });
            Assert.Equal(new object[] { false, true }, host.Run("CheckPhysicalTopology"));
            Assert.Contains(Mismatch + " (O2CT)", host.Printed.ToString());
        }

        [Fact]
        public void SecondSlotCardIsIdentifiedFromItsOwnRegisters()
        {
            Host host = new Host(d =>
            {
                CardIdentification(d, 10, "FIP301");
                // The model values are the same as in the previous test, but slot 2 now holds
                // FIP311, which matches 10. The pass shows that slot 2 is read from its own
                // registers, 3641 and 3666 onward.
                CardIdentification(d, 10, "FIP311", 2);
                Host.Find(d, "RsxOB1_Current").Descendants("atb").First().SetAttributeValue("value", 1010);
                Host.Find(d, "RsxOB2_Current").Descendants("atb").First().SetAttributeValue("value", 10);
            });
            Assert.Equal(new object[] { true, true }, host.Run("CheckPhysicalTopology"));
        }

        [Fact]
        public void ModelVgpAboveTheDrivesIsDriveLess()
        {
            // A model VGP of 85 keeps the match true but turns both the mode and the compatibility
            // value to DRIVE_LESS.
            Host host = new Host(d => Host.Find(d, "VGP").SetAttributeValue("value", 85));
            Assert.Equal(new object[] { true, true }, host.Run("CheckPhysicalTopology"));
            Assert.Equal(new[] { "True", "DRIVE_LESS", "DRIVE_LESS" }, Modes(host));
        }

        [Fact]
        public void ModelVfdAboveTheDriveVgpTooIsDeviceInconsistent()
        {
            Host host = new Host(d =>
            {
                Host.Find(d, "VGP").SetAttributeValue("value", 85);
                // With VFD at 85 as well, the compatibility value becomes DEVICE_INCONSISTENT
                // while the mode stays DRIVE_LESS.
                Host.Find(d, "VFD").SetAttributeValue("value", 85);
            });
            Assert.Equal(new object[] { true, true }, host.Run("CheckPhysicalTopology"));
            Assert.Equal(new[] { "True", "DRIVE_LESS", "DEVICE_INCONSISTENT" }, Modes(host));
        }

        [Fact]
        public void ModelVgpBelowTheDriveVfdIsDownloadOnly()
        {
            // A model VGP of 83 gives DOWNLOAD_ONLY and DRIVE_INCONSISTENT.
            Host host = new Host(d => Host.Find(d, "VGP").SetAttributeValue("value", 83));
            Assert.Equal(new object[] { true, true }, host.Run("CheckPhysicalTopology"));
            Assert.Equal(new[] { "True", "DOWNLOAD_ONLY", "DRIVE_INCONSISTENT" }, Modes(host));
        }

        [Fact]
        public void DriveVgpAboveTheModelsIsDriveSup()
        {
            // Writing 85 into drive register 3050, with the models unchanged, gives DRIVE_SUP for
            // both values.
            Host host = new Host(d => Register(d, 3050, 85));
            Assert.Equal(new object[] { true, true }, host.Run("CheckPhysicalTopology"));
            Assert.Equal(new[] { "True", "DRIVE_SUP", "DRIVE_SUP" }, Modes(host));
        }

        [Fact]
        public void WithoutSubDeviceASupportedDriveVgpMatches()
        {
            // With the system's device element removed, the second value is false while the first
            // stays true for the sample registers.
            Assert.Equal(new object[] { true, false }, new Host(d => d.Element("system").Element("device").Remove()).Run("CheckPhysicalTopology"));
        }

        [Fact]
        public void WithoutSubDeviceAnUnsupportedDriveVgpIsAMismatch()
        {
            Host host = new Host(d =>
            {
                d.Element("system").Element("device").Remove();
                // Without the sub-device, register 3050 at 85 is refused, and the message ends the
                // line with no key.
                Register(d, 3050, 85);
            });
            Assert.Equal(new object[] { false, false }, host.Run("CheckPhysicalTopology"));
            Assert.Contains(Mismatch + Environment.NewLine, host.Printed.ToString());
        }

        [Fact]
        public void UnreachableDriveFailsTheTopology()
        {
            // An unreachable drive yields false for both values.
            Assert.Equal(new object[] { false, false }, new Host(d => d.Element("drive").SetAttributeValue("reachable", false)).Run("CheckPhysicalTopology"));
        }
    }
}
