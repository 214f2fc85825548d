namespace AT89Devices
{
	using IxbeTo;
	using System;
	using System.Runtime.InteropServices;
	using System.Diagnostics;
	using System.Threading;
	using Microsoft.Win32;
	/// <summary>
	/// This is a Device class for all  AT89LP51RD2 devices.
	/// </summary>
	public class AT89LP51RD2 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
	{
		#region " constants "
		/// <summary>
		/// The Vendor constant. 
		/// </summary>
		public const string Vendor = "Atmel";

		/// <summary>
		/// The Device Type constant. 
		/// </summary>
		public const string DeviceType = "AT89LP";
		
		/// <summary>
		/// The Device Name constant. 
		/// </summary>
		public const string DeviceName = "AT89LP51RD2";

		/// <summary>
		/// The Device Description constant. 
		/// </summary>
		public const string DeviceDescription = "This is a short description of AT89LP51RD2";

		/// <summary>
		/// The Flash Label constant. 
		/// </summary> 
		public const string FlashLabel = "(64k x 8 FLASH/Code)";

		/// <summary>
		/// The Erom Label constant. 
		/// </summary>
		public const string EERomLabel = "";

		/// <summary>
		/// The Flash Base constant. 
		/// </summary> 
		public const uint FLASHBASE = 0x00000000;

		/// <summary>
		/// The flash Len constant. 
		/// </summary>
		public const uint FLASHLEN = 0x00010000;
		
		/// <summary>
		/// The Erom Base constant. 
		/// </summary>
		public const uint EEROMBASE = 0x00000000;

		/// <summary>
		/// The Erom Len constant. 
		/// </summary>
		public const uint EEROMLEN = 0x00000000;
		
		/// <summary>
		/// The EData Base constant. 
		/// </summary>
		public const uint EDATABASE = 0x00000000;

		/// <summary>
		/// The EData Len constant. 
		/// </summary>
		public const uint EDATALEN = 0x000000800;

		/// <summary>
		/// The XData Base constant.
		/// </summary>
		public const uint XDATABASE = 0x00000000;

		/// <summary>
		/// The XData Len constant. 
		/// </summary>
		public const uint XDATALEN = 0x00010000;

		/// <summary>
		/// The Part Signature Base constant. 
		/// </summary>
		public const uint ATMEL_SIGNATURE_BASE = 0x00000200;

		/// <summary>
		/// The User Signature Base constant.
		/// </summary>
		public const uint USER_SIGNATURE_BASE  = 0x00000000;

		/// <summary>
		/// The size of a code page constant. 
		/// </summary>
		public const int PAGE_SIZE_CODE = 128;
		
		/// <summary>
		/// The number of pages of code constant. 
		/// </summary>
		public const int NUMBER_OF_CODE_PAGES = 0x200;

		/// <summary>
		/// The size of a data page. 
		/// </summary>
		public const int PAGE_SIZE_DATA = 0;
		
		/// <summary>
		/// The number of data pages constant. 
		/// </summary>
		public const int NUMBER_OF_DATA_PAGES = 0;

		/// <summary>
		/// Number of pages of part signature constant. 
		/// </summary>
		public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 1;

		/// <summary>
		/// Number of pages of user signature constant. 
		/// </summary>
		public const int NUMBER_OF_USER_SIGNATURE_PAGES = 4;

		/// <summary>
		/// The default frequency constant.
		/// </summary>
		public const double DEFAULT_TARGET_FREQUENCY = 8.0;

		/// <summary>
		/// The blank value constant.
		/// </summary>
		public const byte BLANKVAL = 0xFF;

		// Whether feature is implemented in the core or not
		/// <summary>
		/// The code memory constant. 
		/// </summary>
		public const bool CODE = true;
		
		/// <summary>
		/// The data memory constant. 
		/// </summary>
		/// 
		public const bool DATA = false;
		/// <summary>
		/// The extended data memory constant. 
		/// </summary>
		public const bool EDATA = true;
		/// <summary>
		/// The on chip debug  memory constant. 
		/// </summary>
		public const bool IMPLEMENTS_OCD = true;
		
		/// <summary>
		/// The OCD write type for the core constant. 
		/// </summary>
		private const byte OCD_WR_TYPE = 0x01;

		/// <summary>
		/// The default reset polarity constant. 
		/// </summary>
		private const int DEFAULT_RESET_POLARITY = 0;

		/// <summary>
		/// The LO reset polarity constant. 
		/// </summary>
		private const int LO_RESET_POLARITY = 0;

		/// <summary>
		/// The HI reset polarity constant. 
		/// </summary>
		private const int HI_RESET_POLARITY = 1;

		/// <summary>
		/// The LO reset polarity constant. 
		/// </summary>
		private const bool IMPLEMENTS_LO_RESET_POLARITY = true;

		/// <summary>
		/// The HI reset polarity constant. 
		/// </summary>
		private const bool IMPLEMENTS_HI_RESET_POLARITY = true;

		/// <summary>
		/// The ISP reset type constant. 
		/// </summary>
		private const byte ISP_TYPE_RESET_ACTIVE_LO = 0;

		/// <summary>
		/// The ISP reset type constant. 
		/// </summary>
		private const byte ISP_TYPE_RESET_ACTIVE_HI = 16;
		#endregion

		#region " data "
		/// <summary>
		/// The current reset polarity data. 
		/// </summary>
		private int _ResetPolarity;

		/// <summary>
		/// The current Target Frequency data. 
		/// </summary>
		private double _TargetFrequency;

		/// <summary>
		/// The current TargetDivisor data. 
		/// </summary>
		private uint _TargetClockDivisor;

		/// <summary>
		/// The device client build data. 
		/// </summary>
		private string _DeviceClientBuild= "AT89Devices: AT89LP Developer Studio. Blue.";

		/// <summary>
		/// The device dll build data. 
		/// </summary>
		private string _DeviceBuild= "LP51RD2. Blue.";

		/// <summary>
		/// The SFR Map data. 
		/// </summary>
		private byte[] LP51RD2_SFR_MAP = {0xEF,0xFF,0xFF,0xFF,0xFF,0xFB,0x8F,0xE3,0xF9,0xFF,0xF7,
										  0x7F,0xFF,0xFE,0xFD,0x7E};

		/// <summary>
		/// The Atmel Signature data. 
		/// </summary>
		private readonly byte[] LP51RD2AtmelSignature = {0x1E,0x64,0x72};
		#endregion

		/// <summary>
		///Constructor of the object.
		/// </summary>
		public AT89LP51RD2()
		{
			_ResetPolarity = DEFAULT_RESET_POLARITY;
			_TargetFrequency = DEFAULT_TARGET_FREQUENCY;
			_TargetClockDivisor = 1;
			// Starts at the default 8.0 frequency with divisor 1, which gives a baud byte of 250.
			_BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY,1);
		}

		/// <summary>
		/// Gets the device client build name.
		/// </summary>
		/// <returns>The build name.</returns>
		public string GetDeviceClientBuild()
		{
			return _DeviceClientBuild;
		}

		/// <summary>
		/// Gets the Device build name.
		/// </summary>
		/// <returns>The build name.</returns>
		public string GetDeviceBuild()
		{
			return _DeviceBuild;
		}

		/// <summary>
		/// Gets the device vendor name.
		/// </summary>
		/// <returns>The device vendor name.</returns>
		public string GetDeviceVendor()
		{
			return Vendor;
		}

		/// <summary>
		/// Gets the device type.
		/// </summary>
		/// <returns>The device type.</returns>
		public string GetDeviceType()
		{
			return DeviceType;
		}

		/// <summary>
		/// Gets the device name.
		/// </summary>
		/// <returns>The device name.</returns>
		public string GetDeviceName()
		{
			return DeviceName;
		}

		/// <summary>
		/// Gets the device signture.
		/// </summary>
		/// <returns>The device signature</returns>
		public byte[] GetDeviceSignature()
		{
			return LP51RD2AtmelSignature;
		}

		/// <summary>
		/// Gets the device description.
		/// </summary>
		/// <returns>The device description</returns>
		public string GetDeviceDescription()
		{
			return DeviceDescription;
		}

		/// <summary>
		/// Gets the device flash label.
		/// </summary>
		/// <returns>The device flash label</returns>
		public string GetDeviceFlashLabel()
		{
			return FlashLabel;
		}

		/// <summary>
		/// Gets the device Erom Label. This device has no eeprom, so the label is empty.
		/// </summary>
		/// <returns>The device EEROM label</returns>
		public string GetDeviceEERomLabel()
		{
			return EERomLabel;
		}

		/// <summary>
		/// Gets the  flash memory base.
		/// </summary>
		/// <returns>The flash memory base</returns>
		public uint GetFlashBase()
		{
			return FLASHBASE;
		}

		/// <summary>
		/// Gets the flash memory length.
		/// </summary>
		/// <returns>The flash memory length.</returns>
		public uint GetFlashLength()
		{
			return FLASHLEN;
		}

		/// <summary>
		/// Gets the Erom base.
		/// </summary>
		/// <returns>The Erom base.</returns>
		public uint GetEERomhBase()
		{
			return EEROMBASE;
		}

		/// <summary>
		/// Gets the Erom length.
		/// </summary>
		/// <returns>The Erom length.</returns>
		public uint GetEERomLength()
		{
			return EEROMLEN;
		}

		/// <summary>
		/// Gets the Edata base.
		/// </summary>
		/// <returns>The Edata base.</returns>
		public uint GetEDataBase()
		{
			return EDATABASE;
		}

		/// <summary>
		/// Gets the Edata length.
		/// </summary>
		/// <returns>The Edata length.</returns>
		public uint GetEDataLength()
		{
			return EDATALEN;
		}

		/// <summary>
		/// Gets the Xdata base.
		/// </summary>
		/// <returns>the Xdata base.</returns>
		public uint GetXDataBase()
		{
			return XDATABASE;
		}

		/// <summary>
		/// Gets the Xdata length.
		/// </summary>
		/// <returns>The Xdata length.</returns>
		public uint GetXDataLength()
		{
			return XDATALEN;
		}

		/// <summary>
		/// Gets the Size of a code page.
		/// </summary>
		/// <returns>The size of a page
		/// </returns>
		public int GetPageSizeCode()
		{
			return PAGE_SIZE_CODE;
		}

		/// <summary>
		/// Gets the size of a data page. LP51RD2 has no data memory.
		/// </summary>
		/// <returns>The size of a data page.
		/// </returns>
		public int GetPageSizeData()
		{
			return PAGE_SIZE_DATA;
		}

		/// <summary>
		/// Gets the number of code page in flash memory
		/// </summary>
		/// <returns>The number of code page in flash memory
		/// </returns>
		public int GetNumberOfCodePages()
		{
			return NUMBER_OF_CODE_PAGES;
		}

		/// <summary>
		/// Gets the number of data pages in flash memory
		/// </summary>
		/// <returns>The number of datapage in flash memory. LP51RD2 has no data 
		/// memory.
		/// </returns>
		public int GetNumberOfDataPages()
		{
			return NUMBER_OF_DATA_PAGES;
		}

		/// <summary>
		/// Gets the number of Atmel signature pages.
		/// </summary>
		/// <returns>Ths number of Atmel signature pages.
		/// </returns>
		public int GetNumberOfAtmelSignaturePages()
		{
			return NUMBER_OF_ATMEL_SIGNATURE_PAGES;
		}
		
		/// <summary>
		/// Gets the number of user signature pages
		/// </summary>
		/// <returns>The number of user signature pages.
		/// </returns>
		public int GetNumberOfUserSignaturePages()
		{
			return NUMBER_OF_USER_SIGNATURE_PAGES;
		}

		/// <summary>
		/// Gets the Atmel signature base address.
		/// </summary>
		/// <returns>The Atmel signature base address.
		/// </returns>
		public uint GetAtmelSignatureBase()
		{
			return ATMEL_SIGNATURE_BASE;
		}

		/// <summary>
		/// Gets the User signature base address.
		/// </summary>
		/// <returns>The User signature base address.
		/// </returns>
		public uint GetUserSignatureBase()
		{
			return USER_SIGNATURE_BASE;
		}

		/// <summary>
		/// Gets the blank value for this device.
		/// </summary>
		/// <returns>The blank value.
		/// </returns>
		public byte GetBlankValue()
		{
			return BLANKVAL;
		}

		/// <summary>
		/// Does this device have Data Memory.
		/// </summary>
		/// <returns>True if the device has Data Memory.
		/// </returns>
		public bool GetHasDataMemory()
		{
			return DATA;
		}

		/// <summary>
		/// Does this device have Code Memory.
		/// </summary>
		/// <returns>True if the device has Code Memory.
		/// </returns>
		public bool GetHasCodeMemory()
		{
			return CODE;
		}

		/// <summary>
		/// Does this device have Extended Data Memory.
		/// </summary>
		/// <returns>True if the device has Extended Data Memory.
		/// </returns>
		public bool GetHasEDataMemory()
		{
			return EDATA;
		}

		/// <summary>
		/// Is OCD implemented.
		/// </summary>
		/// <returns>True if the device has Extended OCD hardware.
		/// </returns>
		public bool GetHasOCD()
		{
			return IMPLEMENTS_OCD;
		}

		/// <summary>
		/// Gets the Number of valid SFR registers in the device.
		/// </summary>
		/// <returns>The number of SFR registers.
		/// </returns>
		public int GetNumberOfSFRRegisters()
		{
			return _GetNumberOfSFRRegisters();
		}

		/// <summary>
		/// Gets the SFR Map for this device.
		/// </summary>
		/// <returns>The SFR Map for this device.
		/// </returns>
		public byte[] GetSFRMap()
		{
			return LP51RD2_SFR_MAP;
		}

		/// <summary>
		/// Sets the SFR Map for this device
		/// </summary>
		/// <param name="SFRMap">The SFR Map.</param>
		/// <returns>True is SFR Map was set successfully.
		/// </returns>
		public bool SetSFRMap(byte[] SFRMap)
		{
			bool RetVal = false;
			// The map is replaced only when the new one has exactly the same length, 16 bytes.
			// Otherwise the current map stays as it is.
			if(SFRMap.GetLength(0) == LP51RD2_SFR_MAP.GetLength(0))
			{
				for (int Index=0; Index < LP51RD2_SFR_MAP.GetLength(0); Index++)
				{
					// Copies element by element into the existing array. Callers that already hold
					// the array from GetSFRMap see the new values.
					LP51RD2_SFR_MAP.SetValue(SFRMap.GetValue(Index),Index);
				}
				RetVal = true;
			}
			return RetVal;
		}

		/// <summary>
		/// Does the SFR register exist in this part.
		/// </summary>
		/// <param name="SFRRegister">The SFR register number will be either 0x80
		/// and up.
		/// </param>
		/// <returns>True if SFRRegister exists in this device.
		/// </returns>
		public bool ImplementsSFRRegister(byte SFRRegister)
		{
			return true;
		}

		/// <summary>
		/// Gets the default reset of this device.
		/// </summary>
		/// <returns>The default reset polarity this device.
		/// </returns>
		public int GetDefaultResetPolarity()
		{
			return DEFAULT_RESET_POLARITY;
		}

		/// <summary>
		/// Does this device support hi polarity mode.
		/// </summary>
		/// <returns>True if the device supports Hi polarity mode.
		/// </returns>
		public bool ImplementsHiResetPolarity()
		{
			return IMPLEMENTS_HI_RESET_POLARITY;
		}

		/// <summary>
		/// Does this device support lo polarity mode.
		/// </summary>
		/// <returns>True if the device supports Lo polarity mode.
		/// </returns>
		public bool ImplementsLoResetPolarity()
		{
			return IMPLEMENTS_LO_RESET_POLARITY;
		}

		/// <summary>
		/// Sets the reset polarity for the device.
		/// </summary>
		/// <param name="ResetPolarity">The desired reset polarity.
		/// </param>
		public void SetResetPolarity(int ResetPolarity)
		{
			_ResetPolarity = ResetPolarity;
		}
		
		/// <summary>
		/// Gets the reset polarity of the device.
		/// </summary>
		/// <returns>Thre device's reset polarity.
		/// </returns>
		public int GetResetPolarity()
		{
			return _ResetPolarity;
		}

		/// <summary>
		/// Gets the frequency the device is running at.
		/// </summary>
		/// <returns>The frequency the device is running at.
		/// </returns>
		public double GetTargetFrequency()
		{
			return _TargetFrequency;  
		}

		/// <summary>
		/// Gets the target divisor this device is using.
		/// </summary>
		/// <returns>    
		/// The divisor.
		/// </returns>
		public uint GetTargetMaxDivisor()
		{
			return _TargetClockDivisor;
		}

		/// <summary>
		/// Gets the Baud value this device is using.
		/// </summary>
		/// <returns>The Baud value this device is using.
		/// </returns>
		public byte GetBaud()
		{
			return _BaudValue;
		}

		/// <summary>
		/// Resets the baud to thr default baud for this devize.
		/// </summary>
		public void ResetBaud()
		{
			_TargetFrequency = DEFAULT_TARGET_FREQUENCY;
			_TargetClockDivisor = 1;
			// Gives the same baud byte as the constructor, 250.
			_BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY,1);
		}

		/// <summary>
		/// Sets the baud for this device.
		/// </summary>
		/// <param name="Frequency">The desired frequency.
		/// </param>
		/// <param name="Divisor">The desired divisor.
		/// </param>
		/// <returns>True if the baud was sccessfully set for the desired
		/// frequency and divisor.
		/// </returns>
		public bool CreateBaud(double Frequency, uint Divisor)
		{
			bool RetVal = false;
			// A zero frequency would divide by zero inside _CalculateBaud, and a zero divisor
			// would yield a meaningless baud. Both are rejected before any state changes.
			if (Frequency == 0 || Divisor == 0)
			{
				return false;
			}
			int BaudValue = 0;
			BaudValue = _CalculateBaud(Frequency, Divisor);
			// A frequency too low or a divisor too large gives a value outside 0..255.
			if(BaudValue >= 0 && BaudValue <= 255)
			{
				_BaudValue = (byte)BaudValue;
				_TargetFrequency = Frequency;
				_TargetClockDivisor = Divisor;
				RetVal = true;
			}
			else
			{
				RetVal = false;
			}
			return RetVal;
		}

		/// <summary>
		/// Writes a code page to memory.
		/// </summary>
		/// <param name="Page">The code page where the data will be written
		/// </param>
		/// <param name="PageIndex">The address Index in the page where the 
		/// data will be written
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to write.
		/// </param>
		/// <param name="Buffer">The data to write.
		///</param>
		/// <returns>True if the data is writen successfully.
		/// </returns>
		public bool WriteCodePage(int Page, int PageIndex, int NumberOfBytes, 
			byte[] Buffer)
		{
			bool RetVal = false;
			if(_DebugSessionInitialized)
			{
				if (Page >= NUMBER_OF_CODE_PAGES)
				{
					return false;
				}
				if(PageIndex >= PAGE_SIZE_CODE)
				{
					return false;
				}
				if(NumberOfBytes > PAGE_SIZE_CODE)
				{
					return false;
				}
				byte AddressHigh = 0;
				byte AddressLo = 0;
				byte NumberOfBytes1 = 0;
				AddressHigh = _GetAddressHigh(Page,PAGE_SIZE_CODE);
				AddressLo =_GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
				// NumberOfBytes can be at most 128 after the checks above, so the cast to byte
				// keeps its value.
				NumberOfBytes1 = (byte )NumberOfBytes;
				// The packet is a four-byte header of opcode, address high, address low and count,
				// followed by NumberOfBytes bytes of Buffer, as the count byte says.
				byte[] BufferWriteData = new byte[4 + NumberOfBytes];
				BufferWriteData[0] = AT89LPLinkOpcodes.WRITE_CODE_PAGE;
				BufferWriteData[1] = AddressHigh;
				BufferWriteData[2] = AddressLo;
				BufferWriteData[3] = NumberOfBytes1;
				for(int Index = 0; Index < NumberOfBytes; Index++)
				{
					BufferWriteData[Index + 4] = Buffer[Index];
				}
				RetVal = _WritePortData(BufferWriteData,0, BufferWriteData.GetLength(0));
			}
			return RetVal;
		}

		/// <summary>
		/// Erases and writes a code page to memory.
		/// </summary>
		/// <param name="Page">The code page where the data will be written
		/// </param>
		/// <param name="PageIndex">The address Index in the page where the 
		/// data will be written
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to write.
		/// </param>
		/// <param name="Buffer">The data to write.
		///</param>
		/// <returns>True if the data is erased and written successfully.
		/// </returns>
		public bool EraseAndWriteCodePage(int Page, int PageIndex, 
			int NumberOfBytes, byte[] Buffer)
		{
			bool RetVal = false;
			if(_DebugSessionInitialized)
			{
				if (Page >= NUMBER_OF_CODE_PAGES)
				{
					return false;
				}
				if(PageIndex >= PAGE_SIZE_CODE)
				{
					return false;
				}
				if(NumberOfBytes > PAGE_SIZE_CODE)
				{
					return false;
				}
				byte AddressHigh = 0;
				byte AddressLo = 0;
				byte NumberOfBytes1 = 0;
				AddressHigh = _GetAddressHigh(Page, PAGE_SIZE_CODE);
				AddressLo =_GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
				NumberOfBytes1 = (byte )NumberOfBytes;
				byte[] BufferWriteData = new byte[4 + NumberOfBytes];
				// 0x70 is the erase-and-write form of the 0x50 write opcode. The rest of the
				// packet layout is the same.
				BufferWriteData[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE;
				BufferWriteData[1] = AddressHigh;
				BufferWriteData[2] = AddressLo;
				BufferWriteData[3] = NumberOfBytes1;
				for(int Index = 0; Index < NumberOfBytes; Index ++)
				{
					BufferWriteData[Index + 4] = Buffer[Index];
				}
				RetVal = _WritePortData(BufferWriteData,0, 
					BufferWriteData.GetLength(0));
			}	
			return RetVal;
		}

		/// <summary>
		/// Reads data from memory.
		/// </summary>
		/// <param name="Page">The code page where the data is to be read.
		/// </param>
		/// <param name="PageIndex">The Index in the code page where the data 
		/// is to be read.
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes to read.
		/// </param>
		/// <returns>The data read from memory.
		/// </returns>
		public byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
		{
			byte[] RetVal = null;
			if(_DebugSessionInitialized)
			{
				if (Page >= NUMBER_OF_CODE_PAGES)
				{
					return null;
				}
				if(PageIndex >= PAGE_SIZE_CODE)
				{
					return null;
				}
				if(NumberOfBytes > PAGE_SIZE_CODE)
				{
					return null;
				}
				byte AddressHigh = 0;
				byte AddressLo = 0;
				byte NumberOfBytes1 = 0;
				AddressHigh = _GetAddressHigh(Page, PAGE_SIZE_CODE);
				AddressLo =_GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
				NumberOfBytes1 = (byte )NumberOfBytes;
				byte [] BufferReadData = new byte[4];
				BufferReadData[0] = AT89LPLinkOpcodes.READ_CODE_PAGE;
				BufferReadData[1] = AddressHigh;
				BufferReadData[2] = AddressLo;
				BufferReadData[3] = NumberOfBytes1;
				// The four-byte read request is sent first, and the reply is then read into a
				// buffer sized by NumberOfBytes. The result of the write is not checked.
				_WritePortData(BufferReadData, 0, BufferReadData.GetLength(0));
				RetVal = new byte[NumberOfBytes];
				_ReadInBuffer(RetVal);
			}
			return RetVal;
		}

		/// <summary>
		/// Writes a single byte or multiple bytes of code memory, but only to a 
		/// single code page. 
		/// </summary>
		/// <param name="Address">The address where the byte is to be
		/// written in code memory.
		/// </param>
		/// <param name="NumberOfBytes">Number of bytes to write to Code memory.
		/// </param>
		/// <param name="Buffer">The data to be written to code memory.
		/// </param>
		/// <returns>False because there is no implementation for this function.
		/// </returns>
		public bool WriteCodeByte(int Address, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Gets a single byte or multiple bytes of code memory but only from 
		/// one code page.
		/// </summary>
		/// <param name="Address">The address from which to read the byte(s) of 
		/// code memory.
		///</param>
		/// <param name="NumberOfBytes">Number of bytes to read from Code 
		/// memory.
		/// </param>
		/// <returns>Null because there is no implementation for this function.
		/// </returns>
		public byte[] ReadCodeByte(int Address, int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Writes a data page to memory.
		/// </summary>
		/// <param name="Page">The data page where the data will be written
		/// </param>
		/// <param name="PageIndex">The address Index in the page where the 
		/// data will be written
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to write.
		/// </param>
		/// <param name="Buffer">The data to write.
		///</param>
		/// <returns>False because Data memory is unsupported.
		/// </returns>
		public bool WriteDataPage(int Page, int PageIndex, int NumberOfBytes,
			byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Writes and erases a data page to memory.
		/// </summary>
		/// <param name="Page">The data page where the data will be written
		/// </param>
		/// <param name="PageIndex">The address Index in the page where the 
		/// data will be written
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to write.
		/// </param>
		/// <param name="Buffer">The data to write.
		///</param> 
		/// <returns>False because Data memory is unsupported.
		/// </returns>
		public bool EraseAndWriteDataPage(int Page, int PageIndex, 
			int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Reads a data page from memory.
		/// </summary>
		/// <param name="Page">The data page number where the data will be read
		/// </param>
		/// <param name="PageIndex">The address Index in the page where the 
		/// data will be read
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to read.
		/// </param>
		/// <returns>Null because Data memory is unsupported.
		/// </returns>
		public byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Writes a single byte or multiple bytes of data memory, but only to a 
		/// single data page. 
		/// </summary>
		/// <param name="Address">The address where the byte is to be
		/// written in data memory.
		/// </param>
		/// <param name="NumberOfBytes">Number of bytes to write to Data memory.
		/// </param>
		/// <param name="Buffer">The data to be written to data memory.
		/// </param>
		/// <returns>False because Data memory is unsupported.
		/// </returns>
		public bool WriteDataByte(int Address, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Gets a single byte or multiple bytes of data memory but only from 
		/// one data page.
		/// </summary>
		/// <param name="Address">The address from which to read the byte(s) of 
		/// data memory.
		/// </param>
		/// <param name="NumberOfBytes">Number of bytes to read from Data 
		/// memory.
		/// </param>
		/// <returns>Null because Data memory is unsupported.
		/// </returns>
		public byte[] ReadDataByte(int Address, int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Writes user fuses to memory.
		/// </summary>
		/// <param name="PageIndex">The page index where the data will be written
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to write.
		/// </param>
		/// <param name="Buffer">The data to write.
		///</param>
		/// <returns>True if the data is writen successfully.
		/// </returns>
		public bool WriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool RetVal = false;
			if(_DebugSessionInitialized)
			{
				if(PageIndex >= PAGE_SIZE_CODE)
				{
					return false;
				}
				if(NumberOfBytes > PAGE_SIZE_CODE)
				{
					return false;
				}
				byte AddressHigh = 0;
				byte AddressLo = 0;
				byte NumberOfBytes1 = 0;
				AddressHigh = 0;
				// Fuses are addressed from page 0, so only PageIndex goes into the low address
				// byte and the high byte stays 0.
				AddressLo =_GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
				NumberOfBytes1 = (byte)NumberOfBytes;
				byte[] BufferWriteUserFuses = new byte[4];
				BufferWriteUserFuses[0] = AT89LPLinkOpcodes.WRITE_USER_FUSES;
				BufferWriteUserFuses[1] = AddressHigh;
				BufferWriteUserFuses[2] = AddressLo;
				BufferWriteUserFuses[3] = NumberOfBytes1;
				// The four-byte header and the data go out as two separate writes. Only the second
				// write decides the return value.
				_WritePortData(BufferWriteUserFuses,0, 
					BufferWriteUserFuses.GetLength(0));
				RetVal = _WritePortData(Buffer,0, NumberOfBytes);
			}
			return RetVal;
		}

		/// <summary>
		/// Erases and writes user fuses to memory.
		/// </summary>
		/// <param name="PageIndex">The page index where the data will be erased
		/// and written
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to write.
		/// </param>
		/// <param name="Buffer">The data to write.
		///</param>
		/// <returns>True if the data is erased writen successfully.
		/// </returns>
		public bool EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool RetVal = false;
			if(_DebugSessionInitialized)
			{
				if(PageIndex >= PAGE_SIZE_CODE)
				{
					return false;
				}
				if(NumberOfBytes > PAGE_SIZE_CODE)
				{
					return false;
				}
				byte AddressHigh = 0;
				byte AddressLo = 0;
				byte NumberOfBytes1 = 0;
				AddressHigh = 0;
				AddressLo =_GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
				NumberOfBytes1 = (byte)NumberOfBytes;
				byte[] BufferWriteUserFuses = new byte[4];
				BufferWriteUserFuses[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES;
				BufferWriteUserFuses[1] = AddressHigh;
				BufferWriteUserFuses[2] = AddressLo;
				BufferWriteUserFuses[3] = NumberOfBytes1;
				_WritePortData(BufferWriteUserFuses,0, 
					BufferWriteUserFuses.GetLength(0));
				RetVal = _WritePortData(Buffer,0, NumberOfBytes);
			}	
			return RetVal;
		}
		/// <summary>
		/// Reads user fuses from memory.
		/// </summary>
		/// <param name="PageIndex">The page index to read from.
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to read.
		/// </param>
		/// <returns>The data read from memory.
		/// </returns>
		public byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
		{
			byte[] RetVal = null;
			if(_DebugSessionInitialized)
			{
				if(PageIndex >= PAGE_SIZE_CODE)
				{
					return null;
				}
				if(NumberOfBytes > PAGE_SIZE_CODE)
				{
					return null;
				}
				byte AddressHigh = 0;
				byte AddressLo = 0;
				byte NumberOfBytes1 = 0;
				AddressHigh = 0;
				AddressLo =_GetAddressLo(0, PageIndex,PAGE_SIZE_CODE);
				NumberOfBytes1 = (byte )NumberOfBytes;
				byte[] BufferReadUserFuses = new byte[4];
				BufferReadUserFuses[0] = AT89LPLinkOpcodes.READ_USER_FUSES;
				BufferReadUserFuses[1] = AddressHigh;
				BufferReadUserFuses[2] = AddressLo;
				BufferReadUserFuses[3] = NumberOfBytes1;
				_WritePortData(BufferReadUserFuses, 0, 
					BufferReadUserFuses.GetLength(0));
				RetVal = new byte[NumberOfBytes];
				_ReadInBuffer(RetVal);
			}
			return RetVal;
		}

		/// <summary>
		/// Writes hidden fuses to memory.
		/// </summary>
		/// <param name="PageIndex">The page index where the hidden data will be 
		/// written
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to write.
		/// </param>
		/// <param name="Buffer">The data to write.
		///</param>
		/// <returns>False because hidden fuse are not supported.
		/// </returns>
		public bool WriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Erases and writes hidden fuses to memory.
		/// </summary>
		/// <param name="PageIndex">The page index where the hidden data will be 
		/// erased and written
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to write.
		/// </param>
		/// <param name="Buffer">The data to write.
		///</param>
		/// <returns>False because hidden fuse are not supported.
		/// </returns>
		public bool EraseAndWriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Reads hidden fuses from memory.
		/// </summary>
		/// <param name="PageIndex">The page index to read the hidden data from.
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to write.
		/// </param>
		/// <returns>Null because hidden fuse are not supported.
		/// </returns>
		public byte[] ReadHiddenFuses(int PageIndex, int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Writes to the lock bits.
		/// </summary>
		/// <param name="PageIndex">The page index where the lock bit data will be 
		/// written
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to write.
		/// </param>
		/// <param name="Buffer">The data to write.
		///</param>
		/// <returns>True if the data is writen successfully.
		/// </returns>
		public bool WriteLockBits(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool RetVal = false;
			if(_DebugSessionInitialized)
			{
				if(PageIndex >= PAGE_SIZE_CODE)
				{
					return false;
				}
				if(NumberOfBytes > PAGE_SIZE_CODE)
				{
					return false;
				}
				byte AddressHigh = 0;
				byte AddressLo = 0;
				byte NumberOfBytes1 = 0;
				AddressHigh = 0;
				AddressLo =_GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
				NumberOfBytes1 = (byte)NumberOfBytes;
				byte[] BufferWriteLockBits = new byte[4];
				BufferWriteLockBits[0] = AT89LPLinkOpcodes.WRITE_LOCK_BITS;
				BufferWriteLockBits[1] = AddressHigh;
				BufferWriteLockBits[2] = AddressLo;
				BufferWriteLockBits[3] = NumberOfBytes1;
				_WritePortData(BufferWriteLockBits,0, 
					BufferWriteLockBits.GetLength(0));
				RetVal = _WritePortData(Buffer,0, NumberOfBytes);
			}	
			return RetVal;
		}

		/// <summary>
		/// Reads the lock bits from memory.
		/// </summary>
		/// <param name="PageIndex">The page index to read the lock bit data from.
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to read.
		/// </param>
		/// <returns>The data read from memory.
		/// </returns>
		public byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
		{
			byte[] RetVal = null;
			if(_DebugSessionInitialized)
			{
				if(PageIndex >= PAGE_SIZE_CODE)
				{
					return null;
				}
				if(NumberOfBytes > PAGE_SIZE_CODE)
				{
					return null;
				}
				byte AddressHigh = 0;
				byte AddressLo = 0;
				byte NumberOfBytes1 = 0;
				AddressHigh = 0;
				AddressLo =_GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
				NumberOfBytes1 = (byte)NumberOfBytes;
				byte[] BufferReadLockBits = new byte[4];
				BufferReadLockBits[0] = AT89LPLinkOpcodes.READ_LOCK_BITS;
				BufferReadLockBits[1] = AddressHigh;
				BufferReadLockBits[2] = AddressLo;
				BufferReadLockBits[3] = NumberOfBytes1;
				_WritePortData(BufferReadLockBits, 0, 
					BufferReadLockBits.GetLength(0));
				RetVal = new byte[NumberOfBytes];
				_ReadInBuffer(RetVal);
			}
			return RetVal;
		}

		/// <summary>
		/// Writes a byte to the lock bits.
		/// </summary>
		/// <param name="Value">The value to write to the lock bits.
		/// </param>
		/// <returns>False because there is no implementation for this function.
		/// </returns>
		public bool WriteLockBitsByte(byte Value)
		{
			return false;
		}

		/// <summary>
		/// Reads the lock bits byte.
		/// </summary>
		/// <returns>The value read from the lock bits.
		/// </returns>
		public byte ReadLockBitsByte()
		{
			// Always returns this fixed byte and never reads from the device.
			byte RetVal =0xCC;
			return RetVal;
		}

		/// <summary>
		/// Writes the user signature.
		/// </summary>
		/// <param name="Page">The page number to write the data to.
		/// </param>
		/// <param name="PageIndex">The page index to write the data to.
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to write.
		/// </param>
		///<param name="Buffer">The data to write in the buffer.
		/// </param>
		/// <returns> True if the write succeeds.
		/// </returns>
		public bool WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool RetVal = false;
			if(_DebugSessionInitialized)
			{
				if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
				{
					return false;
				}
				if(PageIndex >= PAGE_SIZE_CODE)
				{
					return false;
				}
				if(NumberOfBytes > PAGE_SIZE_CODE)
				{
					return false;
				}
				byte AddressHigh = 0;
				byte AddressLo = 0;
				byte NumberOfBytes1 = 0;
				AddressHigh = _GetAddressHigh(Page, PAGE_SIZE_CODE);
				AddressLo =_GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
				NumberOfBytes1 = (byte )NumberOfBytes;
				byte[] BufferWriteUserSignature = new byte[4];
				BufferWriteUserSignature[0] = AT89LPLinkOpcodes.WRITE_USER_SIGNATURE;
				BufferWriteUserSignature[1] = AddressHigh;
				BufferWriteUserSignature[2] = AddressLo;
				BufferWriteUserSignature[3] = NumberOfBytes1;
				_WritePortData(BufferWriteUserSignature,0, 
					BufferWriteUserSignature.GetLength(0));
				RetVal = _WritePortData(Buffer,0, NumberOfBytes);
			}	
			return RetVal;
		}

		/// <summary>
		/// Erases and writes the user signature.
		/// </summary>
		/// <param name="Page">The page number to write the data to.
		/// </param>
		/// <param name="PageIndex">The page index to write the data to.
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to write.
		/// </param>
		///<param name="Buffer">The data to write in the buffer.
		/// </param>
		/// <returns> True if the write succeeds.
		/// </returns>
		public bool EraseAndWriteUserSignature(int Page, int PageIndex, 
			int NumberOfBytes, byte[] Buffer)
		{
			bool RetVal = false;
			if(_DebugSessionInitialized)
			{
				if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
				{
					return false;
				}
				if(PageIndex >= PAGE_SIZE_CODE)
				{
					return false;
				}
				if(NumberOfBytes > PAGE_SIZE_CODE)
				{
					return false;
				}
				byte AddressHigh = 0;
				byte AddressLo = 0;
				byte NumberOfBytes1 = 0;
				AddressHigh = _GetAddressHigh(Page,PAGE_SIZE_CODE);
				AddressLo =_GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
				NumberOfBytes1 = (byte )NumberOfBytes;
				byte[] BufferWriteUserSignature = new byte[4];
				BufferWriteUserSignature[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE;
				BufferWriteUserSignature[1] = AddressHigh;
				BufferWriteUserSignature[2] = AddressLo;
				BufferWriteUserSignature[3] = NumberOfBytes1;
				_WritePortData(BufferWriteUserSignature,0, 
					BufferWriteUserSignature.GetLength(0));
				RetVal = _WritePortData(Buffer,0, NumberOfBytes);
			}	
			return RetVal;
		}

		/// <summary>
		/// Reads the user signature.
		/// </summary>
		/// <param name="Page">The page number to read the data from.
		/// </param>
		/// <param name="PageIndex">The page index to read the data from.
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to read.
		/// </param>
		/// <returns>The data read from memory.
		/// </returns>
		public byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
		{
			byte[] RetVal = null;
			if(_DebugSessionInitialized)
			{
				if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
				{
					return null;
				}
				if(PageIndex >= PAGE_SIZE_CODE)
				{
					return null;
				}
				if(NumberOfBytes > PAGE_SIZE_CODE)
				{
					return null;
				}
				byte AddressHigh = 0;
				byte AddressLo = 0;
				byte NumberOfBytes1 = 0;
				AddressHigh = _GetAddressHigh(Page,PAGE_SIZE_CODE);
				AddressLo =_GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
				NumberOfBytes1 = (byte )NumberOfBytes;
				byte[] BufferReadUserSignature = new byte[4];
				BufferReadUserSignature[0] = AT89LPLinkOpcodes.READ_USER_SIGNATURE;
				BufferReadUserSignature[1] = AddressHigh;
				BufferReadUserSignature[2] = AddressLo;
				BufferReadUserSignature[3] = NumberOfBytes1;
				_WritePortData(BufferReadUserSignature, 0, 
					BufferReadUserSignature.GetLength(0));
				RetVal = new byte[NumberOfBytes];
				_ReadInBuffer(RetVal);
			}
			return RetVal;
		}

		/// <summary>
		/// Writes a single byte or multiple bytes of user signature memory. 
		/// </summary>
		/// <param name="Address">The address where the byte is to be
		/// written in user signature memory.
		/// </param>
		/// <param name="NumberOfBytes">Number of bytes to write to user 
		/// signature memory.
		/// </param>
		/// <param name="Buffer">The data to be written to user signature 
		/// memory.
		/// </param>
		/// <returns>False because there is no implementation for this function.
		/// </returns>
		public bool WriteUserSignatureByte(int Address, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Gets a single byte or multiple bytes of user signature memory.
		/// </summary>
		/// <param name="Address">The address from which to read the byte(s) of 
		/// user signarure memory.
		///</param>
		/// <param name="NumberOfBytes">Number of bytes to read from user 
		/// signature memory.
		/// </param>
		/// <returns>Null because there is no implementation for this function.
		/// </returns>
		public byte[] ReadUserSignatureByte(int Address, int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Writes the atmel signature.
		/// </summary>
		/// <param name="Page">The page number to write the data to.
		/// </param>
		/// <param name="PageIndex">The page index to write the data to.
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to write.
		/// </param>
		///<param name="Buffer">The data to write in the buffer.
		/// </param>
		/// <returns>False because there is no implementation for this function.
		/// </returns>
		public bool WriteAtmelSignature(int Page, int PageIndex, 
			int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Erases and writes the atmel signature.
		/// </summary>
		/// <param name="Page">The page number to write the data to.
		/// </param>
		/// <param name="PageIndex">The page index to write the data to.
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to write.
		/// </param>
		///<param name="Buffer">The data to write in the buffer.
		/// </param>
		/// <returns>False because there is no implementation for this function.
		/// </returns>
		public bool EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Reads the atmel signature.
		/// </summary>
		/// <param name="Page">The page number to read the data from.
		/// </param>
		/// <param name="PageIndex">The page index to read the data from.
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to read.
		/// </param>
		/// <returns>The data read from memory.
		/// </returns>
		public byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
		{
			byte[] RetVal = null;
			if(_DebugSessionInitialized)
			{
				if (Page >= NUMBER_OF_ATMEL_SIGNATURE_PAGES)
				{
					return null;
				}
				if(PageIndex >= PAGE_SIZE_CODE)
				{
					return null;
				}
				if(NumberOfBytes > PAGE_SIZE_CODE)
				{
					return null;
				}
				byte AddressHigh = 0;
				byte AddressLo = 0;
				byte NumberOfBytes1 = 0;
				AddressHigh = 0;
				// Ignores Page and always reads from page 0. The Atmel signature has only one
				// page.
				AddressLo =_GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
				NumberOfBytes1 = (byte)NumberOfBytes;
				byte[] BufferReadAtmelSignature = new byte[4];
				BufferReadAtmelSignature[0] = AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE;
				BufferReadAtmelSignature[1] = AddressHigh;
				BufferReadAtmelSignature[2] = AddressLo;
				BufferReadAtmelSignature[3] = NumberOfBytes1;
				_WritePortData(BufferReadAtmelSignature, 0, 
					BufferReadAtmelSignature.GetLength(0));
				RetVal = new byte[NumberOfBytes];
				_ReadInBuffer(RetVal);
			}
			return RetVal;
		}

		/// <summary>
		/// Gets a single byte or multiple bytes of part id memory.
		/// </summary>
		/// <param name="Address">The address from which to read the byte(s) of 
		/// part id memory.
		///</param>
		/// <param name="NumberOfBytes">Number of bytes to read from part id 
		/// memory.
		/// </param>
		/// <returns>Null because there is no implementation for this function.
		/// </returns>
		public byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Writes the monitor row.
		/// </summary>
		/// <param name="Address">The address where the monitor is to be written.
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to write.
		/// </param>
		///<param name="Buffer">The data to write in the buffer.
		/// </param>
		/// <returns>True if the write succeeds.
		/// </returns>
		public bool WriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
		{
			bool RetVal = false;

			if(_DebugSessionInitialized)
			{		
				byte AddressHigh = 0;
				byte AddressLo = 0;
				byte NumberOfBytes1 = 0;
				// The monitor row takes a flat 16-bit address that is split into high and low
				// bytes without any range checks. Bits above 16 are dropped.
				AddressHigh = (byte)(Address >> 8);
				AddressLo = (byte)Address;
				NumberOfBytes1 = (byte)NumberOfBytes;
				byte[] BufferWriteMonitor = new byte[4];
				BufferWriteMonitor[0] = AT89LPLinkOpcodes.WRITE_MROW;
				BufferWriteMonitor[1] = AddressHigh;
				BufferWriteMonitor[2] = AddressLo;
				BufferWriteMonitor[3] = NumberOfBytes1;
				byte[] FinalBufferPkt;
				// Header and data are joined into one packet, so they go out in a single port
				// write.
				FinalBufferPkt = new byte[BufferWriteMonitor.GetLength(0) + NumberOfBytes];
				int j;
				for(j = 0 ; j < FinalBufferPkt.GetLength(0) ; j++ )
				{
					if (j < BufferWriteMonitor.GetLength(0)) /* opcode and address */
					{
						FinalBufferPkt[j] = BufferWriteMonitor[j];
					}
					else /* data to write */
					{
						// Copies the data bytes in right after the four-byte header.
						FinalBufferPkt[j] = Buffer[j- BufferWriteMonitor.GetLength(0)];
					}
				}

				RetVal = _WritePortData(FinalBufferPkt, 0, 
					FinalBufferPkt.GetLength(0));

			}	
			return RetVal;
		}

		/// <summary>
		/// Erases and writes the monitor row.
		/// </summary>
		/// <param name="Address">The address where the monitor is to be written.
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to write.
		/// </param>
		///<param name="Buffer">The data to write in the buffer.
		/// </param>
		/// <returns> True if the write succeeds.
		/// </returns>
		public bool EraseAndWriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
		{
			bool RetVal = false;

			if(_DebugSessionInitialized)
			{		
				byte AddressHigh = 0;
				byte AddressLo = 0;
				byte NumberOfBytes1 = 0;
				AddressHigh = (byte)(Address >> 8);
				AddressLo = (byte)Address;
				NumberOfBytes1 = (byte)NumberOfBytes;
				byte[] BufferWriteMonitor = new byte[4];
				BufferWriteMonitor[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_MROW;
				BufferWriteMonitor[1] = AddressHigh;
				BufferWriteMonitor[2] = AddressLo;
				BufferWriteMonitor[3] = NumberOfBytes1;
				byte[] FinalBufferPkt;
				FinalBufferPkt = new byte[BufferWriteMonitor.GetLength(0) + NumberOfBytes];
				int j;
				for(j = 0 ; j < FinalBufferPkt.GetLength(0) ; j++ )
				{
					if (j < BufferWriteMonitor.GetLength(0)) /* opcode and address */
					{
						FinalBufferPkt[j] = BufferWriteMonitor[j];
					}
					else /* data to write */
					{
						FinalBufferPkt[j] = Buffer[j- BufferWriteMonitor.GetLength(0)];
					}
				}
				RetVal = _WritePortData(FinalBufferPkt, 0, 
					FinalBufferPkt.GetLength(0));
			}	
			return RetVal;
		}

		/// <summary>
		/// Reads the monitor row.
		/// </summary>
		/// <param name="Address">The address where the monitor is to be read.
		/// </param>
		/// <param name="NumberOfBytes">The number of bytes of data to read.
		/// </param>
		/// <returns>The data read from memory.
		/// </returns>
		public byte[] ReadMonitorRow(int Address, int NumberOfBytes)
		{
			byte[] RetVal = null;
			if(_DebugSessionInitialized)
			{
				byte AddressHigh = 0;
				byte AddressLo = 0;
				byte NumberOfBytes1 = 0;
				AddressHigh = (byte)(Address >> 8);
				AddressLo = (byte)Address;
				NumberOfBytes1 = (byte)NumberOfBytes;
				byte[] BufferReadMonitor = new byte[4];
				BufferReadMonitor[0] = AT89LPLinkOpcodes.READ_MROW;
				BufferReadMonitor[1] = AddressHigh;
				BufferReadMonitor[2] = AddressLo;
				BufferReadMonitor[3] = NumberOfBytes1;
				_WritePortData(BufferReadMonitor, 0, 
					BufferReadMonitor.GetLength(0));
				RetVal = new byte[NumberOfBytes];
				_ReadInBuffer(RetVal);
			}
			return RetVal;
		}

		/// <summary>
		/// Writes the mapping of SFRs to on chip memory.
		/// </summary>
		/// <returns> True if the write succeeds.
		/// </returns>
		public bool WriteSFRMapTable()
		{
			if(!_DebugSessionInitialized)
			{
				return false;
			}
			// Each of the 16 SFR map bytes is sent as a 0x70 link control byte followed by an
			// index/value pair. Sending stops at the first failed write.
			for(int Index = 0; Index < LP51RD2_SFR_MAP.GetLength(0); Index ++)
			{
				byte SFR_VALUE;
				byte[] BufferWriteDataSend;
				byte[] BufferWriteControlSend = new byte[1];
				BufferWriteControlSend[0] = AT89LPLinkOpcodes.WRITE_SFR_MAP_TABLE;
				if(!_WritePortLinkControl(BufferWriteControlSend,0,1))
				{
					return false;
				}
				SFR_VALUE = (byte)LP51RD2_SFR_MAP.GetValue(Index);
				byte[] BufferWriteData = new byte[2];
				BufferWriteData[0] = (byte)Index;
				BufferWriteData[1] = SFR_VALUE;
				BufferWriteDataSend = BufferWriteData ;
				if(!_WritePortData(BufferWriteDataSend, 0, 
					BufferWriteDataSend.GetLength(0)))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Enables the On Chip debugging for this device.
		/// </summary>
		/// <param name="ClockSource">The clock source.
		/// </param>
		/// <param name="LinkVersion">The link version.
		/// </param>
		/// <returns>True if the OCD function is successfully enabled.
		/// </returns>
		public override bool EnableTargetOCD(int ClockSource, int LinkVersion)
		{
			byte Retval;

			/* change dll to new hw setup */
			byte[] BufferWriteSetUpChangeControl = new byte[1];
			// This byte goes straight through the port talk interface rather than the link control
			// wrapper, because the link is not yet in the new hardware setup.
			BufferWriteSetUpChangeControl[0] = AT89LPLinkOpcodes.LINK_RESET;

			if(!_InterfacePortTalk.Write(BufferWriteSetUpChangeControl, 0, 1))
			{
				return false;
			}

			/* give the target some time to setup itself */
			Thread.Sleep(1000); 
			/* one second */

			/* begin handshake */
			byte[] BufferWriteBeginDloadClients = new byte[1];
			BufferWriteBeginDloadClients[0] = AT89LPLinkOpcodes.LINK_HANDSHAKE;
			if(!_InterfacePortTalk.Write(BufferWriteBeginDloadClients, 0, 1))
			{
				return false;
			}
			
			Retval = _InterfacePortTalk.Read();   
			// The target must echo the 0x55 handshake byte. Any other reply aborts before the
			// session is marked initialized.
			if(Retval != AT89LPLinkOpcodes.LINK_HANDSHAKE)
			{
				return false;
			}

			/* send requested type */
			byte[] BufferWriteClientTypesControl;
			if(LinkVersion == AT89LPLinkOpcodes.LINK_VERSION2)
			{
				BufferWriteClientTypesControl = new byte[1];
				BufferWriteClientTypesControl[0] = AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2;
				if(!_InterfacePortTalk.Write(BufferWriteClientTypesControl,0,1))
				{
					return false;
				}

				Retval = _InterfacePortTalk.Read();    
				// For link version 2, an echo of 0xAA is treated as a failure. Only a 0x55 reply
				// lets the setup continue.
				if(Retval == AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2)
				{
					return false;
				}
				if(Retval != AT89LPLinkOpcodes.LINK_HANDSHAKE)
				{
					return false;
				}
			}

			IxbeTo.IPortTalk BufferWriteClientPaging = _InterfacePortTalk;
			byte[] BufferWriteEndDloadClients =
				new byte[1];
			BufferWriteEndDloadClients[0] = AT89LPLinkOpcodes.LINK_HANDSHAKE_ISP;
			if(!BufferWriteClientPaging.Write(BufferWriteEndDloadClients, 0, 1))
			{
				return false;
			}

			byte[] BufferWriteChangeHWSetUpControl = new byte[1];
			BufferWriteChangeHWSetUpControl[0] = AT89LPLinkOpcodes.SET_BAUD_RATE;
			if(!_WritePortLinkControl(BufferWriteChangeHWSetUpControl,0,1))
			{
				return false;
			}
			// reset the baud value
			ResetBaud();

			byte[] BufferWriteChangeHWSetUpData = new byte[1];
			BufferWriteChangeHWSetUpData[0] = _BaudValue;
			if(!_WritePortData(BufferWriteChangeHWSetUpData,0,1))
			{
				return false;
			}

			// set the reset polarity of the chip
			//Default action is active lo
			SetResetPolarity(LO_RESET_POLARITY);    

			// abstract data to make it more readable
			byte ResetIspValue = 0x00; /* by default reset control
										  is active lo */
			if(_ResetPolarity == LO_RESET_POLARITY)
			{
				ResetIspValue = ISP_TYPE_RESET_ACTIVE_LO;
			}
			else if(_ResetPolarity == HI_RESET_POLARITY)
			{ 
				ResetIspValue = ISP_TYPE_RESET_ACTIVE_HI;
			}
			else
			{
				return false;
			}
			byte[] BufferWriteChangeHwSetupWithResetPolarityControl = 
				new byte[1];
			BufferWriteChangeHwSetupWithResetPolarityControl[0] = AT89LPLinkOpcodes.SET_TARGET_WR_TYPE;
			if(!_WritePortLinkControl(
				BufferWriteChangeHwSetupWithResetPolarityControl,0,1))
			{
				return false;
			}
			byte[] BufferWriteChangeHWSetupWithResetPolarityData = 
				new byte[1];
			BufferWriteChangeHWSetupWithResetPolarityData[0] = ResetIspValue;
			if(!_WritePortData(BufferWriteChangeHWSetupWithResetPolarityData,
				0,1))
			{
				return false;
			}
			Trace.WriteLine(
				"About to write AT89LPLinkOpcodes.TEST_BREAK");
			byte [] BufferWriteTestBreak= new byte[1];
			BufferWriteTestBreak[0] = AT89LPLinkOpcodes.TEST_BREAK;

			if(!_WritePortData(BufferWriteTestBreak,0, 1))
			{
				return false;
			}
			Trace.WriteLine(
				"About to to read after write AT89LPLinkOpcodes.TEST_BREAK");
			Retval = _InterfacePortTalk.Read();
			// The test break must answer 0xF0 before the session is marked initialized.
			if(Retval != AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE)
			{
				return false;
			}

			// This flag has to be set before ResetTargetAndResume and the fuse calls below. Every
			// page, fuse and signature method in this class does nothing while it is false.
			_DebugSessionInitialized = true;
			
			Trace.WriteLine("About to call ResetTargetAndResume()");
			if(!ResetTargetAndResume())
			{
				return false;
			}
			Trace.WriteLine("About to read after ResetTargetAndResume()");
			Retval = _InterfacePortTalk.Read();
			if(Retval != 0x00)
			{
				return false;
			}
			Trace.WriteLine("About to check _GetBytesInBuffer() after " +
				"ResetTargetAndResume()");
			// Any leftover bytes on the port would be misread as replies to the programming
			// commands that follow, so the setup stops here.
			if(_GetBytesInBuffer() != 0)
			{
				return false;
			}
			Trace.WriteLine("Calling EnterProgramming");
			if(!EnterProgramming())
			{
				return false;
			}
			Trace.WriteLine("Calling read ProgrammingEnable()");
			if(!ProgrammingEnable())
			{
				return false;
			}
			// Chip erase runs before the fuses are read back and rewritten. The fuse buffers below
			// are taken from the device after the erase.
			if(!ChipErase())
			{
				return false;
			}
			byte[] FirstHalfFuseBuffer;
			byte[] SecondHalfFuseBuffer;
			// The 128-byte fuse row is handled as two 64-byte halves. Only the first half is
			// changed.
			FirstHalfFuseBuffer = ReadUserFuses(0,64);
			SecondHalfFuseBuffer = ReadUserFuses(64,64);

			// modify the clock source based on the ClockSource argument
			FirstHalfFuseBuffer[4] = 0xFF;
			FirstHalfFuseBuffer[9] = (byte)0x00;
			if(ClockSource == 0x00)
			{
				FirstHalfFuseBuffer[0] = 0x00;
				FirstHalfFuseBuffer[1] = 0x00;
			}
			else if(ClockSource == 0x01)
			{
				FirstHalfFuseBuffer[0]  = 0xFF;
				FirstHalfFuseBuffer[1] = 0x00;
			}
			else if (ClockSource == 0x02)
			{
				FirstHalfFuseBuffer[0] = 0x00;
				FirstHalfFuseBuffer[1] = 0xFF;
			}
			else if(ClockSource == 0x03)
			{
				FirstHalfFuseBuffer[0] = 0xFF;
				FirstHalfFuseBuffer[1] = 0xFF;
			}

			Trace.WriteLine("---> Printing first half page of fuse buffer");
			for (int FuseIndex = 0; FuseIndex < 64; FuseIndex ++)
			{
				Trace.WriteLine("Writing back at: 0x" + FirstHalfFuseBuffer[FuseIndex].ToString("X2"));
			}
			Trace.WriteLine("---> Done printing first half page of fuse buffer");

			Trace.WriteLine("Calling EraseAndWriteUserFuses");
			// The first half uses erase-and-write. The second half then uses a plain write, so the
			// erase does not wipe what was just written.
			if(!EraseAndWriteUserFuses(0,64,FirstHalfFuseBuffer))
			{
				return false;
			}

			Trace.WriteLine("Calling ReadFirmwareStatus");
			ReadFirmwareStatus();

			Trace.WriteLine("Calling WriteUserFuses");
			if(!WriteUserFuses(64,64,SecondHalfFuseBuffer))
			{
				return false;
			}

			Trace.WriteLine("Calling ReadFirmwareStatus");
			ReadFirmwareStatus();
			Trace.WriteLine("Calling ReadUserFuses so that I can verify what I just wrote");
			byte[] TestByteBuffer;
			byte[] AnotherTestByteBuffer;
			TestByteBuffer = ReadUserFuses(0,64);
			AnotherTestByteBuffer = ReadUserFuses(64,64);

			// Mismatches in these loops are only traced. The result depends only on the byte 9 and
			// clock checks further down.
			for(int TestBufferIndex = 0; TestBufferIndex < 64; TestBufferIndex ++)
			{
				if(FirstHalfFuseBuffer[TestBufferIndex] != TestByteBuffer[TestBufferIndex])
				{
					Trace.WriteLine("Error in verify fuse write @ index: " 
						+ TestBufferIndex.ToString() 
						+ " . I wrote: 0x" + FirstHalfFuseBuffer[TestBufferIndex].ToString("X2")
						+ " I read: 0x" + TestByteBuffer[TestBufferIndex].ToString("X2")
						+ ".");
				}
			}
			for(int TestBufferIndex = 0; TestBufferIndex < 64; TestBufferIndex ++)
			{
				if(SecondHalfFuseBuffer[TestBufferIndex] != AnotherTestByteBuffer[TestBufferIndex])
				{
					Trace.WriteLine("Error in verify fuse write @ index: " 
						+ (TestBufferIndex + 64).ToString() 
						+ " . I wrote: 0x" + SecondHalfFuseBuffer[TestBufferIndex].ToString("X2")
						+ " I read: 0x" + AnotherTestByteBuffer[TestBufferIndex].ToString("X2")
						+ ".");
				}
			}
			Trace.WriteLine("Done testing the fuses that I wrote");

			Trace.WriteLine("Calling ExitProgrammingAndResume");
			ExitProgrammingAndResume();
			int StatusCounter = 0;
			StatusCounter = _WaitOnByteInBuffer();
			// After the exit command, exactly one status byte must be waiting, and its value must
			// be 0x00.
			if (StatusCounter != 1)
			{
				return false;
			}
			Retval = _GetStatusByteInBuffer();
			if(Retval != 0x00)
			{
				return false;
			}
			uint BytesInBufferFinal = 0;
			BytesInBufferFinal = _InterfacePortTalk.GetBytesInBuffer();
			if (BytesInBufferFinal != 0 )
			{ 
				return false;
			}

			// compare the fuses read back with the fuses desired
			if(TestByteBuffer[9] != 0x00) 
			{		
				return false;
			}

			// now look at bits in ckmod.
			if(ClockSource == 0x00)
			{
				// This check fails when either byte differs from the requested values.
				if(TestByteBuffer[0] != 0x00 || TestByteBuffer[1] != 0x00)
				{
					return false;
				}
			}	
			else if(ClockSource == 0x01)
			{
				if(TestByteBuffer[0] != 0xFF || TestByteBuffer[1] != 0x00)
				{
					return false;
				}
			}	
			else if(ClockSource == 0x02)
			{
				if(TestByteBuffer[0] != 0x00 || TestByteBuffer[1] != 0xFF)
				{
					return false;
				}
			}	
			else if(ClockSource == 0x03)
			{
				if(TestByteBuffer[0] != 0xFF || TestByteBuffer[1] != 0xFF)
				{
					return false;
				}
			}

			Trace.WriteLine("Successfully returning from EnableTargetOcd(). " 
				+ "There are: "
				+ BytesInBufferFinal.ToString() 
				+ " on the serial port.");
			return true;
		}

		/// <summary>
		/// Resets the link between ISP programmer and the device.
		/// </summary>
		/// <param name="ClientType">The client type.
		/// </param>
		/// <param name="LinkVersion">The link verion.
		/// </param>
		/// <returns>The result of the link reset.
		/// </returns>
		public byte ResetLink(byte ClientType, int LinkVersion)
		{
			byte ISPType = 0;
			// Client type 0x01 sends ISP type 0x01 whatever the polarity. Any other client type
			// picks the type from the current reset polarity, where 0 means active low and
			// everything else means active high.
			if(ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
			{
				ISPType = 0x01;
			}
			else if(_ResetPolarity == 0)
			{
				ISPType = ISP_TYPE_RESET_ACTIVE_LO;
			}
			else
			{
				ISPType = ISP_TYPE_RESET_ACTIVE_HI;
			}
			return ResetLinkCore(ClientType, LinkVersion, ISPType);
		}

		/// <summary>
		/// Gets the address page to target uses to chunck writes and reads.
		/// </summary>
		/// <param name="Page">The page number.
		/// </param>
		/// <param name="PageSize">The page size.
		/// </param>
		/// <returns>One byte of the page's address.
		/// </returns>
		private static byte _GetAddressHigh(int Page, int PageSize)
		{
			byte RetVal = 0;
			uint WrkByte = 0;
			if(PageSize == PAGE_SIZE_CODE)
			{
				// A code page is 128 bytes, so the page's start address is Page << 7. For Page 3:
				// 3 << 7 = 0x180, which gives a high byte of 0x01. The top of the range, page 511,
				// gives 0xFF80, which still fits in 16 bits.
				WrkByte = (uint)(Page << 7);
			}
			else if(PageSize == PAGE_SIZE_DATA)
			{
				// PAGE_SIZE_DATA is 0 on this device. A PageSize of 0 therefore takes this branch
				// and uses a 32-byte stride; any other size leaves the work value at 0.
				WrkByte = (uint)(Page << 5);
			}
			uint WrkByte2 = WrkByte &0xFF00;
			RetVal = (byte)(WrkByte2>>8);
			return RetVal;
		}

		/// <summary>
		/// Gets the address Lo page to target uses to chunck writes and reads.
		/// </summary>
		/// <param name="Page">The page number.
		/// </param>
		/// <param name="PageIndex">The page index.
		/// </param>
		/// <param name="PageSize">The page size.
		/// </param>
		/// <returns>One byte of the page's low address.
		/// </returns>
		private static byte _GetAddressLo(int Page, int PageIndex, int PageSize)
		{
			byte RetVal = 0;
			uint WrkByte = 0;
			if(PageSize == PAGE_SIZE_CODE)
			{
				WrkByte = (uint)(Page << 7);
			}
			else if(PageSize == PAGE_SIZE_DATA)
			{
				WrkByte = (uint)(Page << 5);
			}
			uint WrkByte2 = WrkByte &0x00FF;
			// Merges the page base with the in-page index by bitwise OR, not addition. This works
			// only while PageIndex stays below the page size, so its bits don't overlap the page
			// base bits. For Page 3 and PageIndex 5: (3 << 7) & 0xFF = 0x80, and 0x80 | 5 = 0x85.
			RetVal = (byte)(WrkByte2|(byte)PageIndex);
			return RetVal;
		}

		/// <summary>
		/// Gets the number of SFR registers for the device.
		/// </summary>
		/// <returns>The number of SFR registers.
		/// </returns>
		private int _GetNumberOfSFRRegisters()
		{
			int RetVal = 0;
			// Counts the set bits across the 16 map bytes, one bit per SFR address from 0x80 to
			// 0xFF.
			for(int Index= 0; Index < 0x10; Index++)
			{
				uint WrkByte = LP51RD2_SFR_MAP[Index];
				for(int Bit= 0; Bit< 0x08; Bit ++)
				{
					uint WrkByte1 = WrkByte >> Bit;
					if((WrkByte1&0x01) == 0x01)
					{			       
						RetVal ++;
					}
				}
			}
			return RetVal;
		}

		/// <summary>
		/// Gets the target ISP type.
		/// </summary>
		/// <returns>The target ISP type.
		/// </returns>
		private byte _GetTargetISPType()
		{
			byte RetVal = 0;
			// Polarity 0 maps to active low. Any other value maps to active high.
			if(_ResetPolarity == 0x00)
			{
				RetVal = ISP_TYPE_RESET_ACTIVE_LO;
			}
			else
			{
				RetVal = ISP_TYPE_RESET_ACTIVE_HI;
			}
			return RetVal;
		}

		/// <summary>
		/// Calculates the baud.
		/// </summary>
		/// <param name="TargetFrequency">The current target frequency.
		/// </param>
		/// <param name="TargetDivisor">The target divisor.
		/// </param>
		/// <returns>The baud value.
		/// </returns>
		private int _CalculateBaud(double TargetFrequency, uint TargetDivisor)
		{
			int RetVal = 0;    
			// The baud byte is 256 minus ceil(44.236 * divisor / frequency), so it counts up
			// toward overflow. At the default 8.0 with divisor 1: ceil(5.5295) = 6, and 256 - 6 =
			// 250.
			RetVal = 256 - (int)System.Math.Ceiling(
				(double)44.236*TargetDivisor/TargetFrequency);
			return RetVal;
		}

		[ComRegisterFunction]
		[ComVisible(true)]
		public static void RegisterFunction(Type t)
		{
			//If you're here because the library compiled successfully but 
			//the COM service is not

			//hooking this class in:
			//Make sure that this dll has a strong name signed into it!
			Console.WriteLine("Invoked by the system since Registration is " 
				+ "occuring ...");
			
			//Also make sure that the class which implements the interace 
			//has the correct CATID mapping:
			Guid clsIDGuid = t.GUID;
			Console.WriteLine(clsIDGuid.ToString());
			string subKeyName = "\\CLSID\\{" + t.GUID.ToString() 
				+ "}\\Implemented Categories";
			// Opens the class's Implemented Categories key and adds the category subkey. If the
			// key is missing, nothing is registered.
			RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(
				subKeyName, true);

			if(regKey != null) 
			{
				//Programmer and emulator interface categoryID.

				regKey.CreateSubKey(
					"{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
			}
		}

		[ComUnregisterFunction]
		[ComVisible(true)]
		public static void UnRegisterFunction(Type t)
		{
			Console.WriteLine("Invoked by the system since " 
				+ "Unregistration is occuring ...");

			string subKeyName = "\\CLSID\\{" + t.GUID.ToString() 
				+ "}\\Implemented Categories";

			RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(
				subKeyName, true);
            
			// Removes the category subkey only if the key exists. DeleteSubKey throws if the
			// subkey itself is absent.
			if(regKey != null) 
			{
				regKey.DeleteSubKey(
					"{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
			}
		}
	}
}
