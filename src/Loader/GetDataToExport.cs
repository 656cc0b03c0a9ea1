/*
 * Gathers an export package for the loader from the drive device, which is the first child device
 * of the owner. For each configuration from CONF0 to CONF2, it makes that configuration active,
 * reads each listed file the DeviceParameters model holds as hex text, and groups the files by
 * configuration number. It then copies six drive identification values into the owner's topology
 * model. Finally it adds the fixed device id, the slot and the compatibility data returned by
 * another device service. The drive's active configuration is left at CONF2 afterwards.
 */
using System;
using System.Xml.Serialization;
using ArchitectureLayer.Services;
using log4net;
using ParametersManager.Architecture;
using ParametersManager.Services;
using ParametersManager.Valorizations.Attributes.Enum;
using Ps2ParametersManager;
using Tools.Xml;
using SysDev = DD.SysDev.Architecture;
using SysDevSystem = DD.SysDev.System;

namespace ATV71SystemCommonServices.Loader
{
    internal class GetDataToExport : SynchronousService
    {
        #region constants
        private const string SERVICE_ID = "GetDataToExport";
        private const string _ConfigModelId = "DeviceParameters";
        private const string _ConfigFilesVersion = "V1";
        private const string _GetCompatData = "GetCompatibilityData";
        protected const string _UmasDisplayName = "21.0.0.0";
        /// <summary>
        /// Per-configuration name of the _UmasDisplayName file; the placeholder receives the
        /// configuration enum, e.g. "21.0.0.0.CONF1" for CONF1.
        /// </summary>
        protected const string _UmasDisplayNameForPM = _UmasDisplayName + ".{0}";
        #endregion

        #region local declarations and classes

        /// <summary>
        /// The current device
        /// </summary>
        private readonly SysDev.IDeviceBrick systemDevice;

        /// <summary>
        /// the Drive dtm
        /// </summary>
        private SysDev.IDeviceBrick deviceBrick;

        /// <summary>
        /// filenames are the files which will be exported from the ATV71 controller
        /// </summary>
        private readonly string[] filenames =
        {
            "19.8.0.5",
            "19.8.0.6",
            "19.8.0.7",
            "19.8.0.12",
            "19.8.0.13",
            "19.8.0.15",
            "19.48.0.0",
            _UmasDisplayName
        };

        /// <summary>
        /// Fixed device id and pseudo slot written into every exported structure.
        /// </summary>
        public const string _DeviceID = "30803";
        public const string _Slot = "0";
        #endregion

        
        public GetDataToExport(SysDev.IDeviceBrick serviceOwner) : base(SERVICE_ID, serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        /// <summary>
        /// Copies the Value of parameter mnemo in the drive's RAM configuration into the matching
        /// Drive_ attribute of the owner's Drive_Temp topology entry, e.g. "PRT" goes to
        /// ATB#Drive_PRT. It needs deviceBrick, which DoExecute sets first; a missing topology
        /// attribute is skipped.
        /// </summary>
        public void CopyAttributeFromParameterIntoTopologyModel(string mnemo)
        {
            string pathTopologyHMI = String.Format("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_{0}", mnemo);
            string pathParameter = String.Format("MDL#DeviceParameters|CFG#RAM|PRM#{0}|ATB#Value", mnemo);

            var dataSource = this.systemDevice.ParametersManager.GetAttribute(pathTopologyHMI);
            var paramSource = this.deviceBrick.ParametersManager.GetAttribute(pathParameter);
            if (dataSource != null)
            {
                dataSource.ChangeFrom(this, paramSource.AsObject());
            }
        }
        
        protected override object[] DoExecute(params object[] arguments)
        {
            // Get ATV71 BrickManager
            foreach (var d in systemDevice.SubDevices.Values)
            {
                // Only the first child device is used; the loop stops after one pass.
                deviceBrick = d;
                break;
            }

            // Create Device Structure
            var deviceStructure = new SysDevSystem.DeviceStructure();

            // Get Parameter Model
            var model = deviceBrick.ParametersManager.GetModel(_ConfigModelId);

            var pmDataSource = deviceBrick.ParametersManager as IPs2ParametersManagerPort;

            // Iterates CONF0 through CONF2 in enum order. ConfigName holds the integer value, e.g.
            // "1" for CONF1, and each pass makes that configuration active before its files are
            // read.
            for (var c = Ps2ParametersManagerBrick.eConfId.CONF0;
                c <= Ps2ParametersManagerBrick.eConfId.CONF2;
                c++)
            {
                // Create structure if necessary
                var configWrapper = new SysDevSystem.LoaderConfigWrapper {ConfigName = ((int)c).ToString()};

                // Change active configuration to specified one to build new PMSource
                pmDataSource.SetActiveConfiguration(c);
            
                // Get File Content
                foreach (string exportedFileName in filenames)
                {
                    string fileName = exportedFileName;
                    // The UMAS entry is read under its per-configuration name but stored under the
                    // plain name, so every configuration uses the same key.
                    if (fileName == _UmasDisplayName)
                    {
                        fileName = string.Format(_UmasDisplayNameForPM, c);
                    }
                    if (model.FileExists(fileName, _ConfigFilesVersion))
                    {
                        byte[] filecontent = model.GetFileContent(fileName, _ConfigFilesVersion);
                        // Absent files are skipped, and present ones are stored as hexadecimal
                        // text.
                        string filecontentString = SysDevSystem.HexaTool.ByteArrayToHexaString(filecontent);
                        configWrapper.ConfigFiles.Add(exportedFileName, filecontentString);
                    }
                }

                deviceStructure.Configuration.Add(configWrapper);
            }

            // Copy drive identification parameters into topology model
            CopyAttributeFromParameterIntoTopologyModel("PRT");
            CopyAttributeFromParameterIntoTopologyModel("TBHT");
            CopyAttributeFromParameterIntoTopologyModel("VFD");
            CopyAttributeFromParameterIntoTopologyModel("C1CT");
            CopyAttributeFromParameterIntoTopologyModel("NCV");
            CopyAttributeFromParameterIntoTopologyModel("VCAL");

            // Add Device ID
            deviceStructure.DeviceID = _DeviceID;

            //use pseudo slot for import to loader
            deviceStructure.Slot = _Slot;

            // Get Compatibility Data
            deviceStructure.CompatibilityData = (string)systemDevice.ExecuteSynchronousDeviceService(_GetCompatData)[0];

            // Pack datas into result
            object[] result = { deviceStructure };
            return result;
        }
    }
}
