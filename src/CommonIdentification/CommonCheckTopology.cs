/*
 * Checks whether the drive reached through an abstract register reader matches the topology held
 * in the local device model, and returns two flags: whether the configuration is valid and whether
 * parameters must be locked. DoExecute connects through CommunicationServiceTools and always tries
 * to disconnect in its finally block. When the system device has sub-devices, each topologyTable
 * entry gets a drive value through ReadParameter and a model value through the parameters
 * managers. The pairs are then compared, and on a match the firmware compatibility attributes are
 * written. Without sub-devices, only the drive VGP value is checked against a list of supported
 * values. The topologyTable entries are mutable objects shared by these methods, so their loaded
 * values persist between runs until they are read again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ATV71Dtm.Drive.DeviceServices.Common.Connect;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;

namespace ATV71SystemCommonServices.CommonIdentification
{
    /// <summary>
    /// Subclasses supply ReadParameter and ZallanexIdentification. They must assign
    /// CommunicationServiceTools before DoExecute runs, because DoExecute calls Connect on it
    /// directly.
    /// </summary>
    [DefaultService(true)]
    public abstract class CommonCheckTopology : SynchronousService
    {
        #region constants
        //----By Configuration
        private const string PATH_PARAMETER_MODEL = @"MDL#DeviceParameters|CFG#RAM|";
        /// <summary>
        /// Formatted with kernel.DomainId in GetDeviceVFDAttribute to find the model parameters
        /// manager, which is then cached in provider.
        /// </summary>
        private const string MODEL_PATH = "{0}#DEV#Drive#DeviceModule.CD.ParameterModel";
        /// <summary>
        /// This and the next two names form the lookup chain model, then RAM configuration, then
        /// Value attribute, used only for VGP and VFD.
        /// </summary>
        private const string DEVICE_MODEL_PATH = "DeviceParameters";
        private const string RAM_CONF_NAME = "RAM";
        private const string VALUE_ATT_NAME = "Value";

        //---- Drive Topologies paths
        private const string PATH_CURRENT_DRIVE_IDENTIFICATION = @"MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|";
        private const string PATH_CURRENT_OB1_IDENTIFICATION = @"MDL#Topology|CFG#RsxOB1_Current|PRM#RsxOB1_Identification|";
        private const string PATH_CURRENT_OB2_IDENTIFICATION = @"MDL#Topology|CFG#RsxOB2_Current|PRM#RsxOB2_Identification|";
        private const string PATH_CURRENT_EB_IDENTIFICATION = @"MDL#Topology|CFG#RsxEB_Current|PRM#RsxEB_Identification|";
        /// <summary>
        /// TestListOfVGPSupported casts the object behind this attribute to List&lt;string&gt;;
        /// entries that do not parse as ushort are ignored.
        /// </summary>
        private const string SUPPORTED_VGP = @"MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VGP|PPT#SupportedValues";

        private const string SUPPORTED_SPN = @"MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_SPN|PPT#SupportedValues";

        /// <summary>
        /// Appended after the TOPO_MISMATCH text with the failing key name, e.g. " (SPN)".
        /// </summary>
        private const string _ADDITIONAL_INFORMATION_FORMAT = " ({0})";
        private const string SERVICE_ID = "CheckPhysicalTopology";
        /// <summary>
        /// Formatted with kernel.DomainId in SetFirmwareCompatibilityModes to find the parameters
        /// manager that holds the communication mode attributes.
        /// </summary>
        private const string EXTRADATAPM = @"{0}#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
        // Firmware Compatibility
        private const string DOWNGRADEDCOMPATH = @"MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedCom|ATB#value";
        /// <summary>
        /// Together with DOWNGRADEDCOMPATH, these are the three attributes
        /// SetFirmwareCompatibilityModes resets and then sets.
        /// </summary>
        private const string DOWNGRADEDMODEPATH = @"MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedMode|ATB#value";
        private const string COMPATIBILITYMODEPATH = @"MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#CompatibilityMode|ATB#value";
        /// <summary>
        /// Represente les differentes modes de fonctionnement
        /// </summary>
        private const string _DRIVE_LESS_MODE = "DRIVE_LESS";
        /// <summary>
        /// Represente les differents modes de fonctionnement
        /// </summary>
        private const string _DOWNLOAD_ONLY_MODE = "DOWNLOAD_ONLY";
        /// <summary>
        /// Represente les differents modes de fonctionnement
        /// </summary>
        private const string _DRIVE_SUP_MODE = "DRIVE_SUP";
        /// <summary>
        /// Represente le mode aucun
        /// </summary>
        private const string _NONE_MODE = "NONE";

        /// <summary>
        /// Represente les differents modes
        /// </summary>
        private const string _NUTRAL_CMPT_MODE = "NUTRAL";
        /// <summary>
        /// Represente les differents modes
        /// </summary>
        private const string _DRIVE_SUPR_CMPT_MODE = "DRIVE_SUP";
        /// <summary>
        /// Represente les differents modes
        /// </summary>
        private const string _DRIVE_LESS_CMPT_MODE = "DRIVE_LESS";
        /// <summary>
        /// Represente les differents modes
        /// </summary>
        private const string _DRIVE_INCONST_CMPT_MODE = "DRIVE_INCONSISTENT";
        /// <summary>
        /// Represente les differents modes
        /// </summary>
        private const string _DEVICE_INCONST_CMPT_MODE = "DEVICE_INCONSISTENT";
        #endregion
        #region items of dictionnaries
        /// <summary>
        /// Member names are used as text: GetDeviceVFDAttribute looks up the RAM parameter for VGP
        /// and VFD by ToString(), and DoExecute puts the failing key's name into the mismatch
        /// message.
        /// </summary>
        protected enum TopologyEnum
        {
            NCV,
            VCAL,
            SPN,
            VGP,
            NCVR,
            VFD,
            O1CT,
            O2CT,
            EBHT
        };

        protected enum OptionCardIdentificationEnum
        {
            O1I1,
            O1I2,
            O1I3,
            O1I4,
            O1I5,
            O1I6
        }
        #endregion
        #region private classes

        /// <summary>
        /// Per-item record holding the drive register address, the model path, and the two values
        /// loaded last. Because it is a class, writing through a reference taken from a dictionary
        /// updates the shared table entry.
        /// </summary>
        private class sAddressPath
        {
            /// <summary>
            /// Register address passed to ReadParameter; for option slot identification it is also
            /// the base of an offset.
            /// </summary>
            public ushort address;
            /// <summary>
            /// Read by LoadParameterFromLocalDevice for every key except VGP and VFD, which are
            /// looked up by name instead.
            /// </summary>
            public string path;
            public ushort remoteDriveValue;	// Value read in the device to be downloaded/updated
            public ushort localDeviceValue;	// Value read from the device libraries
        }

        /// <summary>
        /// Used for SubDevices and ParametersManager; set once in the constructor.
        /// </summary>
        private readonly DD.SysDev.Architecture.SystemDeviceBrick systemDevice;


        /// <summary>
        /// The order of this initializer is the order in which CompareDriveToDeviceTopo reads
        /// entries and TestCompatibilityData checks them, so the first failing entry is the key
        /// that gets reported. The O1CT entry must exist, because its address is the base for the
        /// slot offset.
        /// </summary>
        private Dictionary<TopologyEnum, sAddressPath> topologyTable = new Dictionary<TopologyEnum, sAddressPath>()
        {
            { TopologyEnum.NCV, new sAddressPath(){address = 3011,path = @"MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_NCV" }},
            { TopologyEnum.VCAL, new sAddressPath(){address = 3012,path = @"MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_VCAL" }},
            { TopologyEnum.SPN, new sAddressPath(){address = 3301,path = @"MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_SPN" }},
            { TopologyEnum.VGP, new sAddressPath(){address = 3050,path = @"MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_VGP" }},
            { TopologyEnum.NCVR, new sAddressPath(){address = 3020,path = @"MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_NCVR" }},
            { TopologyEnum.VFD, new sAddressPath(){address = 3051,path = @"MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_VFD" }},
            { TopologyEnum.O1CT, new sAddressPath(){address = 3601,path = @"MDL#Topology|CFG#RsxOB1_Current|PRM#RsxOB1_Identification|ATB#RsxOB1_CardType" }},
            { TopologyEnum.O2CT, new sAddressPath(){address = 3641,path = @"MDL#Topology|CFG#RsxOB2_Current|PRM#RsxOB2_Identification|ATB#RsxOB2_CardType" }},
            { TopologyEnum.EBHT, new sAddressPath(){address = 3561,path = @"MDL#Topology|CFG#RsxEB_Current|PRM#RsxEB_Identification|ATB#RsxEB_HardwareType" }}
            
        };

        /// <summary>
        /// Dictionary order gives character order. Registers 3626 to 3631 build the six-character
        /// string compared in TestCompatibilityData for slot 1; slot 2's registers stand as far
        /// above them as its card type register stands above slot 1's.
        /// </summary>
        private Dictionary<OptionCardIdentificationEnum, sAddressPath> OptionCardIdentificationTable = new Dictionary<OptionCardIdentificationEnum, sAddressPath>()
        {
            { OptionCardIdentificationEnum.O1I1, new sAddressPath(){address = 3626, path = PATH_PARAMETER_MODEL+ "PRM#O1I1|ATB#Value" }},
            { OptionCardIdentificationEnum.O1I2, new sAddressPath(){address = 3627, path = PATH_PARAMETER_MODEL+ "PRM#O1I2|ATB#Value" }},
            { OptionCardIdentificationEnum.O1I3, new sAddressPath(){address = 3628, path = PATH_PARAMETER_MODEL+ "PRM#O1I3|ATB#Value" }},
            { OptionCardIdentificationEnum.O1I4, new sAddressPath(){address = 3629, path = PATH_PARAMETER_MODEL+ "PRM#O1I4|ATB#Value" }},
            { OptionCardIdentificationEnum.O1I5, new sAddressPath(){address = 3630, path = PATH_PARAMETER_MODEL+ "PRM#O1I5|ATB#Value" }},
            { OptionCardIdentificationEnum.O1I6, new sAddressPath(){address = 3631, path = PATH_PARAMETER_MODEL+ "PRM#O1I6|ATB#Value" }}
        };


        /// <summary>
        /// Filled on first use in GetDeviceVFDAttribute. If the lookup yields null, it stays null
        /// and the lookup is tried again on the next call.
        /// </summary>
        private ParametersManagerBrick provider;

        #endregion



        public CommonCheckTopology(string SERVICE_ID, IDeviceBrick serviceOwner) : base(SERVICE_ID, serviceOwner)
        {
            // A direct cast, so an owner that is not a SystemDeviceBrick throws
            // InvalidCastException during construction.
            this.systemDevice = (SystemDeviceBrick)serviceOwner;
        }

        ServiceTools communicationServiceTools;
        #region Properties
        /// <summary>
        /// DoExecute uses Connect, IsConnected and Disconnect; the value must be set before
        /// execution.
        /// </summary>
        protected ServiceTools CommunicationServiceTools
        {
            get { return communicationServiceTools; }
            set { communicationServiceTools = value; }
        }
        #endregion
        protected abstract string[] ZallanexIdentification();


        /// <summary>
        /// Arguments are ignored. The result is { isConfigurationValid, haveToLockParameters }.
        /// Locking is requested only after the comparison path completes, whether the topologies
        /// matched or not.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            bool isConfigurationValid = true;
            bool haveToLockParameters = false;
            try
            {
                // Exceptions thrown here or anywhere later in the try block end in the catch,
                // which reports DEFAULT_CONNEXION.
                CommunicationServiceTools.Connect();

                if (CommunicationServiceTools.IsConnected)
                {
                    // if topology identification has been done but with the file, so no sub devices 
                   if (systemDevice.SubDevices.Count != 0)
                    {
                        // The key is the first item that could not be read or that did not match;
                        // the value is true only if every item passed.
                        KeyValuePair<TopologyEnum, bool> verifyResult = CompareDriveToDeviceTopo();

                        if (!verifyResult.Value)
                        {
                            // For example, a VCAL mismatch produces the TOPO_MISMATCH text
                            // followed by " (VCAL)".
                            string str = new StringBuilder(Properties.Resources.TOPO_MISMATCH).AppendFormat(_ADDITIONAL_INFORMATION_FORMAT, verifyResult.Key.ToString()).ToString();
                            kernel.ServicesManager.NotifyError(ErrorLevel.MANDATORY_ERROR, str);
                            isConfigurationValid = false;
                        }
                        // Set even when a mismatch was reported, so the caller locks parameters in
                        // both outcomes of the comparison.
                        haveToLockParameters = true;
                    }
                    else
                    {
                        // isConfigurationValid is still true at this point, so the result is
                        // exactly what TestListOfVGPSupported returns.
                        isConfigurationValid = isConfigurationValid && TestListOfVGPSupported();
                        if (!isConfigurationValid)
                        {
                            kernel.ServicesManager.NotifyError(ErrorLevel.MANDATORY_ERROR, Properties.Resources.TOPO_MISMATCH);
                        }
                        haveToLockParameters = false;
                    }
                }
                else {

                    // Connect returned without an exception but no connection exists: the result
                    // is invalid and no error is notified.
                    isConfigurationValid = false;
                }

            }
            catch (System.Exception)
            {
                // haveToLockParameters keeps whatever value it had before the exception, which is
                // false if CompareDriveToDeviceTopo threw.
                isConfigurationValid = false;
                kernel.ServicesManager.NotifyError(ErrorLevel.MANDATORY_ERROR, Properties.Resources.DEFAULT_CONNEXION);
            }
            finally
            {
                // Checked again so that Disconnect is only called on a connection that is still
                // up.
                if (CommunicationServiceTools.IsConnected)
                {
                    CommunicationServiceTools.Disconnect();
                }
            }

            return new object[] { isConfigurationValid, haveToLockParameters };
        }

        /// <summary>
        /// Reads every item from the drive and the model. If any drive read fails, it reports a
        /// mismatch with the key of that item and sets no compatibility mode.
        /// </summary>
        private KeyValuePair<TopologyEnum, bool> CompareDriveToDeviceTopo()
        {
            // Assigned on both branches below.
            KeyValuePair<TopologyEnum, bool> resultValue;

            // Starts true, so an empty table would go straight to the comparison.
            bool  isSuccessFromRemoteDrive = true;
            // Placeholder; it is replaced before use whenever a read fails.
            TopologyEnum unreadKey = TopologyEnum.NCV;


            //----- Firmware Compatibility: NOTE THE ORDER OF THESE CALLS, DO NOT CHANGE UNLESS SURE
            foreach (KeyValuePair<TopologyEnum, sAddressPath> pair in topologyTable)
            {
                // The second read is short-circuited by &&, so a failed drive read skips the model
                // read for that key.
                isSuccessFromRemoteDrive = LoadParameterFromRemoteDrive(pair.Key);
                isSuccessFromRemoteDrive = isSuccessFromRemoteDrive && LoadParameterFromLocalDevice(pair.Key);
                if (!isSuccessFromRemoteDrive)
                {
                    unreadKey = pair.Key;
                    // Entries after this one keep the values from any earlier run.
                    break; //sortie du foreach
                }
                  

            }
            if (isSuccessFromRemoteDrive)
            {
                // Runs only when every entry has both values loaded.
                resultValue = TestCompatibilityData();

                // On a mismatch the compatibility attributes are not touched and keep their
                // previous values.
                if (resultValue.Value)
                {
                    // Firmware Compatibility mode 
                    SetFirmwareCompatibilityModes();
                }
                // NOTE THE ORDER OF THESE CALLS, DO NOT CHANGE UNLESS SURE  
                // Firmware Compatibility END
            }
            else
            {
                resultValue = new KeyValuePair<TopologyEnum, bool>(unreadKey, false);
            }

            return resultValue;
        }
        /// <summary>
        /// Set the FW compatibility modes
        /// </summary>
        private void SetFirmwareCompatibilityModes()
        {


            // With no kernel, nothing is written at all.
            if (kernel != null)
            {


                ParametersManagerBrick parametersManager = kernel.ElementsProvider.GetElement(string.Format(EXTRADATAPM, kernel.DomainId)) as ParametersManagerBrick;
                IAttribute downgradedComAttribute = parametersManager.GetElement(DOWNGRADEDCOMPATH) as IAttribute;
                // DowngradedCom is reset to false, the mode to NONE and the compatibility mode to
                // NUTRAL, and then DowngradedCom is switched to true. Every call therefore ends
                // with DowngradedCom true, and NONE and NUTRAL remain when no branch below
                // applies.
                downgradedComAttribute.ChangeFrom(this, false);
                IAttribute downgradedModeAttribute = parametersManager.GetElement(DOWNGRADEDMODEPATH) as IAttribute;
                downgradedModeAttribute.ChangeFromString(this, _NONE_MODE);
                IAttribute compatibilityModeAttribute = parametersManager.GetElement(COMPATIBILITYMODEPATH) as IAttribute;
                compatibilityModeAttribute.ChangeFromString(this, _NUTRAL_CMPT_MODE);

                downgradedComAttribute.ChangeFrom(this, true);

                // Model VGP above drive VGP, e.g. model 5 and drive 3, gives DRIVE_LESS for both
                // attributes. The compatibility mode becomes DEVICE_INCONSISTENT if the model VFD
                // also exceeds the drive VGP, e.g. 4 > 3.
                if (topologyTable[TopologyEnum.VGP].localDeviceValue > topologyTable[TopologyEnum.VGP].remoteDriveValue)
                {
                    downgradedModeAttribute.ChangeFromString(this, _DRIVE_LESS_MODE);
                    compatibilityModeAttribute.ChangeFromString(this, _DRIVE_LESS_CMPT_MODE);

                    if (topologyTable[TopologyEnum.VFD].localDeviceValue > topologyTable[TopologyEnum.VGP].remoteDriveValue)
                    {
                        compatibilityModeAttribute.ChangeFromString(this, _DEVICE_INCONST_CMPT_MODE);
                    }
                }

				/*
					patch: 89246
					Empty compatibility menu when we load configuration file in device
				*/

                else if (topologyTable[TopologyEnum.VGP].localDeviceValue < topologyTable[TopologyEnum.VFD].remoteDriveValue)
                {
                    // Reached when model VGP is not above drive VGP but is below drive VFD, e.g.
                    // model VGP 2 and drive VFD 3. The compatibility mode becomes
                    // DRIVE_INCONSISTENT only if drive VGP exceeds model VGP; otherwise NUTRAL
                    // remains.
                    downgradedModeAttribute.ChangeFromString(this, _DOWNLOAD_ONLY_MODE);

                    if (topologyTable[TopologyEnum.VGP].remoteDriveValue > topologyTable[TopologyEnum.VGP].localDeviceValue)
                    {
                        compatibilityModeAttribute.ChangeFromString(this, _DRIVE_INCONST_CMPT_MODE);
                    }

                }
                else if (topologyTable[TopologyEnum.VGP].localDeviceValue < topologyTable[TopologyEnum.VGP].remoteDriveValue && topologyTable[TopologyEnum.VGP].localDeviceValue >= topologyTable[TopologyEnum.VFD].remoteDriveValue)
                {
                    // For example, model VGP 3, drive VGP 5 and drive VFD 2 give DRIVE_SUP for
                    // both attributes. If model VGP equals drive VGP and is not below drive VFD,
                    // no branch applies.
                    downgradedModeAttribute.ChangeFromString(this, _DRIVE_SUP_MODE);
                    compatibilityModeAttribute.ChangeFromString(this, _DRIVE_SUP_MODE);
                }

            }

        }

        /// <summary>
        /// Test if the identification is allowed by the device
        /// </summary>
        /// <returns></returns>
        private KeyValuePair<TopologyEnum, bool> TestCompatibilityData()
        {
            // The default means success; the loop replaces it with the first failing key and
            // stops.
            KeyValuePair<TopologyEnum, bool> resultValue = new KeyValuePair<TopologyEnum, bool>(TopologyEnum.NCV, true);
            foreach (KeyValuePair<TopologyEnum, sAddressPath> pair in topologyTable)
            {
                //test l'egalite de tout les ATB sauf VGP et VFD
                if (pair.Key == TopologyEnum.O1CT || pair.Key == TopologyEnum.O2CT)
                {
                    // When the drive reports card type 10, the six-character identification read
                    // from the drive decides the result instead of plain equality.
                    if (pair.Value.remoteDriveValue == 10)
                    {
                        StringBuilder identification = new StringBuilder();
                        foreach (KeyValuePair<OptionCardIdentificationEnum, sAddressPath> card in OptionCardIdentificationTable)
                        {
                            // The slot offset is the card type address minus O1CT's. For slot 2
                            // that is 3641 - 3601 = 40, so its first character register is 3626 +
                            // 40 = 3666. Each register value becomes one character.
                            ushort temp = (ushort)ReadParameter((ushort)(card.Value.address + pair.Value.address - topologyTable[TopologyEnum.O1CT].address));
                            identification.Append((char)temp);
                        }

                        // Two pairings are accepted: "FIP301" with model card type 1010, and
                        // "FIP311" with model card type 10. Any other combination fails with this
                        // slot's key.
                        if (identification.ToString().Equals("FIP301") && pair.Value.localDeviceValue == 1010)
                        {
                            resultValue = new KeyValuePair<TopologyEnum, bool>(TopologyEnum.NCV, true);
                        }
                        else if (identification.ToString().Equals("FIP311") && pair.Value.localDeviceValue == 10)
                        {
                            resultValue = new KeyValuePair<TopologyEnum, bool>(TopologyEnum.NCV, true);
                        }
                        else
                        {
                            resultValue = new KeyValuePair<TopologyEnum, bool>(pair.Key, false);
                            break;
                        }
                    }
                    else
                    {
                        // For any drive card type other than 10, the model and drive values must
                        // be equal.
                        if (pair.Value.localDeviceValue != pair.Value.remoteDriveValue)
                        {
                            resultValue = new KeyValuePair<TopologyEnum, bool>(pair.Key, false);
                            break;
                        }
                    }
                }
                else
                {
                    // VGP and VFD may differ without failing here; SetFirmwareCompatibilityModes
                    // turns their relation into modes.
                    if (pair.Key != TopologyEnum.VGP && pair.Key != TopologyEnum.VFD)
                    {
                        if (pair.Value.localDeviceValue != pair.Value.remoteDriveValue)
                        {
                            resultValue = new KeyValuePair<TopologyEnum, bool>(pair.Key, false);
                            break;
                        }
                    }
                }
            }
            return resultValue;
        }

        /// <summary>
        /// Succeeds only if the drive VGP can be read and exactly equals one of the parsable
        /// supported values. An empty list or a failed read gives false.
        /// </summary>
        private bool TestListOfVGPSupported()
        {
            bool isSucceed = false;
            //See Issue 69486 Fix
            IAttribute attributeSupportedList = systemDevice.ParametersManager.GetAttribute(SUPPORTED_VGP);
            List<string> listVGP = (List<string>)attributeSupportedList.AsObject();
            List<ushort> listVGPushort = new List<ushort>();
            foreach(string VGP in listVGP){
                ushort myLiteral = 0;
                // Text that does not parse is dropped without any error.
                if(ushort.TryParse(VGP,out myLiteral)){
                    listVGPushort.Add(myLiteral);
                }
            }
            #region Read Drive VGP
            //We read the VGP attribut
            if (LoadParameterFromRemoteDrive(TopologyEnum.VGP))
            {
                foreach (ushort literal in listVGPushort)
                {
                    if (topologyTable[TopologyEnum.VGP].remoteDriveValue == literal)
                    {
                        isSucceed = true;
                        break;
                    }
                }
            }
            #endregion
            return isSucceed;
        }


        /// <summary>
        /// Load the remote drive device value
        /// </summary>
        /// <param name="IdParam"></param>
        private bool LoadParameterFromRemoteDrive(TopologyEnum IdParam)
        {
            bool isSucceed = false;
            sAddressPath sValue;
            // An unknown key returns false without reading anything.
            if (topologyTable.TryGetValue(IdParam, out sValue))
            {
                // By this caller's contract, null means the read failed.
                object value = ReadParameter(sValue.address);
				
                if (value !=null)
                {//if all right
                    // Unboxing requires a boxed ushort. Since sValue references the table entry,
                    // the table itself is updated.
                    sValue.remoteDriveValue = (ushort)value;
                    isSucceed = true;
                }

            }
            return isSucceed;
        }

        /// <summary>
        /// Implemented by subclasses to read one drive register by address; callers treat null as a
        /// failed read and otherwise unbox to ushort.
        /// </summary>
        protected abstract object ReadParameter(ushort address);

        /// <summary>
        /// Load the device value
        /// </summary>
        /// <param name="IdParam"></param>
        private bool LoadParameterFromLocalDevice(TopologyEnum IdParam)
        {
            bool isSucceed = false;
            sAddressPath sValue;
            if (topologyTable.TryGetValue(IdParam, out sValue))
            {
                IAttribute attribute = null;
                // VGP and VFD model values come from the RAM configuration of the model found
                // through MODEL_PATH, looked up by enum name; other keys use their path on the
                // system device.
                if (IdParam == TopologyEnum.VFD || IdParam == TopologyEnum.VGP)
                {
                    attribute = GetDeviceVFDAttribute(IdParam);
                }
                else
                {
                    attribute = systemDevice.ParametersManager.GetAttribute(topologyTable[IdParam].path);
                }

                string temp = attribute.AsString();
                if (temp != null && temp.Length > 0)
                {
                    // ushort.Parse throws on non-numeric text or values above 65535; the exception
                    // reaches the catch in DoExecute.
                    topologyTable[IdParam].localDeviceValue = ushort.Parse(temp);
                }
                else
                {
                    // A null or empty attribute text is loaded as 0.
                    topologyTable[IdParam].localDeviceValue = 0;
                }

                // Returns true whenever the key exists, so only drive reads can make
                // CompareDriveToDeviceTopo stop early.
                isSucceed = true;
            }
            return isSucceed;
        }

        /// <summary>
        /// Returns null if the provider, the RAM configuration or the parameter cannot be found.
        /// </summary>
        private IAttribute GetDeviceVFDAttribute(TopologyEnum IdParam)
        {
            IAttribute attribute = null;
            if (provider == null)
            {
                provider = kernel.ElementsProvider.GetElement(string.Format(MODEL_PATH, kernel.DomainId)) as ParametersManagerBrick;
            }

            if (provider != null)
            {
                IConfiguration ramConfig = provider.GetModel(DEVICE_MODEL_PATH).GetConfiguration(RAM_CONF_NAME);

                if (ramConfig != null)
                {
                    IParameter parameter = ramConfig.GetParameter(IdParam.ToString());

                    if (parameter != null)
                    {
                        attribute = parameter.GetAttribute(VALUE_ATT_NAME);
                    }
                }
            }

            return attribute;
        }

    }
}
