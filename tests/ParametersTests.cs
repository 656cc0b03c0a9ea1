/*
 * Checks the ParametersManagerServices operations on drive and system-device parameters: display
 * and edit strings, stepping, range checks, conversions between raw, displayable and editable
 * values, and writes guarded by warning dialogs. Run resolves a parameter's Value attribute by
 * path, passes it with the operation and an optional text, and returns the first result. Answering
 * queues a dialog answer on the function manager before the write runs. The tests then read the
 * printed output for dialog and click lines and the host's values for what was stored.
 */
using System.Xml.Linq;
using ParametersManager.Services;
using Xunit;

namespace Tests
{
    public class ParametersTests
    {
        /// <summary>
        /// These are path prefixes to which a parameter id is appended. SystemOwn reaches the Own
        /// configuration, which the tests insert themselves before Drive_New.
        /// </summary>
        private const string Drive = "ATVLIFT#DEV#Drive#DeviceModule.CD.ParameterModel|MDL#DeviceParameters|CFG#RAM|PRM#";
        private const string SystemOwn = "ATVLIFT#SystemDeviceModule#SystemDeviceModule.CD.ParameterModel|MDL#Topology|CFG#Own|PRM#";

        private static object Run(Host host, PMServicesType operation, string parameterPath, string value = null)
        {
            object attribute = host.Kernel.ElementsProvider.GetElement(parameterPath + "|ATB#Value");
            return host.Run("ParametersManagerServices", operation, attribute, value)[0];
        }

        private static Host Answering(string click, Host host = null)
        {
            host = host ?? new Host();
            // Enqueue adds to any answers already queued, so answers reach the dialogs in the
            // order they were queued.
            host.Kernel.SystemDevice.functionManager.Clicks.Enqueue(click);
            return host;
        }

        [Fact]
        public void NumberIsDisplayedWithItsUnit()
        {
            // A numeric value gets its unit after a space.
            Assert.Equal("50 Hz", Run(new Host(), PMServicesType.psServiceGetDisplayableValue, Drive + "HSP"));
        }

        [Fact]
        public void EnumerationLabelIsDisplayedWithoutUnit()
        {
            Assert.Equal("No", Run(new Host(), PMServicesType.psServiceGetDisplayableValue, Drive + "TLS"));
        }

        [Fact]
        public void FaultStatusWordIsDisplayedInBinary()
        {
            // The text 101 is 5 written in binary.
            Assert.Equal("101", Run(new Host(), PMServicesType.psServiceGetDisplayableValue, Drive + "EP1"));
        }

        [Fact]
        public void SystemDeviceParametersAreNotConverted()
        {
            // The inserted CFG has an enum and a unit, and EP1 is uint, as on the drive, yet both
            // come back as the raw stored text.
            Host host = new Host(d => Host.Find(d, "Drive_New").AddBeforeSelf(new XElement("cfg", new XAttribute("id", "Own"),
                XElement.Parse("<prm id=\"CFG\" value=\"1\" enum=\"0:Start/Stop;1:Gen. use\" unit=\"Hz\" />"),
                XElement.Parse("<prm id=\"EP1\" type=\"uint\" value=\"5\" />"))));
            Assert.Equal("1", Run(host, PMServicesType.psServiceGetDisplayableValue, SystemOwn + "CFG"));
            Assert.Equal("5", Run(host, PMServicesType.psServiceGetDisplayableValue, SystemOwn + "EP1"));
        }

        [Fact]
        public void EditValueIsTheLabel()
        {
            Assert.Equal("Gen. use", Run(new Host(), PMServicesType.psServiceGetEditableValue, Drive + "CFG"));
        }

        [Fact]
        public void IncrementGoesToTheNextLabel()
        {
            // In the drive's CFG labels, Gen. use is followed by Lift.
            Assert.Equal("Lift", Run(new Host(), PMServicesType.psServiceGetIncrementedValue, Drive + "CFG", "Gen. use"));
        }

        [Fact]
        public void DecrementGoesDownByOne()
        {
            // HSP steps down by one: 50 gives 49.
            Assert.Equal("49", Run(new Host(), PMServicesType.psServiceGetDecrementedValue, Drive + "HSP", "50"));
        }

        [Fact]
        public void StepStaysOnTheEndValueAtTheRangeEnd()
        {
            Host host = new Host();
            // Lift is the last label and 0 is the low end of HSP, so stepping past either returns
            // the same value.
            Assert.Equal("Lift", Run(host, PMServicesType.psServiceGetIncrementedValue, Drive + "CFG", "Lift"));
            Assert.Equal("0", Run(host, PMServicesType.psServiceGetDecrementedValue, Drive + "HSP", "0"));
        }

        [Fact]
        public void UnknownTextIsNotSteppedNorWritten()
        {
            Host host = new Host();
            // The unknown label Elevator comes back unchanged from increment, the write returns
            // false, and CFG keeps its stored 1.
            Assert.Equal("Elevator", Run(host, PMServicesType.psServiceGetIncrementedValue, Drive + "CFG", "Elevator"));
            Assert.Equal(false, Run(host, PMServicesType.psServiceWriteValue, Drive + "CFG", "Elevator"));
            Assert.Equal("1", host.Value(Drive + "CFG|ATB#Value"));
        }

        [Fact]
        public void RangeCheckKnowsLabels()
        {
            Host host = new Host();
            Assert.Equal(true, Run(host, PMServicesType.psServiceIsValueInRange, Drive + "CFG", "Lift"));
            Assert.Equal(false, Run(host, PMServicesType.psServiceIsValueInRange, Drive + "CFG", "Elevator"));
        }

        [Fact]
        public void DisplayFromRawValueConvertsTheGivenValue()
        {
            // The 40 passed in is converted, not the stored 50.
            Assert.Equal("40 Hz", Run(new Host(), PMServicesType.psServiceGetDisplayableValueFromRawData, Drive + "HSP", "40"));
        }

        [Fact]
        public void EditFromRawValueIsTheLabel()
        {
            Assert.Equal("Lift", Run(new Host(), PMServicesType.psServiceGetEditableValueFromRawData, Drive + "CFG", "2"));
        }

        [Fact]
        public void RawFromDisplayDropsTheUnit()
        {
            // "50 Hz" turns back into "50".
            Assert.Equal("50", Run(new Host(), PMServicesType.psServiceGetRawDataFromDisplayableValue, Drive + "HSP", "50 Hz"));
        }

        [Fact]
        public void RawFromEditIsTheCode()
        {
            Assert.Equal("2", Run(new Host(), PMServicesType.psServiceGetRawDataFromEditableValue, Drive + "CFG", "Lift"));
        }

        [Fact]
        public void WriteStoresTheCodeOfALabel()
        {
            Host host = new Host();
            // Lift is stored as its code 2, and writing CFG shows no dialog.
            Assert.Equal(true, Run(host, PMServicesType.psServiceWriteValue, Drive + "CFG", "Lift"));
            Assert.Equal("2", host.Value(Drive + "CFG|ATB#Value"));
            Assert.DoesNotContain("dialog", host.Printed.ToString());
        }

        [Fact]
        public void SiuWarningConfirmedWritesSiueAndSiu()
        {
            // OK is queued before the write, so the SIU warning dialog is confirmed.
            Host host = Answering("OK");
            Assert.Equal(true, Run(host, PMServicesType.psServiceWriteValue, Drive + "SIU", "Yes"));
            Assert.Contains("dialog FactorySettingSafetyWarningForSIU: Button Cancel | Button OK | PictureBox 50x45 | Label Writing SIU", host.Printed.ToString());
            // Confirming writes both SIUE and SIU on the drive.
            Assert.Equal("1", host.Value(Drive + "SIUE|ATB#Value"));
            Assert.Equal("1", host.Value(Drive + "SIU|ATB#Value"));
        }

        [Fact]
        public void SiuOutsideThePs2ModelIsWrittenAfterTheWarningWithoutSiue()
        {
            // Inserts an SIU parameter into the system's Own configuration. Writing it still shows
            // the warning, but the drive's SIUE keeps 0.
            Host host = Answering("OK", new Host(d => Host.Find(d, "Drive_New").AddBeforeSelf(new XElement("cfg", new XAttribute("id", "Own"),
                XElement.Parse("<prm id=\"SIU\" value=\"0\" enum=\"0:No;1:Yes\" />")))));
            Assert.Equal(true, Run(host, PMServicesType.psServiceWriteValue, SystemOwn + "SIU", "1"));
            Assert.Contains("dialog FactorySettingSafetyWarningForSIU", host.Printed.ToString());
            Assert.Equal("1", host.Value(SystemOwn + "SIU|ATB#Value"));
            Assert.Equal("0", host.Value(Drive + "SIUE|ATB#Value"));
        }

        [Fact]
        public void SiuWarningCancelledWritesNothing()
        {
            Host host = Answering("Cancel");
            Assert.Equal(false, Run(host, PMServicesType.psServiceWriteValue, Drive + "SIU", "Yes"));
            Assert.Contains("click Cancel", host.Printed.ToString());
            // Writes are printed as lines containing " = ", as the loader tests match, so the
            // absence of that text shows that neither SIUE nor SIU was written.
            Assert.DoesNotContain(" = ", host.Printed.ToString());
        }

        [Fact]
        public void LiftWarningConfirmedWrites()
        {
            Host host = Answering("OK");
            // JAR1 raises the lift-parameter warning, and with OK queued the new 60 replaces the
            // stored 50.
            Assert.Equal(true, Run(host, PMServicesType.psServiceWriteValue, Drive + "JAR1", "60"));
            Assert.Contains("dialog StoreToDeviceWarningForLiftParams: Button Cancel | Button OK | PictureBox 50x45 | Label This lift parameter", host.Printed.ToString());
            Assert.Equal("60", host.Value(Drive + "JAR1|ATB#Value"));
        }

        [Fact]
        public void LiftWarningCancelledWritesNothing()
        {
            Host host = Answering("Cancel");
            Assert.Equal(false, Run(host, PMServicesType.psServiceWriteValue, Drive + "JAR1", "60"));
            Assert.Contains("click Cancel", host.Printed.ToString());
            // After Cancel, JAR1 keeps 50.
            Assert.Equal("50", host.Value(Drive + "JAR1|ATB#Value"));
        }

        [Fact]
        public void SynchronizedDeviceWritesLiftParameterWithoutWarning()
        {
            // The queued Cancel would refuse the write if a dialog appeared, but with Synchronized
            // at 1 no dialog shows and 60 is written.
            Host host = Answering("Cancel", new Host(d => Host.Find(d, "Synchronized").Element("atb").SetAttributeValue("value", "1")));
            Assert.Equal(true, Run(host, PMServicesType.psServiceWriteValue, Drive + "JAR1", "60"));
            Assert.DoesNotContain("dialog", host.Printed.ToString());
            Assert.Equal("60", host.Value(Drive + "JAR1|ATB#Value"));
        }
    }
}
