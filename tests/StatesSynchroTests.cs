/*
 * Runs the StatesSynchro looping service found on the kernel and checks what it prints and stores.
 * The drive's timeout attribute bounds how long the loop runs, and Synchro filters the printed
 * output down to the service's own lines. StopWriter replaces the kernel's output so that a stop
 * request fires right after a chosen line is printed. The walk tests add service and device
 * elements to show the order in which devices are started and ended.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ArchitectureLayer.Services;
using ATV71Dtm.Drive.DeviceServices.Common.Connect;
using Xunit;

namespace Tests
{
    public class StatesSynchroTests
    {
        /// <summary>
        /// The {0} placeholder names a device state such as MotorRunning or ForcedLocal.
        /// </summary>
        private const string States = "ATVLIFT#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel|MDL#Environment|CFG#DeviceStates|PRM#{0}|ATB#value";

        [Fact]
        public void StepCopiesDriveStatesUntilTimeOut()
        {
            Host host = new Host(d =>
            {
                d.Element("drive").SetAttributeValue("timeout", "3");
                d.Element("drive").SetAttributeValue("forcedLocal", "1");
            });
            // Run returns true even after the timeout ends the loop, and the drive's states land
            // in the system's DeviceStates.
            Assert.Equal(new object[] { true }, Launcher(host).Run(1));
            Assert.Equal("1", host.Value(string.Format(States, "MotorRunning")));
            Assert.Equal("1", host.Value(string.Format(States, "ForcedLocal")));
        }

        [Fact]
        public void OnlyFirstStepStarts()
        {
            Host host = new Host(d => d.Element("drive").SetAttributeValue("timeout", "9"));
            Launcher(host).Run(1);
            // Only the first step passes start=True; later steps pass False, and Drive is ended
            // once at the end.
            Assert.Equal(new[] { "Drive start=True", "Drive start=False", "Drive start=False", "Drive ended" }, Synchro(host.Printed));
        }

        [Fact]
        public void WaitTimeIsIntArgumentOr500()
        {
            SynchronizedModeAsynchronousServiceLoopBase launcher = Launcher(new Host(d => d.Element("drive").SetAttributeValue("timeout", "true")));
            launcher.Run(7);
            Assert.Equal(7, launcher.WaitTime);
            // A string argument is not parsed and sets WaitTime to 500. A call with no argument
            // after Run(7) also gives 500, so the previous value is not kept.
            launcher.Run("100");
            Assert.Equal(500, launcher.WaitTime);
            launcher.Run(7);
            launcher.Run();
            Assert.Equal(500, launcher.WaitTime);
        }

        [Fact]
        public void WalkIsDepthFirstSkippingDevicesWithoutServiceAndEndsEveryService()
        {
            Host host = new Host(d =>
            {
                d.Element("drive").SetAttributeValue("timeout", "5");
                // Card carries a service under RsxOB1, which has none, and RsxOB2 is added under
                // Drive. The expected order Drive, Card, RsxOB2 is depth first with RsxOB1
                // skipped, and the ends come in the same order.
                Host.Find(d, "RsxOB1").Add(Device("Card"));
                Host.Find(d, "Drive").Add(Device("RsxOB2"));
            });
            Launcher(host).Run(1);
            Assert.Equal(new[] { "Drive start=True", "Card start=True", "RsxOB2 start=True", "Drive ended", "Card ended", "RsxOB2 ended" }, Synchro(host.Printed));
        }

        [Fact]
        public void TimeOutDuringWalkStopsBeforeNextDevice()
        {
            Host host = new Host(d =>
            {
                d.Element("drive").SetAttributeValue("timeout", "2");
                // With a timeout of 2 and a service on RsxOB1, only Drive starts, yet both
                // services are ended.
                Host.Find(d, "RsxOB1").Add(Service());
            });
            Assert.Equal(new object[] { true }, Launcher(host).Run(1));
            Assert.Equal(new[] { "Drive start=True", "Drive ended", "RsxOB1 ended" }, Synchro(host.Printed));
        }

        [Fact]
        public void StopRequestDuringWalkStopsBeforeNextDeviceAndReportsEnding()
        {
            Host host = new Host(d => Host.Find(d, "RsxOB1").Add(Service()));
            SynchronizedModeAsynchronousServiceLoopBase launcher = Launcher(host);
            // Requests stop as soon as Drive's start line is printed, before RsxOB1 would start.
            // The writer must be set on Out before Run.
            StopWriter printed = new StopWriter(launcher, "StatesSynchro Drive start=True");
            host.Kernel.Out = printed;
            Assert.Equal(new object[] { true }, launcher.Run(1));
            Assert.Equal(new[] { "Drive start=True", "Drive ended", "RsxOB1 ended" }, Synchro(printed));
        }

        private static SynchronizedModeAsynchronousServiceLoopBase Launcher(Host host)
        {
            return (SynchronizedModeAsynchronousServiceLoopBase)host.Kernel.FindService("StatesSynchro");
        }

        private static XElement Service()
        {
            return new XElement("service", new XAttribute("class", "StandIn.StatesSynchro"));
        }

        private static XElement Device(string id)
        {
            return new XElement("device", new XAttribute("id", id), Service());
        }

        private static string[] Synchro(StringWriter printed)
        {
            // Splits on Environment.NewLine, keeps the lines that start with the service prefix
            // under ordinal comparison, and strips that prefix, so "StatesSynchro Drive ended"
            // becomes "Drive ended".
            return printed.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None)
                .Where(l => l.StartsWith("StatesSynchro ", StringComparison.Ordinal))
                .Select(l => l.Substring("StatesSynchro ".Length)).ToArray();
        }

        /// <summary>
        /// Only WriteLine(string) is intercepted, so text written through other overloads does not
        /// trigger the stop.
        /// </summary>
        private class StopWriter : StringWriter
        {
            private readonly AsynchronousService service;
            private readonly string line;

            public StopWriter(AsynchronousService service, string line)
            {
                this.service = service;
                this.line = line;
            }

            public override void WriteLine(string value)
            {
                // The line is recorded before the stop request, so it still appears in the output
                // Synchro reads.
                base.WriteLine(value);
                if (value == line)
                {
                    service.RequestStop();
                }
            }
        }
    }
}
