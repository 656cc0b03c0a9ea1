using System;
using System.Collections.Generic;
using ArchitectureLayer.Services;
using ParametersManager.Services;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using DD.SysDev.Architecture;
using ATV71SystemCommonServices.Properties;
using ArchitectureLayer.Architecture;
using Ps2ParametersManager;
using DD.FM.Architecture;
using ParametersManager.Architecture;

namespace ATV71SystemCommonServices.ParametersManagerTools
{
	/// <summary>
	/// Parameter service for the PS2 parameter model: values of that model are kept in real form
	/// and converted to displayed form, with the unit appended, at each crossing between the model
	/// and the editor.
	/// </summary>
	public class CommonParametersManagerServices : ParametersManagerServices
	{
		protected const string ATTRIB_UNITLABEL = "UnitLabel";
		protected const string ATTRIB_VALUE = "Value";
		protected const string ATTRIB_FACTORY_VALUE = "FactoryValue";
		protected const string ATTRIB_MIN_VALUE = "MinValue";
		protected const string ATTRIB_MAX_VALUE = "MaxValue";
		protected const string ATTRIB_MNEMO = "Mnemo";
		// I suppose that the first enum attribute has the position '0'.
		// It's why 'LIST_POSITION_OFFSET' has the value '1'. 
		private const uint LIST_POSITION_OFFSET = 1;

		/// <summary>
		/// Format takes the kernel domain id; GetPs2PMPort compares attribute PMId against this
		/// exact formatted string, so any change here changes which attributes get the PS2
		/// conversions.
		/// </summary>
		protected const string PS2PM_PATH = @"{0}#DEV#Drive#DeviceModule.CD.ParameterModel";
		protected const string PS2OB1PM_PATH = @"{0}#DEV#Drive$DEV#RsxOB1#DeviceModule.CD.ParameterModel";
		protected const string PS2OB2PM_PATH = @"{0}#DEV#Drive$DEV#RsxOB2#DeviceModule.CD.ParameterModel";

		private const string _ExtraDataParametersManagerRelativePathFormat = "{0}#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";

		private Ps2ParametersManager.IPs2ParametersManagerPort m_PS2PmPort;

		/// <summary>
		/// Parameters whose Mnemo is listed here show their Value in binary instead of the
		/// converted display value, and without a unit.
		/// </summary>
		readonly List<string> faultStatusWords = new List<string>(){"EP1","EP2","EP3","EP4","EP5","EP6","EP7","EP8","IP1","IP2","IP3","IP4","IP5","IP6","IP7","IP8"};

		/// <summary>
		/// Writing any of these parameters asks for confirmation first, but only while the device
		/// is not synchronized.
		/// </summary>
		readonly List<string> storeToDeviceWarningLiftParams = new List<string>() { "JAR1", "JAR2", "JAR3", "JAR4", "JAR5", "JAR6", "LLS", "LTS", "ACT", "DEL", "STL" };

		#region Constructors

		public CommonParametersManagerServices(IServiceOwner serviceOwner)
			: base(serviceOwner)
		{
		}

		#endregion

		#region Service methods

		/// <summary>
		/// Display order matters: base value, then PS2 conversion, then binary override for fault
		/// words, then the unit suffix.
		/// </summary>
		protected override string GetDisplayModeValueOfAttribute(IAttribute relatedAttribute)
		{
			string displayModeValue = base.GetDisplayModeValueOfAttribute(relatedAttribute);

			// SPECIFIC: for PS2, 
			// value of the attribut's parameter "value" or "factory value" or "min" or "max" is displayed with the unit
			IPs2ParametersManagerPort pmPort = GetPs2PMPort(relatedAttribute);
			if (null != pmPort) {
				if ((relatedAttribute.Id == ATTRIB_VALUE)
				    || relatedAttribute.Id == ATTRIB_FACTORY_VALUE
				    || relatedAttribute.Id == ATTRIB_MIN_VALUE
				    || relatedAttribute.Id == ATTRIB_MAX_VALUE) {
					// Cast throws if the parent is not an IParameter; a null parent only skips the
					// unit and binary handling.
					IParameter parentParameter = (IParameter)relatedAttribute.Parent;

					// PS2 transformation
					displayModeValue = pmPort.TransformRealValueToDisplayedValue(relatedAttribute, displayModeValue);

					if (null != parentParameter) {
						IAttribute attributeUnitLabel = parentParameter.GetAttribute(ATTRIB_UNITLABEL);
						IAttribute attributeValue = parentParameter.GetAttribute(ATTRIB_VALUE);
						IEnumerableAttribute valueEnum = attributeValue as IEnumerableAttribute;
						// An enumerated value that matches one of its possible displayed texts is
						// a label, so no unit is appended to it.
						if (valueEnum != null) {
							foreach (string str in valueEnum.GetPossibleDisplayedValues()) {
								if (displayModeValue == str) {
									attributeUnitLabel = null;
									break;
								}
							}
						}
						if (relatedAttribute.Id == ATTRIB_VALUE) {
							IAttribute attributeMnemo = parentParameter.GetAttribute(ATTRIB_MNEMO);
							// Fault status word: the stored Value, not the converted text, is
							// rendered in base 2, e.g. 5 becomes "101". Convert.ToInt32 throws if
							// the value does not fit in an int.
							if ((attributeMnemo != null) && (faultStatusWords.Contains(attributeMnemo.AsString()))) {
								int intValue = Convert.ToInt32(attributeValue.AsObject());
								displayModeValue = Convert.ToString(intValue, 2);
							}
						}
						if (null != attributeUnitLabel) {
							displayModeValue += " " + attributeUnitLabel.AsDisplayedValue();
						}
					}
				}
			}

			return displayModeValue;
		}
		
		protected override string GetEditModeValueOfAttribute(IAttribute relatedAttribute)
		{
			string editModeValue = base.GetEditModeValueOfAttribute(relatedAttribute);

			editModeValue = GetEditModeValueFromRawValue(relatedAttribute, editModeValue);
			
			return editModeValue;
		}
		
		/// <summary>
		/// The editor holds displayed text while the base increment works on real values, so the
		/// value is converted in, stepped, then converted back out.
		/// </summary>
		protected override string GetEditModeIncrementedValue(IAttribute relatedAttribute, string oldEditModeValue)
		{
			string newEditModeValue = oldEditModeValue;
			
			// SPECIFIC: for PS2, value of the attribut's parameter "value" is a real value but the old edit mode value is a display mode one.
			// It must be converted in real value before we can ask at the enumerations whether the edit mode value exists.
			IPs2ParametersManagerPort pmPort = GetPs2PMPort(relatedAttribute);
			if (null != pmPort) {
				oldEditModeValue = pmPort.TransformDisplayedValueToRealValue(relatedAttribute, oldEditModeValue);
			}
			
			// A null conversion result leaves the old displayed text unchanged.
			if (oldEditModeValue != null) {
				
				newEditModeValue = base.GetEditModeIncrementedValue(relatedAttribute, oldEditModeValue);
				
				// No next value from the base keeps the current one, so the edit box never becomes
				// empty at a range end.
				if (newEditModeValue == null) {
					newEditModeValue = oldEditModeValue;
				}
				
				// SPECIFIC: for PS2, value of the attribut's parameter "value" is a real value but the new edit mode value is to be display.
				// It must be converted in display value.
				// For example with an enumerate moved from the value 4096 to the value 4360,
				// an event value changed is send. This value must be showed into the view of the parameter edition.
				// The view is instanciated after the creation of the controller (with IParameterEdition).
				// The event value changed met the controller and changes the attribut's parameter 'value'
				// for the attribut 'newEditModeValue'. But this value in converted in real one. So, it need to be reconverseted 
				// in display one for show it into the view.
				if (null != pmPort) {
					newEditModeValue = pmPort.TransformRealValueToDisplayedValue(relatedAttribute, newEditModeValue);
				}
			}

			return newEditModeValue;
		}
		
		protected override string GetEditModeDecrementedValue(IAttribute relatedAttribute, string oldEditModeValue)
		{
			string newEditModeValue = oldEditModeValue;
			
			// SPECIFIC: for PS2, value of the attribut's parameter "value" is a real value but the old edit mode value is a display mode one.
			// It must be converted in real value before we can ask at the enumerations whether the edit mode value exists.
			IPs2ParametersManagerPort pmPort = GetPs2PMPort(relatedAttribute);
			if (null != pmPort) {
				oldEditModeValue = pmPort.TransformDisplayedValueToRealValue(relatedAttribute, oldEditModeValue);
			}
			
			if (oldEditModeValue != null) {
				
				newEditModeValue = base.GetEditModeDecrementedValue(relatedAttribute, oldEditModeValue);
				
				if (newEditModeValue == null) {
					newEditModeValue = oldEditModeValue;
				}
				
				// SPECIFIC: for PS2, value of the attribut's parameter "value" is a real value but the new edit mode value is to be display.
				// It must be converted in display value.
				// For example with an enumerate moved from the value 8120 to the value 4584,
				// an event value changed is send. This value must be showed into the view of the parameter edition.
				// The view is instanciated after the creation of the controller (with IParameterEdition).
				// The event value changed met the controller and changes the attribut's parameter 'value'
				// for the attribut 'newEditModeValue'. But this value in converted in real one. So, it need to be reconverseted 
				// in display one for show it into the view.
				if (null != pmPort) {
					newEditModeValue = pmPort.TransformRealValueToDisplayedValue(relatedAttribute, newEditModeValue);
				}
			}
			
			return newEditModeValue;
		}
		
		/// <summary>
		/// Returns false when the displayed text cannot be converted to a real value.
		/// </summary>
		protected override bool IsValueInRangeOfAttribute(IAttribute relatedAttribute, string editModeValueToCheck)
		{
			bool isValid = false;
			
			// SPECIFIC: for PS2, value of the attribut's parameter "value" is a real value but the edit mode value is a display mode one.
			// It must be converted in real value before we can ask at the enumerations whether the edit mode value exists.
			IPs2ParametersManagerPort pmPort = GetPs2PMPort(relatedAttribute);
			if (null != pmPort) {
				editModeValueToCheck = pmPort.TransformDisplayedValueToRealValue(relatedAttribute, editModeValueToCheck);
			}
			
			if (editModeValueToCheck != null) {
				isValid = base.IsValueInRangeOfAttribute(relatedAttribute, editModeValueToCheck);
			}
			
			return isValid;
		}
		
		/// <summary>
		/// Returns false without writing when the conversion fails or a confirmation dialog is
		/// cancelled.
		/// </summary>
		protected override bool WriteEditModeValueToAttribute(object sender, IAttribute relatedAttribute, string newEditModeValue)
		{
			bool isModify = false;
			
			// SPECIFIC: for PS2, value of the attribut's parameter "value" is a real value but the new edit mode value is to be display.
			// It must be converted in display value.
			// For example with an enumeration value set to 4104 with the edit mode value 'automatique',
			// it will not equal the current value of parameter form 4096.
			IPs2ParametersManagerPort pmPort = GetPs2PMPort(relatedAttribute);
			if (null != pmPort) {
				newEditModeValue = pmPort.TransformDisplayedValueToRealValue(relatedAttribute, newEditModeValue);
			}
			
			if (newEditModeValue != null) {

				IParameter parent = (IParameter)relatedAttribute.Parent;

				// SIU is checked before the lift parameter list; each check can veto the write on
				// its own.
				if ((null != parent) && (0 == string.Compare(parent.Id, "SIU")))
				{
					// pmPort is passed even when null; DisplayWarningForSIU then writes no SIUE
					// after the dialog is confirmed.
					if (!DisplayWarningForSIU(pmPort, newEditModeValue))
					{
						return false;
					}
				}

				if ((null != parent) && storeToDeviceWarningLiftParams.Contains(parent.Id))
				{
					if (!DisplayWarningForStoreToDevice(pmPort, newEditModeValue))
					{
						return false;
					}
				}

				isModify = base.WriteEditModeValueToAttribute(sender, relatedAttribute, newEditModeValue);
			}
			
			return isModify;
		}

		private bool DisplayWarningForSIU(
			Ps2ParametersManager.IPs2ParametersManagerPort pmPort,
			string newEditModeValue)
		{

			IList<string> listOfStr = new List<string>();
			
			string text = Resources.FACTORY_RESET_WARNING_FOR_SIU;
			listOfStr.Add(text);

			// Only mrCancel stops the write; mrNone and mrError from ShowModal let it go on.
			FactorySettingSafetyWarningForSIU.ModalResult retButtonNok = FactorySettingSafetyWarningForSIU.ShowModal(this.kernel, new object[] { listOfStr });
			if (retButtonNok == FactorySettingSafetyWarningForSIU.ModalResult.mrCancel)
			{
				return false;
			}

			// After confirmation the same real value is also written to the SIUE parameter in RAM
			// of the PS2 model, before the SIU write itself.
			IParameter syntheticParam = (null != pmPort) ? pmPort.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#SIUE") as IParameter : null;
			if (null != syntheticParam) {
				syntheticParam.GetAttribute(ATTRIB_VALUE).ChangeFromString(this, newEditModeValue);
			}

			return true;
		}

		private bool DisplayWarningForStoreToDevice(
			Ps2ParametersManager.IPs2ParametersManagerPort pmPort,
			string newEditModeValue)
		{

			IList<string> listOfStr = new List<string>();

			string text = Resources.STORETODEVICE_WARNING_FOR_LIFT_PARAMS;
			listOfStr.Add(text);

			// A synchronized device needs no warning, so the dialog is skipped and the write
			// proceeds.
			if (!IsSynchronized())
			{
				StoreToDeviceWarningForLiftParams.ModalResult retButtonNok = StoreToDeviceWarningForLiftParams.ShowModal(this.kernel, new object[] { listOfStr });
				if (retButtonNok == StoreToDeviceWarningForLiftParams.ModalResult.mrCancel)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Reads the Synchronized state from the extra data parameter model; false when the kernel,
		/// the brick or the attribute is missing.
		/// </summary>
		public bool IsSynchronized()
		{
			bool isSynchronized = false;

			if (this.kernel != null)
			{
				System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.InvariantCulture;
				string path = String.Format(cultureInfo, _ExtraDataParametersManagerRelativePathFormat, kernel.DomainId);
				ParametersManager.Architecture.ParametersManagerBrick parametersManagerBrick = this.kernel.ElementsProvider.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(path);
				if (null != parametersManagerBrick)
				{
					ParametersManager.Valorizations.Attributes.IAttribute attributeSynchroStatus = parametersManagerBrick.GetElement("MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value") as ParametersManager.Valorizations.Attributes.IAttribute;
					if (null != attributeSynchroStatus)
					{
						// Unboxing cast: throws if the stored object is not exactly a uint.
						uint val = (uint)attributeSynchroStatus.AsObject();
						if (val != 0)
						{
							isSynchronized = true;
						}
					}
				}
			}
			return isSynchronized;
		}

		/// <summary>
		/// Returns the cached PS2 port only for attributes of the PS2 model; null otherwise, which
		/// turns off every PS2 conversion in this class.
		/// </summary>
		private IPs2ParametersManagerPort GetPs2PMPort(IAttribute attribute)
		{
			IPs2ParametersManagerPort pmPort = null;
			
			if (m_PS2PmPort == null) {
				try {
					// Lookup failures are swallowed, so the port stays null and is retried on the
					// next call.
					m_PS2PmPort = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(String.Format(PS2PM_PATH, this.kernel.DomainId)).parameterManagerPort as IPs2ParametersManagerPort;
				} catch (Exception) {}
			}
			
			if (attribute.PMId == String.Format(PS2PM_PATH, this.kernel.DomainId)) {
				pmPort = m_PS2PmPort;
			}
			
			return pmPort;
		}
		
		/// <summary>
		/// Same as GetDisplayModeValueOfAttribute without the binary fault word display, and
		/// converting the given raw value instead of the attribute's own.
		/// </summary>
		protected override string GetDisplayModeValueFromRawValue(IAttribute relatedAttribute, string rawValue)
		{
			string displayModeValue = base.GetDisplayModeValueFromRawValue(relatedAttribute, rawValue);

			// SPECIFIC: for PS2, 
			// value of the attribut's parameter "value" or "factory value" or "min" or "max" is displayed with the unit
			IPs2ParametersManagerPort pmPort = GetPs2PMPort(relatedAttribute);
			if (null != pmPort) {
				if ((relatedAttribute.Id == ATTRIB_VALUE)
				    || relatedAttribute.Id == ATTRIB_FACTORY_VALUE
				    || relatedAttribute.Id == ATTRIB_MIN_VALUE
				    || relatedAttribute.Id == ATTRIB_MAX_VALUE) {
					IParameter parentParameter = (IParameter)relatedAttribute.Parent;

					// PS2 transformation
					displayModeValue = pmPort.TransformRealValueToDisplayedValue(relatedAttribute, rawValue);

					if (null != parentParameter) {
						IAttribute attributeUnitLabel = parentParameter.GetAttribute(ATTRIB_UNITLABEL);
						IEnumerableAttribute valueEnum = null;

						IAttribute attributeValue = parentParameter.GetAttribute(ATTRIB_VALUE);
						if(attributeValue is IEnumerableAttribute) {
							valueEnum = attributeValue as IEnumerableAttribute;
						}

						if (valueEnum != null) {
							foreach (string str in valueEnum.GetPossibleDisplayedValues()) {
								if (displayModeValue == str) {
									attributeUnitLabel = null;
									break;
								}
							}
						}
						if (null != attributeUnitLabel) {
							displayModeValue += " " + attributeUnitLabel.AsDisplayedValue();
						}
					}
				}
			}
			
			return displayModeValue;
		}
		
		protected override string GetEditModeValueFromRawValue(IAttribute relatedAttribute, string rawValue)
		{
			rawValue = base.GetEditModeValueFromRawValue(relatedAttribute,rawValue); 
			
			// SPECIFIC: for PS2, 
			// value of the attribut's parameter "value" or "factory value" or "min" or "max" is displayed with the unit
			IPs2ParametersManagerPort pmPort = GetPs2PMPort(relatedAttribute);
			if (null != pmPort) {
				if ((relatedAttribute.Id == ATTRIB_VALUE)
				    || (relatedAttribute.Id == ATTRIB_FACTORY_VALUE)
				    || (relatedAttribute.Id == ATTRIB_MIN_VALUE)
				    || (relatedAttribute.Id == ATTRIB_MAX_VALUE))
				{
					rawValue = pmPort.TransformRealValueToDisplayedValue(relatedAttribute, rawValue);
				}
			}
			
			return rawValue;
		} 
		
		/// <summary>
		/// Inverse of the display conversion: strip " unit" from the text, then convert to a real
		/// value. Null input returns null.
		/// </summary>
		protected override string GetRawValueFromDisplayModeValue(IAttribute relatedAttribute, string displayModeValue)
		{
			string rawValue = displayModeValue;
			if (rawValue == null) {
				return rawValue;
			}
			string editModeValue = displayModeValue;

			// SPECIFIC: for PS2, 
			// value of the attribut's parameter "value" or "factory value" or "min" or "max" is displayed with the unit
			IPs2ParametersManagerPort pmPort = GetPs2PMPort(relatedAttribute);
			if (null != pmPort) {
				IParameter parentParameter = (IParameter)relatedAttribute.Parent;
				if (null != parentParameter) {
					IAttribute attributeUnitLabel = parentParameter.GetAttribute(ATTRIB_UNITLABEL);
					IEnumerableAttribute valueEnum = null;

					IAttribute attributeValue = parentParameter.GetAttribute(ATTRIB_VALUE);
					if (attributeValue is IEnumerableAttribute) {
						valueEnum = attributeValue as IEnumerableAttribute;
					}

					if (valueEnum != null) {
						foreach (string str in valueEnum.GetPossibleDisplayedValues()) {
							if (displayModeValue == str) {
								attributeUnitLabel = null;
								break;
							}
						}
					}
					if (null != attributeUnitLabel) {
						string unit = " " + attributeUnitLabel.AsDisplayedValue();
						// Replace removes every occurrence of the unit text, not only the trailing
						// one.
						editModeValue = displayModeValue.Replace(unit, String.Empty);
					}
					// Conversion uses the parent's Value attribute, not relatedAttribute, so min,
					// max and factory texts are converted with Value's rules.
					rawValue = pmPort.TransformDisplayedValueToRealValue(attributeValue, editModeValue);
				}
			}
			
			return rawValue;
		}
		
		/// <summary>
		/// For the PS2 model the base result is discarded and the port conversion of the edit text
		/// is returned instead.
		/// </summary>
		protected override string GetRawValueFromEditModeValue(IAttribute relatedAttribute, string editModeValue)
		{
			string rawValue = base.GetRawValueFromEditModeValue(relatedAttribute,editModeValue);

			// SPECIFIC: for PS2, 
			// value of the attribut's parameter "value" or "factory value" or "min" or "max" is displayed with the unit
			IPs2ParametersManagerPort pmPort = GetPs2PMPort(relatedAttribute);
			if (null != pmPort) {
				rawValue = pmPort.TransformDisplayedValueToRealValue(relatedAttribute, editModeValue);
			}
			
			return rawValue;
		}
		#endregion
	}
}
