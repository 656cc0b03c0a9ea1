/*
 * Builds one hexadecimal string from the compatibility values listed in
 * LoaderConfigureDevices._DicoCompatibilityAttributes and returns it as the single result of the
 * service. The first sub-device of the owning system device is taken as the drive. Paths
 * containing the PRT mnemonic are read from that drive's parameters, and all other paths from the
 * system device's own parameters. Each entry appends its key and then its value, both as
 * four-digit hex. Any exception throws away what was built, so the caller gets either the whole
 * string or an empty one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using ArchitectureLayer.Services;

using DD.SysDev.Architecture;

using ParametersManager.Valorizations.Attributes;

using ATV71SystemCommonServices.Loader;

namespace ATV71SystemCommonServices.Common
{
    /// <summary>
    /// Service permettant de récuperer les paramètres sur lesquels les compatibilités d'outils sont basées
    /// </summary>     
    internal class GetCompatibilityData : SynchronousService
    {
        //====================================================================
        // VARIABLE
        //====================================================================
        /// <summary>
        /// Attribut du service
        /// </summary>
        private const string SERVICE_ID = "GetCompatibilityData";
        /// <summary>
        /// Owning system device, set once in the constructor and read for every path that does not
        /// contain PRT.
        /// </summary>
        IDeviceBrick systemDevice;
        /// <summary>
        /// Replaced on each execution by the first sub-device of systemDevice; it keeps its
        /// previous value when there are no sub-devices.
        /// </summary>
        DD.SysDev.Architecture.IDeviceBrick deviceBrick;
        /// <summary>
        /// Uppercase hex with at least four digits: key 1 and value 300 give "0001" and "012C".
        /// Values above 0xFFFF give more digits, and negative ints give eight.
        /// </summary>
        private const string _Hexa4Format = "X4";

        //====================================================================
        // CONSTRUCTOR
        //====================================================================
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="serviceOwner">IDeviceBrick</param>
        public GetCompatibilityData(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            this.systemDevice = serviceOwner;
        }

        //====================================================================
        // PROTECTED METHOD
        //====================================================================
        /// <summary>
        /// Réalise l'exécution du service ce qui en l'occurrence correspond à obtenir les données de compatibilité
        /// </summary>
        /// <param name="arguments">Les arguments</param>
        /// <returns>Les données de compatibilité</returns>       
        protected override object[] DoExecute(params object[] arguments)
        {
            // on recupère les dictionnaires
            StringBuilder dicoString = new StringBuilder();
            
            try
            {
                 // recuperation du deviceBrick
                foreach (IDeviceBrick subDevice in this.systemDevice.SubDevices.Values)
                {
                    // Only the first sub-device is used. If there is none on the first run,
                    // deviceBrick stays null and the PRT read throws into the catch below.
                    this.deviceBrick = subDevice;
                    break;
                }

                foreach (KeyValuePair<int, string> dicoLine in LoaderConfigureDevices._DicoCompatibilityAttributes)
                {
                    int index = dicoLine.Key;
                    string pathValue = dicoLine.Value;

                    IAttribute att = null;
                    // The PRT entry is a device parameter path, while the other entries point into
                    // the system device's topology.
                    if (pathValue.Contains(LoaderConfigureDevices._PRT))
                    {
                        att = deviceBrick.ParametersManager.GetAttribute(pathValue);
                    }
                    else
                    {
                        att = systemDevice.ParametersManager.GetAttribute(pathValue);
                    }

                    // A missing attribute (null) or a value that is not convertible throws, which
                    // empties the whole result. For example, keys 1 and 2 with values 2 and 300
                    // give "00010002" followed by "0002012C".
                    int value = Convert.ToInt32(att.AsObject());
                    dicoString.Append(index.ToString(_Hexa4Format));
                    dicoString.Append(value.ToString(_Hexa4Format));
                }
            }
            catch (Exception)
            {
                // Discards the partial string, so no half-built data reaches the caller.
                dicoString = new StringBuilder();
            }

            return new object[] { dicoString.ToString() };
        }
    }
}
