using ATV71Dtm.Drive.DeviceServices.Common.Connect;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using System.Globalization;

namespace ATV71SystemCommonServices.StatesSynchro {

    #region Classes

    /// <summary>
    /// Service to launch all devices states synchronization service.
    /// <para> It do not stop until protocol timeout occured or stop state of device occured. </para>
    /// </summary>
    [DefaultService(true)]
    public class StatesSynchroLauncher : SynchronizedModeAsynchronousServiceLoopBase {

        #region Constants

        /// <summary>
        /// Function name used for log.
        /// </summary>
        private const string _FunctionNameStatesSynchroLauncher = "StatesSynchroLauncher";

        /// <summary>
        /// Function name used for log.
        /// </summary>
        private const string _FunctionNameLaunchDeviceStatesSynchroService = "LaunchDeviceStatesSynchroService";

        /// <summary>
        /// Function name used for log.
        /// </summary>
        private const string _FunctionNameAfterRun = "AfterRun";

        /// <summary>
        /// Error message if an attribute can not be got.
        /// </summary>
        private const string _ErrorMsgCanNotGetAttribute = "{0}-{1} : error : can not get attribute with path \"{2}\".";

        /// <summary>
        /// Error message if sub-device state synchronization service is not defined.
        /// </summary>
        private const string _ErrorMsgDeviceHasNoStatesSynchroService = "{0}-{1} : error : device \"{2}\" has no states synchronization service.";

        /// <summary>
        /// Warning message if can not update service return result in service
        /// </summary>
        private const string _WarningMsgCanNotUpdateServiceReturnResult = "{0}-{1} : warning : can not update service return result in service \"{2}\".";

        /// <summary>
        /// Service identification code of states synchronization services.
        /// </summary>
        private const string _StatesSynchronizationServiceId = "StatesSynchro";

        /// <summary>
        /// Identifier of environment parameters model.
        /// </summary>
        private const string _EnvironmentParametersManagerModelId = "Environment";

        /// <summary>
        /// Identifier of device states configuration in model.
        /// </summary>
        private const string _DeviceStatesConfigurationId = "DeviceStates";

        /// <summary>
        /// Identifier of forced local parameter in configuration.
        /// </summary>
        private const string _ForcedLocalParameterId = "ForcedLocal";

        /// <summary>
        /// Identifier of motor running parameter in configuration.
        /// </summary>
        private const string _MotorRunningParameterId = "MotorRunning";

        /// <summary>
        /// Identifier of device state value attribute.
        /// </summary>
        private const string _DeviceStateValueAttributeId = "value";

        /// <summary>
        /// Update service identifier. 
        /// </summary>
        private const string _UpdateParametersWritableStateServiceId = "UpdateParametersWritableStateSystem";

        /// <summary>
        /// Index of wait time argument.
        /// </summary>
        private const int _BeforeRunWaitTimeArgumentIndex = 0;

        /// <summary>
        /// Index of service result success argument.
        /// </summary>
        private const int _ServiceResultSuccessArgumentIndex = 0;

        /// <summary>
        /// Default value of wait Time.
        /// </summary>
        private const int _DefaultWaitTime = 500;

        #endregion

        #region Members

        /// <summary>
        /// Motor running parameter.
        /// </summary>
        private readonly IAttribute motorRunningAttribute;

        /// <summary>
        /// Forced local parameter.
        /// </summary>
        private readonly IAttribute forcedLocalAttribute;

        /// <summary>
        /// System device.
        /// </summary>
        private readonly IDeviceBrick systemDevice;

        /// <summary>
        /// True if the synchronized mode is starting, otherwise false.
        /// </summary>
        private bool isSynchronizationStart;

        #endregion


        #region Methods

        /// <summary>
        /// Create a new instance of States synchro launcher.
        /// </summary>
        /// <param name="serviceOwner">Service owner.</param>
        public StatesSynchroLauncher(IDeviceBrick serviceOwner) : base(_StatesSynchronizationServiceId, serviceOwner) {
            this.systemDevice = serviceOwner;

            // -1 is a placeholder. BeforeRun always replaces it with the given wait time or the
            // 500 default.
            this.ChangeWaitTime(-1);

            // preload parameters states to read its value quickly
            string deviceStatePath = ElementPath._CreatePathFromNodes(
                ElementPath._CreateNode("MDL", _EnvironmentParametersManagerModelId),
                ElementPath._CreateNode("CFG", _DeviceStatesConfigurationId));

            string motorRunningParameterPath = ElementPath._CreatePathFromNodes(
                deviceStatePath,
                ElementPath._CreateNode("PRM", _MotorRunningParameterId),
                ElementPath._CreateNode("ATB", _DeviceStateValueAttributeId));
            // Resolved once at construction. If the path does not exist in the extra data model,
            // the field stays null.
            this.motorRunningAttribute = systemDevice.ExtraDataParametersManager.GetElement(motorRunningParameterPath) as IAttribute;

            string forcedLocalParameterPath = ElementPath._CreatePathFromNodes(
                deviceStatePath,
                ElementPath._CreateNode("PRM", _ForcedLocalParameterId),
                ElementPath._CreateNode("ATB", _DeviceStateValueAttributeId));
            this.forcedLocalAttribute = systemDevice.ExtraDataParametersManager.GetElement(forcedLocalParameterPath) as IAttribute;
        }

        /// <summary>
        /// See <see cref="ArchitectureLayer.Services.Service.BeforeRun"/> in case of failure.
        /// </summary>
        /// <returns>True if this service can run, otherwise false.</returns>
        public override bool BeforeRun(params object[] arguments) {
            bool isWaitTimeGiven = false;
            if ((arguments != null) && (arguments.Length > 0)) {
                // Only an int first argument sets the wait time. Any other type falls back to 500.
                if (arguments[_BeforeRunWaitTimeArgumentIndex] is int) {
                    this.ChangeWaitTime((int)arguments[_BeforeRunWaitTimeArgumentIndex]);
                    isWaitTimeGiven = true;
                }
                // else ignore
            }
            if (!isWaitTimeGiven) {
                this.ChangeWaitTime(_DefaultWaitTime);
            }

            // Set before the first step so each sub-service's first run receives true. DoOneStep
            // clears it afterwards.
            this.IsSynchronizationStart = true;

            bool result = base.BeforeRun(arguments);

            return result;
        }

        /// <summary>
        /// After service done, this method is called.
        /// </summary>
        /// <param name="interupted">True if disable occured, otherwise false.</param>
        /// <param name="arguments">Arguments of the service. </param>
        /// <returns>Arguments of service.</returns>
        public override object[] AfterRun(bool interupted, params object[] arguments) {
            // Sub-services are ended before the base AfterRun, and that outcome is stored into the
            // result array.
            bool isDevicesStatesSynchroServicesEnded = this.EndStatesSynchroServices(this.systemDevice);

            object[] result = base.AfterRun(interupted, arguments);

            bool isUpdateServiceReturnResultOk = base.UpdateServiceReturnResult(result, isDevicesStatesSynchroServicesEnded);

            if (!isUpdateServiceReturnResultOk) {
                if (base.SynchronizedModeDebugLogger.IsWarnEnabled) {
                    string errorMessage = string.Format(CultureInfo.InvariantCulture, _WarningMsgCanNotUpdateServiceReturnResult, this.GetType().FullName, _FunctionNameAfterRun, _StatesSynchronizationServiceId);
                    base.SynchronizedModeDebugLogger.Warn(errorMessage);
                }
            }

            return result;
        }

        /// <summary>
        /// Do one step of synchronized mode.
        /// </summary>
        protected override void DoOneStep() {
            this.LaunchStatesSynchroServices(this.systemDevice);

            // Cleared even if a launch failed, so later steps never report a start again.
            this.IsSynchronizationStart = false;
        }

        /// <summary>
        /// Depth-first over the device tree. A failure does not stop the walk, but a timeout or
        /// stop request ends this level and returns false.
        /// </summary>
        private bool LaunchStatesSynchroServices(IDeviceBrick parentDevice) {
            bool result = true;

            foreach (IDeviceBrick subDevice in parentDevice.SubDevices.Values) {
                // Checked before every sub-device, so a timeout during a long walk stops before
                // the next device.
                bool isInTimeout = this.systemDevice.ProtocolsManager.IsInTimeout();
                bool isStopMode = this.SynchronizedModeManager.IsStopSynchronizedModeRequested;

                if ((!isInTimeout) && (!isStopMode)) {
                    bool hasStatesSynchroService = subDevice.SynchronousServiceExists(_StatesSynchronizationServiceId);
                    if (hasStatesSynchroService) {
                        bool isExecuteOk = this.LaunchDeviceStatesSynchroService(subDevice);
                        // Keeps the first false. Later successes cannot restore true.
                        result = (result) ? isExecuteOk : false;
                    }
                    // else ignore

                    bool isLaunchDevicesStatesSynchroServicesOk = this.LaunchStatesSynchroServices(subDevice);
                    result = (result) ? isLaunchDevicesStatesSynchroServicesOk : false;
                }
                else {
                    result = false;
                    break; // in timeout then fast exit
                }
            }

            return result;
        }

        private bool LaunchDeviceStatesSynchroService(IDeviceBrick device) {
            bool result = true;

            bool hasStatesSynchroService = device.SynchronousServiceExists(_StatesSynchronizationServiceId);
            if (hasStatesSynchroService) {
                // Starts as false, so a null, empty or non-bool result counts as failure.
                result = false; // consider service ending as a fail

                object[] executeResult = device.ExecuteSynchronousDeviceService(_StatesSynchronizationServiceId, this.IsSynchronizationStart);

                if ((executeResult != null) && (executeResult.Length > 0)) {
                    bool isResultAvailable = executeResult[_ServiceResultSuccessArgumentIndex] is bool;

                    if (isResultAvailable) {
                        result = (bool)executeResult[_ServiceResultSuccessArgumentIndex];
                    }
                    // else ignore
                }
                // else ignore
            }
            else {
                if (this.SynchronizedModeDebugLogger.IsWarnEnabled) {
                    this.SynchronizedModeDebugLogger.WarnFormat(_ErrorMsgDeviceHasNoStatesSynchroService, typeof(StatesSynchroLauncher).FullName, _FunctionNameLaunchDeviceStatesSynchroService, device.FullId);
                }
            }

            return result;
        }

        /// <summary>
        /// Walks the whole tree and ends every existing sub-service, ignoring timeout and stop
        /// state.
        /// </summary>
        private bool EndStatesSynchroServices(IDeviceBrick parentDevice) {
            bool result = true;

            foreach (IDeviceBrick subDevice in parentDevice.SubDevices.Values) {
                bool hasStatesSynchroService = subDevice.SynchronousServiceExists(_StatesSynchronizationServiceId);
                if (hasStatesSynchroService) {
                    bool isExecuteOk = this.EndDeviceStatesSynchroService(subDevice);
                    result = (result) ? isExecuteOk : false;
                }
                // else ignore

                bool isEndDevicesStatesSynchroServicesOk = this.EndStatesSynchroServices(subDevice);
                result = (result) ? isEndDevicesStatesSynchroServicesOk : false;
            }

            return result;
        }

        /// <summary>
        /// Always returns true. Ending a service is not treated as a failure.
        /// </summary>
        private bool EndDeviceStatesSynchroService(IDeviceBrick device) {
            bool hasStatesSynchroService = device.SynchronousServiceExists(_StatesSynchronizationServiceId);
            if (hasStatesSynchroService) {
                device.EndSynchronousDeviceService(_StatesSynchronizationServiceId);
            }
            //else ignore

            return true;
        }

        private bool IsSynchronizationStart {
            get {
                return this.isSynchronizationStart;
            }
            set {
                this.isSynchronizationStart = value;
            }
        }


        #endregion

    }

    #endregion

}
