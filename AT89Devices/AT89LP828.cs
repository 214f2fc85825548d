using IxbeTo;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace AT89Devices
{
/// <summary>
/// Summary description for AT89LP828.
/// </summary>
public class AT89LP828 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
{
	public const string Vendor = "Teltarex";
	public const string DeviceType= "AT89LP";
	public const string DeviceName= "AT89LP828";
	public const string DeviceDescription = "This is a short description of AT89L828";
	public const string FlashCODELabel = "(8k x 8 FLASH/Code)";
	public const string FlashDATALabel = "(1k x 8 FLASH/Data)";
	public const uint CODE_FLASHBASE = 0;
	public const uint CODE_FLASHLEN = 8 * 1024;
	public const uint DATA_FLASHBASE = 0x200;
	public const uint DATA_FLASHLEN = 1 * 1024;
	public const uint EDATABASE= 0;
	public const uint EDATALEN = 512;
	public const uint XDATABASE= 0;
	public const uint XDATALEN= 0;
	public const uint TELTAREX_SIGNATURE_BASE= 0x00;
	public const uint USER_SIGNATURE_BASE= 0x80;
	public const int  PAGE_SIZE_CODE = 64;
	public const int  NUMBER_OF_CODE_PAGES = 128;
	public const int  PAGE_SIZE_DATA = 64;
	public const int  NUMBER_OF_DATA_PAGES = 16;
	public const int  NUMBER_OF_TELTAREX_SIGNATURE_PAGES = 1;
	public const int  NUMBER_OF_USER_SIGNATURE_PAGES = 2;

	public const byte  BLANKVAL = 0xFF;
	public const double  DEFAULT_TARGET_FREQUENCY = 8.0; //Khz
	public const bool CODE = true;
	public const bool DATA = true;
	public const bool EDATA = true;
	public const bool IMPLEMENTS_OCD = true;

	private const byte OCD_WR_TYPE = 0;
	private int _ResetPolarity;
	private const int DEFAULT_RESET_POLARITY = LO_RESET_POLARITY;
	private const int LO_RESET_POLARITY = 0;
	private const int HI_RESET_POLARITY = 1;
	private const bool IMPLEMENTS_LO_RESET_POLARITY = true;
	private const bool IMPLEMENTS_HI_RESET_POLARITY = false;
	private double _TargetFrequency;
	private uint _TargetClockDivisor;
	private const byte ISP_TYPE_RESET_ACTIVE_LO = 0;
	private const byte ISP_TYPE_RESET_ACTIVE_HI = 0;
	private string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";
	private string _DeviceBuild = "LP828. Blue.";

 	private byte[] LP828_SFR_MAP = new byte[]{ 
		(byte)0xFE, (byte)0xBF, (byte)0xFF, (byte)0xBF, 
		(byte)0xC5, (byte)0x83, (byte)0xF1, (byte)0xC3, 
		(byte)0xFD, (byte)0x3F, (byte)0x3F, 0, 
		1, 7, 1, 0 
	};

	private readonly byte[] LP828TeltarexSignature = new byte[] {
		0x1E,0x42,0xFF
	};

	public AT89LP828()
	{
		_ResetPolarity = DEFAULT_RESET_POLARITY;
		_TargetFrequency = DEFAULT_TARGET_FREQUENCY;
		_TargetClockDivisor = 1;
		_BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, 1);

	}

	public string GetDeviceClientBuild()
	{
		return(_DeviceClientBuild);
	}

	public string GetDeviceBuild()
	{
		return(_DeviceBuild);
	}

	public string GetDeviceVendor()
	{
		return(Vendor);
	}

	public string GetDeviceType()
	{
		return(DeviceType);
	}

	public string GetDeviceName()
	{
		return(DeviceName);
	}

	public byte[] GetDeviceSignature()
	{
		return(LP828TeltarexSignature);
	}

	public string GetDeviceDescription()
	{
		return(DeviceDescription);
	}
	public string GetDeviceFlashLabel()
	{
		return(FlashCODELabel);
	}

	public string GetDeviceEERomLabel()
	{
		return(FlashDATALabel);
	}

	public uint GetFlashBase()
	{
		return(CODE_FLASHBASE);
	}

	public uint GetFlashLength()
	{
		return(CODE_FLASHLEN);
	}


	public uint GetEERomhBase()
	{
		return(DATA_FLASHBASE);
	}

	public uint GetEERomLength()
	{
		return(DATA_FLASHLEN);
	}

	public uint GetEDataBase()
	{
		return(EDATABASE);
	}

	public uint GetEDataLength()
	{
		return(EDATALEN);
	}

	public uint GetXDataBase()
	{
		return(XDATABASE);
	}

	public uint GetXDataLength()
	{
		return(XDATALEN);
	}

	public int GetPageSizeCode()
	{
		return(PAGE_SIZE_CODE);
	}

	public int GetPageSizeData()
	{
		return(PAGE_SIZE_DATA);
	}


	public int GetNumberOfCodePages()
	{
		return(NUMBER_OF_CODE_PAGES);
	}

	public int GetNumberOfDataPages()
	{
		return(NUMBER_OF_DATA_PAGES);
	}
	public int GetNumberOfAtmelSignaturePages()
	{
		return(NUMBER_OF_TELTAREX_SIGNATURE_PAGES);
	}

	public int GetNumberOfUserSignaturePages()
	{
		return(NUMBER_OF_USER_SIGNATURE_PAGES);
	}

	public uint GetAtmelSignatureBase()
	{
		return(TELTAREX_SIGNATURE_BASE);
	}

	public uint GetUserSignatureBase()
	{
		return(USER_SIGNATURE_BASE);
	}

	public byte GetBlankValue()
	{
		return(BLANKVAL);
	}

	public bool GetHasDataMemory()
	{
		return(DATA);
	}
	public bool GetHasCodeMemory()
	{
		return(CODE);
	}

	public bool GetHasEDataMemory()
	{
		return(EDATA);
	}

	public bool GetHasOCD()
	{
		return(IMPLEMENTS_OCD);
	}

	public int GetNumberOfSFRRegisters()
	{
		return(_GetNumberOfSFRRegisters());
	}

	public byte[] GetSFRMap()
	{
		return(LP828_SFR_MAP);
	}

	public bool SetSFRMap(byte[] SFRMap)
	{
		bool results = false;
		
		if (SFRMap.GetLength(0) == LP828_SFR_MAP.GetLength(0))
		{
			for (int i = 0; i < LP828_SFR_MAP.GetLength(0); i++)
			{
				LP828_SFR_MAP.SetValue(SFRMap.GetValue(i), i);
			}
			results = true;
		}

		return (results);
	}

	public bool ImplementsSFRRegister(byte SFRRegister)
	{
		return(true);
	}


	public int GetDefaultResetPolarity()
	{
		return(DEFAULT_RESET_POLARITY);
	}

	public bool ImplementsHiResetPolarity()
	{
		return(IMPLEMENTS_HI_RESET_POLARITY);
	}

	public bool ImplementsLoResetPolarity()
	{
		return(IMPLEMENTS_LO_RESET_POLARITY);
	}

	public void SetResetPolarity(int ResetPolarity)
	{
		_ResetPolarity = ResetPolarity;
	}

	public int GetResetPolarity()
	{
		return(_ResetPolarity);
	}

	public double GetTargetFrequency()
	{
		return(_TargetFrequency);	// In Khz
	}

	public uint GetTargetMaxDivisor()
	{
		return(_TargetClockDivisor);
	}

	public byte GetBaud()
	{
		return(_BaudValue);
	}

	public void ResetBaud()
	{
		_TargetFrequency = DEFAULT_TARGET_FREQUENCY;
		_TargetClockDivisor = 1;
		_BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, 1);
	}

	/**********************************************************
	 *Assumption: This code assumes an assigned _InterfacePortTalk port
	 */
	public bool CreateBaud(double Frequency, uint Divisor)
	{
		bool results = false;
		int newBaud;

		if (Frequency == 0 || Divisor == 0)
		{
			return(false);
		}
		
		newBaud= _CalculateBaud(Frequency, Divisor);

		if ( (newBaud >= 0) && (newBaud <=0xFF) )
		{
			_BaudValue = (byte)newBaud;

			_TargetFrequency = Frequency;
			_TargetClockDivisor = Divisor;
			results = true;
		}
		else
		{
			results = false;
		}

		return(results);
	}


	/*************************************************************************
	 *Format for CreatePageCode is CH CL #bytes data
	 *The number of bytes must match the size of data.
	 *
	 */

	public bool WriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
	{
		bool results = false;
		byte addressHi;
		byte addressLo;
		byte numberOfBytes;

		if (_DebugSessionInitialized)
		{
			//Valid Check:
			if (Page >= NUMBER_OF_CODE_PAGES)
			{
				return(false);
			}

			if (PageIndex >= PAGE_SIZE_CODE)
			{
				return(false);
			}

			if (NumberOfBytes > PAGE_SIZE_CODE)
			{
				return(false);
			}

			addressHi = _GetAddressHigh(Page);
			addressLo = _GetAddressLo(Page, PageIndex);
			numberOfBytes = (byte) NumberOfBytes;

			byte[] WriteBuffer;
			WriteBuffer = new byte[4 + NumberOfBytes];
			WriteBuffer[0] = AT89LPLinkOpcodes.WRITE_CODE_PAGE;
			WriteBuffer[1] = addressHi;
			WriteBuffer[2] = addressLo;
			WriteBuffer[3] = numberOfBytes;
			for (int i = 0; i < NumberOfBytes; i++)
			{
				WriteBuffer[(i)+4] = Buffer[i];
			}

			results = _WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));
		}

		return(results);
	}


	public bool EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
	{
		bool results = false;
		byte addressHi;
		byte addressLo;
		byte numberOfBytes;

		if (_DebugSessionInitialized)
		{
			//Valid Check:
			if (Page >= NUMBER_OF_CODE_PAGES)
			{
				return(false);
			}

			if (PageIndex >= PAGE_SIZE_CODE)
			{
				return(false);
			}

			if (NumberOfBytes > PAGE_SIZE_CODE)
			{
				return(false);
			}

			addressHi = _GetAddressHigh(Page);
			addressLo = _GetAddressLo(Page, PageIndex);
			numberOfBytes = (byte) NumberOfBytes;

			byte[] WriteBuffer;
			WriteBuffer = new byte[4 + NumberOfBytes];
			WriteBuffer[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE;
			WriteBuffer[1] = addressHi;
			WriteBuffer[2] = addressLo;
			WriteBuffer[3] = numberOfBytes;

			for (int i = 0; i < NumberOfBytes; i++)
			{
				WriteBuffer[(i)+4] = Buffer[i];
			}

			results = _WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));
			
		}

		return(results);
	}

	public byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
	{
		byte[] results = null;
		byte addressHi;
		byte addressLo;
		byte numberOfBytes;

		if (_DebugSessionInitialized)
		{
			//Valid Check:
			if (Page >= NUMBER_OF_CODE_PAGES)
			{
				return(null);
			}

			if (PageIndex >= PAGE_SIZE_CODE)
			{
				return(null);
			}

			if (NumberOfBytes > PAGE_SIZE_CODE)
			{
				return(null);
			}

			addressHi = _GetAddressHigh(Page);
			addressLo = _GetAddressLo(Page, PageIndex);
			numberOfBytes = (byte) NumberOfBytes;

			byte[] WriteBuffer = new byte[] { 
				AT89LPLinkOpcodes.READ_CODE_PAGE,
				addressHi,
				addressLo,
				numberOfBytes };
			_WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));

			results = new byte[NumberOfBytes];
			_ReadInBuffer(results);

		}
		return(results);
	}

	public bool WriteCodeByte(int Address, 
		int NumberOfBytes, 
		byte[] Buffer)
	{
		return(false);
	}

	public byte[] ReadCodeByte(int Address, int NumberOfBytes)
	{
		return(null);
	}

	public bool WriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
	{
		bool results = false;
		byte addressHi;
		byte addressLo;
		byte numberOfBytes;
	    
		if (_DebugSessionInitialized)
		{

			//Valid Check:
			if (Page >= NUMBER_OF_DATA_PAGES)
			{
				return(false);
			}

			if (PageIndex >= PAGE_SIZE_DATA)
			{
				return(false);
			}

			if (NumberOfBytes > PAGE_SIZE_DATA)
			{
				return(false);
			}

			addressHi = _GetAddressHigh(Page);
			addressLo = _GetAddressLo(Page, PageIndex);
			numberOfBytes = (byte) NumberOfBytes;


			byte[] WriteBuffer;
			WriteBuffer = new byte[4+NumberOfBytes];
			WriteBuffer[0] = AT89LPLinkOpcodes.WRITE_DATA_PAGE;
			WriteBuffer[1] = addressHi;
			WriteBuffer[2] = addressLo;
			WriteBuffer[3] = numberOfBytes;
			for (int i = 0; i < NumberOfBytes; i++)
			{
				WriteBuffer[(i)+4] = Buffer[i];
			}

			results = _WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));
			
		}

		return(results);
	}

	public bool EraseAndWriteDataPage(int Page, 
		int PageIndex, 
		int NumberOfBytes, 
		byte[] Buffer)
	{
		bool results = false;
		byte addressHi;
		byte addressLo;
		byte numberOfBytes;

		if (_DebugSessionInitialized)
		{

			//Valid Check:
			if (Page >= NUMBER_OF_DATA_PAGES)
			{
				return(false);
			}

			if (PageIndex >= PAGE_SIZE_DATA)
			{
				return(false);
			}

			if (NumberOfBytes > PAGE_SIZE_DATA)
			{
				return(false);
			}

			addressHi = _GetAddressHigh(Page);
			addressLo = _GetAddressLo(Page, PageIndex);
			numberOfBytes = (byte) NumberOfBytes;

			byte[] WriteBuffer;
			WriteBuffer = new byte[4 + NumberOfBytes];
			WriteBuffer[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_DATA_PAGE;
			WriteBuffer[1] = addressHi;
			WriteBuffer[2] = addressLo;
			WriteBuffer[3] = numberOfBytes;

			for (int i = 0; i < NumberOfBytes; i++)
			{
				WriteBuffer[(i)+4] = Buffer[i];
			}

			results = _WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));
			
		}

		return(results);
	}

	public byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
	{
		byte[] results = null;
		byte addressHi;
		byte addressLo;
		byte numberOfBytes;

		if (_DebugSessionInitialized)
		{
			//Valid Check:
			if (Page >= NUMBER_OF_DATA_PAGES)
			{
				return(null);
			}

			if (PageIndex >= PAGE_SIZE_DATA)
			{
				return(null);
			}

			if (NumberOfBytes > PAGE_SIZE_DATA)
			{
				return(null);
			}
			addressHi = _GetAddressHigh(Page);
			addressLo = _GetAddressLo(Page, PageIndex);
			numberOfBytes = (byte) NumberOfBytes;

			byte[] WriteBuffer = new byte[] { 
				AT89LPLinkOpcodes.READ_DATA_PAGE,
				addressHi,
				addressLo,
				numberOfBytes };
			_WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));

			results = new byte[NumberOfBytes];
			_ReadInBuffer(results);

		}
		return(results);
	}

	public bool WriteDataByte(int Address, 
		int NumberOfBytes, 
		byte[] Buffer)
	{
		return(false);
	}

	public byte[] ReadDataByte(int Address, int NumberOfBytes)
	{
		return(null);
	}

	public bool WriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
	{
		bool results = false;
		byte numberOfBytes;
		byte addressHi;
		byte addressLo;

		if (_DebugSessionInitialized)
		{
			if (PageIndex >= PAGE_SIZE_DATA)
			{
				return(false);
			}

			if (NumberOfBytes > PAGE_SIZE_DATA)
			{
				return(false);
			}

			addressHi = 0;
			addressLo = _GetAddressLo(0, PageIndex);
			numberOfBytes = (byte) NumberOfBytes;

			byte[] WriteBuffer = new byte[] { 
				AT89LPLinkOpcodes.WRITE_USER_FUSES,
				addressHi,
				addressLo,
				numberOfBytes };

			_WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));
			results = _WritePortData(Buffer, 0, NumberOfBytes);

		}

		return(results);
	}

	public bool EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
	{
		bool results = false;
		byte numberOfBytes;
		byte addressHi;
		byte addressLo;

		if (_DebugSessionInitialized)
		{
			if (PageIndex >= PAGE_SIZE_DATA)
			{
				return(false);
			}

			if (NumberOfBytes > PAGE_SIZE_DATA)
			{
				return(false);
			}

			addressHi = 0;
			addressLo = _GetAddressLo(0, PageIndex);
			numberOfBytes = (byte) NumberOfBytes;

			byte[] WriteBuffer = new byte[] { 
				AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES,
				addressHi,
				addressLo,
				numberOfBytes };

			_WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));
			results = _WritePortData(Buffer, 0, NumberOfBytes);

		}

		return(results);
	}

	public byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
	{
		byte[] results = null;
		byte numberOfBytes;
		byte addressHi;
		byte addressLo;


		if (_DebugSessionInitialized)
		{
			if (PageIndex >= PAGE_SIZE_DATA)
			{
				return(null);
			}

			if (NumberOfBytes > PAGE_SIZE_DATA)
			{
				return(null);
			}
			addressHi = 0;
			addressLo = _GetAddressLo(0, PageIndex);
			numberOfBytes = (byte) NumberOfBytes;

			byte[] WriteBuffer = new byte[] { 
				AT89LPLinkOpcodes.READ_USER_FUSES,
				addressHi,
				addressLo,
				numberOfBytes };
			_WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));

			results = new byte[NumberOfBytes];
			_ReadInBuffer(results);

		}
		return(results);
	}
	public bool WriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
	{
		return(false);
	}

	public bool EraseAndWriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
	{
		return(false);
	}

	public byte[] ReadHiddenFuses(int PageIndex, int NumberOfBytes)
	{
		return(null);
	}

	public bool WriteLockBits(int PageIndex, int NumberOfBytes, byte[] Buffer)
	{
		bool results = false;
		byte numberOfBytes;
		byte addressHi;
		byte addressLo;

		if (_DebugSessionInitialized)
		{
			if (PageIndex >= PAGE_SIZE_DATA)
			{
				return(false);
			}

			if (NumberOfBytes > PAGE_SIZE_DATA)
			{
				return(false);
			}

			addressHi = 0;
			addressLo = _GetAddressLo(0, PageIndex);
			numberOfBytes = (byte) NumberOfBytes;

			byte[] WriteBuffer = new byte[] { 
				AT89LPLinkOpcodes.WRITE_LOCK_BITS,
				addressHi,
				addressLo,
				numberOfBytes };

			_WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));
			results = _WritePortData(Buffer, 0, NumberOfBytes);

		}

		return(results);
	}

	public byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
	{
		byte[] results = null;
		byte numberOfBytes;
		byte addressHi;
		byte addressLo;


		if (_DebugSessionInitialized)
		{
			if (PageIndex >= PAGE_SIZE_DATA)
			{
				return(null);
			}

			if (NumberOfBytes > PAGE_SIZE_DATA)
			{
				return(null);
			}
			addressHi = 0;
			addressLo = _GetAddressLo(0, PageIndex);
			numberOfBytes = (byte) NumberOfBytes;

			byte[] WriteBuffer = new byte[] { 
						AT89LPLinkOpcodes.READ_LOCK_BITS,
						addressHi,
						addressLo,
						numberOfBytes };
			_WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));

			results = new byte[NumberOfBytes];
			_ReadInBuffer(results);

		}
		return(results);
	}

	public bool WriteLockBitsByte(byte Value)
	{
		return(false);
	}
	
	public byte ReadLockBitsByte()
	{
		byte results = 0xCC;

		return(results);
	}


	public bool WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
	{
		bool results = false;
		byte numberOfBytes;
		byte addressHi;
		byte addressLo;

		if (_DebugSessionInitialized)
		{
			if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
			{
				return(false);
			}

			if (PageIndex >= PAGE_SIZE_DATA)
			{
				return(false);
			}

			if (NumberOfBytes > PAGE_SIZE_DATA)
			{
				return(false);
			}

			addressHi = 0;
			addressLo = _GetAddressLo(Page, PageIndex);
			numberOfBytes = (byte) NumberOfBytes;

			byte[] WriteBuffer = new byte[] { 
				AT89LPLinkOpcodes.WRITE_USER_SIGNATURE,
				addressHi,
				addressLo,
				numberOfBytes };

			_WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));
			results = _WritePortData(Buffer, 0, NumberOfBytes);

		}

		return(results);
	}

	public bool EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
	{
		bool results = false;
		byte numberOfBytes;
		byte addressHi;
		byte addressLo;

		if (_DebugSessionInitialized)
		{
			if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
			{
				return(false);
			}

			if (PageIndex >= PAGE_SIZE_DATA)
			{
				return(false);
			}

			if (NumberOfBytes > PAGE_SIZE_DATA)
			{
				return(false);
			}

			addressHi = 0;
			addressLo = _GetAddressLo(Page, PageIndex);
			numberOfBytes = (byte) NumberOfBytes;

			byte[] WriteBuffer = new byte[] { 
				AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE,
				addressHi,
				addressLo,
				numberOfBytes };

			_WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));
			results = _WritePortData(Buffer, 0, NumberOfBytes);

		}

		return(results);
	}

	public byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
	{
		byte[] results = null;
		byte numberOfBytes;
		byte addressHi;
		byte addressLo;


		if (_DebugSessionInitialized)
		{
			if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
			{
				return(null);
			}

			if (PageIndex >= PAGE_SIZE_DATA)
			{
				return(null);
			}

			if (NumberOfBytes > PAGE_SIZE_DATA)
			{
				return(null);
			}
			addressHi = 0;
			addressLo = _GetAddressLo(Page, PageIndex);
			numberOfBytes = (byte) NumberOfBytes;

			byte[] WriteBuffer = new byte[] { 
						AT89LPLinkOpcodes.READ_USER_SIGNATURE,
						addressHi,
						addressLo,
						numberOfBytes };
			_WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));

			results = new byte[NumberOfBytes];
			_ReadInBuffer(results);

		}
		return(results);
	}
	public bool WriteUserSignatureByte(int Address, 
		int NumberOfBytes, 
		byte[] Buffer)
	{
		return(false);
	}

	public byte[] ReadUserSignatureByte(int Address, int NumberOfBytes)
	{
		return(null);
	}
	
	public bool WriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
	{
		return(false);
	}

	public bool EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
	{
		return(false);
	}


	public byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
	{
		byte[] results = null;
		byte numberOfBytes;
		byte addressHi;
		byte addressLo;


		if (_DebugSessionInitialized)
		{
			if (Page >= NUMBER_OF_TELTAREX_SIGNATURE_PAGES)
			{
				return(null);
			}

			if (PageIndex >= PAGE_SIZE_DATA)
			{
				return(null);
			}

			if (NumberOfBytes > PAGE_SIZE_DATA)
			{
				return(null);
			}
			addressHi = 0;
			addressLo = _GetAddressLo(0, PageIndex);
			numberOfBytes = (byte) NumberOfBytes;
			byte[] WriteBuffer = new byte[] { 
						AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE,
						addressHi,
						addressLo,
						numberOfBytes };
			_WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));

			results = new byte[NumberOfBytes];
			_ReadInBuffer(results);

		}
		return(results);


	}

	public byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
	{
		return(null);
	}
	
	public bool WriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
	{
		bool results = false;
		byte addressHi;
		byte addressLo;
		byte numberOfBytes;

		if (_DebugSessionInitialized)
		{
			addressHi = (byte) (Address >> 8);
			addressLo = (byte) Address;
			numberOfBytes = (byte) NumberOfBytes;

			byte[] WriteHeaderBuffer = new byte[] { 
						AT89LPLinkOpcodes.WRITE_MROW,
						addressHi,
						addressLo,
						numberOfBytes };

			byte[] WriteBuffer = new byte[WriteHeaderBuffer.GetLength(0) + NumberOfBytes];
			for (int i = 0; i < WriteBuffer.GetLength(0); i++)
			{
				if (i < WriteHeaderBuffer.GetLength(0))
				{
					WriteBuffer[i] = WriteHeaderBuffer[i];
				}
				else
				{
					WriteBuffer[i] = Buffer[i-WriteHeaderBuffer.GetLength(0)];
				}
			}

			results = _WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));

		}

		return(results);
	}

	public bool EraseAndWriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
	{
		bool results = false;
		byte addressHi;
		byte addressLo;
		byte numberOfBytes;

		if (_DebugSessionInitialized)
		{
			addressHi = (byte) (Address >> 8);
			addressLo = (byte) Address;
			numberOfBytes = (byte) NumberOfBytes;

			byte[] WriteHeaderBuffer = new byte[] { 
						AT89LPLinkOpcodes.ERASE_AND_WRITE_MROW,
						addressHi,
						addressLo,
						numberOfBytes};

			byte[] WriteBuffer = new byte[WriteHeaderBuffer.GetLength(0) + NumberOfBytes];
			for (int i = 0; i < WriteBuffer.GetLength(0); i++)
			{
				if (i < WriteHeaderBuffer.GetLength(0))
				{
					WriteBuffer[i] = WriteHeaderBuffer[i];
				}
				else
				{
					WriteBuffer[i] = Buffer[i-WriteHeaderBuffer.GetLength(0)];
				}
			}


			results = _WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));

		}

		return(results);
	}

	public byte[] ReadMonitorRow(int Address, int NumberOfBytes)
	{
		byte[] results = null;
		byte addressHi;
		byte addressLo;
		byte numberOfBytes;

		if (_DebugSessionInitialized)
		{
			addressHi = (byte) (Address >> 8);
			addressLo = (byte) Address;
			numberOfBytes = (byte) NumberOfBytes;

			byte[] WriteBuffer = new byte[] { 
						AT89LPLinkOpcodes.READ_MROW,
						addressHi,
						addressLo,
						numberOfBytes };
			_WritePortData(WriteBuffer, 0, WriteBuffer.GetLength(0));

			results = new byte[NumberOfBytes];
			_ReadInBuffer(results);

		}
		return(results);

	}


	public bool WriteSFRMapTable()
	{
		byte[] WriteBuffer = new byte[1];
		byte[] WriteData;
		byte nextValue;


		if (!_DebugSessionInitialized)
		{
			return(false);
		}

		for (int i = 0; i < LP828_SFR_MAP.GetLength(0); i++)
		{
			
			WriteBuffer[0] = AT89LPLinkOpcodes.WRITE_SFR_MAP_TABLE;
			if (!_WritePortLinkControl(WriteBuffer,0,1))
			{
				return(false);
			}

			nextValue = (byte)LP828_SFR_MAP.GetValue(i);
			
			// The next to bytes are the index and then the data.
			byte[] DataBuffer = new byte[2];
			DataBuffer[0] = (byte)i;
			DataBuffer[1] = (byte)nextValue;
			WriteData = DataBuffer;
			
			if (!_WritePortData(WriteData, 0, WriteData.GetLength(0)))
			{
				return(false);
			}
		}


		return(true);
	}

	public override bool EnableTargetOCD(int ClockSource, int LinkVersion)
	{
		IPortTalk _ipt;
		byte linkDataTest;
		byte linkDataRead;
		byte[] writeToLink;
		byte resetPolarityCode;
		int currentIndex;
		byte[] FuseReadBuffer;
		byte[] FuseVerifyBuffer;
		int bytesWaiting;
		uint bytesInBuffer;


		_ipt = _InterfacePortTalk;

		// Always must reset the target first.
		// Note: I'm assuming that you already did a connect port call and
		// successfully connected to the serial port before you call this
		// method.
		byte[] resetBuffer = new byte[] {
			AT89LPLinkOpcodes.LINK_RESET};
		if (!_ipt.Write(resetBuffer,0,1))
		{
			return(false);
		}

		// Due to the finicky nature of the async circuit, there must be
		// a 1 second delay before the first command to the programmer.
		System.Threading.Thread.Sleep(1000);

		// Doing the first step first. Sending the first byte to determine
		// the link version.
		_ipt = _InterfacePortTalk;

		byte[] writeLinkTestBuffer = new byte[]{AT89LPLinkOpcodes.LINK_HANDSHAKE};
		if (!_ipt.Write(writeLinkTestBuffer,0,1))
		{
			return(false);
		}

		// Read the current ISP Link version responce
		// to determine whether we need to send 2 characters
		// Note: The target in OCD mode does not return any bytes.
		//       This read, is really reading the programmer's version of LO_LINK.
		linkDataTest = _InterfacePortTalk.Read();

		if (linkDataTest != AT89LPLinkOpcodes.LINK_HANDSHAKE)
		{
			return(false);
		}

		// This means that we have determined that we are talking
		// to the latest ID89 Programmer. The latest programmer
		// sends us a LINK_TEST_PRE command first. This must
		// be followed by the programmer's response. Which is
		// a LINK_TEST_POST.
		if (LinkVersion == AT89LPLinkOpcodes.LINK_VERSION2)
		{
			_ipt = _InterfacePortTalk;

			byte[] writeLinkTestPreBuffer = new byte[]{AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2};
			if (!_ipt.Write(writeLinkTestPreBuffer,0,1))
			{
				return(false);
			}

			// Read the current ID89 Link version responce
			// to determine whether we need to send 2 characters
			// Note: The target in OCD mode does not return any bytes.
			//       This read, is really reading the programmer's version of LO_LINK.
			linkDataRead = _InterfacePortTalk.Read();
			if (linkDataRead == AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2)
			{
				return(false);
			}

			if (linkDataRead != AT89LPLinkOpcodes.LINK_HANDSHAKE)
			{
				return(false);
			}
		}

		_ipt = _InterfacePortTalk;

		byte[] writeLinkTest2Buffer = new byte[]{AT89LPLinkOpcodes.LINK_HANDSHAKE_ISP};
		if (!_ipt.Write(writeLinkTest2Buffer,0,1))
		{
			return(false);
		}

		writeToLink = new byte[1];
		writeToLink[0] = AT89LPLinkOpcodes.SET_BAUD_RATE;

		if (!_WritePortLinkControl(writeToLink,0,1))
		{
			return(false);
		}

		ResetBaud();

		writeToLink[0] = _BaudValue;
		if (!_WritePortData(writeToLink,0,1))
		{
			return(false);
		}

		// Select the default Reset Polarity
		SetResetPolarity(DEFAULT_RESET_POLARITY);

		resetPolarityCode = 0;
		if (_ResetPolarity == LO_RESET_POLARITY)
		{
			resetPolarityCode = 0;
		}
		else // Only CC1110 Implements ISP_TYPE_RESET_ACTIVE_HI
		{
			return(false);
		}

		writeToLink[0] = AT89LPLinkOpcodes.SET_TARGET_WR_TYPE;
		if (!_WritePortLinkControl(writeToLink,0,1))
		{
			return(false);
		}

		writeToLink[0] = resetPolarityCode;
		if (!_WritePortData(writeToLink,0,1))
		{
			return(false);
		}

		// Technically, the _RESET_CPU OCD command is not yet usable because it prefixes
		// the requests that is to follow with a check, to determine whether the current CPU state
		// is executing, if is it, it sends the target a Break. We can't do that
		// (the 0x80 command) at this stage, the CPU state is most likely Undetermined,
		// since it has not been initialized yet. This command sends the 0 command to the programmer
		// for the hardware to look at the current CPU state.
#if TRACE
		Trace.WriteLine("About to write AT89LPLinkOpcodes.TEST_BREAK");
#endif
		writeToLink[0] = AT89LPLinkOpcodes.TEST_BREAK;
		if (!_WritePortData(writeToLink,0,1))
		{
			return(false);
		}

		// we expect back 0xF0.
#if TRACE
		Trace.WriteLine("About to to read after write AT89LPLinkOpcodes.TEST_BREAK");
#endif
		linkDataRead = _InterfacePortTalk.Read();

		if (linkDataRead != AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE)
		{
			return(false);
		}

		// Since we are here, we should have a valid baud rate.
		_DebugSessionInitialized = true;

      
		// Now reset the CPU to get it into a predetermined state.
		// This will also exit programming too
            
		// we expect back 0x00
#if TRACE
		Trace.WriteLine("About to call ResetTargetAndResume()");
#endif
		if (!ResetTargetAndResume())
		{
			return(false);
		}


#if TRACE
		Trace.WriteLine("About to read after ResetTargetAndResume()");
#endif
		// Reset the target and verify that we now have a symbolic CPU-STATE
		// in terms of EXECUTING, BREAKPOINT, and PROGRAMMING
		linkDataRead = _InterfacePortTalk.Read();

		if (linkDataRead != 0x00)
		{
			return(false);
		}

		// Since the last read is not using the blocking read, and because
		// the previous call to _WritePortLinkControl(), actually writes to the serial
		// port (i.e. blocking write). We may have left over bytes in the serial port,
		// and we need to verify that there isn't.
#if TRACE
		Trace.WriteLine("About to check _GetBytesInBuffer() after ResetTargetAndResume()");
#endif
		if (_GetBytesInBuffer() !=0)
		{
			return(false);
		}
		// Now, I need to start testing whether I can read and write the fuses
		// Note that I am assuming that the AT89LPxx is not in lock-mode. therefore
		// this test may led you to believe, that it is functioning, even if it is
		// locked.

		// Enter Programming, Program Enable, Erase the whole part, and
		// start writing and then reading back the fuse bytes.
#if TRACE
		Trace.WriteLine("Calling EnterProgramming");
#endif
		if (!EnterProgramming())
		{
			return(false);
		}

#if TRACE
		Trace.WriteLine("Calling read ProgrammingEnable()");
#endif

		if (!ProgrammingEnable())
		{
			return(false);
		}

		// erase the whole part
		if (!ChipErase())
		{
			return(false);
		}

		//When finished, FuseReadBuffer has the values of the fuses
		FuseReadBuffer = ReadUserFuses(0,64);

		// Clear fuse byte 6.
		FuseReadBuffer[6] = 0;

		// Clock source
		if (ClockSource == 0)
		{
			FuseReadBuffer[0] = 0x00;
			FuseReadBuffer[1] = 0x00;
		}
		else if (ClockSource == 1)
		{
			FuseReadBuffer[0] = 0xFF;
			FuseReadBuffer[1] = 0x00;
		}
		else if (ClockSource == 2)
		{
			FuseReadBuffer[0] = 0x00;
			FuseReadBuffer[1] = 0xFF;
		}
		else if (ClockSource == 3)
		{
			FuseReadBuffer[0] = 0xFF;
			FuseReadBuffer[1] = 0xFF;
		}

		// Trace the fuses that you are writing back, to aid in debugging.
#if TRACE
		Trace.WriteLine("---> Printing fuse buffer page");
#endif
		for (currentIndex = 0;currentIndex < FuseReadBuffer.GetLength(0);currentIndex++)
		{
#if TRACE
			Trace.WriteLine("Writing back at: 0x" + FuseReadBuffer[currentIndex].ToString("X2"));
#endif
		}
#if TRACE
		Trace.WriteLine("---> Done printing fuse buffer page");
#endif
#if TRACE
		Trace.WriteLine("Calling EraseAndWriteUserFuses");
#endif
		if (!EraseAndWriteUserFuses(0,64, FuseReadBuffer))
		{
			return(false);
		}



		// No need to do a Full Read fuses, but I will because it is sometimes needed for debugging
		// this sample.
#if TRACE
		Trace.WriteLine("Calling ReadFirmwareStatus");
#endif
		ReadFirmwareStatus();

#if TRACE
		Trace.WriteLine("Calling ReadUserFuses so that I can verify what I just wrote");
#endif
		FuseVerifyBuffer = ReadUserFuses(0,64);

		for (currentIndex = 0;currentIndex < 64;currentIndex++)
		{
			if (FuseReadBuffer[currentIndex] != FuseVerifyBuffer[currentIndex])
			{
				Trace.WriteLine("Error in verify fuse write @ index: " + currentIndex.ToString() +" . I wrote: 0x" 
					+ FuseReadBuffer[currentIndex].ToString("X2") 
					+ " I read: 0x" + FuseVerifyBuffer[currentIndex].ToString("X2") + ".");
			}
		}
#if TRACE
		Trace.WriteLine("Done testing the fuses that I wrote");
#endif


#if TRACE
        Trace.WriteLine("Calling ExitProgrammingAndResume");
#endif
		ExitProgrammingAndResume();

		// wait for the status byte
		bytesWaiting = _WaitOnByteInBuffer();
		if (bytesWaiting != 1)
		{
			return(false);
		}

		// read the first byte for success
		linkDataRead = _GetStatusByteInBuffer();
		if (linkDataRead !=0)
		{
			return(false);
		}

		// Check the buffers for something that we didn't read.
		bytesInBuffer = 0;
		bytesInBuffer = _InterfacePortTalk.GetBytesInBuffer();
		if (bytesInBuffer !=0)
		{
			return(false);
		}

		// Make sure that we're Unlocked!
		if (FuseVerifyBuffer[6] != 0)
		{
			return(false);
		}

		// Clock source testing
		if (ClockSource == 0)
		{
			if (FuseVerifyBuffer[0] != 0x00 || FuseVerifyBuffer[1] != 0x00)
			{
				return(false);
			}
		}
		else if (ClockSource == 1)
		{
			if (FuseVerifyBuffer[0] != 0xFF || FuseVerifyBuffer[1] != 0x00)
			{
				return(false);
			}
		}
		else if (ClockSource == 2)
		{
			if (FuseVerifyBuffer[0] != 0x00 || FuseVerifyBuffer[1] != 0xFF)
			{
				return(false);
			}
		}
		else if (ClockSource == 3)
		{
			if (FuseVerifyBuffer[0] != 0xFF || FuseVerifyBuffer[1] != 0xFF)
			{
				return(false);
			}
		}

#if TRACE
		Trace.WriteLine("Successfully returning from EnableTargetOcd(). There are: " + 
			bytesInBuffer.ToString() + " on the serial port.");
#endif
		// Success!
		return(true);
	}

	public byte ResetLink(byte ClientType, int LinkVersion)
	{
		byte resetCommandArg = 0;


		if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
		{
			resetCommandArg = ISP_TYPE_RESET_ACTIVE_LO;
		}
		else if (_ResetPolarity == LO_RESET_POLARITY)
		{
			resetCommandArg = ISP_TYPE_RESET_ACTIVE_LO;
		}
		else // Else it is a Hi reset:
		{
			resetCommandArg = ISP_TYPE_RESET_ACTIVE_HI;
		}

		return(ResetLinkCore(ClientType, LinkVersion, resetCommandArg));

	}

	private static byte _GetAddressHigh(int Page)
	{
		byte results = 0;
		uint pageAddress = (uint) (Page << 6);
		uint addressHigh = pageAddress & (uint) 0xFF00;

		results = (byte)(addressHigh>>8);

		return(results);
	}
	
	private static byte _GetAddressLo(int Page, int PageIndex)
	{
		byte results = 0;
		uint pageAddress = (uint) (Page << 6);
		uint addressLow = pageAddress & (uint)0x00FF;

		results = (byte) (addressLow | (byte)PageIndex);

		return(results);
	}

	private int _GetNumberOfSFRRegisters()
	{
		int numberOfSfrs = 0;
		int i;
		uint tempValue;

		for (i = 0; i < NUMBER_OF_DATA_PAGES; i++)
		{
			tempValue = LP828_SFR_MAP[i];
			for (int j = 0; j < 8;j++)
			{
				uint tempValue2 = tempValue >> j;
				if ( (tempValue2 & 1) == 1)
				{
					numberOfSfrs++;
				}
			}
		}
			
		
		return(numberOfSfrs);
	}


	private byte _GetTargetISPType()
	{
		byte results = ISP_TYPE_RESET_ACTIVE_LO;

		return(results);
	}


	private int _CalculateBaud(double TargetFrequency, uint TargetDivisor)
	{
		int results = 0;
		results=  256 - (int)(System.Math.Ceiling( (44.236 * TargetDivisor)/ TargetFrequency) );
		return(results);
	}

	[ComRegisterFunction]
	[ComVisible(true)]
	public static void RegisterFunction(Type t)
	{

		Console.WriteLine("Invoked by the system since Registration is occuring ...");
		string guidStr = t.GUID.ToString();
		Console.WriteLine(guidStr);

		string  KeyName = @"\CLSID\{" + t.GUID.ToString() + "}" + @"\Implemented Categories";
		Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(KeyName, true);

		if(rk != null)
		{
			rk.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
		}
	}

	[ComUnregisterFunction]
	[ComVisible(true)]
	public static void UnRegisterFunction(Type t)
	{
            Console.WriteLine("Invoked by the system since Unregistration is occuring ...");
            string KeyName = @"\CLSID\{" + t.GUID.ToString() + "}" +
                                                    @"\Implemented Categories";
            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(KeyName, true);

            if(rk != null)
            {
                rk.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }

	}



}//EoC
}
