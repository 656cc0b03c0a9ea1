/*
 * Checks the comparison service end to end: each test saves instance data from the sample
 * description, sometimes edited, compares it with a fresh host, and reads the result, the
 * per-parameter difference flags and compare values, and the text the host printed. Saved, Set and
 * Without build the saved document, while Host.Value reads attributes back by their full paths.
 * ChooseConfiguration.Config is static, so the tests that set it rely on the assembly-wide switch
 * in Host that stops tests running in parallel.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using ATV71SystemCommonServices.src.Compare;
using Xunit;

namespace Tests
{
    public class CompareTests
    {
        private const string Service = "CompareCurrentInstanceData";
        private const string Drive = "ATVLIFT#DEV#Drive#DeviceModule.CD.ParameterModel|MDL#DeviceParameters|CFG#Conf0|PRM#";
        private const string Option = "ATVLIFT#DEV#Drive$DEV#RsxOB1#DeviceModule.CD.ParameterModel|MDL#OptionParameters|CFG#Conf|PRM#";

        /// <summary>
        /// A separate host, with the same edit applied to its description, produces the saved
        /// document, so the host that compares stays unedited unless a test edits it too.
        /// </summary>
        private static string Saved(Action<XElement> edit)
        {
            return (string)new Host(edit).Run("GetCurrentInstanceData")[0];
        }

        private static void Set(XElement description, string id, string value)
        {
            Host.Find(description, id).SetAttributeValue("value", value);
        }

        private static string Without(string saved, string element, string id)
        {
            XElement document = XElement.Parse(saved);
            // Removes every descendant with that name and id, so the saved document no longer
            // holds that entry at all.
            document.Descendants(element).Where(e => (string)e.Attribute("id") == id).Remove();
            return document.ToString();
        }

        [Fact]
        public void InstanceDataHoldsEverySubDevice()
        {
            string saved = Saved(d =>
            {
                // Copying the whole Drive element under a new id adds a second device without
                // building one by hand.
                XElement second = new XElement(Host.Find(d, "Drive"));
                second.SetAttributeValue("id", "Drive2");
                d.Element("system").Add(second);
            });
            Assert.Equal(new[] { "Drive", "Drive2" }, XElement.Parse(saved).Elements("device").Select(e => (string)e.Attribute("id")));
        }

        [Fact]
        public void ProjectCompareMarksDifferencesWithDisplayedSavedValues()
        {
            string saved = Saved(d => { Set(d, "HSP", "40"); Set(d, "CFG", "2"); Set(d, "TLS", "12"); });
            Host host = new Host();
            // Because this array is passed as the params argument itself, the service can write
            // the fourth slot and the test reads it back through arguments[3].
            object[] arguments = { saved, "PROJECT_COMPARE", "Saved", null };

            Assert.Equal(new object[] { false }, host.Run(Service, arguments));
            Assert.Equal(1, arguments[3]);
            // The saved HSP of 40 differs from the host's, so it is flagged and its compare value
            // carries a unit, while an unchanged ACC still gets a compare value but is not
            // flagged.
            Assert.Equal("True", host.Value(Drive + "HSP|ATB#IsDifferentFromValue"));
            Assert.Equal("40 Hz", host.Value(Drive + "HSP|ATB#CompareValue"));
            Assert.Equal("False", host.Value(Drive + "ACC|ATB#IsDifferentFromValue"));
            Assert.Equal("30 s", host.Value(Drive + "ACC|ATB#CompareValue"));
            // The saved CFG value of 2 is shown as its display text, not as the raw value.
            Assert.Equal("Lift", host.Value(Drive + "CFG|ATB#CompareValue"));
            Assert.Equal("12 s", host.Value(Drive + "TLS|ATB#CompareValue"));
            string printed = host.Printed.ToString();
            foreach (string panel in new[] { "PS3GridPanelConf0", "MenuGridPanelConf0", "PS3GridPanelCOM", "MenuGridPanelCOM", "PS3GridPanelAPP", "MenuGridPanelAPP" })
            {
                Assert.Contains("gui " + panel + " ShowColumn = CompareValue", printed);
            }
            // The third argument becomes the header of the compare column.
            Assert.Contains("gui SetColumnHeader = CompareValue, Saved", printed);
        }

        [Fact]
        public void ProjectCompareOfEqualDataClearsFlagsAndIsTrue()
        {
            Action<XElement> same = d => Host.Find(d, "RsxOB1").Descendants("prm").Last().SetAttributeValue("value", "160");
            Host host = new Host(same);
            // A first run against a document with a different HSP sets the flag, so the run below
            // shows that an equal document clears it again.
            host.Run(Service, Saved(d => { same(d); Set(d, "HSP", "40"); }), "PROJECT_COMPARE", "Saved");
            object[] arguments = { Saved(same), "PROJECT_COMPARE", "Saved", null };

            Assert.Equal(new object[] { true }, host.Run(Service, arguments));
            Assert.Equal(0, arguments[3]);
            Assert.Equal("False", host.Value(Drive + "HSP|ATB#IsDifferentFromValue"));
        }

        [Fact]
        public void ExactStringsAreCompared()
        {
            // The sample holds HSP at 50 in the compared configuration. "50.0" is numerically
            // equal but not textually equal, and it is still reported as a difference.
            string saved = Saved(null).Replace("id=\"HSP\" value=\"50\"", "id=\"HSP\" value=\"50.0\"");
            Host host = new Host();

            Assert.Equal(new object[] { false }, host.Run(Service, saved, "PROJECT_COMPARE", "Saved"));
            Assert.Equal("True", host.Value(Drive + "HSP|ATB#IsDifferentFromValue"));
            Assert.Equal("50.0 Hz", host.Value(Drive + "HSP|ATB#CompareValue"));
        }

        [Fact]
        public void ChosenConfigurationIsComparedWhenBothSwitchesAreSet()
        {
            string saved = Saved(d => { Set(d, "CNF1", "C12"); Set(d, "CNF2", "C13"); });
            Host host = new Host();
            // Both CNF switches are set in the saved document, so the dialog appears and the
            // queued clicks answer it. The value read back is the chosen configuration's saved HSP
            // of 55, not Conf0's.
            ChooseConfiguration.Config = "Conf2";
            host.Kernel.SystemDevice.functionManager.Clicks.Enqueue("Conf 1");
            host.Kernel.SystemDevice.functionManager.Clicks.Enqueue("OK");

            host.Run(Service, saved, "PROJECT_COMPARE", "Saved");
            Assert.Contains("dialog ChooseConfiguration", host.Printed.ToString());
            Assert.Equal("55 Hz", host.Value(Drive + "HSP|ATB#CompareValue"));
            Assert.Equal("True", host.Value(Drive + "HSP|ATB#IsDifferentFromValue"));
        }

        [Fact]
        public void Conf0IsComparedWithoutDialogWhenOneSwitchIsNo()
        {
            string saved = Saved(d => { Set(d, "CNF1", "C12"); Set(d, "HSP", "40"); });
            Host host = new Host();
            // Only CNF1 is set here, so no dialog appears and Conf0 is compared even though Conf1
            // is preset. The queued OK is never consumed.
            ChooseConfiguration.Config = "Conf1";
            host.Kernel.SystemDevice.functionManager.Clicks.Enqueue("OK");

            host.Run(Service, saved, "PROJECT_COMPARE", "Saved");
            Assert.DoesNotContain("dialog", host.Printed.ToString());
            Assert.Equal("40 Hz", host.Value(Drive + "HSP|ATB#CompareValue"));
        }

        [Fact]
        public void SubDeviceIsComparedThroughItsNestedGroups()
        {
            string saved = Saved(d => Set(d, "IPC1", "140"));
            Host host = new Host();

            Assert.Equal(new object[] { false }, host.Run(Service, saved, "PROJECT_COMPARE", "Saved"));
            Assert.Equal("True", host.Value(Option + "IPC1|ATB#IsDifferentFromValue"));
            Assert.Equal("140", host.Value(Option + "IPC1|ATB#CompareValue"));
            // IPC2 was not edited, yet it is flagged. The saved document holds 160 for it, which
            // differs from the host's current value. For this reason the equal-data test sets the
            // last RsxOB1 prm to 160 on both sides.
            Assert.Equal("True", host.Value(Option + "IPC2|ATB#IsDifferentFromValue"));
            Assert.Equal("160", host.Value(Option + "IPC2|ATB#CompareValue"));
        }

        [Fact]
        public void SubDeviceParameterMissingFromTheDocumentIsLeftAsItIs()
        {
            // With IPC2 removed from the saved document, nothing at all is printed for its path,
            // while IPC1 is still compared.
            string saved = Without(Saved(d => Set(d, "IPC1", "140")), "parameter", "IPC2");
            Host host = new Host();

            Assert.Equal(new object[] { false }, host.Run(Service, saved, "PROJECT_COMPARE", "Saved"));
            Assert.Equal("140", host.Value(Option + "IPC1|ATB#CompareValue"));
            Assert.DoesNotContain("RsxOB1#DeviceModule.CD.ParameterModel|MDL#OptionParameters|CFG#Conf|PRM#IPC2", host.Printed.ToString());
        }

        [Fact]
        public void DocumentWithoutTheComparedConfigurationComparesNothing()
        {
            string saved = Saved(d => Set(d, "HSP", "40"));
            Host host = new Host();

            // A project compare reads Conf0 and a download compare reads the drive's active
            // configuration, Conf1 in the sample. Once that configuration is removed, each run
            // reports no difference and prints nothing under a PRM# path.
            Assert.Equal(new object[] { true }, host.Run(Service, Without(saved, "configuration", "Conf0"), "PROJECT_COMPARE", "Saved"));
            Assert.Equal(new object[] { true }, host.Run(Service, Without(saved, "configuration", "Conf1"), "DOWNLOAD_COMPARE", "Saved"));
            Assert.DoesNotContain("PRM#", host.Printed.ToString());
        }

        [Fact]
        public void DownloadCompareUsesDriveActiveConfigurationAndShowsResult()
        {
            Host host = new Host();
            string saved = (string)host.Run("GetCurrentInstanceData")[0];

            Assert.Equal(new object[] { false }, host.Run(Service, saved, "DOWNLOAD_COMPARE", "Saved"));
            Assert.Equal("True", host.Value(Drive + "HSP|ATB#IsDifferentFromValue"));
            // Even a document saved by this same host differs on HSP here. The saved value of the
            // active configuration is compared against the values under the Conf0 path.
            Assert.Equal("55 Hz", host.Value(Drive + "HSP|ATB#CompareValue"));
            string printed = host.Printed.ToString();
            Assert.Contains("dialog DownloadCompareResult", printed);
            // A download compare leaves the sub-device alone and reports through a result dialog
            // instead of gui column commands.
            Assert.DoesNotContain("RsxOB1", printed);
            Assert.DoesNotContain("gui ", printed);
        }

        [Fact]
        public void DownloadCompareCountsOnlyDisplayedParametersOfTheMenu()
        {
            string saved = Saved(d => { Set(d, "ACC", "60"); Set(d, "BRT", "1"); });
            Host host = new Host(d =>
            {
                d.Element("drive").SetAttributeValue("activeConfiguration", "Conf2");
                // ACC is dropped from the menu's parameter list. Its saved 60 is still written as
                // the compare value, but the run is true, nothing is flagged and no dialog
                // appears.
                Host.Find(d, "0AllParameters").SetAttributeValue("params", "HSP CFG TLS BRT");
            });

            Assert.Equal(new object[] { true }, host.Run(Service, saved, "DOWNLOAD_COMPARE", "Saved"));
            Assert.Equal("False", host.Value(Drive + "ACC|ATB#IsDifferentFromValue"));
            Assert.Equal("False", host.Value(Drive + "BRT|ATB#IsDifferentFromValue"));
            Assert.Equal("60 s", host.Value(Drive + "ACC|ATB#CompareValue"));
            Assert.DoesNotContain("dialog", host.Printed.ToString());
        }

        [Fact]
        public void ForeignDomainOrTooFewArgumentsComparesNothing()
        {
            string saved = Saved(d => Set(d, "HSP", "40"));
            Host host = new Host();

            // A document whose DTM id names another domain is ignored. So is a call without the
            // header argument: both return true and print nothing.
            Assert.Equal(new object[] { true }, host.Run(Service, saved.Replace("<DTM id=\"ATVLIFT\"", "<DTM id=\"OTHER\""), "PROJECT_COMPARE", "Saved"));
            Assert.Equal(new object[] { true }, host.Run(Service, saved, "PROJECT_COMPARE"));
            Assert.Equal(string.Empty, host.Printed.ToString());
        }
    }
}
