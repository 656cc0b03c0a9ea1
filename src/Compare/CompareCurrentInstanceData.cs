/*
 * Compares the parameter values held by the drive's devices with values supplied in an XML
 * document, marks each differing parameter and fills in its compare-value attribute for display.
 * DoExecute checks the document's domain id and hands each matching device node to
 * CompareDeviceData. In project mode it also hands each child device to CompareSubDeviceData.
 * CompareDeviceData sets the chosen and active configuration fields that CompareSubDeviceData then
 * reads, so the device comparison must come first. Project mode then shows the compare column in
 * the grid panels, while download mode opens a result dialog when something differs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations;
using Tools.Xml;
using ParametersManager.Valorizations.Groups;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using Ps2ParametersManager;
using ArchitectureLayer.Architecture;
using GUIManager.Architecture;
using ParametersManager.Services;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Configurations;

namespace ATV71SystemCommonServices.src.Compare
{
    class CompareCurrentInstanceData : SynchronousService
    {
        private const String COMPARE_INSTACE_DATA_SERVICE_ID = "CompareCurrentInstanceData";
        private const String _SHOW_COLUMN = "ShowColumn";
        private const String _COLUMN_NAME = "CompareValue";
        private const string PROJECT_COMPARE = "PROJECT_COMPARE";
        private const string DOWNLOAD_COMPARE = "DOWNLOAD_COMPARE";
        private const String _SET_COLUMN_HEADER = "SetColumnHeader";
        // Div Id
        private const String DEVICE_GRID_PANEL_ID = "PS3GridPanel";
        private const String DEVICE_MENU_PANEL_ID = "MenuGridPanel";
        // Card Option COM_CARD
        private const String DEVICE_OPTION_CARD_GRID_PANEL_ID = "PS3GridPanelCOM";
        private const String DEVICE_OPTION_CARD_MENU_PANEL_ID = "MenuGridPanelCOM";
        // Card Option Drive specific
        private const String DEVICE_OPTION_CARD_SPECIFIC_GRID_PANEL_ID = "PS3GridPanelAPP";
        private const String DEVICE_OPTION_CARD_SPECIFIC_MENU_PANEL_ID = "MenuGridPanelAPP";

        private const String DOWNLOAD_COMPARE_RESULT_PANEL_ID = "DownloadCompareResult";

        private const string VALUE_ATT_NAME = "Value";
        private const string MNEMO_ATT_NAME = "Mnemo";
        private const string COMPARE_ATT_NAME = "CompareValue";
        private const string ISDIFFERENT_FROM_VALUE_ATT_NAME = "IsDifferentFromValue";
        private const String CONFIGURATION0 = "Conf0";
        private const String CNF1parameter = "CNF1";
        private const String CNF2parameter = "CNF2";
        /// <summary>
        /// Value of CNF1 or CNF2 that stops the configuration dialog; the user is asked only when
        /// both differ from it.
        /// </summary>
        private const String CNF_DEFAULT_VALUE = "NO";

        private readonly SystemDeviceBrick systemDevice;
        /// <summary>
        /// Parameter list shared by AddGroupParametersToList and CompareSubDeviceData; it is
        /// recreated on each DoExecute and cleared for each child device.
        /// </summary>
        private List<ParametersManager.Valorizations.Parameters.IParameter> subDeviceParameters;
        private IPs2ParametersManagerPort ps2ParameterManagerBrick;
        private readonly ATV71Dtm.Drive.DeviceServices.Common.Modbus.Tools.ServiceToolsModbus serviceToolsModbus;
        /// <summary>
        /// Id of the active model configuration of the last device compared; DoExecute appends it
        /// to the grid and menu panel ids.
        /// </summary>
        private String activeConfiguration = CONFIGURATION0;
        /// <summary>
        /// Document configuration to compare against; it keeps its value between calls, so a
        /// project compare that does not ask the user reuses the previous choice, Conf0 at first.
        /// </summary>
        private String chosenConfiguration = CONFIGURATION0;

        public CompareCurrentInstanceData(IServiceOwner serviceOwner)
            : base(COMPARE_INSTACE_DATA_SERVICE_ID, serviceOwner)
        {
            // Null when the owner is not a SystemDeviceBrick, in which case DoExecute compares
            // nothing.
            this.systemDevice = serviceOwner as SystemDeviceBrick;
            serviceToolsModbus = new ATV71Dtm.Drive.DeviceServices.Common.Modbus.Tools.ServiceToolsModbusATV71
            (COMPARE_INSTACE_DATA_SERVICE_ID, this.systemDevice); 
        }

        /// <summary>
        /// Expects arguments[0] as the XML document, arguments[1] as PROJECT_COMPARE or
        /// DOWNLOAD_COMPARE, arguments[2] as the compare column header, and an optional
        /// arguments[3] that receives 1 or 0. Returns a one-element array that is true when no
        /// difference was found, which includes input that is rejected.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            object[] result = null;
            bool compareResult = false;

            subDeviceParameters = new List<ParametersManager.Valorizations.Parameters.IParameter>();

            XmlDocument deviceHMIObjects = new XmlDocument();
            // Stops the XML reader from resolving external resources, such as DTDs, that the
            // document references.
            deviceHMIObjects.XmlResolver = null;
            if (arguments != null && arguments.Length > 2 && arguments[0] is string && arguments[1] is string && arguments[2] is string)
            {
                deviceHMIObjects.LoadXml(arguments[0] as string);
                string compareMode = arguments[1] as string;
                // The root must be a DTM element with an id; the comparison only proceeds when
                // that id equals the kernel's domain id.
                string domainId = deviceHMIObjects.SelectSingleNode("DTM").Attributes["id"].Value;
                if (systemDevice != null && systemDevice.Kernel.DomainId.Equals(domainId) && systemDevice.SubDevices != null)
                {
                    foreach (IDeviceBrick device in systemDevice.SubDevices.Values)
                    {
                        // The device id is inserted into the XPath as is; devices without a node
                        // in the document are skipped.
                        XmlNode deviceHmiObject = deviceHMIObjects.SelectSingleNode("DTM/device[@id='" + device.DeviceId + "']");
                        if (deviceHmiObject != null)
                        {
                            // The |= keeps the flag true once any device has reported a
                            // difference.
                            compareResult |= CompareDeviceData(device, deviceHmiObject.OuterXml, compareMode);
                        }

                        // Child devices are compared only in project mode, and only after their
                        // parent, so that chosenConfiguration is already set.
                        if (deviceHmiObject != null && PROJECT_COMPARE.Equals(compareMode))
                        {
                            foreach (IDeviceBrick subDevice in device.SubDevices.Values)
                            {
                                 compareResult |= CompareSubDeviceData(subDevice, deviceHmiObject.OuterXml); 
                            }
                        }
                    }
                    
                    if (PROJECT_COMPARE.Equals(compareMode))
                    {
                        // The grid and menu panel ids carry the active configuration of the last
                        // device compared as a suffix; the option-card panels use fixed ids.
                        this.systemDevice.guiManager.SetFunctionalProperty(DEVICE_GRID_PANEL_ID + activeConfiguration, _SHOW_COLUMN, _COLUMN_NAME);
                        this.systemDevice.guiManager.SetFunctionalProperty(DEVICE_MENU_PANEL_ID + activeConfiguration, _SHOW_COLUMN, _COLUMN_NAME);
                        this.systemDevice.guiManager.SetFunctionalProperty(DEVICE_OPTION_CARD_GRID_PANEL_ID, _SHOW_COLUMN, _COLUMN_NAME);
                        this.systemDevice.guiManager.SetFunctionalProperty(DEVICE_OPTION_CARD_MENU_PANEL_ID, _SHOW_COLUMN, _COLUMN_NAME);

                        this.systemDevice.guiManager.SetFunctionalProperty(DEVICE_OPTION_CARD_SPECIFIC_GRID_PANEL_ID, _SHOW_COLUMN, _COLUMN_NAME);
                        this.systemDevice.guiManager.SetFunctionalProperty(DEVICE_OPTION_CARD_SPECIFIC_MENU_PANEL_ID, _SHOW_COLUMN, _COLUMN_NAME);

                        // Labels the newly shown CompareValue column with the caller's header text
                        // from arguments[2].
                        this.systemDevice.guiManager.SetFunctionalProperty(_SET_COLUMN_HEADER, new object[] {_COLUMN_NAME, arguments[2]});
                    }
                    else if (DOWNLOAD_COMPARE.Equals(compareMode))
                    {
                        // The download dialog appears only when at least one compared parameter
                        // differs.
                        if (compareResult)
                        {
                            this.systemDevice.functionManager.DisplayComplexDialogBox(DOWNLOAD_COMPARE_RESULT_PANEL_ID, new Object[] { });
                        }
                    }
                }
            }

            if (arguments!= null && arguments.Length > 3)
            {
                // Uses the caller's array as an output slot: 1 when a difference was found,
                // otherwise 0.
                arguments[3] = (compareResult == true) ? 1 : 0;
            }
            
            result = new object[] { compareResult == false };
            return result;
        }
        
        /// <summary>
        /// Flattens the parameters of parentGroup and its nested subgroups into the shared
        /// subDeviceParameters list and returns that same list. Parameters of a leaf subgroup are
        /// added by its parent's loop. Called directly on a group with no subgroups, it adds
        /// nothing and returns the list unchanged. Only the subgroup loop checks for parameters
        /// already present.
        /// </summary>
        private List<ParametersManager.Valorizations.Parameters.IParameter> AddGroupParametersToList(IGroup parentGroup)
        {
            if (parentGroup != null)
            {
                if (parentGroup.GetSubgroups().Count > 0)
                {
                    subDeviceParameters.AddRange(parentGroup.GetParameters());
                    for (int i = 0; i < parentGroup.GetSubgroups().Count; i++)
                    {
                        IGroup group = parentGroup.GetSubgroups()[i];
                        foreach (var param in group.GetParameters())
                        {
                            if (!subDeviceParameters.Contains(param))
                                subDeviceParameters.Add(param);
                        }
                        if (group.GetSubgroups().Count > 0)
                        {
                            // Recurses only into subgroups that have their own subgroups, since a
                            // leaf's parameters were just added above.
                            AddGroupParametersToList(group);
                        }
                    }
                }
                else
                {
                    return subDeviceParameters;
                }
            }
            return subDeviceParameters;
        }

        /// <summary>
        /// Compares a child device's parameters, gathered by flattening its
        /// ParametersListDataSources group, with the parent device's node in compareData. Each
        /// parameter's Mnemo attribute is matched against parameter ids in the chosen
        /// configuration. Returns true when any value differs, and sets IsDifferentFromValue and
        /// CompareValue on matched parameters.
        /// </summary>
        private bool CompareSubDeviceData(IDeviceBrick subDevice, string compareData)
        {
            bool retVal = false;
            subDeviceParameters.Clear();
            IGroup parametersListGroup = subDevice.ParametersManager.GetModels()[0].GetGroup("ParametersListDataSources");
            if (parametersListGroup != null)
            {
                subDeviceParameters = AddGroupParametersToList(parametersListGroup);
                XmlDocument compareObject = new XmlDocument();
                compareObject.XmlResolver = null;
                compareObject.LoadXml(compareData);
                // compareData is the parent device's node, so the lookup uses the parent's id
                // rather than the child's.
                XmlNode deviceCompareObject = compareObject.SelectSingleNode("//device[@id='" + subDevice.ParentDevice.DeviceId + "']");

                if (deviceCompareObject != null)
                {
                    // The loaded document's root is the device element itself, which lets this
                    // absolute path reach its configurations; chosenConfiguration comes from the
                    // preceding CompareDeviceData call.
                    XmlNode configuration = compareObject.SelectSingleNode("/device/configuration[@id='" + chosenConfiguration + "']");
                    // A document without the chosen configuration has nothing to compare.
                    if (configuration == null)
                    {
                        return retVal;
                    }
                    string configId = configuration.Attributes["id"].Value;
                    foreach (ParametersManager.Valorizations.Parameters.IParameter param in subDeviceParameters)
                    {
                        if (param != null)
                        {
                            ParametersManager.Valorizations.Attributes.IAttribute parameterValueAtt = param.GetAttribute(VALUE_ATT_NAME);
                            ParametersManager.Valorizations.Attributes.IAttribute parameterCompareValueAtt = param.GetAttribute(COMPARE_ATT_NAME);
                            if (parameterCompareValueAtt != null && parameterValueAtt != null)
                            {
                                // The Mnemo attribute links the model parameter to the document's
                                // parameter id; parameters with an empty one are skipped.
                                String parameterMnemo = param.GetAttribute(MNEMO_ATT_NAME).AsString();
                                if (!String.IsNullOrEmpty(parameterMnemo))
                                {
                                    XmlNode compareParam = configuration.SelectSingleNode("parameter[@id='" + parameterMnemo + "']");
                                    // A parameter the document does not hold is left as it is.
                                    if (compareParam == null)
                                    {
                                        continue;
                                    }
                                    string comparedValue = compareParam.Attributes["value"].Value;
                                    ParametersManager.Valorizations.Attributes.IAttribute parameterIsDifferentFromValueAtt = param.GetAttribute(ISDIFFERENT_FROM_VALUE_ATT_NAME);
                                    if (parameterIsDifferentFromValueAtt != null)
                                    {
                                        // Compares the raw strings with the invariant culture, so
                                        // e.g. "10" against "10.0" counts as different.
                                        if (!parameterValueAtt.AsString().Equals(comparedValue, StringComparison.InvariantCulture))
                                        {
                                            retVal = true;
                                            parameterIsDifferentFromValueAtt.ChangeFrom(this, true);
                                        }
                                        else
                                        {
                                            parameterIsDifferentFromValueAtt.ChangeFrom(this, false);
                                        }
                                    }

                                    // Unlike the device comparison, every value here goes through
                                    // the raw-to-display conversion, enumerations included.
                                    string comparedDisplayValue = GetDisplayModeValueFromRawValue(comparedValue, parameterValueAtt);
                                    parameterCompareValueAtt.ChangeFrom(this, comparedDisplayValue);
                                }
                            }
                        }
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Sets activeConfiguration from the device's parameter manager and chooses the document
        /// configuration to compare. In project mode the user picks it when both CNF1 and CNF2 of
        /// Conf0 are in use; in download mode it is read from the drive. It then walks every
        /// parameter of that document configuration, looks each one up in the device's active model
        /// configuration, and updates its flags and compare value. Returns true when a counted
        /// difference was found.
        /// </summary>
        private bool CompareDeviceData(IDeviceBrick device, string compareData, string compareMode)
        {
            bool retVal = false;

            ps2ParameterManagerBrick = device.ParametersManager as IPs2ParametersManagerPort;
            if (ps2ParameterManagerBrick != null)
            {
                // When the manager is not an IPs2ParametersManagerPort, activeConfiguration keeps
                // the value from the previous device or call.
                activeConfiguration = ps2ParameterManagerBrick.GetActiveConfID();
            }
            XmlDocument compareObject = new XmlDocument();
            compareObject.XmlResolver = null;
            compareObject.LoadXml(compareData);
            XmlNode deviceCompareObject = compareObject.SelectSingleNode("//device[@id='" + device.DeviceId + "']");
            if (PROJECT_COMPARE.Equals(compareMode))
            {
                // The path is absolute because the document root is the device element; CNF1 and
                // CNF2 are read from Conf0 whatever configuration is compared later.
                XmlNode cnf1param = compareObject.SelectSingleNode("/device/configuration[@id='Conf0']/parameter[@id='CNF1']");
                XmlNode cnf2param = compareObject.SelectSingleNode("/device/configuration[@id='Conf0']/parameter[@id='CNF2']");
                if (cnf1param != null && cnf2param!= null)
                {
                    string cnf1Value = cnf1param.Attributes["value"].Value;
                    string cnf2Value = cnf2param.Attributes["value"].Value;
                    // If either value is "NO", no dialog is shown and chosenConfiguration keeps
                    // its earlier value.
                    if (cnf1Value != CNF_DEFAULT_VALUE && cnf2Value != CNF_DEFAULT_VALUE)
                    {
                        ChooseConfiguration.ShowModal(this.kernel);
                        chosenConfiguration = ChooseConfiguration.Config;
                    }
                }
            }
            else if (DOWNLOAD_COMPARE.Equals(compareMode))
            {
                // Reads the drive's active configuration through the Modbus tools and the
                // parameter manager, and uses the enum member's name as the configuration id.
                ConfigurationTools.ConfigurationId chosenConfigurationEnum = ConfigurationTools._GetDriveActiveConfiguration(serviceToolsModbus, ps2ParameterManagerBrick);
                chosenConfiguration = chosenConfigurationEnum.ToString();
            }

            if (deviceCompareObject != null)
            {
                XmlNode configuration = compareObject.SelectSingleNode("/device/configuration[@id='" + chosenConfiguration + "']");
                // Values are always compared with the model's active configuration, even when the
                // user chose a different document configuration.
                IConfiguration pmConfiguration = device.ParametersManager.GetModels()[0].GetConfiguration(activeConfiguration);
                IList<string> displayedParameterList = new List<string>();
                // Ids of the parameters listed in the all-parameters menu; in download mode only
                // these can count as differences.
                IGroup displayedParameterGroup = device.ParametersManager.GetModel("DeviceParameters").GetGroup("ParametersListDataSources.TVMenu.0AllParameters");
                if (displayedParameterGroup != null)
                {
                    foreach (ParametersManager.Valorizations.Parameters.IParameter displayedParam in displayedParameterGroup.GetParameters())
                    {
                        displayedParameterList.Add(displayedParam.Id);
                    }
                }


                // A document without the chosen configuration has nothing to compare.
                if (pmConfiguration != null && configuration != null)
                {
                    foreach (XmlNode compareParam in configuration.ChildNodes)
                    {
                        // Each child node must carry an id and a value attribute; ids without a
                        // matching model parameter are skipped.
                        string paramId = compareParam.Attributes["id"].Value;
                        ParametersManager.Valorizations.Parameters.IParameter param = pmConfiguration.GetParameter(paramId);
                        if (param != null)
                        {
                            ParametersManager.Valorizations.Attributes.IAttribute paramValueAtt = param.GetAttribute(VALUE_ATT_NAME);
                            ParametersManager.Valorizations.Attributes.IAttribute paramCompareValueAtt = param.GetAttribute(COMPARE_ATT_NAME);
                            if (paramCompareValueAtt != null && paramValueAtt != null)
                            {
                                string comparedValue = compareParam.Attributes["value"].Value;

                                //Comparison
                                ParametersManager.Valorizations.Attributes.IAttribute isDifferentAtt = param.GetAttribute(ISDIFFERENT_FROM_VALUE_ATT_NAME);
                                if (isDifferentAtt != null)
                                {
                                    if (!paramValueAtt.AsString().Equals(comparedValue, StringComparison.InvariantCulture))
                                    {
                                        // In download mode a mismatch counts only for parameters
                                        // whose template id starts with "displayed" and that
                                        // appear in the menu list. Other mismatches leave the flag
                                        // as it was and do not set the result.
                                        if (DOWNLOAD_COMPARE.Equals(compareMode))
                                        {
                                            if (param.TemplateId.StartsWith("displayed") && displayedParameterList.Contains(param.Id))
                                            {
                                                retVal = true;
                                                isDifferentAtt.ChangeFrom(this, true);
                                            }
                                        }
                                        else
                                        {
                                            retVal = true;
                                            isDifferentAtt.ChangeFrom(this, true);
                                        }
                                    }
                                    else
                                    {
                                        isDifferentAtt.ChangeFrom(this, false);
                                    }
                                }

                                //DisplayValue coputation
                                string comparedDisplayValue = string.Empty;
                                // An enumeration first maps the code to its label. When no label
                                // exists, only mixed-type parameters fall back to the raw
                                // conversion; other parameters get an empty compare value.
                                if (paramValueAtt is IEnumerableAttribute)
                                {
                                    var isMixedType = ps2ParameterManagerBrick.IsMixedTypeParameter(param.Id);
                                    IEnumerableAttribute enumParamValueAtt = paramValueAtt as IEnumerableAttribute;

                                    comparedDisplayValue = enumParamValueAtt.GetDisplayedValueFromCode(comparedValue);
                                    if (string.IsNullOrEmpty(comparedDisplayValue))
                                    {
                                        if (isMixedType)
                                        {
                                            comparedDisplayValue = GetDisplayModeValueFromRawValue(comparedValue, paramValueAtt);
                                        }
                                    }
                                }
                                else
                                {
                                     comparedDisplayValue = GetDisplayModeValueFromRawValue(comparedValue, paramValueAtt);
                                }

                                paramCompareValueAtt.ChangeFrom(this, comparedDisplayValue);

                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Asks the ParametersManagerServices internal service to format comparedValue for
        /// editAttribute. Any exception or empty result returns comparedValue unchanged, e.g. a
        /// failing call for "15" returns "15".
        /// </summary>
        public string GetDisplayModeValueFromRawValue(string comparedValue, IAttribute editAttribute)
        {
            string formattedValue = comparedValue;
            object[] result = null;
            try
            {
                result = this.systemDevice.Kernel.ServicesManager.ExecuteInternalService("ParametersManagerServices",
                                    PMServicesType.psServiceGetDisplayableValueFromRawData,
                                    editAttribute,
                                    formattedValue);
            }
            catch
            {
                result = null;
            }

            if (result != null && result.Length > 0)
            {
                formattedValue = (string) result[0];
            }

            return formattedValue;
        }
    }
}
