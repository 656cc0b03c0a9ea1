/*
 * Serializes the parameter values of every sub-device into one XML string, returned as the only
 * element of the result array. GetInstanceData turns each sub-device into a device element holding
 * one configuration element for each of Conf0, Conf1 and Conf2, with a parameter element for each
 * parameter. DoExecute concatenates these fragments and wraps them in a temporary root so they
 * parse as one document. It then imports their nodes under a DTM root whose id is the kernel's
 * domain id. When the owner is not a device brick or has no sub-device collection, the array holds
 * null.
 */
using System.Collections.Generic;
using System.Linq;

using ArchitectureLayer.Services;

using DD.SysDev.Architecture;

using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

using ATV71SystemCommonServices.Loader;
using System.Xml;

namespace ATV71SystemCommonServices.src.Compare
{
    /// <summary>
    /// Service permettant de récuperer les données de l'instance courante du device
    /// </summary>     
    internal class GetCurrentInstanceData : SynchronousService
    {
        //====================================================================
        // VARIABLE
        //====================================================================
        /// <summary>
        /// Attribut du service
        /// </summary>
        private const string GET_INSTANCE_DATA_SERVICE_ID = "GetCurrentInstanceData";
        /// <summary>
        /// Name of the parameter attribute written as the value attribute of each parameter
        /// element.
        /// </summary>
        private const string VALUE_ATT_NAME = "Value";
        /// <summary>
        /// Name of the parameter attribute written as the id attribute of each parameter element.
        /// </summary>
        private const string MNEMO_ATT_NAME = "Mnemo";
        /// <summary>
        /// Null when the owner is not an IDeviceBrick, because the constructor uses an as cast.
        /// </summary>
        readonly IDeviceBrick systemDevice;

        //====================================================================
        // CONSTRUCTOR
        //====================================================================
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="serviceOwner">IDeviceBrick</param>
        public GetCurrentInstanceData(IServiceOwner serviceOwner)
            : base(GET_INSTANCE_DATA_SERVICE_ID, serviceOwner)
        {
            this.systemDevice = serviceOwner as IDeviceBrick;
        }

        //====================================================================
        // PROTECTED METHOD
        //====================================================================
        /// <summary>
        /// Réalise l'exécution du service ce qui en l'occurrence correspond à obtenir le "backup" des données presentes sur le chaneset
        /// </summary>
        /// <param name="arguments">Les arguments</param>
        /// <returns>Les données</returns>       
        protected override object[] DoExecute(params object[] arguments)
        {
            // Single slot; it stays null unless the owner and its sub-devices are present.
            object[] dataToReturn = new object[1];

            // le systeme nous renvoit toujours un device
            if (this.systemDevice != null && this.systemDevice.SubDevices != null)
            {
                string instanceData = string.Empty;

                foreach (IDeviceBrick device in this.systemDevice.SubDevices.Values)
                {
                    // Each pass adds the device element of one sub-device.
                    instanceData += GetInstanceData(device);
                }

                // Output document that receives the DTM root and the device elements imported into
                // it.
                XmlDocument instanceDeviceXMLDoc = new System.Xml.XmlDocument();
                XmlElement newElem = instanceDeviceXMLDoc.CreateElement("DTM");

                XmlAttribute attribute = instanceDeviceXMLDoc.CreateAttribute("id");
                // Holds the kernel's domain id, so the output is tied to the current domain.
                attribute.Value = this.systemDevice.Kernel.DomainId;

                newElem.Attributes.Append(attribute);
                instanceDeviceXMLDoc.AppendChild(newElem);

                // adding all the device parameters  datas to the instance datas received
                if (!string.IsNullOrEmpty(instanceData))
                {
                    XmlDocument deviceDocument = new XmlDocument();
                    // instanceData comes from GetInstanceData, so it is one "device" element a
                    // sub-device, read under a root element of its own.
                    deviceDocument.LoadXml("<DTM>" + instanceData + "</DTM>");

                    // Each child is one device element; they are imported because nodes from
                    // another XmlDocument cannot be appended directly.
                    foreach (XmlNode deviceNode in deviceDocument.DocumentElement.ChildNodes)
                    {
                        // Deep import copies the configuration and parameter children along with
                        // the device element.
                        XmlNode importedDeviceNode = instanceDeviceXMLDoc.ImportNode(deviceNode, true);

                        newElem.AppendChild(importedDeviceNode);
                    }
                }

                // InnerXml has no XML declaration. With no sub-devices, the result is an empty DTM
                // element carrying only its id.
                dataToReturn[0] = instanceDeviceXMLDoc.InnerXml;
            }
            return dataToReturn;
        }

       //====================================================================
        // PRIVATE METHOD
        //====================================================================
        private string GetInstanceData(IDeviceBrick device)
        { 	
            // les models devrait JAMAIS etre null...
            string[] configMnemo = { "Conf0", "Conf1", "Conf2" };

            // A separate document for each device, so each call returns a standalone device
            // fragment.
            XmlDocument instanceDeviceXMLDoc = new System.Xml.XmlDocument();
            XmlElement newElemDevice = instanceDeviceXMLDoc.CreateElement("device");

            XmlAttribute attribute = instanceDeviceXMLDoc.CreateAttribute("id");
            attribute.Value = device.DeviceId;

            newElemDevice.Attributes.Append(attribute);
            instanceDeviceXMLDoc.AppendChild(newElemDevice);

            XmlAttribute valueAttribute = null;
            // Only the first model, models[0], is read below, for all three configurations.
            IList<IModel> models = device.ParametersManager.GetModels();

            // Fixed order, so configurations always appear as Conf0, Conf1, Conf2 in the output.
            foreach (string configId in configMnemo)
            {
                IConfiguration configuration = models[0].GetConfiguration(configId);

                IList<IParameter> parametersTochange = configuration.GetParameters();

                // Creation de l'element Configuration
                XmlElement newElem = instanceDeviceXMLDoc.CreateElement("configuration");

                // The attribute variable is reused: after the device id is attached, each new
                // configuration or parameter gets a fresh attribute object.
                attribute = instanceDeviceXMLDoc.CreateAttribute("id");
                attribute.Value = configId;

                newElem.Attributes.Append(attribute);
                newElemDevice.AppendChild(newElem);

                foreach (IParameter parameter in parametersTochange)
                {
                    XmlElement newElemParam = instanceDeviceXMLDoc.CreateElement("parameter");
                    attribute = instanceDeviceXMLDoc.CreateAttribute("id");
                    // Created before the lookups, so a parameter without a Value attribute still
                    // gets value="".
                    valueAttribute = instanceDeviceXMLDoc.CreateAttribute("value");

                    IAttribute parameterAttribute = parameter.GetAttribute(MNEMO_ATT_NAME);
                    // A missing Mnemo attribute leaves id="" on the parameter element rather than
                    // dropping it.
                    if (parameterAttribute != null)
                        attribute.Value = parameterAttribute.AsString();

                    parameterAttribute = parameter.GetAttribute(VALUE_ATT_NAME);
                    if (parameterAttribute != null)
                        valueAttribute.Value = parameterAttribute.AsString();

                    newElemParam.Attributes.Append(attribute);
                    newElemParam.Attributes.Append(valueAttribute);

                    newElem.AppendChild(newElemParam);
                }
            }

            // For example, this returns a device element with id set to the device id, holding
            // configuration elements with ids Conf0, Conf1 and Conf2, each listing parameter
            // elements with id and value attributes.
            return instanceDeviceXMLDoc.InnerXml;
        }
    }
}
