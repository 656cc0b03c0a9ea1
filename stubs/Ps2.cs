// Stand-in of the drive's PS2 parameter manager and of the framework's generic parameter
// services. The PS2 port keeps the drive's values in real form: it turns an enumeration code into
// its label and back (null for a text that does not convert) and leaves numbers unchanged.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using StandIn;

namespace Ps2ParametersManager
{
    public interface IPs2ParametersManagerPort : IParametersManagerPort
    {
        void SetActiveConfiguration(Ps2ParametersManagerBrick.eConfId configuration);
        string GetActiveConfID();
        void DisableConsistency();
        void EnableConsistency();
        void UpdateParameters();
        bool IsMixedTypeParameter(string parameterId);
        string TransformRealValueToDisplayedValue(IAttribute attribute, string realValue);
        string TransformDisplayedValueToRealValue(IAttribute attribute, string displayedValue);
    }

    public class Ps2ParametersManagerBrick : ParametersManagerBrick, IPs2ParametersManagerPort
    {
        public enum eConfId
        {
            CONF0,
            CONF1,
            CONF2
        }

        internal Ps2ParametersManagerBrick(Kernel kernel, string path, XElement description)
            : base(kernel, path, description)
        {
        }

        public void SetActiveConfiguration(eConfId configuration)
        {
            foreach (ModelNode model in Models.Where(m => m.Active != null))
            {
                model.Active = "Conf" + (int)configuration;
            }
        }

        public string GetActiveConfID()
        {
            return Models.Select(m => m.Active).FirstOrDefault(a => a != null);
        }

        public void DisableConsistency()
        {
        }

        public void EnableConsistency()
        {
        }

        public void UpdateParameters()
        {
        }

        public bool IsMixedTypeParameter(string parameterId)
        {
            return Models.Select(m => m.FindParameter(parameterId) as ParameterNode).Any(p => p != null && p.Mixed);
        }

        public string TransformRealValueToDisplayedValue(IAttribute attribute, string realValue)
        {
            EnumAttributeNode enumeration = attribute as EnumAttributeNode;
            return enumeration == null ? realValue : enumeration.GetDisplayedValueFromCode(realValue) ?? realValue;
        }

        /// <summary>
        /// A label gives its code; a number is kept for a number, or for an enumeration of a
        /// mixed-type parameter; any other text gives null.
        /// </summary>
        public string TransformDisplayedValueToRealValue(IAttribute attribute, string displayedValue)
        {
            EnumAttributeNode enumeration = attribute as EnumAttributeNode;
            if (enumeration != null)
            {
                string code = enumeration.GetCodeFromDisplayedValue(displayedValue);
                ParameterNode parameter = attribute.Parent as ParameterNode;
                if (code != null || parameter == null || !parameter.Mixed)
                {
                    return code;
                }
            }
            else if (!(attribute.AsObject() is uint || attribute.AsObject() is int))
            {
                return displayedValue;
            }
            long number;
            return long.TryParse(displayedValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? displayedValue : null;
        }
    }
}

namespace ParametersManager.Services
{
    /// <summary>The operations of the internal service "ParametersManagerServices".</summary>
    public enum PMServicesType
    {
        psServiceGetDisplayableValue,
        psServiceGetEditableValue,
        psServiceGetIncrementedValue,
        psServiceGetDecrementedValue,
        psServiceIsValueInRange,
        psServiceWriteValue,
        psServiceGetDisplayableValueFromRawData,
        psServiceGetEditableValueFromRawData,
        psServiceGetRawDataFromDisplayableValue,
        psServiceGetRawDataFromEditableValue
    }

    /// <summary>
    /// The framework's parameter services: arguments are the operation, the attribute and the
    /// value. Values are raw strings; a step moves to the next or previous enumeration code, or by
    /// one inside MinValue and MaxValue, and gives null past the end.
    /// </summary>
    public class ParametersManagerServices : SynchronousService
    {
        public ParametersManagerServices(IServiceOwner serviceOwner)
            : base("ParametersManagerServices", serviceOwner)
        {
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            IAttribute attribute = (IAttribute)arguments[1];
            string value = arguments.Length > 2 ? (string)arguments[2] : null;
            switch ((PMServicesType)arguments[0])
            {
                case PMServicesType.psServiceGetDisplayableValue:
                    return new object[] { GetDisplayModeValueOfAttribute(attribute) };
                case PMServicesType.psServiceGetEditableValue:
                    return new object[] { GetEditModeValueOfAttribute(attribute) };
                case PMServicesType.psServiceGetIncrementedValue:
                    return new object[] { GetEditModeIncrementedValue(attribute, value) };
                case PMServicesType.psServiceGetDecrementedValue:
                    return new object[] { GetEditModeDecrementedValue(attribute, value) };
                case PMServicesType.psServiceIsValueInRange:
                    return new object[] { IsValueInRangeOfAttribute(attribute, value) };
                case PMServicesType.psServiceWriteValue:
                    return new object[] { WriteEditModeValueToAttribute(this, attribute, value) };
                case PMServicesType.psServiceGetDisplayableValueFromRawData:
                    return new object[] { GetDisplayModeValueFromRawValue(attribute, value) };
                case PMServicesType.psServiceGetEditableValueFromRawData:
                    return new object[] { GetEditModeValueFromRawValue(attribute, value) };
                case PMServicesType.psServiceGetRawDataFromDisplayableValue:
                    return new object[] { GetRawValueFromDisplayModeValue(attribute, value) };
                default:
                    return new object[] { GetRawValueFromEditModeValue(attribute, value) };
            }
        }

        protected virtual string GetDisplayModeValueOfAttribute(IAttribute relatedAttribute)
        {
            return relatedAttribute.AsString();
        }

        protected virtual string GetEditModeValueOfAttribute(IAttribute relatedAttribute)
        {
            return relatedAttribute.AsString();
        }

        protected virtual string GetEditModeIncrementedValue(IAttribute relatedAttribute, string oldEditModeValue)
        {
            return Step(relatedAttribute, oldEditModeValue, 1);
        }

        protected virtual string GetEditModeDecrementedValue(IAttribute relatedAttribute, string oldEditModeValue)
        {
            return Step(relatedAttribute, oldEditModeValue, -1);
        }

        protected virtual bool IsValueInRangeOfAttribute(IAttribute relatedAttribute, string editModeValueToCheck)
        {
            EnumAttributeNode enumeration = relatedAttribute as EnumAttributeNode;
            if (enumeration != null && enumeration.codes.Any(c => c.Key == editModeValueToCheck))
            {
                return true;
            }
            long number;
            return long.TryParse(editModeValueToCheck, NumberStyles.Integer, CultureInfo.InvariantCulture, out number)
                && number >= Bound(relatedAttribute, "MinValue", long.MinValue) && number <= Bound(relatedAttribute, "MaxValue", long.MaxValue);
        }

        protected virtual bool WriteEditModeValueToAttribute(object sender, IAttribute relatedAttribute, string newEditModeValue)
        {
            return relatedAttribute.ChangeFromString(sender, newEditModeValue);
        }

        protected virtual string GetDisplayModeValueFromRawValue(IAttribute relatedAttribute, string rawValue)
        {
            return rawValue;
        }

        protected virtual string GetEditModeValueFromRawValue(IAttribute relatedAttribute, string rawValue)
        {
            return rawValue;
        }

        protected virtual string GetRawValueFromDisplayModeValue(IAttribute relatedAttribute, string displayModeValue)
        {
            return displayModeValue;
        }

        protected virtual string GetRawValueFromEditModeValue(IAttribute relatedAttribute, string editModeValue)
        {
            return editModeValue;
        }

        private static string Step(IAttribute attribute, string value, int step)
        {
            EnumAttributeNode enumeration = attribute as EnumAttributeNode;
            if (enumeration != null)
            {
                int found = enumeration.codes.FindIndex(c => c.Key == value);
                int index = found + step;
                return found >= 0 && index >= 0 && index < enumeration.codes.Count ? enumeration.codes[index].Key : null;
            }
            long number;
            if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                return null;
            }
            number += step;
            bool inside = number >= Bound(attribute, "MinValue", long.MinValue) && number <= Bound(attribute, "MaxValue", long.MaxValue);
            return inside ? number.ToString(CultureInfo.InvariantCulture) : null;
        }

        private static long Bound(IAttribute attribute, string id, long none)
        {
            IParameter parameter = attribute.Parent as IParameter;
            IAttribute bound = parameter == null ? null : parameter.GetAttribute(id);
            long value;
            return bound != null && long.TryParse(bound.AsString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : none;
        }
    }
}
