using IxbeTo;
using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace AT89Devices
{
	/// <summary>
	/// Device description and debug link access for the AT89LP216.
	/// </summary>
	public class AT89LP216 : AT89LPCoreOcd, AT89Devices.ILPStatus, AT89Devices.ILPCommon, IOCDAT89LP
	{
		/** Constants for passive device description.*/
		public const string Vendor = "Atmel";
		public const string DeviceType = "AT89LP";
		public const string DeviceName = "AT89LP216";
		public const string DeviceDescription = "This is a short description of AT89LP216";
		public const string FlashLabel = "(2k x 8 FLASH/Code)";
		public const string EERomLabel = "";

		public const uint FLASHBASE = 0x000;
		public const uint FLASHLEN = 0x800;

		public const uint EEROMBASE = 0x000;
		public const uint EEROMLEN = 0x000;

		public const uint EDATABASE = 0x000;
		public const uint EDATALEN = 0x000;

		public const uint XDATABASE = 0x000;
		public const uint XDATALEN = 0x000;

		public const uint ATMEL_SIGNATURE_BASE = 0x000;
		public const uint USER_SIGNATURE_BASE = 0x040;

		public const int PAGE_SIZE_CODE = 0x20;
		public const int NUMBER_OF_CODE_PAGES = 0x40;

		public const int PAGE_SIZE_DATA = 0x0;
		public const int NUMBER_OF_DATA_PAGES = 0x0;

		public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 0x1;
		public const int NUMBER_OF_USER_SIGNATURE_PAGES = 0x2;

		public const double DEFAULT_TARGET_FREQUENCY = 8;
		public const byte BLANKVAL = 0xff;

		public const bool CODE = true;
		public const bool DATA = false;
		public const bool EDATA = false;

		public const bool IMPLEMENTS_OCD = true;

		private const byte OCD_WR_TYPE = 0x00;
		
		private readonly byte[] LP216AtmelSignature = new byte[] { 0x1E, 0x29, 0xFF };

		private const int DEFAULT_RESET_POLARITY = 0;
		private const int LO_RESET_POLARITY = 0;
		private const int HI_RESET_POLARITY = 1;

		private const bool IMPLEMENTS_LO_RESET_POLARITY = true;
		private const bool IMPLEMENTS_HI_RESET_POLARITY = false;

		private const byte ISP_TYPE_RESET_ACTIVE_LO = 0x00;
		private const byte ISP_TYPE_RESET_ACTIVE_HI = 0x00;
		

		/**Non-const class members. Specific to this particular device and its interface.**/
		private int _ResetPolarity;
		private double _TargetFrequency;
		private uint _TargetClockDivisor;

		private string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";
		private string _DeviceBuild			 = "LP216. Blue.";
		
		private byte[] LP216_SFR_MAP = new byte[] {
				0x8E,
				0xBF,
				0xBF,
				0x3F,
				0xC4,
				0x03,
				0x81,
				0x03,
				0xCC,
				0x00,
				0x01,
				0x00,
				0x01,
				0x07,
				0x01,
				0x00
			};

		/// <summary>
		/// Construction sets low reset polarity and the baud for the default 8 frequency with
		/// divisor 1.
		/// </summary>
		public AT89LP216 (): 
			base()
		{
			/** Constuctor implicitly resets baud and polarity. **/
			
			_ResetPolarity		= DEFAULT_RESET_POLARITY;
			_TargetFrequency	= DEFAULT_TARGET_FREQUENCY;
			_TargetClockDivisor	= 1;
			_BaudValue = (byte)_CalculateBaud(_TargetFrequency, _TargetClockDivisor);
		}

		/***********************************************************************************************************
		Implementing ID.CommonID interface - for reporting device client, vendor, type, and name.************/
		public string GetDeviceClientBuild()
		{
			return _DeviceClientBuild;
		}

		public string GetDeviceBuild()
		{
			return _DeviceBuild;
		}

		public string GetDeviceVendor ()
		{
			return Vendor;
		}

		public string GetDeviceType ()
		{
			return DeviceType;
		}

		public string GetDeviceName ()
		{
			return DeviceName;
		}

		public byte[] GetDeviceSignature ()
		{
			return LP216AtmelSignature;
		}

		public string GetDeviceDescription ()
		{
			return DeviceDescription;
		}

		public string GetDeviceFlashLabel ()
		{
			return FlashLabel;
		}

		public string GetDeviceEERomLabel ()
		{
			return EERomLabel;
		}
		
		/*****************************************************************************************************
		Implementing ILPCommon interface - For getting memories, vas, and lengths, for info memories ***********/

		/**IP.Flash*/

		public uint GetFlashBase ()
		{
			return FLASHBASE;
		}

		public uint GetFlashLength ()
		{
			return FLASHLEN;
		}

		/** IP.EERom*/
		public uint GetEERomhBase ()
		{
			return EEROMBASE;
		}

		public uint GetEERomLength ()
		{
			return EEROMLEN;
		}

		/** IP.SRAMData*/
		public uint GetEDataBase ()
		{
			return EDATABASE;
		}

		public uint GetEDataLength ()
		{
			return EDATALEN;
		}

		/**IP.XData*/
		public uint GetXDataBase ()
		{
			return XDATABASE;
		}

		public uint GetXDataLength ()
		{
			return XDATALEN;
		}

		/***************************************************************************************************
		Paging stuff ************************************************************************************/
		/** Get page size code*/
		public int GetPageSizeCode ()
		{
			
			return PAGE_SIZE_CODE;
		}

		/**Get page size EEROM*/
		public int GetPageSizeData ()
		{
			return PAGE_SIZE_DATA;
		}

		public int GetNumberOfCodePages ()
		{
			return NUMBER_OF_CODE_PAGES;
		}

		public int GetNumberOfDataPages ()
		{
			return NUMBER_OF_DATA_PAGES;
		}

		public int GetNumberOfAtmelSignaturePages ()
		{
			return NUMBER_OF_ATMEL_SIGNATURE_PAGES;
		}

		public int GetNumberOfUserSignaturePages ()
		{
			return NUMBER_OF_USER_SIGNATURE_PAGES;
		}

		public uint GetAtmelSignatureBase ()
		{
			return ATMEL_SIGNATURE_BASE;
		}

		public uint GetUserSignatureBase ()
		{
			return USER_SIGNATURE_BASE;
		}

		/***********************************************************************************************************
		Value of erased memory locations. ***********************************************************************/
		public byte GetBlankValue ()
		{
			return BLANKVAL;
		}

		/***************************************************************************************************
		 * For UI queries: does the device report that it implements these memory spaces? Have they been
		 * passively extracted to implement interface IP?
		 * ************************************************************************************************/
		public bool GetHasDataMemory()
			{
				return DATA;
			}

		public bool GetHasCodeMemory ()
		{
			return CODE;
		}

		public bool GetHasEDataMemory ()
		{
			return EDATA;
		}

		/**************************************************************************************************
		 * Does the device implement OCD?
		 * **********************************************************************************************/
		public bool GetHasOCD ()
		{
			return IMPLEMENTS_OCD;
		}
		
		/**************************************************************************************************
		 * Does the device support writing of the SFR map?
		 * ***********************************************************************************************/
		public int GetNumberOfSFRRegisters()
		{
			return _GetNumberOfSFRRegisters();
		}

		public byte[] GetSFRMap()
		{
			return LP216_SFR_MAP;
		}

		public bool SetSFRMap(byte[] SFRMap)
		{
			bool returnValue = false;

			// The map is copied only when the new one has exactly the same length; any other
			// length leaves the current map unchanged and returns false. A null argument throws.
			if (SFRMap.GetLength(0) == LP216_SFR_MAP.GetLength(0))
			{
				for (int cnt=0; cnt < LP216_SFR_MAP.GetLength(0); cnt++)
				{
					LP216_SFR_MAP.SetValue(SFRMap.GetValue(cnt), cnt);
				}
				returnValue = true;
			}

			return returnValue;
		}

		/// <summary>
		/// Every register number is reported as implemented, whatever the SFR map holds.
		/// </summary>
		public bool ImplementsSFRRegister (byte SFRRegister)
		{
			return true;
		}

		/******************************************************************************************************
		 * Reset Polarity. The following 4 methods are for indicating what 
		 * the default reset polarity is, for determining whether device impliments IP.ISP for
		 * the users selected polarity, and for accessing the target at the requested target polarity.
		 * ***************************************************************************************************/
		public int GetDefaultResetPolarity()
		{
			return DEFAULT_RESET_POLARITY;
		}

		public bool ImplementsHiResetPolarity()
		{
			return IMPLEMENTS_HI_RESET_POLARITY;
		}

		public bool ImplementsLoResetPolarity()
		{
			return IMPLEMENTS_LO_RESET_POLARITY;
		}
		
		public void SetResetPolarity(int ResetPolarity)
		{
			_ResetPolarity = ResetPolarity;
		}

		public int GetResetPolarity ()
		{
			return _ResetPolarity;
		}


		/**********************************************************************************************************
		 *  Baud Rate Support
		 * ********************************************************************************************************/
		public double GetTargetFrequency()
		{
			return _TargetFrequency;
		}

		public uint GetTargetMaxDivisor()
		{
			return _TargetClockDivisor;
		}
		
		public byte GetBaud()
		{
			return _BaudValue;
		}

		/**********************************************************************************************************
		 * Restores the default frequency, divisor and baud value.
		 * ********************************************************************************************************/
		public void ResetBaud()
		{
			_TargetFrequency		= DEFAULT_TARGET_FREQUENCY;
			_TargetClockDivisor		= 1;
			_BaudValue = (byte)_CalculateBaud(_TargetFrequency, _TargetClockDivisor);
		}

		/***********************************************************************************************************
		 * For finding and verifing a valid baud rate
		 * *********************************************************************************************************/
		public bool CreateBaud(double Frequency, uint Divisor)
		{
			bool		CreatedBaud = false;
			int			Baud;

			if((Frequency == 0) || (Divisor == 0))
			{
				return false;
			}

			// A quotient above 256 gives a value below zero, which fails the byte range test.
			Baud = _CalculateBaud(Frequency, Divisor);
			if((Baud <= byte.MaxValue) && (Baud >= byte.MinValue))
			{
				_BaudValue = (byte)Baud;

				_TargetFrequency	= Frequency;
				_TargetClockDivisor = Divisor;
			
				CreatedBaud = true;
			}
			else
			{
				CreatedBaud = false;
			}
			
			return CreatedBaud;
		}

		/*********************************************************************************************************
		 * Overloading to provide this device with OCD commands not provided in the base class.
		 * *******************************************************************************************************/
		/** Not supported on this device.
		 *  @return Always 0x00*/
		public override byte ReadXRamLocation()
		{

			return 0x00;
		}

		/**************************************************************************************************
		 * Not supported on this device.
		 * @return Always false.***************/
		public override bool	WriteXRamLocation(byte Value)
		{
			return false;
		}

		public bool 	WriteCodePage(int	Page, 
				int	PageIndex,
				int	NumberOfBytes,
				byte []	Buffer)
		{
			// This function assumes that the byte[] Buffer is large enough for NumberOfBytes
			// Cannot write more than one page
			// Writes cannot cross page boundaries
			
			bool Success = false;

			if (_DebugSessionInitialized)
			{
				// Check bounds on function parameters
				if (Page >= NUMBER_OF_CODE_PAGES) {
					// Page out of bounds
					return false;
				}
				else if (PageIndex >= PAGE_SIZE_CODE) {
					// PageIndex is out of bounds for page size
					return false;
				}
				else if (NumberOfBytes > PAGE_SIZE_CODE) {
					// Trying to write more than one page
					return false;
				}

				// Calculate AddressHL from Page and PageIndex
				byte AddressHigh = _GetAddressHigh(Page);
				byte AddressLo = _GetAddressLo(Page, PageIndex);
				// Length is cut to one byte, and the frame sends NumberOfBytes bytes of Buffer.
				byte Length = (byte) NumberOfBytes;
				
				// Assemble the write command in a byte[]-type Buffer for communication to OCD
                byte[] temp = new byte[4 + NumberOfBytes];
				
				// opcode
				temp[0] = AT89LPLinkOpcodes.WRITE_CODE_PAGE;
				// AddressHi
				temp[1] = AddressHigh;
				// AddressLo
				temp[2] = AddressLo;
				// Number of bytes
				temp[3] = Length;
				
				// now grab the bytes from the buffer
				for (int i = 0; i < NumberOfBytes; i++) {
					temp[i + 4] = Buffer[i];
				}
				
				// Send the bundle
				Success = _WritePortData(temp, 0, temp.GetLength(0));				
			}
			
			return Success;
		}

		public bool	EraseAndWriteCodePage (int Page,
				int PageIndex,
				int NumberOfBytes,
				byte[] Buffer)
		{
			// This function assumes that the byte[] Buffer is large enough for NumberOfBytes
			// Cannot writen more than one page
			// Writes cannot cross page boundaries
			
			bool	Success = false;

			if (_DebugSessionInitialized)
			{
				// Check bounds on function parameters
				if (Page >= NUMBER_OF_CODE_PAGES) {
					// Page out of bounds
					return false;
				}
				else if (PageIndex >= PAGE_SIZE_CODE) {
					// PageIndex is out of bounds for page size
					return false;
				}
				else if (NumberOfBytes > PAGE_SIZE_CODE) {
					// Trying to write more than one page
					return false;
				}

				// Calculate AddressHL from Page and PageIndex
				byte AddressHigh = _GetAddressHigh(Page);
				byte AddressLo = _GetAddressLo(Page, PageIndex);
				byte Length = (byte) NumberOfBytes;
				
				// Assemble the erase and write command in a byte[]-type Buffer for communication to OCD
				byte [] temp = new byte[4 + NumberOfBytes];
				
				// opcode
				temp[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE;
				// AddressHi
				temp[1] = AddressHigh;
				// AddressLo
				temp[2] = AddressLo;
				// Number of bytes
				temp[3] = Length;
				
				// now grab the bytes from the buffer
				for (int i = 0; i < NumberOfBytes; i++) {
					temp[i + 4] = Buffer[i];
				}
				
				// Send the bundle
				Success = _WritePortData(temp, 0, temp.GetLength(0));				
			}

			return Success;
		}

		public byte[]	ReadCodePage (int Page,
				int PageIndex,
				int NumberOfBytes)
		{			
			// Cannot read more than one page
			// Reads cannot cross page boundaries
			
			byte []	Buffer = null;

			if (_DebugSessionInitialized)
			{
				// Check bounds on function parameters
				if (Page >= NUMBER_OF_CODE_PAGES) {
					// Page out of bounds
					return null;
				}
				else if (PageIndex >= PAGE_SIZE_CODE) {
					// PageIndex is out of bounds for page size
					return null;
				}
				else if (NumberOfBytes > PAGE_SIZE_CODE) {
					// Trying to read more than one page
					return null;
				}
						
				// Calculate AddressHL from Page and PageIndex
				byte AddressHigh = _GetAddressHigh(Page);
				byte AddressLo = _GetAddressLo(Page, PageIndex);
				byte Length = (byte) NumberOfBytes;
				
				// Assemble the read command in a byte[]-type Buffer for communication to OCD
				byte [] temp = { AT89LPLinkOpcodes.READ_CODE_PAGE,
								AddressHigh,
								AddressLo,
								Length };

				// Send the port data
				_WritePortData(temp, 0, temp.GetLength(0));
				
				// now create an array to handle the return bytes
				Buffer = new byte[NumberOfBytes];

				// Read the bytes out of the port
				_ReadInBuffer(Buffer);
			}
			
			return Buffer;
		}

		/*******************************************************************************************************
		 * Code memory CaseBuffer access routines. 
		 * *****************************************************************************************************/
		public bool	WriteCodeByte(int Address,
				int NumberOfBytes,
				byte [] Buffer)
		{
			return false;
		}

		public byte [] ReadCodeByte(int Address,
				int NumberOfBytes)
		{
			byte [] Buffer = null;
			return Buffer;
		}

		/********************************************************************************************************
		 * Data memory CaseBuffer access routines
		 * *****************************************************************************************************/
		public bool	WriteDataPage(int Page,
				int PageIndex,
				int NumberOfBytes,
				byte [] Buffer)
		{
			bool Success = false;
			return Success;
		}

		public bool	EraseAndWriteDataPage (int Page,
				int PageIndex,
				int NumberOfBytes,
				byte[] Buffer)
		{
			bool	Success = false;
			return Success;
		}

		public byte[]	ReadDataPage (int Page,
				int PageIndex,
				int NumberOfBytes)
		{
			byte [] Buffer = null;
			return Buffer;
		}

		public bool	WriteDataByte(int Address,
				int NumberOfBytes,
				byte [] Buffer)
		{
			return false;
		}

		public byte [] ReadDataByte(int Address,
				int NumberOfBytes)
		{
			byte[] Buffer = null;
			return Buffer;
		}


		/****************************************************************************************************************
		 *  User Fuse CaseBuffer  access routines
		 * ************************************************************************************************************/
		public bool 	WriteUserFuses(int PageIndex,
				int NumberOfBytes,
				byte[] Buffer)
		{
			bool WriteComplete = false;

			if (_DebugSessionInitialized) {

				// Check bounds on function parameters
				if (PageIndex >= PAGE_SIZE_CODE) {
					// PageIndex is out of bounds for page size
					return false;
				}
				else if (NumberOfBytes > PAGE_SIZE_CODE) {
					// Trying to write more than one page
					return false;
				}

				// Calculate AddressHL from Page and PageIndex
				byte AddressHigh = 0;
				// Fuse, lock and signature commands always send zero as the high address byte, so
				// only the low byte addresses the row.
				byte AddressLo = _GetAddressLo(0, PageIndex);
				byte Length = (byte) NumberOfBytes;

				// Assemble byte string
				byte [] temp = { AT89LPLinkOpcodes.WRITE_USER_FUSES,
								 AddressHigh,
								 AddressLo,
								 Length };
				
				// Send the port data
				_WritePortData(temp, 0, temp.GetLength(0));				
				
				// Send the actual bytes via the port data
				WriteComplete = _WritePortData(Buffer, 0, NumberOfBytes);
			}
			
			return WriteComplete;
		}
		
		public bool	EraseAndWriteUserFuses(int PageIndex,
				int NumberOfBytes,
				byte [] Buffer)
		{
			bool WriteComplete = false;

			if (_DebugSessionInitialized) 
			{
						// Check bounds on function parameters
				if (PageIndex >= PAGE_SIZE_CODE) {
					// PageIndex is out of bounds for page size
					return false;
				}
				else if (NumberOfBytes > PAGE_SIZE_CODE) {
					// Trying to write more than one page
					return false;
				}

				// Calculate AddressHL from Page and PageIndex
				byte AddressHigh = 0;
				byte AddressLo = _GetAddressLo(0, PageIndex);
				byte Length = (byte) NumberOfBytes;
				
				// Assemble byte string
				byte [] temp = { AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES,
								 AddressHigh,
								 AddressLo,
								 Length };			
				
				// Send the port data
				_WritePortData(temp, 0, temp.GetLength(0));				
				
				// Send the actual bytes via the port data
				WriteComplete = _WritePortData(Buffer, 0, NumberOfBytes);
			}
			
			return WriteComplete;
		}

		public byte[] ReadUserFuses(int PageIndex,
				int NumberOfBytes)
		{
			byte[] Buffer = null;

			if (_DebugSessionInitialized) 
			{
				// Check bounds on function parameters
				if (PageIndex >= PAGE_SIZE_CODE) {
					// PageIndex is out of bounds for page size
					return null;
				}
				else if (NumberOfBytes > PAGE_SIZE_CODE) {
					// Trying to read more than one page
					return null;
				}

				// Calculate AddressHL from Page and PageIndex
				byte AddressHigh = 0;
				byte AddressLo = _GetAddressLo(0, PageIndex);
				byte Length = (byte) NumberOfBytes;
				
				// Assemble byte string
				byte [] temp = { AT89LPLinkOpcodes.READ_USER_FUSES,
 								 AddressHigh,
 								 AddressLo,
 								 Length };
					
				// Send the port data
				_WritePortData(temp, 0, temp.GetLength(0));
				
				// Create array for receiving bytes of user fuse data
				Buffer = new byte[NumberOfBytes];

				// Read the bytes out of the port
				_ReadInBuffer(Buffer);
			}

			return Buffer;
		}
		
		
		
		/***********************************************************************************************************
		 * Hidden fuse CaseBuffer access routines
		 * *********************************************************************************************************/
		public bool	WriteHiddenFuses(int PageIndex,
				int NumberOfBytes,
				byte[] Buffer)
		{
			bool WriteComplete = false;
			return WriteComplete;
		}

		 
		public bool	EraseAndWriteHiddenFuses(int PageIndex,
				int NumberOfBytes,
				byte[] Buffer)
		{
			bool WriteComplete = false;
			return WriteComplete;
		}
		 
		
		public byte[] ReadHiddenFuses(int PageIndex,
				int NumberOfBytes)
		{
			return null;
		}
		

		
		/************************************************************************************************************
		 * ISP Lock Byte CaseBuffer  access routines.
		 * **********************************************************************************************************/
		public bool	WriteLockBits(int PageIndex,
				int NumberOfBytes,
				byte[] Buffer)
		{
			bool WriteComplete = false;

			if (_DebugSessionInitialized) 
			{
				// Check bounds on function parameters
				if (PageIndex >= PAGE_SIZE_CODE) {
					// PageIndex is out of bounds for page size
					return false;
				}
				else if (NumberOfBytes > PAGE_SIZE_CODE) {
					// Trying to write more than one page
					return false;
				}

				// Calculate AddressHL from Page and PageIndex
				byte AddressHigh = 0;
				byte AddressLo = _GetAddressLo(0, PageIndex);
				byte Length = (byte) NumberOfBytes;
				
				// Assemble byte string
				byte [] temp = { AT89LPLinkOpcodes.WRITE_LOCK_BITS,
								 AddressHigh,
								 AddressLo,
								 Length };
								
				
				// Send the port data
				_WritePortData(temp, 0, temp.GetLength(0));				
				
				// Send the actual bytes via the port data
				WriteComplete = _WritePortData(Buffer, 0, NumberOfBytes);
			}
			
			return WriteComplete;
		}

		public byte[] ReadLockBits(int PageIndex,
				int NumberOfBytes)
		{
			byte[] Buffer = null;
			
			if (_DebugSessionInitialized) 
			{
				// Check bounds on function parameters
				if (PageIndex >= PAGE_SIZE_CODE) {
					// PageIndex is out of bounds for page size
					return null;
				}
				else if (NumberOfBytes > PAGE_SIZE_CODE) {
					// Trying to read more than one page
					return null;
				}

				// Calculate AddressHL from Page and PageIndex
				byte AddressHigh = 0;
				byte AddressLo = _GetAddressLo(0, PageIndex);
				byte Length = (byte) NumberOfBytes;
				
				// Assemble byte string
				byte [] temp = { AT89LPLinkOpcodes.READ_LOCK_BITS,
								 AddressHigh,
								 AddressLo,
								 Length };
				
				// Send the port data
				_WritePortData(temp, 0, temp.GetLength(0));

				// Create array for receiving bytes of lock data
				Buffer = new byte[NumberOfBytes];

				// Read the bytes out of the port
				_ReadInBuffer(Buffer);
			}

			return Buffer;
		}

		/***************************************************************************************************************
		 * Lock pseudo-SFR byte for convenience
		 * ************************************************************************************************************/
		public bool WriteLockBitsByte(byte Value)
		{
			return(false);
		}

		public byte	ReadLockBitsByte()
		{
			// Always returns this fixed byte; nothing is read from the target.
			byte Temporary = 0xCC;
			
			return Temporary;
		}


		/*************************************************************************************************************
		 * User Signature CaseBuffer access routines
		 * **********************************************************************************************************/
		public bool 	WriteUserSignature(int Page,
				int PageIndex,
				int NumberOfBytes,
				byte[] Buffer)
		{
			bool WriteComplete = false;


			if (_DebugSessionInitialized) 
			{
				// Check bounds on function parameters
				if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES) {
					// Page out of bounds
					return false;
				}
				else if (PageIndex >= PAGE_SIZE_CODE) {
					// PageIndex is out of bounds for page size
					return false;
				}
				else if (NumberOfBytes > PAGE_SIZE_CODE) {
					// Trying to write more than one page
					return false;
				}


				// Calculate AddressHL from Page and PageIndex
				byte AddressHigh = 0;
				// The user signature row address uses the page number, but its high byte is forced
				// to zero, so only page * 32 within the low byte counts.
				byte AddressLo = _GetAddressLo(Page, PageIndex);
				byte Length = (byte) NumberOfBytes;
				
				// Assemble byte string
				byte [] payload = { AT89LPLinkOpcodes.WRITE_USER_SIGNATURE,
								AddressHigh,
								AddressLo,
								Length };
				
				// Send the port data
				_WritePortData(payload, 0, payload.GetLength(0));				
				
				// Send the actual bytes via the port data
				WriteComplete = _WritePortData(Buffer, 0, NumberOfBytes);
			}
						
			return WriteComplete;
		}

		public bool	EraseAndWriteUserSignature(int Page,
				int PageIndex,
				int NumberOfBytes,
				byte[] Buffer)
		{
			bool WriteComplete = false;

			if (_DebugSessionInitialized) 
			{
						
				// Check bounds on function parameters
				if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES) {
					// Page out of bounds
					return false;
				}
				else if (PageIndex >= PAGE_SIZE_CODE) {
					// PageIndex is out of bounds for page size
					return false;
				}
				else if (NumberOfBytes > PAGE_SIZE_CODE) {
					// Trying to write more than one page
					return false;
				}

				// Calculate AddressHL from Page and PageIndex
				byte AddressHigh = 0;
				byte AddressLo = _GetAddressLo(Page, PageIndex);
				byte Length = (byte) NumberOfBytes;
				
				// Assemble byte string
				byte [] temp = { AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE,
								 AddressHigh,
								 AddressLo,
								 Length };
				
				// Send the port data
				_WritePortData(temp, 0, temp.GetLength(0));				
				
				// Send the actual bytes via the port data
				WriteComplete = _WritePortData(Buffer, 0, NumberOfBytes);
			}
			
			return WriteComplete;
		}

		public byte[] ReadUserSignature(int Page,
				int PageIndex,
				int NumberOfBytes)
		{
			byte[] Buffer = null;			

			if (_DebugSessionInitialized) 
			{
				// Check bounds on function parameters
				if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES) {
					// Page out of bounds
					return null;
				}
				else if (PageIndex >= PAGE_SIZE_CODE) {
					// PageIndex is out of bounds for page size
					return null;
				}
				else if (NumberOfBytes > PAGE_SIZE_CODE) {
					// Trying to read more than one page
					return null;
				}
				// Calculate AddressHL from Page and PageIndex
				byte AddressHigh = 0;
				byte AddressLo = _GetAddressLo(Page, PageIndex);
				byte Length = (byte) NumberOfBytes;
				
				// Assemble byte string
				byte [] payload = { AT89LPLinkOpcodes.READ_USER_SIGNATURE,
								 AddressHigh,
								 AddressLo,
								 Length };

				// Send the port data
				_WritePortData(payload, 0, payload.GetLength(0));
				
				// Create array for receiving bytes of user signature data
				Buffer = new byte[NumberOfBytes];

				// Read the bytes out of the port
				_ReadInBuffer(Buffer);
			}
			
			return Buffer;
		}


		public bool WriteUserSignatureByte(int Address,
			int NumberOfBytes,
			byte [] Buffer)
		{
			return false;
		}

		public byte[] ReadUserSignatureByte (int Address,
			int NumberOfBytes)
		{
			byte [] Buffer = null;
			return Buffer;
		}


		/*********************************************************************************************************************
		 * Atmel Signature CaseBuffer mAccess Routines
		 * ******************************************************************************************************************/
		public bool	WriteAtmelSignature(int Page,
			int PageIndex,
			int NumberOfBytes,
			byte[] Buffer)
		{
			bool WriteComplete = false;
			return WriteComplete;
		}

		public bool	EraseAndWriteAtmelSignature (int Page,
			int PageIndex,
			int NumberOfBytes,
			byte[] Buffer)
		{
			bool WriteComplete = false;
			return WriteComplete;
		}

		
		public byte[] ReadAtmelSignature(int Page,
			int PageIndex,
			int NumberOfBytes)
		{
			byte[] Buffer = null;

			if (_DebugSessionInitialized) 
			{
				// Check bounds on function parameters
				if (Page >= NUMBER_OF_ATMEL_SIGNATURE_PAGES) {
					// Page out of bounds
					return null;
				}
				else if (PageIndex >= PAGE_SIZE_CODE) {
					// PageIndex is out of bounds for page size
					return null;
				}
				else if (NumberOfBytes > PAGE_SIZE_CODE) {
					// Trying to read more than one page
					return null;
				}

				// Calculate AddressHL from PageIndex
				byte AddressHigh = 0;
				// Reads of the vendor signature always address page 0; the Page argument is
				// bounds-checked but not used.
				byte AddressLo = _GetAddressLo(0, PageIndex);
				byte Length = (byte) NumberOfBytes;
				
				// Assemble byte string
				byte [] temp = { AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE,
								 AddressHigh,
								 AddressLo,
								 Length };
				
				// Send the port data
				_WritePortData(temp, 0, temp.GetLength(0));
				
				// Create array for receiving bytes of atmel signature data
				Buffer = new byte[NumberOfBytes];

				// Read the bytes out of the port
				_ReadInBuffer(Buffer);
			}
			
			return Buffer;
		}

		public byte[] ReadAtmelSignatureByte(int Address,
			int NumberOfBytes)
		{
			byte[] Buffer = null;
			return Buffer;
		}	


		/************************************************************************************************************
		 * MonitorRow CaseBuffer Access Routines
		 * **********************************************************************************************************/
		public bool	WriteMonitorRow(int Address,
			int NumberOfBytes,
			byte [] Buffer)
		{
			// This function assumes that the byte[] Buffer is large enough for NumberOfBytes

			bool WriteComplete = false;

			if (_DebugSessionInitialized) 
			{
				// Split Address into high and low bytes
				byte AddressHigh = (byte) (Address >> 8);
				byte AddressLo = (byte) Address;
				byte Length = (byte) NumberOfBytes;

				// Assemble byte string
				byte [] temp1 = { AT89LPLinkOpcodes.WRITE_MROW,
								 AddressHigh,
								 AddressLo,
								 Length };

				// Put in a array of bytes
				byte [] temp2 = new byte[temp1.GetLength(0) + NumberOfBytes];

				// grab the bytes and start copying
				for (int i = 0; i < temp2.GetLength(0); i ++) {
										if (i < temp1.GetLength(0)) {
						temp2[i] = temp1[i];
					}
					else {
						 temp2[i] = Buffer[i - temp1.GetLength(0)];
					}
				}

				// Send the bundle OCD-ward
				WriteComplete = _WritePortData(temp2, 0, temp2.GetLength(0));
			}
			
			return WriteComplete;
		}

		public bool	EraseAndWriteMonitorRow(int Address,
			int NumberOfBytes,
			byte [] Buffer)
		{
			// This function assumes that the byte[] Buffer is large enough for NumberOfBytes

			bool WriteComplete = false;

			if (_DebugSessionInitialized) 
			{
				// Split Address into high and low bytes
				byte AddressHigh = (byte) (Address >> 8);
				byte AddressLo = (byte) Address;
				byte Length = (byte) NumberOfBytes;

				// Assemble byte string
				byte [] temp1 = { AT89LPLinkOpcodes.ERASE_AND_WRITE_MROW,
								 AddressHigh,
								 AddressLo,
								 Length
						};

				// Put in a array of bytes
				byte [] temp2 = new byte[temp1.GetLength(0) + NumberOfBytes];

				// grab the bytes and start copying
				for (int i = 0; i < temp2.GetLength(0); i ++) {
					if (i < temp1.GetLength(0)) {
						temp2[i] = temp1[i];
					}
					else {
						temp2[i] = Buffer[i - temp1.GetLength(0)];
					}
				}

				// Send the bundle OCD-ward
				WriteComplete = _WritePortData(temp2, 0, temp2.GetLength(0));
				}
			
			return WriteComplete;
		}

		public byte[] ReadMonitorRow(int Address,
			int NumberOfBytes)
		{
			byte[] Buffer = null;
			
			if (_DebugSessionInitialized) 
			{
				// Split Address into high and low bytes
				byte AddressHigh = (byte) (Address >> 8);
				byte AddressLo = (byte) Address;
				byte Length = (byte) NumberOfBytes;

				// Put all that stuff together
				byte [] temp2 = { AT89LPLinkOpcodes.READ_MROW,
								  AddressHigh,
								  AddressLo,
								  Length };

				// Send the read command
				_WritePortData(temp2, 0, temp2.GetLength(0));
				
				// now create an array to handle the return bytes
				Buffer = new byte[NumberOfBytes];
				
				// Read the bytes out of the port
				_ReadInBuffer(Buffer);
			}
			
			return Buffer;
		}
		
		public bool	WriteSFRMapTable()
		{
			byte	MapAddress;
			
			if (!_DebugSessionInitialized){
				return false;
			}

			// Assemble the Write SFR Map command in a byte[]-type buffer for communication to OCD
			for (int mapIndex = 0; mapIndex < LP216_SFR_MAP.GetLength(0); mapIndex ++)
			{
				// The write link control comand before we actually write the value
				byte[] temp1 = { AT89LPLinkOpcodes.WRITE_SFR_MAP_TABLE };

				// Write the command to tell the link what to do
				if (!_WritePortLinkControl(temp1, 0, 1)) {
					return false;
				}
				
				// Get the real value
				MapAddress = (byte) LP216_SFR_MAP.GetValue(mapIndex);
				
				// Assemble byte string
				byte[] temp2 = {(byte) mapIndex,
								MapAddress };
				
				// Send the port data
				if (!_WritePortData(temp2, 0, temp2.GetLength(0))) {
					return false;
				}
			}
			return true;
		}

		/********************************************************************************************************
		 *Overloading the OCD commands from the base class with device specific Enabling code. ****************/
		public override bool EnableTargetOCD (int ClockSource, int LinkVersion)
		{
			// build a byte array to use for the payloads
			byte[]	CommandByte;

			// What did the OCD say?
			byte	Reply;

			// Time out variable
			int	Timeout;

			// Build up the state of things
			if (ClockSource == (int) AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_00)
				return (false);

			// Initiate OCD communication with the target, first session initiation  byte for the LinkOCD
			CommandByte = new byte[] { AT89LPLinkOpcodes.LINK_RESET };

			if (!_InterfacePortTalk.Write(CommandByte, 0, 1)) {
				return false;
			}

			// One second passes between the link initialize byte and the sync byte; the sync is
			// sent only after this pause.
			Thread.Sleep(1000);
			
			// sync and setup link OCD

			CommandByte = new byte[] { AT89LPLinkOpcodes.LINK_HANDSHAKE };

			if (!_InterfacePortTalk.Write(CommandByte, 0, 1)) {
				return false;
			}


			Reply = _InterfacePortTalk.Read();

			// The link must echo the sync byte back; any other reply aborts the start-up.
			if (Reply != AT89LPLinkOpcodes.LINK_HANDSHAKE) {
				return false;
			}

			// if this is a newer version, we need to send another tag byte
			if (LinkVersion == AT89LPLinkOpcodes.LINK_VERSION2) {



				CommandByte = new byte[] { AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2 };

				if (!_InterfacePortTalk.Write(CommandByte, 0, 1)) {
					return false;
				}


				// need to check the reply
				Reply = _InterfacePortTalk.Read();

				if (Reply == AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2) {
					return false;
				}

				if (Reply != AT89LPLinkOpcodes.LINK_HANDSHAKE) {
					return false;
				}

			}			


			// send the OCD Ready byte
			CommandByte = new byte[] { AT89LPLinkOpcodes.LINK_HANDSHAKE_ISP };
			if (!_InterfacePortTalk.Write(CommandByte, 0, 1)) {
				return false;
			}
			



			/* Set target baud rate */
			// write the LINKOCD command that tells the LinkOCD the next byte will be the baud rate

			CommandByte = new byte[] {AT89LPLinkOpcodes.SET_BAUD_RATE };
			if (!_WritePortLinkControl(CommandByte, 0, 1)) {
				return false;
			}

			/*send the baud rate value*/
			ResetBaud();			// Reconstruct baud member

			CommandByte = new byte[] { _BaudValue };

			if (!(_WritePortData(CommandByte, 0, CommandByte.GetLength(0)))) {
				return false;
			}


			// set target reset polarity - WritePortLinkContol adds the checksum
			this.SetResetPolarity(LO_RESET_POLARITY);

			if (_ResetPolarity == LO_RESET_POLARITY)
				Reply = ISP_TYPE_RESET_ACTIVE_LO;
			else
				return false;

			// write the command that programs the link OCD to talk with the ISP programmer with the requested reset ploarity
			CommandByte = new byte[] { AT89LPLinkOpcodes.SET_TARGET_WR_TYPE };
			if (!_WritePortLinkControl(CommandByte, 0, 1)) {
				return false;
			}

			// OCD needs to know if Hi or LO type ISP
			CommandByte = new byte[] { Reply };
			if (!_WritePortData(CommandByte, 0, 1)) {
				return false;
			}

			// write the TEST_BREAK command
			Trace.WriteLine("About to write AT89LPLinkOpcodes.TEST_BREAK");
			CommandByte = new byte[] { AT89LPLinkOpcodes.TEST_BREAK };
			if (!_WritePortData(CommandByte, 0, 1)) {
				return false;
			}


			// Status of reset?
			Trace.WriteLine("About to to read after write AT89LPLinkOpcodes.TEST_BREAK");
			Reply = _InterfacePortTalk.Read();
			// After the test break the target must report that it is held in reset before the
			// session is marked as initialized.
			if (Reply != AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE) {
				return false;
			}

			// create a flag to know that all needed handshaking happened
			_DebugSessionInitialized = true;					

			// now, assume gently I don't know if target is running and issue a reset, which will
			// leave the part in the known condition of running and halted at breakpoint address.
			Trace.WriteLine("About to call ResetTargetAndResume()");
			if (!ResetTargetAndResume()) {
				return false;
			}

			// note that the reset actually fails, because there is not yet a valid program loop
			Trace.WriteLine("About to read after ResetTargetAndResume()");
			Reply = _InterfacePortTalk.Read();
			// The target should report not-ready at this point, because there is not yet a valid
			// program loop after the reset.
			if (Reply != AT89LPBreakPointSources.RESET_OR_FORCE_BREAK) {
				return false;
			}

			// bytes in RxD
			Trace.WriteLine("About to check _GetBytesInBuffer() after ResetTargetAndResume()");
			if (_GetBytesInBuffer() != 0) {
				return false;
			}

			// Put part in programming mode
			Trace.WriteLine("Calling EnterProgramming");
			if (!EnterProgramming()) {
				return false;
			}
			
			// Lets enable programming
			Trace.WriteLine("Calling read ProgrammingEnable()");
			if (!ProgrammingEnable()) {
				return false;
			}

			// Erase the chip so that we can start programming apps
			if (!ChipErase()) {
				return false;
			}

			// Start your programming recipe by reading the contents of the target
			byte[] PageBuffer = ReadUserFuses(0, PAGE_SIZE_CODE);

			// Always recover this fuse
			PageBuffer[6] = 0;

			// Setup the clock mode
			if (ClockSource == (int) AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_00)
			{
				PageBuffer[0] = 0;
				PageBuffer[1] = 0;
			}
			else if (ClockSource == (int) AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_FF)
			{
				// xtal setting
				PageBuffer[0] = 0;
				PageBuffer[1] = 0xff;
			}
			// external
			else if (ClockSource == (int) AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_FF)
			{
				PageBuffer[0] = 0xff;
				PageBuffer[1] = 0xff;
			}


			// Dump the fuses in payload before we program them
			Trace.WriteLine("---> Printing fuse buffer page");
			for (int i = 0; i < PAGE_SIZE_CODE; i++)
				Trace.WriteLine("Writing back at: 0x" + PageBuffer[i].ToString("X2"));
			Trace.WriteLine("---> Done printing fuse page buffer");

			// Write em' back
			Trace.WriteLine("Calling EraseAndWriteUserFuses");
			if (!EraseAndWriteUserFuses(0, PAGE_SIZE_CODE, PageBuffer)) {
				return false;
			}



			Trace.WriteLine("Calling ReadFirmwareStatus");
			// The firmware status result is ignored, and so are the fuse verify mismatches below,
			// which are only traced.
			ReadFirmwareStatus();


			// A degenerate verify of what we just wrote.
			Trace.WriteLine("Calling ReadUserFuses so that I can verify what I just wrote");
			
			byte[] Buffer = ReadUserFuses(0, PAGE_SIZE_CODE);
			for (int i = 0; i < PAGE_SIZE_CODE; i++)
			{
				if (PageBuffer[i] != Buffer[i]) 
					System.Diagnostics.Trace.WriteLine("Error in verify fuse write @ index: " + i.ToString() + " . I wrote: 0x" + PageBuffer[i].ToString("X2") + " I read: 0x" + Buffer[i].ToString("X2") + ".");
			}
			Trace.WriteLine("Done testing the fuses that I wrote");

			Trace.WriteLine("Calling ExitProgrammingAndResume");
			ExitProgrammingAndResume();


			// If this returns a one, we know that we are now programmed, not before though
			Timeout = _WaitOnByteInBuffer();

			if (Timeout != 1)
			{
				return false;
			}

			// check for good status
			Reply = _GetStatusByteInBuffer();

			if (Reply != AT89LPBreakPointSources.RESET_OR_FORCE_BREAK)
			{
				return false;
			}


			// Nothing else should be waiting on the port
			uint BytesInBuffer;
			BytesInBuffer = 0;

			BytesInBuffer = _InterfacePortTalk.GetBytesInBuffer();
			
			// Any byte still waiting on the port means the handshake fell out of step, so start-up
			// fails.
			if (BytesInBuffer != 0)
			{
				return false;

			}

			// degenerate test of what we read back from the target
			if (Buffer[6] != 0) 
			{
				return false;
			}


			if (ClockSource == (int) AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_00)
			{
				// This fails when either fuse byte differs from what was written.
				if ((Buffer[0] != 0) || (Buffer[1] != 0))
				{
					return false;
				}
			}
			else if (ClockSource == (int) AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_FF)
			{
				if ((Buffer[0] != 0) || (Buffer[1] != 0xff))
				{
					return false;
				}
			}
			else if (ClockSource == (int) AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_FF)
			{
				if ((Buffer[0] != 0xff) || (Buffer[1] != 0xff))
				{
					return false;
				}
			}
			
			Trace.WriteLine("Successfully returning from EnableTargetOcd(). There are: " + BytesInBuffer.ToString() + " on the serial port.");
			return true;
		}

		public byte ResetLink (byte ClientType, int LinkVersion)
		{
			byte ISPResetPolarity = (byte) 0;

			// Link OCD hardware always gets the active-low ISP type; other clients follow the
			// stored polarity. Both ISP constants are zero, so the byte sent is the same either
			// way.
			if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
				ISPResetPolarity = ISP_TYPE_RESET_ACTIVE_LO;

			else if (_ResetPolarity == LO_RESET_POLARITY)
				ISPResetPolarity = ISP_TYPE_RESET_ACTIVE_LO;

			else
				ISPResetPolarity = ISP_TYPE_RESET_ACTIVE_HI;

			return (ResetLinkCore(ClientType, LinkVersion, ISPResetPolarity));
		}

		private static byte _GetAddressHigh(int	Page)
		{
			byte AddressHigh = 0;
			// Pages are 32 bytes, so page * 32 gives the page's start address; page 0x3F gives
			// 0x7E0, and the high byte is 0x07.
			uint temp1 = (uint) Page << 5;		// mult page no. by 32
			uint temp2 = (uint) temp1 & 0xff00;	// grab the upper half of the address
			AddressHigh = (byte) (temp2 >> 8);
			
			return AddressHigh;
		}


		private static byte _GetAddressLo(int Page,
				int PageIndex)
		{
			byte AddressLo = 0;
			// Only the low byte of page * 32 is kept here; PageIndex is ORed in, which matches the
			// address only while PageIndex stays below 32 so it does not overlap the page bits.
			uint temp1 = (uint) Page << 5;	// mult page no. by 32
			uint temp2 = (uint) temp1 & 0x00ff;	// grab the lower half of the address
			AddressLo = (byte) (temp2 | (byte) PageIndex);
			
			return AddressLo;
		}
		
		private int _GetNumberOfSFRRegisters()
		{
			int SFRCount = 0;
			
			for (int	i=0; i < LP216_SFR_MAP.GetLength(0); i++){
				uint TempValue = LP216_SFR_MAP[i];
				// Each set bit in a map byte counts as one implemented register, so the total is
				// the number of 1 bits across all sixteen bytes.
				for (int k = 0; k < 8; k++){
					uint Bit = (uint) TempValue >> k;
					if ((Bit & 0x01) == 0x01){
						SFRCount ++;
					}
				}
			}

			return SFRCount;
		}

		private byte _GetTargetISPType()
		{
			byte ISP_TYPE = 0;
			return ISP_TYPE;
		}
		
		private int		_CalculateBaud(double	TargetFrequency,
			uint	TargetDivisor)
		{
			int			Baud = 0;
			
			// Baud reload value is 256 minus ceil(44.236 * divisor / frequency); with the default
			// 8 and divisor 1 that is 256 - ceil(5.53) = 256 - 6 = 250. Frequency and divisor must
			// be nonzero, which CreateBaud checks before calling.
			Baud = 256-(int)System.Math.Ceiling(44.236 * TargetDivisor / TargetFrequency);
			
			return (Baud);
		}		

		[ComRegisterFunction] [ComVisible(true)]
		public static void RegisterFunction(Type t)
		{
			//get the guid value to register our component
			System.Console.WriteLine("Invoked by the system since Registration is occuring ...");

			System.Guid guidValue = t.GUID;
			System.Console.WriteLine(guidValue.ToString());

			// Registration adds this class's CLSID under the component category key below, so the
			// studio can find it; unregistration removes the same subkey. When the CLSID key is
			// missing, nothing is done.
			string keyPath = @"\CLSID\{" + t.GUID.ToString() + @"}\Implemented Categories";
			RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyPath ,true);
			if (key!=null) key.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
		}
		
		[ComUnregisterFunction] [ComVisible(true)]
		public static void UnRegisterFunction(Type t)
		{
			System.Console.WriteLine("Invoked by the system since Unregistration is occuring ...");

			string keyPath = @"\CLSID\{" + t.GUID.ToString() + @"}\Implemented Categories";
			RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyPath,true);
			if (key!=null) key.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
		}	
	}
}
