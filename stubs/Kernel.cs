// Stand-in of the host framework's kernel. It builds the system device, its sub-devices, their
// parameter models and the drive stand-in from a device description file (see README), creates
// the declared stand-in services and the services of a plug-in assembly by reflection, and
// prints what the services do: attribute changes, stored files, errors, GUI properties, dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;

namespace ArchitectureLayer.Architecture
{
    public interface IArchitectureElement
    {
    }

    public interface IKernel
    {
        string DomainId { get; }
        ElementsProvider ElementsProvider { get; }
        ServicesManager ServicesManager { get; }
        FilesManager FilesManager { get; }
        string GetFullAbsoluteDataPath(IArchitectureElement device, string relativePath);
    }

    public class FilesManager
    {
    }

    /// <summary>Resolves bricks by path, and "brick|MDL#..." full paths to their element.</summary>
    public class ElementsProvider
    {
        internal readonly Dictionary<string, object> bricks = new Dictionary<string, object>();

        public object GetElement(string path)
        {
            int bar = path.IndexOf('|');
            object brick;
            bricks.TryGetValue(bar < 0 ? path : path.Substring(0, bar), out brick);
            if (bar < 0 || brick == null)
            {
                return brick;
            }
            return ((ParametersManagerBrick)brick).GetElement(path.Substring(bar + 1));
        }

        public T GetElement<T>(string path) where T : class
        {
            return GetElement(path) as T;
        }
    }

    public class ServicesManager
    {
        private readonly Kernel kernel;
        internal readonly Dictionary<string, SynchronousService> internalServices = new Dictionary<string, SynchronousService>();

        internal ServicesManager(Kernel kernel)
        {
            this.kernel = kernel;
        }

        public void NotifyError(ErrorLevel level, string text)
        {
            kernel.Print("error " + level + ": " + text);
        }

        public object[] ExecuteInternalService(string id, params object[] arguments)
        {
            return internalServices[id].Execute(arguments);
        }
    }

    public class Kernel : IKernel
    {
        public const string SystemParametersPath = "{0}#SystemDeviceModule#SystemDeviceModule.CD.ParameterModel";
        public const string SystemExtraDataPath = "{0}#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
        public const string DeviceParametersPath = "{0}#{1}#DeviceModule.CD.ParameterModel";
        public const string FunctionsManagerPath = "{0}#FunctionModule#FunctionModule.DD.UserFunctions";

        private readonly ElementsProvider elementsProvider = new ElementsProvider();
        private readonly FilesManager filesManager = new FilesManager();
        private readonly ServicesManager servicesManager;
        private readonly Dictionary<string, AsynchronousService> asynchronousServices = new Dictionary<string, AsynchronousService>();

        /// <summary>Where the kernel prints what happens: standard error unless a test sets it.</summary>
        public TextWriter Out = Console.Error;

        public string DomainId { get; private set; }
        public ElementsProvider ElementsProvider { get { return elementsProvider; } }
        public ServicesManager ServicesManager { get { return servicesManager; } }
        public FilesManager FilesManager { get { return filesManager; } }
        public StandIn.Drive Drive { get; private set; }
        public SystemDeviceBrick SystemDevice { get; private set; }

        private Kernel()
        {
            servicesManager = new ServicesManager(this);
        }

        public void Print(string line)
        {
            Out.WriteLine(line);
        }

        public string GetFullAbsoluteDataPath(IArchitectureElement device, string relativePath)
        {
            return Path.GetFullPath(Path.Combine(((DeviceBrick)device).DataFolder, relativePath));
        }

        internal void AddBrick(string path, object brick)
        {
            elementsProvider.bricks[path] = brick;
        }

        /// <summary>Builds a kernel from a device description file.</summary>
        public static Kernel Load(string descriptionFile)
        {
            XElement root = XDocument.Load(descriptionFile).Root;
            Kernel kernel = new Kernel();
            kernel.DomainId = (string)root.Attribute("domain");
            kernel.Drive = new StandIn.Drive(root.Element("drive"));
            string folder = Path.GetDirectoryName(Path.GetFullPath(descriptionFile));
            kernel.SystemDevice = new SystemDeviceBrick(kernel, root.Element("system"), folder);
            kernel.AddBrick(string.Format(FunctionsManagerPath, kernel.DomainId), kernel.SystemDevice.functionManager);
            return kernel;
        }

        /// <summary>
        /// Creates every concrete service class of the assembly with the system device as owner,
        /// as the framework does: parameter services become internal services, the other
        /// synchronous ones services of the system device.
        /// </summary>
        public void CreateServices(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes().Where(t => !t.IsAbstract && typeof(Service).IsAssignableFrom(t)))
            {
                Service service = (Service)CreateService(type, SystemDevice);
                if (service is ParametersManager.Services.ParametersManagerServices)
                {
                    servicesManager.internalServices[service.Id] = (SynchronousService)service;
                }
                else if (service is SynchronousService)
                {
                    SystemDevice.AddService((SynchronousService)service);
                }
                else
                {
                    asynchronousServices[service.Id] = (AsynchronousService)service;
                }
            }
        }

        /// <summary>A service created by CreateServices, by its id.</summary>
        public Service FindService(string id)
        {
            SynchronousService service;
            if (servicesManager.internalServices.TryGetValue(id, out service))
            {
                return service;
            }
            AsynchronousService asynchronous;
            if (asynchronousServices.TryGetValue(id, out asynchronous))
            {
                return asynchronous;
            }
            return SystemDevice.GetService(id);
        }

        internal static object CreateService(Type type, IDeviceBrick owner)
        {
            ConstructorInfo constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .First(c => c.GetParameters().Length == 1);
            return constructor.Invoke(new object[] { owner });
        }

        internal static Type FindType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
        }
    }
}

namespace ArchitectureLayer.Architecture.Attributes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DefaultServiceAttribute : Attribute
    {
        public DefaultServiceAttribute(bool isDefault)
        {
        }
    }
}
