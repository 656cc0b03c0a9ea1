// Joins the services to the stand-in host as the example does, on the sample description or on
// a variant of it.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;

// The dialogs of two test classes must not be shown at once from two threads under Mono.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    internal class Host
    {
        public readonly Kernel Kernel;
        public readonly StringWriter Printed = new StringWriter();

        /// <summary>The sample lift description, changed by edit before it is loaded.</summary>
        public Host(Action<XElement> edit = null)
        {
            XElement description = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lift.xml"));
            if (edit != null)
            {
                edit(description);
            }
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            description.Save(file);
            Kernel = Kernel.Load(file);
            File.Delete(file);
            Kernel.Out = Printed;
            Kernel.CreateServices(typeof(ATV71SystemCommonServices.Loader.LoaderGetProtocolID).Assembly);
        }

        public object[] Run(string serviceId, params object[] arguments)
        {
            return ((SynchronousService)Kernel.FindService(serviceId)).Execute(arguments);
        }

        public string Value(string fullPath)
        {
            return ParametersManager.Valorizations.ElementPath.GetAttribute(fullPath, Kernel).AsString();
        }

        /// <summary>The element of the description with that id attribute.</summary>
        public static XElement Find(XElement description, string id)
        {
            return description.Descendants().First(e => (string)e.Attribute("id") == id);
        }
    }
}
