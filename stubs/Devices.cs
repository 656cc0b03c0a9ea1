// Stand-in of the host framework's device tree: the system device and its sub-devices as the
// device description gives them, with their parameter bricks, their services, the protocols
// manager of the drive stand-in and the GUI and functions managers of the host.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.FM.Architecture;
using DD.ProtMgr.Architecture;
using GUIManager.Architecture;
using ParametersManager.Architecture;
using Ps2ParametersManager;

namespace DD.SysDev.Architecture
{
    public interface IDeviceBrick : IServiceOwner, IArchitectureElement
    {
        string DeviceId { get; }
        string FullId { get; }
        IDeviceBrick ParentDevice { get; }
        Dictionary<string, IDeviceBrick> SubDevices { get; }
        IParametersManagerPort ParametersManager { get; }
        IParametersManagerPort ExtraDataParametersManager { get; }
        IProtocolsManagerPort ProtocolsManager { get; }
        bool SynchronousServiceExists(string serviceId);
        object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments);
        void EndSynchronousDeviceService(string serviceId);
    }

    public class DeviceBrick : IDeviceBrick
    {
        private readonly Kernel kernel;
        private readonly Dictionary<string, SynchronousService> services = new Dictionary<string, SynchronousService>();
        private readonly Dictionary<string, IDeviceBrick> subDevices = new Dictionary<string, IDeviceBrick>();
        private IParametersManagerPort parametersManager;
        private IParametersManagerPort extraDataParametersManager;

        /// <summary>
        /// A device element: id, data (its data folder, relative to the description), parameters
        /// (its models), service elements (class of a stand-in service) and device elements (its
        /// sub-devices, whose bricks are named "DEV#Drive$DEV#RsxOB1" after their chain).
        /// </summary>
        internal DeviceBrick(Kernel kernel, XElement e, string folder, DeviceBrick parent, string chain)
        {
            this.kernel = kernel;
            ParentDevice = parent;
            DeviceId = (string)e.Attribute("id") ?? "SystemDevice";
            FullId = chain ?? DeviceId;
            DataFolder = Path.Combine(folder, (string)e.Attribute("data") ?? ".");
            if (parent == null)
            {
                parametersManager = new ParametersManagerBrick(kernel, string.Format(ArchitectureLayer.Architecture.Kernel.SystemParametersPath, kernel.DomainId), e.Element("parameters"));
                extraDataParametersManager = new ParametersManagerBrick(kernel, string.Format(ArchitectureLayer.Architecture.Kernel.SystemExtraDataPath, kernel.DomainId), e.Element("extra"));
            }
            else
            {
                parametersManager = new Ps2ParametersManagerBrick(kernel, string.Format(ArchitectureLayer.Architecture.Kernel.DeviceParametersPath, kernel.DomainId, chain), e.Element("parameters"));
                extraDataParametersManager = parent.extraDataParametersManager;
            }
            foreach (XElement d in e.Elements("device"))
            {
                string id = (string)d.Attribute("id");
                subDevices[id] = new DeviceBrick(kernel, d, folder, this, (chain == null ? string.Empty : chain + "$") + "DEV#" + id);
            }
            foreach (XElement s in e.Elements("service"))
            {
                AddService((SynchronousService)ArchitectureLayer.Architecture.Kernel.CreateService(ArchitectureLayer.Architecture.Kernel.FindType((string)s.Attribute("class")), this));
            }
        }

        public string DeviceId { get; private set; }
        public string FullId { get; private set; }
        public IKernel Kernel { get { return kernel; } }
        public IDeviceBrick ParentDevice { get; private set; }
        public Dictionary<string, IDeviceBrick> SubDevices { get { return subDevices; } }
        public IParametersManagerPort ParametersManager { get { return parametersManager; } }
        public IParametersManagerPort ExtraDataParametersManager { get { return extraDataParametersManager; } }
        public IProtocolsManagerPort ProtocolsManager { get { return kernel.Drive; } }
        internal string DataFolder { get; private set; }

        internal void AddService(SynchronousService service)
        {
            services[service.Id] = service;
        }

        internal SynchronousService GetService(string serviceId)
        {
            SynchronousService service;
            services.TryGetValue(serviceId, out service);
            return service;
        }

        public bool SynchronousServiceExists(string serviceId)
        {
            return services.ContainsKey(serviceId);
        }

        public object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments)
        {
            return services[serviceId].Execute(arguments);
        }

        public void EndSynchronousDeviceService(string serviceId)
        {
            services[serviceId].End();
        }
    }

    public class SystemDeviceBrick : DeviceBrick
    {
        public readonly GUIManagerBrick guiManager;
        public readonly FunctionsManagerBrick functionManager;

        internal SystemDeviceBrick(Kernel kernel, XElement e, string folder)
            : base(kernel, e, folder, null, null)
        {
            guiManager = new GUIManagerBrick(kernel);
            functionManager = new FunctionsManagerBrick(kernel);
        }

        public IProtocolsManagerPort ProtocolManager
        {
            get { return ProtocolsManager; }
        }
    }
}

namespace DD.ProtMgr.Architecture
{
    public interface IProtocolsManagerPort
    {
        string GetWorkingPhysicalProtocol();
        bool IsInTimeout();
    }
}

namespace GUIManager.Architecture
{
    /// <summary>The host's GUI: it prints each functional property set.</summary>
    public class GUIManagerBrick
    {
        private readonly Kernel kernel;

        internal GUIManagerBrick(Kernel kernel)
        {
            this.kernel = kernel;
        }

        public void SetFunctionalProperty(string widgetId, string property, object value)
        {
            kernel.Print("gui " + widgetId + " " + property + " = " + value);
        }

        public void SetFunctionalProperty(string property, object[] values)
        {
            kernel.Print("gui " + property + " = " + string.Join(", ", values.Select(v => v.ToString())));
        }
    }
}
