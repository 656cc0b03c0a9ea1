// Stand-in of the host framework's parameter manager: models, nested configurations, parameters,
// typed attributes with properties, groups and files, read from the device description, and
// the paths "MDL#model|CFG#configuration|...|PRM#parameter|ATB#attribute|PPT#property" that name
// them. A CFG segment finds its configuration at any depth; CFG#RAM is a model's active
// configuration. Every attribute change and stored file is printed by the kernel.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ArchitectureLayer.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Architecture;
using StandIn;

namespace ParametersManager.Valorizations
{
    public static class ElementPath
    {
        public static IAttribute GetAttribute(string fullPath, IKernel kernel)
        {
            return kernel.ElementsProvider.GetElement(fullPath) as IAttribute;
        }

        public static string _CreatePathFromNodes(params string[] nodes)
        {
            return string.Join("|", nodes);
        }

        public static string _CreateNode(string kind, string id)
        {
            return kind + "#" + id;
        }
    }
}

namespace ParametersManager.Valorizations.Attributes
{
    public interface IAttribute
    {
        string Id { get; }
        object Parent { get; }
        /// <summary>Path of the brick that holds the attribute.</summary>
        string PMId { get; }
        object AsObject();
        string AsString();
        string AsDisplayedValue();
        bool ChangeFrom(object sender, object value);
        bool ChangeFromString(object sender, string value);
    }
}

namespace ParametersManager.Valorizations.Attributes.Enum
{
    public interface IEnumerableAttribute : IAttribute
    {
        /// <summary>The label of a code, null when the code has none.</summary>
        string GetDisplayedValueFromCode(string code);
        IList<string> GetPossibleDisplayedValues();
    }
}

namespace ParametersManager.Valorizations.Parameters
{
    public interface IParameter
    {
        string Id { get; }
        string TemplateId { get; }
        IAttribute GetAttribute(string id);
    }
}

namespace ParametersManager.Valorizations.Configurations
{
    public interface IConfiguration
    {
        string Id { get; }
        IParameter GetParameter(string id);
        IList<IParameter> GetParameters();
    }
}

namespace ParametersManager.Valorizations.Groups
{
    public interface IGroup
    {
        string Id { get; }
        IList<IGroup> GetSubgroups();
        IList<IParameter> GetParameters();
    }
}

namespace ParametersManager.Valorizations.Model
{
    public interface IModel
    {
        string Id { get; }
        IConfiguration GetConfiguration(string id);
        /// <summary>A group by its dotted path, e.g. "ParametersListDataSources.TVMenu".</summary>
        IGroup GetGroup(string id);
        void SetFileContent(string name, string version, byte[] content);
        bool FileExists(string name, string version);
        byte[] GetFileContent(string name, string version);
    }
}

namespace ParametersManager.Architecture
{
    public interface IParametersManagerPort
    {
        object GetElement(string path);
        IAttribute GetAttribute(string path);
        IModel GetModel(string id);
        IList<IModel> GetModels();
    }

    public class ParametersManagerBrick : IArchitectureElement, IParametersManagerPort
    {
        internal readonly Kernel kernel;
        private readonly List<ModelNode> models = new List<ModelNode>();

        internal ParametersManagerBrick(Kernel kernel, string path, XElement description)
        {
            this.kernel = kernel;
            Path = path;
            kernel.AddBrick(path, this);
            if (description != null)
            {
                models.AddRange(description.Elements("model").Select(m => new ModelNode(this, m)));
            }
        }

        public string Path { get; private set; }

        public IParametersManagerPort parameterManagerPort
        {
            get { return this; }
        }

        internal IEnumerable<ModelNode> Models
        {
            get { return models; }
        }

        public IModel GetModel(string id)
        {
            return models.FirstOrDefault(m => m.Id == id);
        }

        public IList<IModel> GetModels()
        {
            return models.Cast<IModel>().ToList();
        }

        public IAttribute GetAttribute(string path)
        {
            return GetElement(path) as IAttribute;
        }

        public object GetElement(string path)
        {
            object current = null;
            foreach (string segment in path.Split('|'))
            {
                int hash = segment.IndexOf('#');
                string kind = hash < 0 ? segment : segment.Substring(0, hash);
                string id = segment.Substring(hash + 1);
                switch (kind)
                {
                    case "MDL":
                        current = current == null ? GetModel(id) : null;
                        break;
                    case "CFG":
                        current = current is ModelNode ? (object)((ModelNode)current).GetConfiguration(id)
                            : current is ConfigurationNode ? ((ConfigurationNode)current).Find(id) : null;
                        break;
                    case "PRM":
                        current = current is ConfigurationNode ? ((ConfigurationNode)current).GetParameter(id) : null;
                        break;
                    case "ATB":
                        current = current is ParameterNode ? ((ParameterNode)current).GetAttribute(id)
                            : current is ConfigurationNode ? ((ConfigurationNode)current).GetAttribute(id) : null;
                        break;
                    case "PPT":
                        current = current is AttributeNode ? ((AttributeNode)current).GetProperty(id) : null;
                        break;
                    default:
                        current = null;
                        break;
                }
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }
    }
}

namespace StandIn
{
    internal class ModelNode : IModel
    {
        internal readonly ParametersManagerBrick brick;
        private readonly List<ConfigurationNode> configurations = new List<ConfigurationNode>();
        private readonly GroupNode groups;
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        internal ModelNode(ParametersManagerBrick brick, XElement e)
        {
            this.brick = brick;
            Id = (string)e.Attribute("id");
            Active = (string)e.Attribute("active");
            Path = "MDL#" + Id;
            foreach (XElement c in e.Elements("cfg"))
            {
                configurations.Add(new ConfigurationNode(this, null, c));
            }
            groups = new GroupNode(this, e, string.Empty);
        }

        public string Id { get; private set; }
        internal string Path { get; private set; }

        /// <summary>The active configuration that CFG#RAM stands for, null when the model has none.</summary>
        internal string Active { get; set; }

        public IConfiguration GetConfiguration(string id)
        {
            return Find(id == "RAM" && Active != null ? Active : id);
        }

        internal ConfigurationNode Find(string id)
        {
            return ConfigurationNode.FindIn(configurations, id);
        }

        /// <summary>A parameter of the active configuration, or of the first one that holds it.</summary>
        internal IParameter FindParameter(string id)
        {
            if (Active != null)
            {
                return Find(Active).GetParameter(id);
            }
            return configurations.Select(c => c.FindParameter(id)).FirstOrDefault(p => p != null);
        }

        public IGroup GetGroup(string id)
        {
            GroupNode group = groups;
            foreach (string part in id.Split('.'))
            {
                group = group == null ? null : group.Subgroups.FirstOrDefault(g => g.Id == part);
            }
            return group;
        }

        /// <summary>Files are kept per configuration: the given one, else the active one.</summary>
        private string FileKey(string name, string version, string configuration = null)
        {
            return (configuration ?? Active ?? string.Empty) + "|" + name + "|" + version;
        }

        internal void StoreFile(string configuration, string name, string version, byte[] content)
        {
            files[FileKey(name, version, configuration)] = content;
        }

        public void SetFileContent(string name, string version, byte[] content)
        {
            files[FileKey(name, version)] = content;
            brick.kernel.Print(string.Format("file {0}|{1}|CFG#{2} {3} {4} = {5}", brick.Path, Path, Active, name, version,
                DD.SysDev.System.HexaTool.ByteArrayToHexaString(content)));
        }

        public bool FileExists(string name, string version)
        {
            return files.ContainsKey(FileKey(name, version));
        }

        public byte[] GetFileContent(string name, string version)
        {
            byte[] content;
            files.TryGetValue(FileKey(name, version), out content);
            return content;
        }
    }

    internal class ConfigurationNode : IConfiguration
    {
        private readonly List<ConfigurationNode> configurations = new List<ConfigurationNode>();
        private readonly List<ParameterNode> parameters = new List<ParameterNode>();
        private readonly List<AttributeNode> attributes = new List<AttributeNode>();

        /// <summary>
        /// A cfg element with like="Conf0" starts from the parameters of that sibling
        /// configuration; its own prm elements replace those of the same id.
        /// </summary>
        internal ConfigurationNode(ModelNode model, ConfigurationNode parent, XElement e)
        {
            Id = (string)e.Attribute("id");
            Path = (parent == null ? model.Path : parent.Path) + "|CFG#" + Id;
            string like = (string)e.Attribute("like");
            IEnumerable<XElement> children = e.Elements();
            if (like != null)
            {
                children = e.Parent.Elements("cfg").First(s => (string)s.Attribute("id") == like).Elements().Concat(children);
            }
            foreach (XElement child in children)
            {
                switch (child.Name.LocalName)
                {
                    case "cfg":
                        configurations.Add(new ConfigurationNode(model, this, child));
                        break;
                    case "prm":
                        ParameterNode parameter = new ParameterNode(model.brick, Path, child);
                        parameters.RemoveAll(p => p.Id == parameter.Id);
                        parameters.Add(parameter);
                        break;
                    case "atb":
                        attributes.Add(new AttributeNode.Builder(model.brick, Path, this).Build(child));
                        break;
                    case "file":
                        model.StoreFile(Id, (string)child.Attribute("name"), (string)child.Attribute("version") ?? "V1",
                            DD.SysDev.System.HexaTool.HexaStringToByteArray((string)child.Attribute("hex")));
                        break;
                }
            }
        }

        public string Id { get; private set; }
        internal string Path { get; private set; }

        internal ConfigurationNode Find(string id)
        {
            return FindIn(configurations, id);
        }

        /// <summary>The configuration of that id at any depth below these ones.</summary>
        internal static ConfigurationNode FindIn(List<ConfigurationNode> configurations, string id)
        {
            foreach (ConfigurationNode c in configurations)
            {
                ConfigurationNode found = c.Id == id ? c : c.Find(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal IParameter FindParameter(string id)
        {
            return GetParameter(id) ?? configurations.Select(c => c.FindParameter(id)).FirstOrDefault(p => p != null);
        }

        public IParameter GetParameter(string id)
        {
            return parameters.FirstOrDefault(p => p.Id == id);
        }

        public IList<IParameter> GetParameters()
        {
            return parameters.Cast<IParameter>().ToList();
        }

        internal IAttribute GetAttribute(string id)
        {
            return attributes.FirstOrDefault(a => a.Id == id);
        }
    }

    internal class ParameterNode : IParameter
    {
        private readonly List<AttributeNode> attributes = new List<AttributeNode>();

        /// <summary>
        /// Short form: value (with type, enum, unit, min, max) gives the attributes Value, Mnemo,
        /// UnitLabel, MinValue, MaxValue, CompareValue and IsDifferentFromValue; atb elements add
        /// any other.
        /// </summary>
        internal ParameterNode(ParametersManagerBrick brick, string parentPath, XElement e)
        {
            Id = (string)e.Attribute("id");
            TemplateId = (string)e.Attribute("template") ?? string.Empty;
            Mixed = (bool?)e.Attribute("mixed") ?? false;
            AttributeNode.Builder builder = new AttributeNode.Builder(brick, parentPath + "|PRM#" + Id, this);
            string type = (string)e.Attribute("type");
            if (e.Attribute("value") != null)
            {
                attributes.Add(builder.Build("Value", e.Attribute("enum") != null ? "enum" : type, (string)e.Attribute("value"), (string)e.Attribute("enum")));
                attributes.Add(builder.Build("Mnemo", null, Id, null));
                attributes.Add(builder.Build("CompareValue", null, string.Empty, null));
                attributes.Add(builder.Build("IsDifferentFromValue", "bool", "False", null));
            }
            if (e.Attribute("unit") != null)
            {
                attributes.Add(builder.Build("UnitLabel", null, (string)e.Attribute("unit"), null));
            }
            if (e.Attribute("min") != null)
            {
                attributes.Add(builder.Build("MinValue", type, (string)e.Attribute("min"), null));
                attributes.Add(builder.Build("MaxValue", type, (string)e.Attribute("max"), null));
            }
            attributes.AddRange(e.Elements("atb").Select(builder.Build));
        }

        public string Id { get; private set; }
        public string TemplateId { get; private set; }
        internal bool Mixed { get; private set; }

        public IAttribute GetAttribute(string id)
        {
            return attributes.FirstOrDefault(a => a.Id == id);
        }
    }

    internal class AttributeNode : IAttribute
    {
        private readonly ParametersManagerBrick brick;
        private readonly string type;
        private readonly List<AttributeNode> properties = new List<AttributeNode>();
        private object value;

        /// <summary>Builds the attributes of one parent element.</summary>
        internal class Builder
        {
            private readonly ParametersManagerBrick brick;
            private readonly string parentPath;
            private readonly object parent;

            internal Builder(ParametersManagerBrick brick, string parentPath, object parent)
            {
                this.brick = brick;
                this.parentPath = parentPath;
                this.parent = parent;
            }

            internal AttributeNode Build(string id, string type, string text, string enumeration)
            {
                AttributeNode attribute = enumeration == null
                    ? new AttributeNode(brick, parentPath + "|ATB#" + id, parent, id, type ?? "string")
                    : new EnumAttributeNode(brick, parentPath + "|ATB#" + id, parent, id, enumeration);
                if (!string.IsNullOrEmpty(text) || attribute.type == "string" || attribute.type == "list")
                {
                    attribute.value = attribute.Coerce(text ?? string.Empty);
                }
                return attribute;
            }

            internal AttributeNode Build(XElement e)
            {
                AttributeNode attribute = Build((string)e.Attribute("id"), (string)e.Attribute("type"), (string)e.Attribute("value"), (string)e.Attribute("enum"));
                Builder properties = new Builder(brick, attribute.Path, attribute);
                attribute.properties.AddRange(e.Elements("ppt").Select(properties.Build));
                return attribute;
            }
        }

        protected AttributeNode(ParametersManagerBrick brick, string path, object parent, string id, string type)
        {
            this.brick = brick;
            this.type = type;
            Path = path;
            Parent = parent;
            Id = id;
        }

        public string Id { get; private set; }
        public object Parent { get; private set; }
        internal string Path { get; private set; }

        public string PMId
        {
            get { return brick.Path; }
        }

        internal AttributeNode GetProperty(string id)
        {
            return properties.FirstOrDefault(p => p.Id == id);
        }

        /// <summary>Converts a value to the attribute's type; throws when it does not convert.</summary>
        private object Coerce(object v)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            switch (type)
            {
                case "list":
                    return v as List<string> ?? Convert.ToString(v, c).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                case "uint":
                    return Convert.ToUInt32(v, c);
                case "int":
                case "enum":
                    return Convert.ToInt32(v, c);
                case "bool":
                    return Convert.ToBoolean(v, c);
                default:
                    return Convert.ToString(v, c);
            }
        }

        public object AsObject()
        {
            return value;
        }

        public string AsString()
        {
            List<string> list = value as List<string>;
            return list != null ? string.Join(";", list) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public virtual string AsDisplayedValue()
        {
            return AsString();
        }

        public bool ChangeFrom(object sender, object newValue)
        {
            try
            {
                value = Coerce(newValue);
            }
            catch (Exception)
            {
                return false;
            }
            brick.kernel.Print(PMId + "|" + Path + " = " + AsString());
            return true;
        }

        public bool ChangeFromString(object sender, string newValue)
        {
            return ChangeFrom(sender, newValue);
        }
    }

    /// <summary>An attribute whose value is a code of an enumeration of code and label pairs.</summary>
    internal class EnumAttributeNode : AttributeNode, IEnumerableAttribute
    {
        internal readonly List<KeyValuePair<string, string>> codes;

        internal EnumAttributeNode(ParametersManagerBrick brick, string path, object parent, string id, string enumeration)
            : base(brick, path, parent, id, "enum")
        {
            codes = enumeration.Split(';').Select(p => p.Split(':'))
                .Select(p => new KeyValuePair<string, string>(p[0], p[1])).ToList();
        }

        public string GetDisplayedValueFromCode(string code)
        {
            return codes.Where(p => p.Key == code).Select(p => p.Value).FirstOrDefault();
        }

        internal string GetCodeFromDisplayedValue(string label)
        {
            return codes.Where(p => p.Value == label).Select(p => p.Key).FirstOrDefault();
        }

        public IList<string> GetPossibleDisplayedValues()
        {
            return codes.Select(p => p.Value).ToList();
        }

        public override string AsDisplayedValue()
        {
            return GetDisplayedValueFromCode(AsString()) ?? AsString();
        }
    }

    internal class GroupNode : IGroup
    {
        private readonly ModelNode model;
        private readonly List<string> parameterIds;

        internal GroupNode(ModelNode model, XElement e, string id)
        {
            this.model = model;
            Id = id;
            parameterIds = ((string)e.Attribute("params") ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            Subgroups = e.Elements("group").Select(g => new GroupNode(model, g, (string)g.Attribute("id"))).ToList();
        }

        public string Id { get; private set; }
        internal List<GroupNode> Subgroups { get; private set; }

        public IList<IGroup> GetSubgroups()
        {
            return Subgroups.Cast<IGroup>().ToList();
        }

        public IList<IParameter> GetParameters()
        {
            return parameterIds.Select(model.FindParameter).Where(p => p != null).ToList();
        }
    }
}
