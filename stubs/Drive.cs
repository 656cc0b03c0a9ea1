// Stand-in of the drive and of the drive's sibling assemblies: the drive's state as the device
// description gives it (reachable, time-out, physical protocol, active configuration, Modbus
// registers, identification, UMAS files, CANopen objects, Modbus TCP channels, motor state), the
// communication tools that talk to it, the synchronized-mode loop base and the two services that
// a drive offers to this project (StatesSynchro, GetModbusTCPChannelsOnSubDevice).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using Ps2ParametersManager;

namespace StandIn
{
    /// <summary>The drive, from the description's drive element.</summary>
    public class Drive : IProtocolsManagerPort
    {
        internal readonly Dictionary<uint, ushort> Registers;
        internal readonly Dictionary<uint, ushort> CanOpenObjects;
        internal readonly Dictionary<string, byte[]> UmasFiles;
        internal readonly string[] Identification;
        internal readonly List<string> Channels;
        private int answersBeforeTimeout;

        internal Drive(XElement e)
        {
            e = e ?? new XElement("drive");
            Reachable = (bool?)e.Attribute("reachable") ?? true;
            string timeout = (string)e.Attribute("timeout");
            answersBeforeTimeout = timeout == null ? -1 : timeout == "true" ? 0 : int.Parse(timeout, CultureInfo.InvariantCulture);
            Protocol = (string)e.Attribute("protocol") ?? "Modbus";
            ActiveConfiguration = (string)e.Attribute("activeConfiguration") ?? "Conf0";
            MotorRunning = (uint?)e.Attribute("motorRunning") ?? 0;
            ForcedLocal = (uint?)e.Attribute("forcedLocal") ?? 0;
            Identification = new[] { (string)e.Attribute("reference"), (string)e.Attribute("commercialReference"), (string)e.Attribute("firmware") };
            Registers = e.Elements("register").ToDictionary(r => Number((string)r.Attribute("address")), r => (ushort)Number((string)r.Attribute("value")));
            CanOpenObjects = e.Elements("canopen").ToDictionary(r => Number((string)r.Attribute("index")), r => (ushort)Number((string)r.Attribute("value")));
            UmasFiles = e.Elements("umas").ToDictionary(u => (string)u.Attribute("ids"), u => DD.SysDev.System.HexaTool.HexaStringToByteArray((string)u.Attribute("hex")));
            Channels = e.Elements("channel").Select(c => (string)c.Attribute("value")).ToList();
        }

        public bool Reachable { get; set; }
        public string Protocol { get; set; }
        public string ActiveConfiguration { get; set; }
        public uint MotorRunning { get; set; }
        public uint ForcedLocal { get; set; }
        public bool Locked { get; internal set; }

        private static uint Number(string text)
        {
            return text.StartsWith("0x", StringComparison.Ordinal)
                ? uint.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : uint.Parse(text, CultureInfo.InvariantCulture);
        }

        public string GetWorkingPhysicalProtocol()
        {
            return Protocol;
        }

        /// <summary>timeout="true" answers yes at once, timeout="N" after N answers of no, and yes from then on.</summary>
        public bool IsInTimeout()
        {
            if (answersBeforeTimeout <= 0)
            {
                return answersBeforeTimeout == 0;
            }
            answersBeforeTimeout--;
            return false;
        }
    }

    /// <summary>The drive's StatesSynchro service: copies the drive's states into DeviceStates.</summary>
    public class StatesSynchro : SynchronousService
    {
        private const string StatePath = "MDL#Environment|CFG#DeviceStates|PRM#{0}|ATB#value";
        private readonly IDeviceBrick device;

        public StatesSynchro(IDeviceBrick owner)
            : base("StatesSynchro", owner)
        {
            device = owner;
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            Kernel k = (Kernel)kernel;
            k.Print("StatesSynchro " + device.DeviceId + " start=" + arguments[0]);
            if (!k.Drive.Reachable)
            {
                return new object[] { false };
            }
            device.ExtraDataParametersManager.GetAttribute(string.Format(StatePath, "MotorRunning")).ChangeFrom(this, k.Drive.MotorRunning);
            device.ExtraDataParametersManager.GetAttribute(string.Format(StatePath, "ForcedLocal")).ChangeFrom(this, k.Drive.ForcedLocal);
            return new object[] { true };
        }

        public override void End()
        {
            ((Kernel)kernel).Print("StatesSynchro " + device.DeviceId + " ended");
        }
    }

    /// <summary>The drive's GetModbusTCPChannelsOnSubDevice service: the drive's channels, comma separated.</summary>
    public class GetModbusTCPChannelsOnSubDevice : SynchronousService
    {
        public GetModbusTCPChannelsOnSubDevice(IDeviceBrick owner)
            : base("GetModbusTCPChannelsOnSubDevice", owner)
        {
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            return new object[] { string.Join(",", ((Kernel)kernel).Drive.Channels) };
        }
    }
}

namespace ATV71Dtm.Drive.DeviceServices.Common.Tools
{
    public enum LockStates
    {
        DeltaReading
    }

    /// <summary>Communication with the drive stand-in; every exchange needs Connect first.</summary>
    public class ServiceTools
    {
        protected readonly StandIn.Drive drive;
        private readonly object lockId = new object();

        public ServiceTools(string serviceId, IDeviceBrick device)
        {
            drive = ((Kernel)device.Kernel).Drive;
        }

        public IProtocolsManagerPort ProtocolsManager
        {
            get { return drive; }
        }

        public bool IsConnected { get; private set; }
        public bool DeviceIsLocked { get; private set; }

        public object UntypedLockId
        {
            get { return lockId; }
        }

        public bool Connect()
        {
            IsConnected = drive.Reachable;
            return IsConnected;
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        public bool LockDevice(LockStates state)
        {
            DeviceIsLocked = IsConnected && !drive.Locked;
            drive.Locked |= DeviceIsLocked;
            return DeviceIsLocked;
        }

        public bool UnlockDevice()
        {
            drive.Locked = false;
            DeviceIsLocked = false;
            return IsConnected;
        }

        public bool UploadUmasFile(UmasFileDescriptor file)
        {
            byte[] content;
            if (!IsConnected || !drive.UmasFiles.TryGetValue(file.Ids, out content))
            {
                return false;
            }
            file.Content = content;
            return true;
        }

        /// <summary>Reference, commercial reference and firmware version; null when not connected.</summary>
        public string[] ReadDeviceIdentification()
        {
            return IsConnected ? (string[])drive.Identification.Clone() : null;
        }

        public bool ReadRegister(ushort address, out ushort value)
        {
            value = 0;
            return IsConnected && drive.Registers.TryGetValue(address, out value);
        }

        public static void _ResetGlobalCommunicationLoss(IKernel kernel)
        {
        }

        public class UmasFileDescriptor
        {
            public UmasFileDescriptor(string name, byte idType, byte idSubType, byte idVersion, byte idSubVersion)
            {
                Ids = string.Join(".", new[] { idType, idSubType, idVersion, idSubVersion });
            }

            internal string Ids { get; private set; }
            public byte[] Content { get; set; }
        }
    }

    public static class ConfigurationTools
    {
        public enum ConfigurationId
        {
            Conf0,
            Conf1,
            Conf2
        }

        /// <summary>The configuration active on the drive; the port's when the drive does not answer.</summary>
        public static ConfigurationId _GetDriveActiveConfiguration(ServiceTools tools, IPs2ParametersManagerPort port)
        {
            string active = tools.Connect() ? ((StandIn.Drive)tools.ProtocolsManager).ActiveConfiguration : port.GetActiveConfID();
            tools.Disconnect();
            return (ConfigurationId)Enum.Parse(typeof(ConfigurationId), active);
        }
    }
}

namespace ATV71Dtm.Drive.DeviceServices.Common.Modbus.Tools
{
    public class ServiceToolsModbus : ServiceTools
    {
        public ServiceToolsModbus(string serviceId, IDeviceBrick device)
            : base(serviceId, device)
        {
        }
    }

    public class ServiceToolsModbusATV71 : ServiceToolsModbus
    {
        public ServiceToolsModbusATV71(string serviceId, IDeviceBrick device)
            : base(serviceId, device)
        {
        }
    }
}

namespace ATV71Dtm.Drive.DeviceServices.Common
{
    /// <summary>The CANopen link to the drive stand-in's objects.</summary>
    public class CanOpenPhysicalLayer
    {
        private readonly StandIn.Drive drive;
        private bool connected;

        public CanOpenPhysicalLayer(IDeviceBrick device)
        {
            drive = ((Kernel)device.Kernel).Drive;
        }

        public bool Connect()
        {
            connected = drive.Reachable;
            return connected;
        }

        public ushort? UploadUInt16Parameter(uint index)
        {
            ushort value;
            return connected && drive.CanOpenObjects.TryGetValue(index, out value) ? value : (ushort?)null;
        }

        public void Disconnect()
        {
            connected = false;
        }
    }
}

namespace ATV71Dtm.Drive.DeviceServices.Common.Connect
{
    public class SynchronizedModeManager
    {
        public bool IsStopSynchronizedModeRequested { get; internal set; }
    }

    /// <summary>
    /// Runs BeforeRun, then DoOneStep every wait time until a stop is requested or the owner's
    /// link is in time-out, then AfterRun.
    /// </summary>
    public abstract class SynchronizedModeAsynchronousServiceLoopBase : AsynchronousService
    {
        private readonly SynchronizedModeManager manager = new SynchronizedModeManager();
        private readonly ManualResetEvent stopped = new ManualResetEvent(false);
        private readonly log4net.ILog logger = log4net.LogManager.GetLogger("Dtm.Drive.SynchronizedMode");
        private readonly IDeviceBrick device;

        protected SynchronizedModeAsynchronousServiceLoopBase(string id, IDeviceBrick owner)
            : base(id, owner)
        {
            device = owner;
        }

        public int WaitTime { get; private set; }

        protected SynchronizedModeManager SynchronizedModeManager
        {
            get { return manager; }
        }

        protected log4net.ILog SynchronizedModeDebugLogger
        {
            get { return logger; }
        }

        protected void ChangeWaitTime(int waitTime)
        {
            WaitTime = waitTime;
        }

        protected abstract void DoOneStep();

        /// <summary>Stores the outcome as the result's first element; false when there is none.</summary>
        protected bool UpdateServiceReturnResult(object[] result, bool isSucceeded)
        {
            if (result == null || result.Length == 0)
            {
                return false;
            }
            result[0] = isSucceeded;
            return true;
        }

        protected override bool Loop()
        {
            while (!manager.IsStopSynchronizedModeRequested && !device.ProtocolsManager.IsInTimeout())
            {
                DoOneStep();
                stopped.WaitOne(WaitTime);
            }
            return manager.IsStopSynchronizedModeRequested;
        }

        public override void RequestStop()
        {
            manager.IsStopSynchronizedModeRequested = true;
            stopped.Set();
        }
    }
}

namespace Tools.Xml
{
    public static class Reading
    {
        public static System.Xml.XmlReader CreateXmlReaderFromFile(FilesManager filesManager, string path, bool ignoreComments, bool ignoreWhitespace)
        {
            return System.Xml.XmlReader.Create(path, new System.Xml.XmlReaderSettings { IgnoreComments = ignoreComments, IgnoreWhitespace = ignoreWhitespace });
        }
    }
}
