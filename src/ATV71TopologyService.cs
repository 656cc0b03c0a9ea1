/*
 * After each topology update, reads the drive reference from the new drive's identification
 * parameter and sets that drive's hardware-type attribute to a resource text picked by the
 * reference's first six characters. Both attribute paths share one fixed prefix and are resolved
 * through the kernel. If either attribute is missing or the reference is empty, the hardware type
 * is left as it was.
 */
using System;
using System.Collections.Generic;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using ParametersManager.Valorizations;
using DD.SysDev;
using ParametersManager.Valorizations.Attributes;
using System.Text;

namespace ATV71SystemCommonServices
{
    class ATV71TopologyService: TopologyService
    {
        private const String GLOBAL_PATH_NEW_DRIVE_IDENTIFICATION = "ATV71#SystemDeviceModule#SystemDeviceModule.CD.ParameterModel|MDL#Topology|CFG#Drive_New|PRM#Drive_Identification|";
        private const String ATTRIBUTE_DRIVE_HWTYPE = "ATB#Drive_HardwareType";
        private const String ATTRIBUTE_DRIVE_REFERENCE = "ATB#Drive_Reference";
        public ATV71TopologyService(IServiceOwner serviceOwner) : base(serviceOwner)
        {
        }

        protected override void BeforeTopologyUpdate(Dictionary<string, string> unloadedDevices, Dictionary<string, string> loadedDevices)
        {
        }

        /// <summary>
        /// Runs once the topology has changed, so the reference read below belongs to the drive
        /// just loaded; the two device dictionaries are not used.
        /// </summary>
        protected override void AfterTopologyUpdate(Dictionary<string, string> unloadedDevices, Dictionary<string, string> loadedDevices)
        {
            HardwareTypeUpdate();
        }

        private void HardwareTypeUpdate()
        {
            string pathHwType = _getPath(ATTRIBUTE_DRIVE_HWTYPE);
            IAttribute attributeHwType = ElementPath.GetAttribute(pathHwType, this.kernel);
            if (attributeHwType != null)
            {
                string pathReference = _getPath(ATTRIBUTE_DRIVE_REFERENCE);
                IAttribute attributeReference = ElementPath.GetAttribute(pathReference, this.kernel);
                if (attributeReference != null)
                {
                    string reference = attributeReference.AsObject() as string;
                    if (!string.IsNullOrEmpty(reference))
                    {
                        // The reference must hold at least six characters; its leading six pick
                        // the case, e.g. a reference beginning "ATV71W" selects HARDWARETYPE_W,
                        // while any other prefix matches no case and changes nothing.
                        String sHardwareType = reference.Substring(0, "ATV71x".Length);
                        switch (sHardwareType)
                        {
                            case "ATV71H":
                                attributeHwType.ChangeFrom(this,  ATV71SystemCommonServices.Properties.Resources.HARDWARETYPE_H);
                                break;
                            case "ATV71W":
                                attributeHwType.ChangeFrom(this, ATV71SystemCommonServices.Properties.Resources.HARDWARETYPE_W);
                                break;
                            case "ATV71P":
                                attributeHwType.ChangeFrom(this, ATV71SystemCommonServices.Properties.Resources.HARDWARETYPE_P);
                                break;

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Appends the attribute segment to the shared prefix, e.g. ATTRIBUTE_DRIVE_REFERENCE gives
        /// the prefix followed by "ATB#Drive_Reference".
        /// </summary>
        private static string _getPath(string attributePartialPath)
        {
            return new StringBuilder(GLOBAL_PATH_NEW_DRIVE_IDENTIFICATION).Append(attributePartialPath).ToString();
        }
    }
}
