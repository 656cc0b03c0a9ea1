using System;
using System.Linq;

using ArchitectureLayer.Services;

using DD.SysDev.Architecture;
using DD.SysDev.System;


namespace ATV71SystemCommonServices.ProcessChannel
{
    internal class ATV71GetModbusTCPChannels : DD.SysDev.System.GetModbusTCPChannels
    {
        //====================================================================
        // VARIABLE
        //====================================================================
        /// <summary>
        /// Attribut du service
        /// </summary>
        private const string SERVICE_ID = "GetModbusTCPChannelsOnSubDevice";
        /// <summary>
        /// Can be null when the owner is not an IDeviceBrick; DoExecute checks for that.
        /// </summary>
        IDeviceBrick systemDevice;

        //====================================================================
        // CONSTRUCTOR
        //====================================================================
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="serviceOwner">IDeviceBrick</param>
        public ATV71GetModbusTCPChannels(IServiceOwner serviceOwner)
            : base(serviceOwner)
        {
            this.systemDevice = serviceOwner as IDeviceBrick;
        }

        //====================================================================
        // PROTECTED METHOD
        //====================================================================
        protected override object[] DoExecute(params object[] arguments)
        {
            // create a return object that is always valid and send it in case of no device
            object[] result = new object[1] { string.Empty };
            
            // we have Subdevice submodule
            if (this.systemDevice != null && this.systemDevice.SubDevices != null && this.systemDevice.SubDevices.Count >= 1)
            {
                // in our Device brick we've added the ATV71 following the bus controler
                        // we iterate on the subDevice to find the ATV71
                foreach (IDeviceBrick busController in this.systemDevice.SubDevices.Values)
                {
                    // Only the first bus controller is looked at, so a first controller with no
                    // sub-devices ends the whole search.
                    if (busController.SubDevices == null || busController.SubDevices.Count < 1)
                        break;

                    foreach (IDeviceBrick device in busController.SubDevices.Values)
                    {
                        // The call goes to the first drive under the controller that offers the
                        // service, so the same id is forwarded one level down.
                        if (device.SynchronousServiceExists(SERVICE_ID))
                        {
                            result = device.ExecuteSynchronousDeviceService(SERVICE_ID);
                            break;
                        }
                    }

                    // Only the first bus controller is searched.
                    break;
                }
            }
            // With no matching device, the result is a one-element array holding an empty string,
            // not null.
            return result;
        }
    }
}
