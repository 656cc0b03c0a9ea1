using ATV71Dtm.Drive.DeviceServices.Common.Modbus.Tools;
using DD.SysDev.Architecture;

namespace ATV71SystemCommonServices.CommonIdentification
{
    /// <summary>
    /// Checks the physical topology against the drive's registers, read through its Modbus
    /// communication tools.
    /// </summary>
    internal class CheckPhysicalTopology : CommonCheckTopology
    {
        private const string SERVICE_ID = "CheckPhysicalTopology";

        private readonly CommonIdentificationServiceTools identificationServiceTools;

        public CheckPhysicalTopology(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            this.CommunicationServiceTools = new ServiceToolsModbusATV71(SERVICE_ID, serviceOwner);
            this.identificationServiceTools = new CommonIdentificationServiceTools(serviceOwner, this.CommunicationServiceTools);
        }

        protected override string[] ZallanexIdentification()
        {
            return this.identificationServiceTools.ZallanexIdentification();
        }

        /// <summary>
        /// The drive register's value as a boxed ushort, null when the read fails.
        /// </summary>
        protected override object ReadParameter(ushort address)
        {
            ushort value;
            return this.CommunicationServiceTools.ReadRegister(address, out value) ? (object)value : null;
        }
    }
}
