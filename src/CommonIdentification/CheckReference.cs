/*
 * Checks the drive's reference through an identification helper that is given the very Modbus
 * tools instance the check keeps in CommunicationServiceTools.
 */
using ATV71Dtm.Drive.DeviceServices.Common.Modbus.Tools;
using DD.SysDev.Architecture;

namespace ATV71SystemCommonServices.CommonIdentification
{
    /// <summary>
    /// Checks the drive's reference through its Modbus communication tools.
    /// </summary>
    internal class CheckReference : CommonCheckReference
    {
        private const string SERVICE_ID = "CheckReference";

        private readonly CommonIdentificationServiceTools identificationServiceTools;

        public CheckReference(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            // Assigned first because the next line hands this same instance to the helper; in the
            // other order the helper would get whatever the property held before.
            this.CommunicationServiceTools = new ServiceToolsModbusATV71(SERVICE_ID, serviceOwner);
            this.identificationServiceTools = new CommonIdentificationServiceTools(serviceOwner, this.CommunicationServiceTools);
        }

        protected override string[] ZallanexIdentification()
        {
            return this.identificationServiceTools.ZallanexIdentification();
        }
    }
}
