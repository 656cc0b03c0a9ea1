using System;
using System.Collections.Generic;
using System.Linq;

using ArchitectureLayer.Services;

using ATV71Dtm.Drive.DeviceServices.Common;

using DD.SysDev.Architecture;
using DD.SysDev.System;

using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Configurations;

using Ps2ParametersManager;


namespace ATV71SystemCommonServices.Loader
{
    /// <summary>
    /// Charge les paramètres dans le NetworkDrive
    /// </summary>
    class LoaderConfigureDevices : SynchronousService
    {
        /// <summary>
        /// Attribut du service
        /// </summary>
        const string SERVICE_ID = "LoaderConfigureDevices";

        /// <summary>
        /// Name of the parameter model that receives the loaded configuration files; it is looked
        /// up on the sub-device, not on the system device.
        /// </summary>
        const string _ConfigModelId = "DeviceParameters";
        protected const string _UmasDisplayName = "21.0.0.0";
        /// <summary>
        /// The {0} placeholder takes the name of the Ps2 configuration enum value, so a UMAS file
        /// gets a separate path in each configuration.
        /// </summary>
        protected const string _UmasDisplayNameForPM = "21.0.0.0.{0}";
        /// <summary>
        /// The {0} placeholder takes a mnemonic, so PRT gives "...ATB#Drive_PRT" in the topology
        /// model of the system device.
        /// </summary>
        public const string _Topology_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_{0}";
        /// <summary>
        /// The {0} placeholder takes the same mnemonic, so PRT gives
        /// "MDL#DeviceParameters|CFG#RAM|PRM#PRT|ATB#Value" on the sub-device.
        /// </summary>
        public const string _Parameter_Path = "MDL#DeviceParameters|CFG#RAM|PRM#{0}|ATB#Value";

        public const string _PRT = "PRT";
        public const string _TBHT = "TBHT";
        public const string _VFD = "VFD";
        public const string _C1CT = "C1CT";
        public const string _NCV = "NCV";
        public const string _VCAL = "VCAL";

        /// <summary>
        /// Index and attribute path of each compatibility value that GetCompatibilityData reads: PRT
        /// from the drive's parameters, the others from the topology of the system device.
        /// </summary>
        public static readonly Dictionary<int, string> _DicoCompatibilityAttributes = new Dictionary<int, string>
        {
            { 1, string.Format(_Parameter_Path, _PRT) },
            { 2, string.Format(_Topology_Path, _TBHT) },
            { 3, string.Format(_Topology_Path, _VFD) },
            { 4, string.Format(_Topology_Path, _C1CT) },
            { 5, string.Format(_Topology_Path, _NCV) },
            { 6, string.Format(_Topology_Path, _VCAL) }
        };

        readonly IDeviceBrick systemDevice;
        /// <summary>
        /// Set by DoExecute; CopyAttributeFromTopologyIntoParameterModel reads it, so that method
        /// needs DoExecute to have run first.
        /// </summary>
        IDeviceBrick deviceBrick;

        //====================================================================
        // CONSTRUCTOR
        //====================================================================
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="serviceOwner">IDeviceBrick</param>
        public LoaderConfigureDevices(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            this.systemDevice = serviceOwner;
        }

        //====================================================================
        // PUBLIC METHOD
        //====================================================================
        /// <summary>
        /// Copies an attribute from the topology device parameter model into the
        /// device parameter model
        /// </summary>
        /// <param name="mnemo">the mnemonic of the attribute to be copied</param>
        public void CopyAttributeFromTopologyIntoParameterModel(string mnemo)
        {
            // construction du chemin sur l'attribut de la topology a copier
            string srcPathAttribute = string.Format(LoaderConfigureDevices._Topology_Path, mnemo);
            // construction du chemin sur l'attribut de la Device a recopier
            string dstPathAttribute = String.Format(LoaderConfigureDevices._Parameter_Path, mnemo);
            // on récupère l'attribut a copier
            IAttribute attSrc = this.systemDevice.ParametersManager.GetAttribute(srcPathAttribute);
            // on récupère l'attribut de destination
            IAttribute attDst = this.deviceBrick.ParametersManager.GetAttribute(dstPathAttribute);
            // on copie l'attribut dans le device
            if (attSrc != null)
                attDst.ChangeFrom(this, attSrc.AsObject());
        }

        //====================================================================
        // PROTECTED METHOD
        //====================================================================
        /// <summary>
        /// Réalise l'exécution du service ce qui en l'occurrence correspond à charger
        /// les configurations dans le device
        /// </summary>
        /// <param name="arguments">Les arguments</param>
        /// <returns>Le résultat du chargement</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // Stays true unless no sub-device is found; errors in parsing or in the model throw
            // instead of returning false.
            bool result = true;

            // The first argument has to be a DeviceStructure, or the cast throws.
            DeviceStructure deviceStructure = (DeviceStructure)arguments[0];

            // We can retrieve the main DeviceBrick => we have only one submodule of type device
            foreach(IDeviceBrick subDevice in this.systemDevice.SubDevices.Values)
            {
                // Only the first sub-device is used; the break stops the loop after one pass.
                this.deviceBrick = subDevice;
                break;
            }   

            //  on associe la config dans les AttributeModels du device
            //  s'il en a !
            //  et on copie les attributes depuis la Topologie dans le DeviceParameters
            if(this.deviceBrick == null)
                result = false;
            else{
                // lookup de DeviceParameters AttributeModel
                IModel model = this.deviceBrick.ParametersManager.GetModel(_ConfigModelId);
                // The cast needs the concrete DeviceBrick type; if its ParametersManager is not an
                // IPs2ParametersManagerPort, the "as" gives null and the next call throws.
                IPs2ParametersManagerPort deviceBrickParameterManagerPort = ((DD.SysDev.Architecture.DeviceBrick)this.deviceBrick).ParametersManager as IPs2ParametersManagerPort; 
                // on désactive la cohérence
                deviceBrickParameterManagerPort.DisableConsistency();
            
                // The loop sets each configuration active in turn before it writes that
                // configuration's files, so a file is always stored under the configuration it
                // belongs to.
                foreach (DD.SysDev.System.LoaderConfigWrapper loadedConfig in deviceStructure.Configuration)
                {
                    // ConfigName has to be a plain integer that matches an eConfId value;
                    // int.Parse throws on anything else.
                    int configId = int.Parse(loadedConfig.ConfigName);
                    Ps2ParametersManagerBrick.eConfId ePs2Config = (Ps2ParametersManagerBrick.eConfId)configId;

                    // set Active Configuration
                    deviceBrickParameterManagerPort.SetActiveConfiguration(ePs2Config);

                    // la configuration est OK, on valorise les parametres dans le drive
                    foreach (KeyValuePair<string, string> configFile in loadedConfig.ConfigFiles)
                    {
                        // Each file value is a hex string, decoded to raw bytes before storage.
                        byte[] inputContent = HexaTool.HexaStringToByteArray(configFile.Value);
                        string asciiPath = configFile.Key;

                        // special try for UMAS files
                        // on se refere au format d'identification PS2 pour y adapter les fichiers UMAS
                        if (asciiPath == _UmasDisplayName)
                        {
                            //=> Umas
                            asciiPath = String.Format(_UmasDisplayNameForPM, ePs2Config);
                        }

                        // set de la valo dans Ram level
                        model.SetFileContent(asciiPath, "V1", inputContent);
                    }
                } // fin de foreach(LoaderConfigWrapper loadedConfig in deviceStructure.Configuration)

                // Consistency is turned back on only after all configurations are written, then
                // UpdateParameters runs once over the whole set. If an exception happens before
                // this line, consistency stays off.
                deviceBrickParameterManagerPort.EnableConsistency();
                deviceBrickParameterManagerPort.UpdateParameters();     

                // ---------------------------
                // on recopie les attributes de ParameterMgr Brique en
                // queston depuis la topology 
                // (uniquement les attributes  dont on en a besoin)
                //----------------------------
                // on récupère les "PRT" : Power Removal Test result
                CopyAttributeFromTopologyIntoParameterModel(LoaderConfigureDevices._PRT);
                // on récupère les "TBHT" : calibration motor model
                CopyAttributeFromTopologyIntoParameterModel(LoaderConfigureDevices._TBHT);
                // on récupère les "VFD" : Verif Drive SW Current
                CopyAttributeFromTopologyIntoParameterModel(LoaderConfigureDevices._VFD);
                // on récupère les "C1CT" : Verif Config Status
                CopyAttributeFromTopologyIntoParameterModel(LoaderConfigureDevices._C1CT);
            }

            // The single item in the array is the boolean result.
            return new object[] { result };
        }
    }
}
