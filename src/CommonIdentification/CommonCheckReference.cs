/*
 * Abstract service that decides whether the connected drive matches what the project expects, and
 * returns one boolean. DoExecute first runs a CANopen check, then resets communication loss,
 * connects through CommunicationServiceTools and asks the subclass for the identification triple.
 * The firmware version must be in the supported list and the brand must start with "ATV71LD". When
 * the device has sub-devices, the brand must also match one of the supported-reference patterns
 * stored in the topology. CommunicationServiceTools starts as null and is used without a null
 * check, so it must be assigned before execution. The connection opened in DoExecute is closed in
 * a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ArchitectureLayer.Services;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;

using DD.SysDev.Architecture;

using ParametersManager.Valorizations.Attributes;

using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using ATV71Dtm.Drive.DeviceServices.Common;

using System.Text.RegularExpressions;

using ATV71CommonMessageBox;


using log4net.Appender;
using log4net.Layout;
using log4net.Core;

namespace ATV71SystemCommonServices.CommonIdentification
{
    /// <summary>
    /// Service permettant de vérifier la compatibilité entre la référence utilisée et la référence détectée
    /// </summary>     
    [DefaultService(true)]
    public abstract class CommonCheckReference : SynchronousService
    {
        //====================================================================
        // VARIABLE
        //====================================================================
        private const string PATH_TEMP_DRIVE_IDENTIFICATION = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|";
        // attribut pour la detection de transparence CANopen
        private const ushort _VGP_ADDRESS = 3050;
        /// <summary>
        /// Address read through the CANopen layer; its 16-bit answer must equal
        /// _IDENTITY_OBJECT_ATV71.
        /// </summary>
        private const uint _IDENTITY_OBJECT_ADDRESS = 0x10180002;
        /// <summary>
        /// Read only after the identity check passes; any non-null answer is accepted, and its
        /// value is not inspected.
        /// </summary>
        private const uint _DEVICE_TRANSPARENCY_ADDRESS = 0x5FFD0001;
        private const ushort _IDENTITY_OBJECT_ATV71 = 71;
        /// <summary>
        /// Compared with the working physical protocol id; the CANopen checks run only on an exact
        /// match.
        /// </summary>
        private const string _CanOpenId = "5acf9421-8950-4d76-845d-0dba019a4944";

        /// <summary>
        /// Exact string match against the third identification element: "0503" passes, while "503"
        /// or "0505" fail.
        /// </summary>
        private List<string> firmwareVersionSupported = new List<string>() { "0503", "0504" };

        /// <summary>
        /// Cast from the owner in the constructor, so an owner that is not a DeviceBrick makes
        /// construction throw.
        /// </summary>
        private readonly DD.SysDev.Architecture.DeviceBrick device;

        private ATV71Dtm.Drive.DeviceServices.Common.Tools.ServiceTools communicationServiceTools = null;

        //====================================================================
        // ABSTRACT
        //====================================================================
        protected abstract string[] ZallanexIdentification();

        //====================================================================
        // CONSTRUCTOR
        //====================================================================
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="serviceOwner">IDeviceBrick</param>
        public CommonCheckReference(string SERVICE_ID, IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            // Direct cast, so an owner of another type throws InvalidCastException here.
            this.device = (DD.SysDev.Architecture.DeviceBrick)serviceOwner;
        }

        //====================================================================
        // PROTECTED METHOD
        //====================================================================
        /// <summary>
        /// Réalise l'exécution du service ce qui en l'occurrence correspond à vérifier la compatibilité entre la référence utilisée et la référence détectée
        /// </summary>
        /// <param name="arguments">Les arguments</param>
        /// <returns>Le résultat</returns>       
        protected override object[] DoExecute(params object[] arguments)
        {
            //  vérification de la compatibilité de transparence du produit
            bool identificationResult = CheckCanOpenCompatibility();

            // Still true when the protocol is not CANopen, because CheckCanOpenCompatibility
            // defaults to true.
            if (identificationResult == true)
            {
                // à cause du BUG cache M426 => on don faire les ResetLoss en interne
                // sinon la serie de service ConfigureDevice plante
                ServiceTools._ResetGlobalCommunicationLoss(this.kernel);

                // à cause du BUG cache M1090 => faut se reconnecter pour pallier le cache dtm
                this.CommunicationServiceTools.Connect();

                // When the connection does not come up, the identification steps are skipped and
                // the CANopen result is returned unchanged.
                if (this.CommunicationServiceTools.IsConnected)
                {
                    try
                    {
                        // A subclass supplies the triple as reference, brand name and firmware
                        // version, in that order.
                        string[] zallanexProductReference = ZallanexIdentification();

                        if (zallanexProductReference != null)
                        {
                            // Guards the fixed indexes 0 to 2 read below; an array of any other
                            // length fails the check.
                            if (zallanexProductReference.Length == CommonIdentificationServiceTools._ZallanexIdentificationReturnTableLength)
                            {
                                string productReference = zallanexProductReference[0];
                                string brandName = zallanexProductReference[1];
                                string productVersion = zallanexProductReference[2];

                                // Returns early after notifying the user; the finally block still
                                // disconnects.
                                if (!this.firmwareVersionSupported.Contains(productVersion))
                                {
                                    // version de firmware ATV71 non supporter sous SoMove
                                    identificationResult = false;
                                    kernel.ServicesManager.NotifyError(ErrorLevel.ERROR_USER_INFO, ATV71SystemCommonServices.Properties.Resources.FIRMWARE_NOTSUPPORTED);
                                    return new object[] { identificationResult };
                                }

                                // The brand name, not element 0, is what gets matched against the
                                // supported references. The prefix test is case-sensitive.
                                if (brandName.StartsWith("ATV71LD"))
                                {
                                    // With no sub-devices the reference match is skipped and the
                                    // result stays true.
                                    if(this.device.SubDevices.Count != 0)
                                    {
                                        identificationResult = this.CheckReferenceCompatibility(brandName, productVersion);
                                    }
                                }
                                else
                                {
                                    // alors ce n'est pas une ATV71 LDVA
                                    identificationResult = false;
                                }
                            }
                            else
                            {
                                identificationResult = false;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception here, including one from the subclass or from a missing
                        // topology attribute, turns into a false result.
                        identificationResult = false;
                    }
                    finally
                    {
                        // Runs on every path out of the try, including the early return for an
                        // unsupported firmware.
                        this.CommunicationServiceTools.Disconnect();
                    }
                }
            }

            return new object[] { identificationResult };
        }

        //=====================================================================
        // Verify that it is a CanOpen transparency
        //=====================================================================
        private bool CheckCanOpenCompatibility()
        {
            // Starts true so that any protocol other than CANopen passes without a bus check.
            bool identificationResult = true;

            // Checking if we are connected to a CanOpen bus !
            CanOpenPhysicalLayer canOpenPhysicalLayer = new CanOpenPhysicalLayer(this.device);

            // on retrouve le protocol de transport de transparence
            string currentProtocol = this.CommunicationServiceTools.ProtocolsManager.GetWorkingPhysicalProtocol();

            // Ordinal, case-sensitive string equality with the protocol id.
            if (currentProtocol == _CanOpenId)
            { 
                // ca commence par CanOpen ! => on verifie si on est pas en modbus !
                identificationResult = canOpenPhysicalLayer.Connect();

                ushort? identity_object = null;

                if (identificationResult == true)
                {

                    // Null means the upload gave no answer; it is treated the same as a wrong
                    // identity.
                    identity_object = canOpenPhysicalLayer.UploadUInt16Parameter(_IDENTITY_OBJECT_ADDRESS);

                    // A device answering 72, for example, fails here, and the transparency read is
                    // then skipped.
                    if ((identity_object == null) || (identity_object != _IDENTITY_OBJECT_ATV71))
                    {
                        identificationResult = false;
                    }
                }

                if (identificationResult == true )
                { 
                    ushort? device_transparency = null;

                    device_transparency = canOpenPhysicalLayer.UploadUInt16Parameter(_DEVICE_TRANSPARENCY_ADDRESS);

                    // Only this failure shows a message box; a failed connection or a wrong
                    // identity returns false silently.
                    if(device_transparency == null)
                    {
                        identificationResult = false;
                        
                        ATV71CommonMessageBox.CommonMessageBox.ShowInformation(ATV71SystemCommonServices.Properties.Resources.CONNECT_ERROR_TITLE,
                                                                                               ATV71SystemCommonServices.Properties.Resources.CONNECT_ERROR,  this.kernel);
                    }
                }

                // Called whether or not the connect succeeded.
                canOpenPhysicalLayer.Disconnect();
            }

            // False only when the protocol is CANopen and one of the three steps failed.
            return identificationResult;
        }

        //=====================================================================
        // Vérifie si la référence utilisée est compatible avec la référence détectée
        //=====================================================================
        private bool CheckReferenceCompatibility(string productReference, string productVersion)
        {
            bool result = false;
            // on recupere la TopoDevice dans la bonne branche
            string path = this.GetReferencePath(productVersion);

            // For example, this gives
            // "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_Reference|PPT#SupportedValues".
            string topoPath = PATH_TEMP_DRIVE_IDENTIFICATION + path;

            // A null attribute or a value that is not a List<string> throws, and DoExecute's catch
            // turns that into false.
            IAttribute att = this.device.ParametersManager.GetAttribute(topoPath);

            // on recupere la liste des references supportees
            List<string> supportedReference = (List<string>)att.AsObject();

            foreach (string reference in supportedReference)
            {
                // Only "*" becomes a wildcard, and other regex characters keep their regex
                // meaning. The pattern is not anchored, so "ATV71LD*" matches "ATV71LDxyz" and
                // also any text that contains "ATV71LD".
                string expectedReference = reference.Replace("*", ".*");

                // on pourra gerer les compatibilites par version ou profil en changeant juste le pattern
                Regex startRegex = new Regex(expectedReference);

                Match match = startRegex.Match(productReference);

                // on test si c'est une ref compatible
                if (match.Success)
                {
                    // The first matching pattern wins; an empty list leaves the result false.
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Every branch returns the same path, so the firmware version does not change which
        /// topology attribute is read.
        /// </summary>
        private string GetReferencePath(string productVersion)
        {
            string result = string.Empty;

            switch (productVersion)
            {
                case "0503":
                    {
                        result = "ATB#Drive_Reference|PPT#SupportedValues";
                        break;
                    }
                case "0504":
                    {
                        result = "ATB#Drive_Reference|PPT#SupportedValues";
                        break;
                    }
                default:
                    {
                        result = "ATB#Drive_Reference|PPT#SupportedValues";
                        break;
                    }
            }

            return result;
        }

        /// <summary>
        /// Logger named "Dtm.Drive.Communication", created when the instance is constructed.
        /// </summary>
        private readonly log4net.ILog communicationDebugLogger = log4net.LogManager.GetLogger("Dtm.Drive.Communication");
        public log4net.ILog CommunicationDebugLogger
        {
            get { return communicationDebugLogger; }
        }

        /// <summary>
        /// Set from outside this class; DoExecute and CheckCanOpenCompatibility both dereference
        /// it.
        /// </summary>
        protected ATV71Dtm.Drive.DeviceServices.Common.Tools.ServiceTools CommunicationServiceTools
        {
            get { return communicationServiceTools; }
            set { communicationServiceTools = value; }
        }
    }
}
