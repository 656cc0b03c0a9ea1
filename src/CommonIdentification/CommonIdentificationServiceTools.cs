using System;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using DD.SysDev.Architecture;

namespace ATV71SystemCommonServices.CommonIdentification
{
	/// <summary>
	/// Communication services tools used to process and format logics with LXM 32 M devices and AlTivar 32 set of devices.
	/// </summary>
	internal class CommonIdentificationServiceTools
	{

		#region Constants
		private const string _UmasFileDefaultName = "UmasFile";

		private const string _LockDeviceServiceId = "LOCK_DEVICE";

		/// <summary>
		/// Milliseconds, i.e. 30 seconds.
		/// </summary>
		public const int _CommunicationRequestTimeOut = 30000;

		private const int _ModbusConnectionDataSlaveAddressIndex = 0;
		private const byte _ModbusConnectionDataSlaveAddressDefault = 248;

		private const int _ModbusConnectionResultConnectionIdIndex = 0;
			
		private const int _ModbusDisconnectionResultIdIndex = 0;
			
		private const int _ModbusLockResultSenderIdIndex = 1;
		private const int _ModbusLockResultResultIndex = 0;
		private const ushort _ModbusNullLockId = 0;
		private const ushort _ModbusConfigurationId = 0;
			
		private const int _ReadParameterServiceResultValueIndex = 1;
			
		private const string _UmasUploadServiceId = "UmasUpload";
		private const byte _UmasDownloadServiceIdentity1 = 83;
		private const byte _UmasDownloadServiceIdentity2 = 84;
			
		private const int _UmasUploadReturnResultIndex = 0;
		private const int _UmasUploadReturnDataIndex = 1;

		private const int _zallanexIdentificationReturnTableLength = 3;

		/// <summary>
		/// Used until RetrieveUmasCapabilities reads the device's own size.
		/// </summary>
		protected const ushort _DefaultUmasFilePacketSize = 118;

		/// <summary>
		/// UMAS id type : To be comprehensive, all UMAS_... Constant shall be one byte long
		/// </summary>
		public const byte UMASCapabilities_idType = 0x00;
		
		/// <summary>
		/// UMAS id subType : To be comprehensive, all UMAS_... Constant shall be one byte long
		/// </summary>
		public const byte UMASCapabilities_idSubType = 0x00;
		
		/// <summary>
		/// UMAS id version : To be comprehensive, all UMAS_... Constant shall be one byte long
		/// </summary>
		public const byte UMASCapabilities_idVersion = 0x00;

		/// <summary>
		/// UMAS id subversin : To be comprehensive, all UMAS_... Constant shall be one byte long
		/// </summary>
		public const byte UMASCapabilities_idSubVersion = 0x00; 

		/// <summary>
		/// UMAS response length : To be comprehensive, all UMAS_... Constant shall be one byte long
		/// </summary>
		public const ushort UMASCapabilities_ResponseLength = 0x01;
		
		/// <summary>
		/// UMAS response index : To be comprehensive, all UMAS_... Constant shall be one byte long
		/// </summary>
		public const ushort UMASCapabilities_ResponseIndex = 0x00;
		
		#endregion

		#region Instance attributes

		protected ushort umasFilePacketSize = _DefaultUmasFilePacketSize;

		#endregion
		
		#region Private attributes

		private readonly ServiceTools communicationServiceTools;
		private readonly SystemDeviceBrick device;

		#endregion

		#region Properties

		public DD.ProtMgr.Architecture.IProtocolsManagerPort ProtocolsManager
		{
			get
			{
				return device.ProtocolManager;
			}
		}

		public virtual object LockId 
		{
			get {
				return CommunicationServiceTools.UntypedLockId;
			}
		}


		public static int _ZallanexIdentificationReturnTableLength
		{
			get
			{
				return _zallanexIdentificationReturnTableLength;
			}
		}

		/// <summary>
		/// umasFile Packet size
		/// </summary>
		public virtual UInt16 UmasFilePacketSize
		{
			get
			{
				return umasFilePacketSize;
			}
			protected set
			{
				umasFilePacketSize = value;
			}
		}

		protected ServiceTools CommunicationServiceTools
		{
			get
			{
				return communicationServiceTools;
			}
		}
		#endregion

		#region Constructors

		public CommonIdentificationServiceTools(
			IDeviceBrick serviceOwner
			,ServiceTools communicationServiceTools
			)
		{
			device = (SystemDeviceBrick)serviceOwner;
			this.communicationServiceTools = communicationServiceTools;
		}

		#endregion

		#region Service methods

		/// <summary>
		/// Retrieves the max size of balloons that can be exchaged with the device 
		/// </summary>
		/// <returns>true if umas capabilities could be retrieved</returns>
		internal bool RetrieveUmasCapabilities()
		{
			bool isSucceeded = false;

			byte[] umasCapabilities;

			if (UploadUmasFile(UMASCapabilities_idType, UMASCapabilities_idSubType, UMASCapabilities_idVersion, UMASCapabilities_idSubVersion, out umasCapabilities) && (UMASCapabilities_ResponseLength == umasCapabilities.Length)) {
				UmasFilePacketSize = umasCapabilities[UMASCapabilities_ResponseIndex];
				isSucceeded = true;
			}
			return isSucceeded;
		}

		/// <summary>
		/// Listen to the device control balloon file and return it to be processeed
		/// </summary>
		internal bool UploadUmasFile(byte idType, byte idSubType, byte idVersion, byte idSubVersion, out byte[] content)
		{
			ServiceTools.UmasFileDescriptor fileDescriptor = new ServiceTools.UmasFileDescriptor(_UmasFileDefaultName, idType, idSubType, idVersion, idSubVersion);
			bool isSucceeded = CommunicationServiceTools.UploadUmasFile(fileDescriptor);
			content = fileDescriptor.Content;
			return isSucceeded;
		}

		/// <summary>
		/// Locks the drive, reads its reference, commercial reference and firmware version, then
		/// unlocks it; null when the lock or the read fails.
		/// </summary>
		internal string[] ZallanexIdentification()
		{
			string[] identification = null;
			if (LockDevice()) {
				identification = CommunicationServiceTools.ReadDeviceIdentification();
				UnlockDevice();
			}
			return (identification != null && identification.Length == _zallanexIdentificationReturnTableLength) ? identification : null;
		}

		internal bool LockDevice()
		{
			return CommunicationServiceTools.LockDevice(LockStates.DeltaReading);
		}

		/// <summary>
		/// Only sends an unlock when a lock is held; reports success when nothing was locked.
		/// </summary>
		internal bool UnlockDevice()
		{
			bool isSucceeded = true;
			bool isLocked = CommunicationServiceTools.DeviceIsLocked;
			if (isLocked) {
				isSucceeded = CommunicationServiceTools.UnlockDevice();
			}
			return isSucceeded;
		}
		#endregion
	}
}
