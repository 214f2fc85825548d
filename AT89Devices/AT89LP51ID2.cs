/*
 * Describes one AT89LP-family microcontroller to a host tool and drives it through the interface
 * port. Constants and getters report memory sizes, page geometry, labels, capability flags and the
 * special-function-register map. Each page, fuse, lock-bit, signature or monitor-row transfer
 * builds a four-byte header (opcode, address high, address low, count) from a page number and
 * in-page index. A write then sends its payload; a read collects exactly the requested number of
 * bytes. These transfers and WriteSFRMapTable send nothing unless _DebugSessionInitialized is
 * true, which EnableTargetOCD sets after resetting, handshaking, setting baud and reset type, and
 * breaking into the target. Baud value, frequency, divisor and reset polarity are instance state
 * shared by the baud setters, EnableTargetOCD and ResetLink.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using IxbeTo;
using Microsoft.Win32;

namespace AT89Devices
{
	/// <summary>
	/// Class for the AT89LP51ID2.
	/// </summary>
	public class AT89LP51ID2 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
	{
		public const string Vendor = "Atmel";
		public const string DeviceType = "AT89LP";
		public const string DeviceName = "AT89LP51ID2";
		public const string DeviceDescription = "This is a short description of AT89LP51ID2";
		public const string FlashLabel = "(64k x 8 FLASH/Code)";
		public const string EERomLabel = "(4k x 8 EEPROM/Data)";

		/// <summary>
		/// Every base is 0 and each length is the byte size of its space, e.g. FLASHLEN 65536
		/// equals NUMBER_OF_CODE_PAGES 512 times PAGE_SIZE_CODE 128, and EEROMLEN 4096 equals
		/// NUMBER_OF_DATA_PAGES 128 times PAGE_SIZE_DATA 32.
		/// </summary>
		public const uint FLASHBASE = 0;
		public const uint FLASHLEN = 65536;
		public const uint EEROMBASE = 0;
		public const uint EEROMLEN = 4096;
		public const uint EDATABASE = 0;
		public const uint EDATALEN = 2048;
		public const uint XDATABASE = 0;
		public const uint XDATALEN = 65536;

		public const uint ATMEL_SIGNATURE_BASE = 512;
		public const uint USER_SIGNATURE_BASE = 0;

		/// <summary>
		/// _GetAddressHigh and _GetAddressLo recognise a page size only by comparing it to
		/// PAGE_SIZE_CODE or PAGE_SIZE_DATA and then shift by 7 or 5, so these two values must stay
		/// 128 and 32 or every computed page start becomes 0.
		/// </summary>
		public const int PAGE_SIZE_CODE = 128;
		public const int NUMBER_OF_CODE_PAGES = 512;
		public const int PAGE_SIZE_DATA = 32;
		public const int NUMBER_OF_DATA_PAGES = 128;
		public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 1;
		public const int NUMBER_OF_USER_SIGNATURE_PAGES = 4;

		/// <summary>
		/// With divisor 1 this default gives a baud value of 250 through _CalculateBaud: 44.236 /
		/// 8.0 = 5.5295, rounded up to 6, and 256 - 6 = 250.
		/// </summary>
		public const double DEFAULT_TARGET_FREQUENCY = 8.0;

		public const byte BLANKVAL = 0xFF;

		/// <summary>
		/// Capability flags, each returned unchanged by the matching GetHas... method.
		/// </summary>
		public const bool CODE = true;
		public const bool DATA = true;
		public const bool EDATA = true;
		public const bool IMPLEMENTS_OCD = true;
		private const byte OCD_WR_TYPE = 0x01;

		/// <summary>
		/// Polarity 0 means reset active low and 1 means active high; the default is low, and
		/// EnableTargetOCD forces it back to this default.
		/// </summary>
		private const int DEFAULT_RESET_POLARITY = 0;
		private const int LO_RESET_POLARITY = 0;
		private const int HI_RESET_POLARITY = 1;
		private const bool IMPLEMENTS_LO_RESET_POLARITY = true;
		private const bool IMPLEMENTS_HI_RESET_POLARITY = true;

		/// <summary>
		/// The ISP type byte sent to the link firmware after SET_TARGET_WR_TYPE, and passed to
		/// ResetLinkCore by ResetLink, chosen from the reset polarity.
		/// </summary>
		private const byte ISP_TYPE_RESET_ACTIVE_LO = 0x00;
		private const byte ISP_TYPE_RESET_ACTIVE_HI = 0x10;

		/// <summary>
		/// Polarity, frequency and divisor are set by the constructor, ResetBaud, CreateBaud and
		/// SetResetPolarity, and read back by the getters, EnableTargetOCD and ResetLink.
		/// </summary>
		private int _ResetPolarity;
		private double _TargetFrequency;
		private uint _TargetClockDivisor;

		private string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";
		private string _DeviceBuild = "LP51ID2. Blue.";

		/// <summary>
		/// Sixteen bytes with one bit per register slot. _GetNumberOfSFRRegisters counts the set
		/// bits, SetSFRMap overwrites the bytes in place, and WriteSFRMapTable sends each byte with
		/// its index. The array is not readonly because SetSFRMap changes its contents.
		/// </summary>
		private byte[] LP51ID2_SFR_MAP = {0xEF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFB, 0x8F, 0xE3, 0xF9, 0xFF, 0xF7, 0x7F, 0xFF, 0xFE, 0xFD, 0x7E};

		/// <summary>
		/// Returned by GetDeviceSignature as this same array instance, so the readonly modifier
		/// keeps only the reference fixed, not the bytes.
		/// </summary>
		private readonly byte[] LP51ID2AtmelSignature = {0x1E, 0x64, 0x69};

		/// <summary>
		/// Starts with the same baud state that ResetBaud restores: 8.0 frequency, divisor 1, baud
		/// value 250.
		/// </summary>
		public AT89LP51ID2()
		{
			//default status
			_ResetPolarity = DEFAULT_RESET_POLARITY;
			_TargetFrequency = DEFAULT_TARGET_FREQUENCY;
			_TargetClockDivisor = 1;
			_BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, 1);
		}

		public string GetDeviceClientBuild()
		{
			return _DeviceClientBuild;
		}
		public string GetDeviceBuild()
		{
			return _DeviceBuild;
		}
		public string GetDeviceVendor()
		{
			return Vendor;
		}
		public string GetDeviceType()
		{
			return DeviceType;
		}
		public string GetDeviceName()
		{
			return DeviceName;
		}
		public byte[] GetDeviceSignature()
		{
			return LP51ID2AtmelSignature;
		}
		public string GetDeviceDescription()
		{
			return DeviceDescription;
		}
		public string GetDeviceFlashLabel()
		{
			return FlashLabel;
		}
		public string GetDeviceEERomLabel()
		{
			return EERomLabel;
		}

		public uint GetFlashBase()
		{
			return FLASHBASE;
		}
		public uint GetFlashLength()
		{
			return FLASHLEN;
		}
		public uint GetEERomhBase()
		{
			return EEROMBASE;
		}
		public uint GetEERomLength()
		{
			return EEROMLEN;
		}

		public uint GetEDataBase()
		{
			return EDATABASE;
		}
		public uint GetEDataLength()
		{
			return EDATALEN;
		}

		public uint GetXDataBase()
		{
			return XDATABASE;
		}
		public uint GetXDataLength()
		{
			return XDATALEN;
		}

		public int GetPageSizeCode()
		{
			return PAGE_SIZE_CODE;
		}
		public int GetPageSizeData()
		{
			return PAGE_SIZE_DATA;
		}
		public int GetNumberOfCodePages()
		{
			return NUMBER_OF_CODE_PAGES;
		}
		public int GetNumberOfDataPages()
		{
			return NUMBER_OF_DATA_PAGES;
		}

		public int GetNumberOfAtmelSignaturePages()
		{
  			return NUMBER_OF_ATMEL_SIGNATURE_PAGES;
		}
		public int GetNumberOfUserSignaturePages()
		{
			return NUMBER_OF_USER_SIGNATURE_PAGES;
		}

		public uint GetAtmelSignatureBase()
		{
			return ATMEL_SIGNATURE_BASE;
		}
		public uint GetUserSignatureBase()
		{
			return USER_SIGNATURE_BASE;
		}

		public byte GetBlankValue()
		{
			return BLANKVAL;
		}

		public bool GetHasDataMemory()
		{
			return DATA;
		}
		public bool GetHasCodeMemory()
		{
			return CODE;
		}
		public bool GetHasEDataMemory()
		{
			return EDATA;
		}
		public bool GetHasOCD()
		{
			return IMPLEMENTS_OCD;
		}

		/// <summary>
		/// Recounted on every call from the current map, so it follows any change made through
		/// SetSFRMap or through the array returned by GetSFRMap.
		/// </summary>
		public int GetNumberOfSFRRegisters()
		{
			return _GetNumberOfSFRRegisters();
		}
		/// <summary>
		/// Returns the field itself rather than a copy, so a caller that edits the result changes
		/// what WriteSFRMapTable sends and what the register count reports.
		/// </summary>
		public byte[] GetSFRMap()
		{
			return LP51ID2_SFR_MAP;
		}
		/// <summary>
		/// Copies element by element only when the new map has exactly the current length of 16.
		/// Any other length leaves the map untouched and returns false, and a null argument throws
		/// at GetLength.
		/// </summary>
		public bool SetSFRMap(byte[] SFRMap)
		{
			bool brc = false;

			if( SFRMap.GetLength(0) == LP51ID2_SFR_MAP.GetLength(0) )
			{
				for(int j = 0; j < LP51ID2_SFR_MAP.GetLength(0);j++)
				{
					LP51ID2_SFR_MAP.SetValue(SFRMap.GetValue(j),j);
				}
				brc = true;
			}

			return brc;
		}

		/// <summary>
		/// Answers true for every register number; the SFR map is not consulted.
		/// </summary>
		public bool ImplementsSFRRegister(byte SFRRegister)
		{
			bool RetVal = true;
			return RetVal;
		}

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
		/// <summary>
		/// Stores any value without checking it. ResetLink treats every nonzero value as active
		/// high, and EnableTargetOCD overwrites the value with DEFAULT_RESET_POLARITY.
		/// </summary>
		public void SetResetPolarity(int ResetPolarity)
		{
			_ResetPolarity = ResetPolarity;
		}
		public int GetResetPolarity()
		{
			return _ResetPolarity;
		}

		public double GetTargetFrequency()
		{
			return _TargetFrequency;
		}
		/// <summary>
		/// Returns the divisor last accepted by CreateBaud or set by ResetBaud and the constructor.
		/// </summary>
		public uint GetTargetMaxDivisor()
		{
			return _TargetClockDivisor;
		}
		public byte GetBaud()
		{
			return _BaudValue;
		}
		/// <summary>
		/// Restores the constructor's baud state. EnableTargetOCD calls this just before sending
		/// _BaudValue, so a session always starts at the default baud value 250.
		/// </summary>
		public void ResetBaud()
		{
			_TargetFrequency = AT89LP51ID2.DEFAULT_TARGET_FREQUENCY;
			_TargetClockDivisor = 1;
			_BaudValue = (byte)_CalculateBaud(AT89LP51ID2.DEFAULT_TARGET_FREQUENCY,1);
		}
		/// <summary>
		/// A zero frequency or divisor is rejected before the division in _CalculateBaud. On any
		/// rejection the three baud fields keep their previous values.
		/// </summary>
		public bool CreateBaud(double Frequency, uint Divisor)
		{
			bool bRetVal = false;

			if( (Frequency == 0) || (Divisor == 0) )
			{
				return false;
			}

			int BaudValue = _CalculateBaud(Frequency,Divisor);

			// Only results that fit in a byte are kept. For example, frequency 100 with divisor 1
			// gives 256 - ceil(0.44236) = 255 and is accepted. Frequency 0.1 gives 256 - 443 =
			// -187 and is rejected. A negative frequency such as -8 gives 256 - (-5) = 261 and is
			// also rejected.
			if( (BaudValue >= 0) && (BaudValue <= 0xFF) )
			{
				_BaudValue = (byte)BaudValue;
				_TargetFrequency = Frequency;
				_TargetClockDivisor = Divisor;
				bRetVal = true;
			}
			else
			{
				bRetVal = false;
			}

			return bRetVal;
		}

		/// <summary>
		/// The header (opcode, address high, address low, count) and the payload go out in one
		/// write. NumberOfBytes bytes of the buffer are sent. Without a debug
		/// session it returns false and sends nothing.
		/// </summary>
		public bool WriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool bPortRetVal = false;

			if(_DebugSessionInitialized == true)
			{
				// Only the upper bounds are tested; PageIndex plus NumberOfBytes may still run
				// past the end of the page.
				if( Page >= NUMBER_OF_CODE_PAGES )
				{
					return false;
				}
				if( PageIndex >= PAGE_SIZE_CODE )
				{
					return false;
				}
				if( NumberOfBytes > PAGE_SIZE_CODE )
				{
					return false;
				}
			   
				// Page 3, index 10 gives page start 3 << 7 = 0x180, so address high is 0x01 and
				// address low is 0x80 | 0x0A = 0x8A. The last page, 511, starts at 0xFF80.
				byte bAddressHigh = _GetAddressHigh(Page,PAGE_SIZE_CODE);
				byte bAddressLo = _GetAddressLo(Page,PageIndex,PAGE_SIZE_CODE);
				// The count fits in one header byte because it was checked to be at most 128.
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] bWriteBuffer = new byte[4+NumberOfBytes];
				bWriteBuffer[0] = AT89LPLinkOpcodes.WRITE_CODE_PAGE;
				bWriteBuffer[1] = bAddressHigh;
				bWriteBuffer[2] = bAddressLo;
				bWriteBuffer[3] = bNumberOfBytes;
				for(int ii = 0; ii < NumberOfBytes;ii++)
				{
					bWriteBuffer[ii+4] =  Buffer[ii];
				}
				
				bPortRetVal = _WritePortData(bWriteBuffer,0,bWriteBuffer.GetLength(0));
			}

			return bPortRetVal;
		}

		/// <summary>
		/// Uses the same framing and bounds as WriteCodePage, with the erase-and-write opcode; the
		/// header and payload go out in a single port write.
		/// </summary>
		public bool EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool bPortRetVal = false;

			if(_DebugSessionInitialized == true)
			{
				if( Page >= NUMBER_OF_CODE_PAGES )
				{
					return false;
				}
				if( PageIndex >= PAGE_SIZE_CODE )
				{
					return false;
				}
				if( NumberOfBytes > PAGE_SIZE_CODE )
				{
					return false;
				}
			   
				byte bAddressHigh = _GetAddressHigh(Page,PAGE_SIZE_CODE);
				byte bAddressLo = _GetAddressLo(Page,PageIndex,PAGE_SIZE_CODE);
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] bWriteBuffer = new byte[4+NumberOfBytes];
				bWriteBuffer[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE;
				bWriteBuffer[1] = bAddressHigh;
				bWriteBuffer[2] = bAddressLo;
				bWriteBuffer[3] = bNumberOfBytes;
				for(int ii = 0; ii < NumberOfBytes;ii++)
				{
					bWriteBuffer[ii+4] =  Buffer[ii];
				}
				
				bPortRetVal = _WritePortData(bWriteBuffer,0,bWriteBuffer.GetLength(0));
			}

			return bPortRetVal;
		}

		/// <summary>
		/// Sends only the four-byte header. The reply is then read into a new array of exactly
		/// NumberOfBytes. Out-of-range arguments, or no debug session, give null.
		/// </summary>
		public byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
		{
			byte[] bPortRetVal = null;

			if( _DebugSessionInitialized == true)
			{
				if( Page >= NUMBER_OF_CODE_PAGES )
				{
					return null;
				}
				if( PageIndex >= PAGE_SIZE_CODE )
				{
					return null;
				}
				if( NumberOfBytes > PAGE_SIZE_CODE )
				{
					return null;
				}
			   
				byte bAddressHigh = _GetAddressHigh(Page,PAGE_SIZE_CODE);
				byte bAddressLo = _GetAddressLo(Page,PageIndex,PAGE_SIZE_CODE);
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] WriteBuffer =  new byte[] {AT89LPLinkOpcodes.READ_CODE_PAGE,
												   bAddressHigh,
												   bAddressLo,
												   bNumberOfBytes};
				_WritePortData(WriteBuffer,0,WriteBuffer.GetLength(0));
				// The array length tells _ReadInBuffer how many reply bytes to collect, so it must
				// match the count sent in the header.
				bPortRetVal = new byte[NumberOfBytes];
				_ReadInBuffer(bPortRetVal);
			}

			return bPortRetVal;
		}

		/// <summary>
		/// Byte-addressed code access is not carried out: this returns false and the port is not
		/// touched.
		/// </summary>
		public bool WriteCodeByte(int Address, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Returns null without contacting the target.
		/// </summary>
		public byte[] ReadCodeByte(int Address, int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Data pages are 32 bytes. Page 5, index 3 gives page start 5 &lt;&lt; 5 = 0xA0, so
		/// address high is 0x00 and address low is 0xA3. Page 127 starts at 0xFE0, giving address
		/// high 0x0F.
		/// </summary>
		public bool WriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool bPortRetVal = false;

			if(_DebugSessionInitialized == true)
			{
				if( Page >= NUMBER_OF_DATA_PAGES )
				{
					return false;
				}
				if( PageIndex >= PAGE_SIZE_DATA )
				{
					return false;
				}
				if( NumberOfBytes > PAGE_SIZE_DATA )
				{
					return false;
				}
			   
				byte bAddressHigh = _GetAddressHigh(Page,PAGE_SIZE_DATA);
				byte bAddressLo = _GetAddressLo(Page,PageIndex,PAGE_SIZE_DATA);
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] bWriteBuffer = new byte[4+NumberOfBytes];
				bWriteBuffer[0] = AT89LPLinkOpcodes.WRITE_DATA_PAGE;
				bWriteBuffer[1] = bAddressHigh;
				bWriteBuffer[2] = bAddressLo;
				bWriteBuffer[3] = bNumberOfBytes;
				for(int ii = 0; ii < NumberOfBytes;ii++)
				{
					bWriteBuffer[ii+4] =  Buffer[ii];
				}
				
				bPortRetVal = _WritePortData(bWriteBuffer,0,bWriteBuffer.GetLength(0));
			}

			return bPortRetVal;
		}

		/// <summary>
		/// Same 32-byte framing and bounds as WriteDataPage, with the erase-and-write opcode.
		/// </summary>
		public bool EraseAndWriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool bPortRetVal = false;

			if(_DebugSessionInitialized == true)
			{
				if( Page >= NUMBER_OF_DATA_PAGES )
				{
					return false;
				}
				if( PageIndex >= PAGE_SIZE_DATA )
				{
					return false;
				}
				if( NumberOfBytes > PAGE_SIZE_DATA )
				{
					return false;
				}
			   
				byte bAddressHigh = _GetAddressHigh(Page,PAGE_SIZE_DATA);
				byte bAddressLo = _GetAddressLo(Page,PageIndex,PAGE_SIZE_DATA);
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] bWriteBuffer = new byte[4+NumberOfBytes];
				bWriteBuffer[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_DATA_PAGE;
				bWriteBuffer[1] = bAddressHigh;
				bWriteBuffer[2] = bAddressLo;
				bWriteBuffer[3] = bNumberOfBytes;
				for(int ii = 0; ii < NumberOfBytes;ii++)
				{
					bWriteBuffer[ii+4] =  Buffer[ii];
				}
				
				bPortRetVal = _WritePortData(bWriteBuffer,0,bWriteBuffer.GetLength(0));
			}

			return bPortRetVal;
		}

		/// <summary>
		/// Mirrors ReadCodePage with data-page bounds and 32-byte address arithmetic.
		/// </summary>
		public byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
		{
			byte[] bPortRetVal = null;

			if( _DebugSessionInitialized == true)
			{
				if( Page >= NUMBER_OF_DATA_PAGES )
				{
					return null;
				}
				if( PageIndex >= PAGE_SIZE_DATA )
				{
					return null;
				}
				if( NumberOfBytes > PAGE_SIZE_DATA )
				{
					return null;
				}
			   
				byte bAddressHigh = _GetAddressHigh(Page,PAGE_SIZE_DATA);
				byte bAddressLo = _GetAddressLo(Page,PageIndex,PAGE_SIZE_DATA);
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] WriteBuffer =  new byte[] {AT89LPLinkOpcodes.READ_DATA_PAGE,
												   bAddressHigh,
												   bAddressLo,
												   bNumberOfBytes};
				_WritePortData(WriteBuffer,0,WriteBuffer.GetLength(0));
				bPortRetVal = new byte[NumberOfBytes];
				_ReadInBuffer(bPortRetVal);
			}

			return bPortRetVal;
		}

		/// <summary>
		/// Byte-addressed data access returns false or null without touching the port.
		/// </summary>
		public bool WriteDataByte(int Address, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		public byte[] ReadDataByte(int Address, int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Addresses page 0, so address high is always 0 and address low equals PageIndex; an index
		/// of 64 gives 0x40. Unlike the page writes, the header and payload go out in two separate
		/// port writes, and the return value is the result of the payload write.
		/// </summary>
		public bool WriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool bPortRetVal = false;

			if(_DebugSessionInitialized == true)
			{
				if( PageIndex >= PAGE_SIZE_CODE )
				{
					return false;
				}
				if( NumberOfBytes > PAGE_SIZE_CODE )
				{
					return false;
				}
			   
				byte bAddressHigh = _GetAddressHigh(0,PAGE_SIZE_CODE);
				byte bAddressLo = _GetAddressLo(0,PageIndex,PAGE_SIZE_CODE);
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] WriteBuffer =  new byte[] {AT89LPLinkOpcodes.WRITE_USER_FUSES,
				 									bAddressHigh,
				 									bAddressLo,
				 									bNumberOfBytes};
				_WritePortData(WriteBuffer,0,WriteBuffer.GetLength(0));
				bPortRetVal = _WritePortData(Buffer,0,NumberOfBytes);
			}

			return bPortRetVal;
		}

		/// <summary>
		/// Same two-write framing as WriteUserFuses with the erase-and-write opcode.
		/// EnableTargetOCD uses this for the first 64 fuse bytes and WriteUserFuses for the next
		/// 64.
		/// </summary>
		public bool EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool bPortRetVal = false;

			if(_DebugSessionInitialized == true)
			{
				if( PageIndex >= PAGE_SIZE_CODE )
				{
					return false;
				}
				if( NumberOfBytes > PAGE_SIZE_CODE )
				{
					return false;
				}
			   
				byte bAddressHigh = _GetAddressHigh(0,PAGE_SIZE_CODE);
				byte bAddressLo = _GetAddressLo(0,PageIndex,PAGE_SIZE_CODE);
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] WriteBuffer =  new byte[] {AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES,
				 									bAddressHigh,
				 									bAddressLo,
				 									bNumberOfBytes};
				_WritePortData(WriteBuffer,0,WriteBuffer.GetLength(0));
				bPortRetVal = _WritePortData(Buffer,0,NumberOfBytes);
			}
			return bPortRetVal;
		}

		/// <summary>
		/// With page 0 the header carries PageIndex directly as address low. EnableTargetOCD reads
		/// the 128 fuse bytes as two 64-byte halves at indexes 0 and 64.
		/// </summary>
		public byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
		{
			byte[] bPortRetVal = null;
			
			if( _DebugSessionInitialized == true)
			{
				if( PageIndex >= PAGE_SIZE_CODE )
				{
					return null;
				}
				if( NumberOfBytes > PAGE_SIZE_CODE )
				{
					return null;
				}
			   
				byte bAddressHigh = _GetAddressHigh(0,PAGE_SIZE_CODE);
				byte bAddressLo = _GetAddressLo(0,PageIndex,PAGE_SIZE_CODE);
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] WriteBuffer =  new byte[] {AT89LPLinkOpcodes.READ_USER_FUSES,
				 									bAddressHigh,
				 									bAddressLo,
				 									bNumberOfBytes};
				_WritePortData(WriteBuffer,0,WriteBuffer.GetLength(0));
				bPortRetVal = new byte[NumberOfBytes];
				_ReadInBuffer(bPortRetVal);
			}
			
			return bPortRetVal;
		}

		/// <summary>
		/// Hidden-fuse access always returns false or null and sends nothing.
		/// </summary>
		public bool WriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}
		public bool EraseAndWriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}
		public byte[] ReadHiddenFuses(int PageIndex, int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Same page-0, two-write framing as WriteUserFuses with the lock-bit opcode; the 128-byte
		/// limits come from the code page size.
		/// </summary>
		public bool WriteLockBits(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool bPortRetVal = false;

			if(_DebugSessionInitialized == true)
			{
				if( PageIndex >= PAGE_SIZE_CODE )
				{
					return false;
				}
				if( NumberOfBytes > PAGE_SIZE_CODE )
				{
					return false;
				}
			   
				byte bAddressHigh = _GetAddressHigh(0,PAGE_SIZE_CODE);
				byte bAddressLo = _GetAddressLo(0,PageIndex,PAGE_SIZE_CODE);
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] WriteBuffer =  new byte[] {AT89LPLinkOpcodes.WRITE_LOCK_BITS,
				 									bAddressHigh,
				 									bAddressLo,
				 									bNumberOfBytes};
				_WritePortData(WriteBuffer,0,WriteBuffer.GetLength(0));
				bPortRetVal = _WritePortData(Buffer,0,NumberOfBytes);
			}

			return bPortRetVal;
		}

		/// <summary>
		/// Same page-0 read framing as ReadUserFuses with the lock-bit opcode.
		/// </summary>
		public byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
		{
			byte[] bPortRetVal = null;
			
			if( _DebugSessionInitialized == true)
			{
				if( PageIndex >= PAGE_SIZE_CODE )
				{
					return null;
				}
				if( NumberOfBytes > PAGE_SIZE_CODE )
				{
					return null;
				}
			   
				byte bAddressHigh = _GetAddressHigh(0,PAGE_SIZE_CODE);
				byte bAddressLo = _GetAddressLo(0,PageIndex,PAGE_SIZE_CODE);
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] WriteBuffer =  new byte[] {AT89LPLinkOpcodes.READ_LOCK_BITS,
				 									bAddressHigh,
				 									bAddressLo,
				 									bNumberOfBytes};
				_WritePortData(WriteBuffer,0,WriteBuffer.GetLength(0));
				bPortRetVal = new byte[NumberOfBytes];
				_ReadInBuffer(bPortRetVal);
			}
			
			return bPortRetVal;
		}
		
		/// <summary>
		/// Single-byte lock-bit access is not performed over the port. The read returns a fixed
		/// constant, not a value from the target.
		/// </summary>
		public bool WriteLockBitsByte(byte Value)
		{
			return false;
		}
		public byte ReadLockBitsByte()
		{
			return AT89LPBreakPointSources.GARBAGE_BREAK_VALUE;
		}


		/// <summary>
		/// Page is limited to the four user signature pages, but the address uses code-page
		/// arithmetic. Page 3, index 0 gives 0x180, so address high is 0x01 and address low is
		/// 0x80. The header and payload are sent in two writes.
		/// </summary>
		public bool WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool bPortRetVal = false;

			if(_DebugSessionInitialized == true)
			{
				if( Page >= NUMBER_OF_USER_SIGNATURE_PAGES )
				{
					return false;
				}
				if( PageIndex >= PAGE_SIZE_CODE )
				{
					return false;
				}
				if( NumberOfBytes > PAGE_SIZE_CODE )
				{
					return false;
				}
			   
				byte bAddressHigh = _GetAddressHigh(Page,PAGE_SIZE_CODE);
				byte bAddressLo = _GetAddressLo(Page,PageIndex,PAGE_SIZE_CODE);
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] WriteBuffer =  new byte[] {AT89LPLinkOpcodes.WRITE_USER_SIGNATURE,
				 									bAddressHigh,
				 									bAddressLo,
				 									bNumberOfBytes};
				_WritePortData(WriteBuffer,0,WriteBuffer.GetLength(0));
				bPortRetVal = _WritePortData(Buffer,0,NumberOfBytes);
			}

			return bPortRetVal;
		}

		/// <summary>
		/// Same bounds and two-write framing as WriteUserSignature with the erase-and-write opcode.
		/// </summary>
		public bool EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool bPortRetVal = false;

			if(_DebugSessionInitialized == true)
			{
				if( Page >= NUMBER_OF_USER_SIGNATURE_PAGES )
				{
					return false;
				}
				if( PageIndex >= PAGE_SIZE_CODE )
				{
					return false;
				}
				if( NumberOfBytes > PAGE_SIZE_CODE )
				{
					return false;
				}
			   
				byte bAddressHigh = _GetAddressHigh(Page,PAGE_SIZE_CODE);
				byte bAddressLo = _GetAddressLo(Page,PageIndex,PAGE_SIZE_CODE);
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] WriteBuffer =  new byte[] {AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE,
				 									bAddressHigh,
				 									bAddressLo,
				 									bNumberOfBytes};
				_WritePortData(WriteBuffer,0,WriteBuffer.GetLength(0));
				bPortRetVal = _WritePortData(Buffer,0,NumberOfBytes);
			}
			return bPortRetVal;
		}

		/// <summary>
		/// Reads user signature bytes with the same code-page address arithmetic as
		/// WriteUserSignature.
		/// </summary>
		public byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
		{
			byte[] bPortRetVal = null;
			
			if( _DebugSessionInitialized == true)
			{
				if( Page >= NUMBER_OF_USER_SIGNATURE_PAGES )
				{
					return null;
				}
				if( PageIndex >= PAGE_SIZE_CODE )
				{
					return null;
				}
				if( NumberOfBytes > PAGE_SIZE_CODE )
				{
					return null;
				}
			   
				byte bAddressHigh = _GetAddressHigh(Page,PAGE_SIZE_CODE);
				byte bAddressLo = _GetAddressLo(Page,PageIndex,PAGE_SIZE_CODE);
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] WriteBuffer =  new byte[] {AT89LPLinkOpcodes.READ_USER_SIGNATURE,
				 									bAddressHigh,
				 									bAddressLo,
				 									bNumberOfBytes};
				_WritePortData(WriteBuffer,0,WriteBuffer.GetLength(0));
				bPortRetVal = new byte[NumberOfBytes];
				_ReadInBuffer(bPortRetVal);
			}
			
			return bPortRetVal;
		}

		/// <summary>
		/// Byte-addressed user signature access returns false or null without touching the port.
		/// </summary>
		public bool WriteUserSignatureByte(int Address, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}
		public byte[] ReadUserSignatureByte(int Address, int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Both Atmel signature writes return false without sending anything.
		/// </summary>
		public bool WriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}
		public bool EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			//NOT valid for LP51ID2
			return false;
		}

		/// <summary>
		/// Only page 0 passes the page check. Address high is fixed at 0 and address low equals
		/// PageIndex, so the request starts at offset PageIndex, not at ATMEL_SIGNATURE_BASE.
		/// </summary>
		public byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
		{		
			byte[] wk_atmelSignature = null;

			if( _DebugSessionInitialized == true)
			{
				if( Page >= NUMBER_OF_ATMEL_SIGNATURE_PAGES )
				{
					return null;
				}
				if( PageIndex >= PAGE_SIZE_CODE )
				{
					return null;
				}
				if( NumberOfBytes > PAGE_SIZE_CODE )
				{
					return null;
				}
			   
				byte bAddressHigh = 0;
				byte bAddressLo = _GetAddressLo(0,PageIndex,PAGE_SIZE_CODE);
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] WriteBuffer =  new byte[] {AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE,
				 									bAddressHigh,
				 									bAddressLo,
				 									bNumberOfBytes};
				_WritePortData(WriteBuffer,0,WriteBuffer.GetLength(0));
				wk_atmelSignature = new byte[NumberOfBytes];
				_ReadInBuffer(wk_atmelSignature);
			}
			
			return wk_atmelSignature;
		}
		public byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
		{
			return null;
		}
		
		/// <summary>
		/// Takes a raw address with no range checks; 0x1234 is sent as high 0x12 and low 0x34. The
		/// count field keeps only the low byte of NumberOfBytes, so a count of 256 or more does not
		/// match the payload length sent.
		/// </summary>
		public bool WriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
		{
			bool bPortRetVal = false;

			if( _DebugSessionInitialized == true)
			{
				byte bAddressHigh = (byte)(Address >> 8);
				byte bAddressLow = (byte)Address;
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] WriteBuffer =  new byte[] {AT89LPLinkOpcodes.WRITE_MROW,
				 									bAddressHigh,
				 									bAddressLow,
				 									bNumberOfBytes};

				// Concatenates the four header bytes with the first NumberOfBytes bytes of Buffer.
				// Buffer must hold at least that many bytes or the copy throws.
				byte[] Buffer1 = new byte[WriteBuffer.GetLength(0) + NumberOfBytes];
				for(int ii = 0; ii < Buffer1.GetLength(0);ii++)
				{
					if( ii < WriteBuffer.GetLength(0) )
					{
						Buffer1[ii] = WriteBuffer[ii];
					}
					else
					{
						Buffer1[ii] = Buffer[ii-WriteBuffer.GetLength(0)];
					}
				}

				bPortRetVal = _WritePortData(Buffer1,0,Buffer1.GetLength(0));
			}

			return bPortRetVal;
		}

		/// <summary>
		/// Same header-plus-payload single write as WriteMonitorRow, with the erase-and-write
		/// opcode.
		/// </summary>
		public bool EraseAndWriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
		{
			bool bPortRetVal = false;

			if( _DebugSessionInitialized == true)
			{
				byte bAddressHigh = (byte)(Address >> 8);
				byte bAddressLow = (byte)Address;
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] WriteBuffer =  new byte[] {AT89LPLinkOpcodes.ERASE_AND_WRITE_MROW,
				 									bAddressHigh,
				 									bAddressLow,
				 									bNumberOfBytes};

				byte[] Buffer1 = new byte[WriteBuffer.GetLength(0) + NumberOfBytes];
				for(int ii = 0; ii < Buffer1.GetLength(0);ii++)
				{
					if( ii < WriteBuffer.GetLength(0) )
					{
						Buffer1[ii] = WriteBuffer[ii];
					}
					else
					{
						Buffer1[ii] = Buffer[ii-WriteBuffer.GetLength(0)];
					}
				}

				bPortRetVal = _WritePortData(Buffer1,0,Buffer1.GetLength(0));
			}

			return bPortRetVal;
		}

		/// <summary>
		/// Sends the raw-address header, then reads exactly NumberOfBytes reply bytes.
		/// </summary>
		public byte[] ReadMonitorRow(int Address, int NumberOfBytes)
		{
			byte[] bPortRetVal = null;

			if( _DebugSessionInitialized == true)
			{
				byte bAddressHigh = (byte)(Address >> 8);
				byte bAddressLo = (byte)Address;
				byte bNumberOfBytes = (byte)NumberOfBytes;

				byte[] WriteBuffer =  new byte[] {AT89LPLinkOpcodes.READ_MROW,
				 								   bAddressHigh,
				 								   bAddressLo,
				 								   bNumberOfBytes};
				_WritePortData(WriteBuffer,0,WriteBuffer.GetLength(0));
				bPortRetVal = new byte[NumberOfBytes];
				_ReadInBuffer(bPortRetVal);
			}

			return bPortRetVal;
		}

		/// <summary>
		/// For each of the 16 map bytes, sends a link-control opcode and then a data pair of index
		/// and value. It stops with false at the first failed write, leaving earlier entries
		/// already sent.
		/// </summary>
		public bool WriteSFRMapTable()
		{
			if( _DebugSessionInitialized == false )
			{
				return false;
			}

			for( int ii = 0; ii < LP51ID2_SFR_MAP.GetLength(0); ii++ )
			{
				byte SFRMapValue = (byte)LP51ID2_SFR_MAP.GetValue(ii);

				byte[] LinkOpcode = {AT89LPLinkOpcodes.WRITE_SFR_MAP_TABLE};
				if(_WritePortLinkControl(LinkOpcode,0,1) == false )
				{
					return false;
				}
				
				byte[] WriteBuffer1 = new byte[] {(byte)ii,SFRMapValue };
				if( _WritePortData(WriteBuffer1,0,WriteBuffer1.GetLength(0)) == false)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Brings up the debug session in a fixed order: link reset, handshake, optional version-2
		/// handshake, ISP handshake, baud, reset type, and test break. It then resumes, enters
		/// programming mode, erases the chip and rewrites the user fuses with the chosen clock
		/// source. Every step must succeed or the method returns false at once.
		/// </summary>
		public override bool EnableTargetOCD(int ClockSource, int LinkVersion)
		{
			byte bRetVal;

			if( _InterfacePortTalk.Write(new byte[] {AT89LPLinkOpcodes.LINK_RESET},0,1) == false )
			{
				return false;
			}

			// The one-second pause follows the link reset and comes before the first handshake
			// byte is sent.
			System.Threading.Thread.Sleep(1000);

			if( _InterfacePortTalk.Write(new byte[] {AT89LPLinkOpcodes.LINK_HANDSHAKE},0,1) == false )
			{
				return false;
			}

			// The handshake byte must be echoed back unchanged; any other reply ends the attempt.
			bRetVal = _InterfacePortTalk.Read();
			//if we did not get a response from target we can't enable ocd
			if( bRetVal != AT89LPLinkOpcodes.LINK_HANDSHAKE)
			{
				return false;
			}

			// For link version 2, the reply to the version-2 handshake must not be that same byte
			// and must be the plain handshake byte.
			if( LinkVersion == AT89LPLinkOpcodes.LINK_VERSION2 )
			{
				if(_InterfacePortTalk.Write(new byte[] {AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2},0,1) == false )
				{
					return false;
				}

				bRetVal = _InterfacePortTalk.Read();
				//if we did not get a response from target we can't enable ocd
				if( bRetVal == AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2 )
				{
					return false;
				}

				if( bRetVal != AT89LPLinkOpcodes.LINK_HANDSHAKE )
				{
					return false;
				}
			}

			if( _InterfacePortTalk.Write(new byte[] {AT89LPLinkOpcodes.LINK_HANDSHAKE_ISP},0,1) == false )
			{
				return false;
			}

			//set the mode to test_setup_ocd
			{			
				// The baud value follows this link-control opcode as a separate data byte.
				byte[] LinkOpcode = new byte[] {AT89LPLinkOpcodes.SET_BAUD_RATE};
				if(_WritePortLinkControl(LinkOpcode,0,1) == false )
				{
					return false;
				}
			}
			
			ResetBaud();
			if( _WritePortData(new byte[] {_BaudValue},0,1) == false )
			{
				return false;
			}
			// Polarity is forced to the default here, so with DEFAULT_RESET_POLARITY 0 the first
			// branch is taken and the ISP type byte sent is 0x00.
			SetResetPolarity(DEFAULT_RESET_POLARITY);
			byte TargetISPType = 0x00;
			if( _ResetPolarity == LO_RESET_POLARITY )
			{
				TargetISPType = ISP_TYPE_RESET_ACTIVE_LO;
			}
			else if( _ResetPolarity == HI_RESET_POLARITY )
			{
				TargetISPType = ISP_TYPE_RESET_ACTIVE_HI;
			}
			else
			{
				return false;
			}

			{			
				// The ISP type chosen above follows this control opcode as a data byte.
				byte[] LinkOpcode = {AT89LPLinkOpcodes.SET_TARGET_WR_TYPE};
				if(_WritePortLinkControl(LinkOpcode,0,1) == false )
				{
					return false;
				}
			}            
			if( _WritePortData(new byte[] {TargetISPType},0,1) == false )
			{
				return false;
			}
			
			System.Diagnostics.Trace.WriteLine("About to write AT89LPLinkOpcodes.TEST_BREAK");
			// After TEST_BREAK the target must report execution mode before the session flag is
			// set.
			if( _WritePortData(new byte[] { AT89LPLinkOpcodes.TEST_BREAK},0,1) == false )
			{
				return false;
			}
			System.Diagnostics.Trace.WriteLine("About to to read after write AT89LPLinkOpcodes.TEST_BREAK");
			bRetVal = _InterfacePortTalk.Read();
			//if we did not get a response from target we can't enable ocd
			if( bRetVal != AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE )
			{
				return false;
			}

			//set debug session to true
			_DebugSessionInitialized = true;

			// _DebugSessionInitialized has just been set because the fuse reads and writes below
			// send nothing without it. It stays true even if a later step returns false.
			System.Diagnostics.Trace.WriteLine("About to call ResetTargetAndResume()");		
			if(ResetTargetAndResume() == false)
			{
				return false;
			}

			System.Diagnostics.Trace.WriteLine("About to read after ResetTargetAndResume()");
			// After ResetTargetAndResume, exactly one status byte of 0x00 must arrive and the
			// receive buffer must then be empty.
			bRetVal = _InterfacePortTalk.Read();
			//if we did not get a response from target we can't enable ocd
			if( bRetVal != 0x00 )
			{
				return false;
			}
			System.Diagnostics.Trace.WriteLine("About to check _GetBytesInBuffer() after ResetTargetAndResume()");
			if( _GetBytesInBuffer() != 0 )
			{
				return false;
			}

			System.Diagnostics.Trace.WriteLine("Calling EnterProgramming");		
			if(EnterProgramming()==false)
			{
				return false;
			}

			System.Diagnostics.Trace.WriteLine("Calling read ProgrammingEnable()");		
			if(ProgrammingEnable() == false)
			{
				return false;
			}
			
			if(ChipErase()==false)
			{
				return false;
			}

			//get the fuse settings
			byte[] LPFuseA_1 = ReadUserFuses(0,64);
			// The 128 fuse bytes are read as two 64-byte halves. Only the first half is modified
			// below; the second is written back exactly as read.
			byte[] LPFuseA_2 = ReadUserFuses(64,64);

			// Byte 4 is set to 0xFF and byte 9 to 0x00. Bytes 0 and 1 take the pattern named by
			// ClockSource. An unlisted ClockSource leaves bytes 0 and 1 as read.
			LPFuseA_1[4] = ((byte)0xFF);
			LPFuseA_1[9] = ((byte)0x00);			//ISP_TYPE;
			if( ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_00 )
			{
				LPFuseA_1[0] = ((byte)0x00);	
				LPFuseA_1[1] = ((byte)0x00);	
			}
			else if( ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_00 )
			{
				LPFuseA_1[0] = ((byte)0xFF);	
				LPFuseA_1[1] = ((byte)0x00);
			}
			else if( ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_FF )
			{
				LPFuseA_1[0] = ((byte)0x00);
				LPFuseA_1[1] = ((byte)0xFF);
			}
			else if( ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_FF )
			{
				LPFuseA_1[0] = ((byte)0xFF);
				LPFuseA_1[1] = ((byte)0xFF);
			}

			System.Diagnostics.Trace.WriteLine("---> Printing first half page of fuse buffer");
			// Traces the 64 first-half bytes that are about to be written.
			for(int ii = 0; ii < 64; ii++)
				System.Diagnostics.Trace.WriteLine("Writing back at: 0x" + LPFuseA_1[ii].ToString("X2"));
			System.Diagnostics.Trace.WriteLine("---> Done printing first half page of fuse buffer");
			
			System.Diagnostics.Trace.WriteLine("Calling EraseAndWriteUserFuses");
			// The first half is erased and written; the second half is written without an erase.
			if(EraseAndWriteUserFuses(0,64,LPFuseA_1)==false)
			{
				return false;
			}
			
			System.Diagnostics.Trace.WriteLine("Calling ReadFirmwareStatus");
			ReadFirmwareStatus();

			System.Diagnostics.Trace.WriteLine("Calling WriteUserFuses");
			if(WriteUserFuses(64,64,LPFuseA_2)==false)
			{
				return false;
			}

			System.Diagnostics.Trace.WriteLine("Calling ReadFirmwareStatus");
			ReadFirmwareStatus();

			System.Diagnostics.Trace.WriteLine("Calling ReadUserFuses so that I can verify what I just wrote");
			// The read-back is compared byte by byte, but mismatches are only traced here. Only
			// bytes 9, 0 and 1 of the first half can fail the method, in the checks after the
			// programming exit.
			byte[] RBuffer1 = ReadUserFuses(0,64);
			byte[] RBuffer2 = ReadUserFuses(64,64);
			for(int ii = 0; ii < 64; ii++)
			{
				if( LPFuseA_1[ii] != RBuffer1[ii] )
				{
					System.Diagnostics.Trace.WriteLine("Error in verify fuse write @ index: " + ii.ToString() + " . I wrote: 0x" + LPFuseA_1[ii].ToString("X2") + " I read: 0x" +  RBuffer1[ii].ToString("X2") +"."); 
				}
			}
			for(int ii = 0; ii < 64; ii++)
			{
				if( LPFuseA_2[ii] != RBuffer2[ii] )
				{
					System.Diagnostics.Trace.WriteLine("Error in verify fuse write @ index: " + (ii+64).ToString() + " . I wrote: 0x" + LPFuseA_2[ii].ToString("X2") + " I read: 0x" +  RBuffer2[ii].ToString("X2") +"."); 
				}
			}
			System.Diagnostics.Trace.WriteLine("Done testing the fuses that I wrote"); 

			//call exit behaviors
			System.Diagnostics.Trace.WriteLine("Calling ExitProgrammingAndResume");
			ExitProgrammingAndResume();

			// After ExitProgrammingAndResume, exactly one byte must be waiting, it must be the
			// status 0x00, and nothing may remain in the port buffer.
			int iRetValue = _WaitOnByteInBuffer();
			if( iRetValue != 1 )
			{
				return false;
			}

			bRetVal = _GetStatusByteInBuffer();
			if( bRetVal != 0x00 )
			{
				return false;
			}

			uint uRetValue = 0;
			uRetValue = _InterfacePortTalk.GetBytesInBuffer();
			if( uRetValue != 0 )
			{
				return false;
			}

			//ISP Type must read back as 0x00
			if( RBuffer1[9] != 0x00 )
			{
				return false;
			}

			// Checks that bytes 0 and 1 read back match the clock pattern written. For an unlisted
			// ClockSource no check is made.
			if( ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_00 )
			{
				if( (RBuffer1[0] != 0x00) || (RBuffer1[1] != 0x00) )
				{
					return false;
				}
			}
			else if( ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_00 )
			{
				if( (RBuffer1[0] != 0xFF) || (RBuffer1[1] != 0x00) )
				{
					return false;
				}
			}
			else if( ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_FF )
			{
				if( (RBuffer1[0] != 0x00) || (RBuffer1[1] != 0xFF) )
				{
					return false;
				}
			}
			else if( ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_FF )
			{
				if( (RBuffer1[0] != 0xFF) || (RBuffer1[1] != 0xFF) )
				{
					return false;
				}
			}

			System.Diagnostics.Trace.WriteLine("Successfully returning from EnableTargetOcd(). There are: " + uRetValue.ToString() + " on the serial port.");

			return true;
		}

		/// <summary>
		/// An OCD client gets reset code 0x01. Any other client gets 0x00 when polarity is 0 and
		/// 0x10 for every other polarity value. The link reset itself is done by the base
		/// ResetLinkCore.
		/// </summary>
		public byte ResetLink(byte ClientType, int LinkVersion)
		{
			byte bResetIspCode = 0;
			if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
			{
				bResetIspCode = 0x01;
			}
			else if (_ResetPolarity == 0)
			{
				bResetIspCode = (byte)ISP_TYPE_RESET_ACTIVE_LO;
			}
			else
			{
				bResetIspCode = (byte)ISP_TYPE_RESET_ACTIVE_HI;
			}

			return base.ResetLinkCore(ClientType, LinkVersion, bResetIspCode);
		}

		/// <summary>
		/// Returns the high byte of the page start. Code pages start at Page &lt;&lt; 7 and data
		/// pages at Page &lt;&lt; 5; any other page size gives page start 0. For example, code page
		/// 511 gives 0xFF80, so the result is 0xFF.
		/// </summary>
		private static byte _GetAddressHigh(int Page, int PageSize)
		{
			byte bRetVal = 0;

			uint PageStart = 0;

			if( PageSize == PAGE_SIZE_CODE )
			{
				PageStart = (uint)(Page << 7);
			}
			else if( PageSize == PAGE_SIZE_DATA )
			{
				PageStart = (uint)(Page << 5);
			}
			uint PageStartLP = PageStart & 0xFF00;
			bRetVal = (byte)(PageStartLP >> 8);

			return bRetVal;
		}

		/// <summary>
		/// Returns the low byte of the page start ORed with PageIndex. Code page starts end in 0x00
		/// or 0x80 and valid indexes are below 128, so the index fits the low 7 bits. Data page
		/// starts are multiples of 32 and their indexes fit the low 5 bits.
		/// </summary>
		private static byte _GetAddressLo(int Page, int PageIndex, int PageSize)
		{
			byte bRetVal = 0;

			uint PageStart = 0;
			if( PageSize == PAGE_SIZE_CODE )
			{
				PageStart = (uint)(Page << 7);
			}
			else if( PageSize == PAGE_SIZE_DATA )
			{
				PageStart = (uint)(Page << 5);
			}
			uint PageStartLP = PageStart & 0x00FF;
			// For example, code page 3 has low byte 0x80; with index 10 the result is 0x8A.
			bRetVal = (byte)(PageStartLP | (byte)PageIndex);

			return bRetVal;
		}

		/// <summary>
		/// Counts the set bits across all map bytes; the first map byte 0xEF alone contributes 7.
		/// </summary>
		private int _GetNumberOfSFRRegisters()
		{
			int RetVal = 0;

			for(int ii = 0; ii < LP51ID2_SFR_MAP.GetLength(0); ii++)
			{
				uint SFRArray = (uint)LP51ID2_SFR_MAP[ii];
			
				for(int jj = 0; jj < 8; jj++)
				{
					// Shifts the byte right by jj and tests the lowest bit, so each of the eight
					// bit positions is counted once.
					uint SFRArrayByte = SFRArray >> jj;
					if( (SFRArrayByte & 0x01) == 0x01 )
					{
						RetVal++;
					}
				}
			}

			return RetVal;
		}

		/// <summary>
		/// Maps polarity 0 to the active-low ISP type and every other value to active high, the
		/// same rule ResetLink uses for non-OCD clients.
		/// </summary>
		private byte _GetTargetISPType()
		{
			byte BRetVal = 0;
			if (_ResetPolarity == LO_RESET_POLARITY)
			{
				BRetVal = ISP_TYPE_RESET_ACTIVE_LO;
			}
			else
			{
				BRetVal = ISP_TYPE_RESET_ACTIVE_HI;
			}

			return BRetVal;
		}

		/// <summary>
		/// Computes 256 minus the rounded-up value of 44.236 times the divisor over the frequency.
		/// The default 8.0 with divisor 1 gives 250. Results outside 0 to 255 are possible and are
		/// filtered by CreateBaud.
		/// </summary>
		private int _CalculateBaud(double TargetFrequency, uint TargetDivisor)
		{
			int BRetVal = 0;

			BRetVal = 256 - (int)Math.Ceiling(44.236 * TargetDivisor / TargetFrequency);

			return BRetVal;
		}

		/// <summary>
		/// Called during COM registration of the assembly. Marks the class's CLSID as implementing
		/// one component category by adding a subkey under Implemented Categories.
		/// </summary>
		[ComRegisterFunction]
		[ComVisible(true)]
		public static void RegisterFunction(Type t)
		{
			Console.WriteLine("Invoked by the system since Registration is occuring ...");
 
			string KeyPath;
			RegistryKey regKey;
			// Guid.ToString returns the GUID without braces, so the braces are added to match the
			// CLSID key name.
			KeyPath = @"\CLSID\{" + t.GUID.ToString() + @"}\Implemented Categories";
			Console.WriteLine(t.GUID.ToString());
			regKey = Registry.ClassesRoot.OpenSubKey(KeyPath, true);
 
			// If the Implemented Categories key does not exist, nothing is created and
			// registration proceeds silently.
			if(regKey != null)
			{
				regKey.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
			}
		}
 
		/// <summary>
		/// Reverses RegisterFunction by deleting the same category subkey. The two category GUID
		/// strings must stay identical for unregistration to find the key.
		/// </summary>
		[ComVisible(true), ComUnregisterFunction]
		public static void UnRegisterFunction(Type t)
		{
			Console.WriteLine("Invoked by the system since Unregistration is occuring ...");
			
			string KeyPath;
			RegistryKey regKey;
			KeyPath = @"\CLSID\{" + t.GUID.ToString() + @"}\Implemented Categories";
 
			regKey = Registry.ClassesRoot.OpenSubKey(KeyPath, true);
 
			if(regKey != null)
			{
				regKey.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
			}
		}
	}
}
