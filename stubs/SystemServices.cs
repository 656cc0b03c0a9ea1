// Stand-in of the host framework's system services and loader types: the topology update, the
// matching of device modules to load, the Modbus TCP channels base service, the loader's
// DeviceStructure (written and read as XML) and the hexadecimal text tool.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace DD.SysDev.System
{
    /// <summary>Runs BeforeTopologyUpdate, then AfterTopologyUpdate, with the dictionaries given.</summary>
    public abstract class TopologyService : SynchronousService
    {
        protected TopologyService(IServiceOwner serviceOwner)
            : base("TopologyService", serviceOwner)
        {
        }

        protected abstract void BeforeTopologyUpdate(Dictionary<string, string> unloadedDevices, Dictionary<string, string> loadedDevices);

        protected abstract void AfterTopologyUpdate(Dictionary<string, string> unloadedDevices, Dictionary<string, string> loadedDevices);

        protected override object[] DoExecute(params object[] arguments)
        {
            Dictionary<string, string> unloaded = arguments.Length > 0 ? arguments[0] as Dictionary<string, string> : null;
            Dictionary<string, string> loaded = arguments.Length > 1 ? arguments[1] as Dictionary<string, string> : null;
            unloaded = unloaded ?? new Dictionary<string, string>();
            loaded = loaded ?? new Dictionary<string, string>();
            BeforeTopologyUpdate(unloaded, loaded);
            AfterTopologyUpdate(unloaded, loaded);
            return new object[] { true };
        }
    }

    /// <summary>
    /// Registers its topology modules once, runs BeforeExecute, then writes the id of each module
    /// whose parameters all hold one of their values into the module's attribute; the result
    /// lists the ids written.
    /// </summary>
    public abstract class GetDevicesModulesToLoad : SynchronousService
    {
        protected readonly IDeviceBrick systemDevice;
        protected readonly List<TopologyModule> topologyModulesList = new List<TopologyModule>();
        private bool registered;

        protected GetDevicesModulesToLoad(IDeviceBrick serviceOwner)
            : base("GetDevicesModulesToLoad", serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        protected abstract void RegisterTopologyData();

        public virtual bool BeforeExecute()
        {
            return true;
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            if (!registered)
            {
                RegisterTopologyData();
                registered = true;
            }
            BeforeExecute();
            List<object> loaded = new List<object>();
            foreach (TopologyModule module in topologyModulesList.Where(m => m.Configuration.Parameters.All(Holds)))
            {
                systemDevice.ParametersManager.GetAttribute(module.AttributePath).ChangeFrom(this, module.Id);
                loaded.Add(module.Id);
            }
            return loaded.ToArray();
        }

        private bool Holds(TopologyParameter parameter)
        {
            IAttribute attribute = systemDevice.ParametersManager.GetAttribute(parameter.Path);
            return attribute != null && parameter.Values.Contains(attribute.AsString());
        }

        public class TopologyModule
        {
            public TopologyModule(string id, string attributePath, TopologyConfiguration configuration)
            {
                Id = id;
                AttributePath = attributePath;
                Configuration = configuration;
            }

            public string Id { get; private set; }
            public string AttributePath { get; private set; }
            public TopologyConfiguration Configuration { get; private set; }
        }

        public class TopologyConfiguration
        {
            public TopologyConfiguration(IEnumerable parameters)
            {
                Parameters = parameters.Cast<TopologyParameter>().ToList();
            }

            public List<TopologyParameter> Parameters { get; private set; }
        }

        public class TopologyParameter
        {
            public TopologyParameter(string path, List<string> values)
            {
                Path = path;
                Values = values;
            }

            public string Path { get; private set; }
            public List<string> Values { get; private set; }
        }
    }

    public abstract class GetModbusTCPChannels : SynchronousService
    {
        protected GetModbusTCPChannels(IServiceOwner serviceOwner)
            : base("GetModbusTCPChannels", serviceOwner)
        {
        }
    }

    public class LoaderConfigWrapper
    {
        private readonly List<KeyValuePair<string, string>> configFiles = new List<KeyValuePair<string, string>>();

        public string ConfigName { get; set; }

        public ConfigFileList ConfigFiles
        {
            get { return new ConfigFileList(configFiles); }
        }

        /// <summary>The files of one configuration, name and hexadecimal content, in order.</summary>
        public class ConfigFileList : IEnumerable<KeyValuePair<string, string>>
        {
            private readonly List<KeyValuePair<string, string>> files;

            internal ConfigFileList(List<KeyValuePair<string, string>> files)
            {
                this.files = files;
            }

            public void Add(string key, string value)
            {
                files.Add(new KeyValuePair<string, string>(key, value));
            }

            public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
            {
                return files.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }

    public class DeviceStructure
    {
        private readonly List<LoaderConfigWrapper> configuration = new List<LoaderConfigWrapper>();

        public List<LoaderConfigWrapper> Configuration { get { return configuration; } }
        public string DeviceID { get; set; }
        public string Slot { get; set; }
        public string CompatibilityData { get; set; }

        /// <summary>The structure as XML, which Parse reads back.</summary>
        public override string ToString()
        {
            return new XElement("DeviceStructure",
                new XAttribute("DeviceID", DeviceID ?? string.Empty),
                new XAttribute("Slot", Slot ?? string.Empty),
                new XAttribute("CompatibilityData", CompatibilityData ?? string.Empty),
                configuration.Select(c => new XElement("Configuration", new XAttribute("ConfigName", c.ConfigName),
                    c.ConfigFiles.Select(f => new XElement("File", new XAttribute("Name", f.Key), f.Value))))).ToString();
        }

        public static DeviceStructure Parse(string xml)
        {
            XElement root = XElement.Parse(xml);
            DeviceStructure structure = new DeviceStructure
            {
                DeviceID = (string)root.Attribute("DeviceID"),
                Slot = (string)root.Attribute("Slot"),
                CompatibilityData = (string)root.Attribute("CompatibilityData")
            };
            foreach (XElement c in root.Elements("Configuration"))
            {
                LoaderConfigWrapper wrapper = new LoaderConfigWrapper { ConfigName = (string)c.Attribute("ConfigName") };
                foreach (XElement f in c.Elements("File"))
                {
                    wrapper.ConfigFiles.Add((string)f.Attribute("Name"), f.Value);
                }
                structure.Configuration.Add(wrapper);
            }
            return structure;
        }
    }

    public static class HexaTool
    {
        public static byte[] HexaStringToByteArray(string hexa)
        {
            byte[] bytes = new byte[hexa.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hexa.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return bytes;
        }

        public static string ByteArrayToHexaString(byte[] bytes)
        {
            StringBuilder hexa = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                hexa.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            return hexa.ToString();
        }
    }
}
