/*
 * Describes a 2K-flash AT89LP214 target to the host tool and drives it over the link inherited
 * from AT89LPCoreOcd. Most members return fixed constants: memory sizes, page geometry, capability
 * flags, labels and a 16-byte SFR bitmap. The memory methods turn a page and an offset into a
 * two-byte address and send one link frame: opcode, address high, address low, count, then any
 * payload. Read methods then pull NumberOfBytes back through _ReadInBuffer. Each of these returns
 * false or null until EnableTargetOCD has set _DebugSessionInitialized. EnableTargetOCD resets and
 * handshakes with the target, sets baud and reset type, writes clock fuses, then verifies them.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using IxbeTo;

namespace AT89Devices
{
	/// <summary>
	/// Device implementation for one chip. The transport, the _BaudValue field, the session flag
	/// and the core commands such as ResetTargetAndResume come from AT89LPCoreOcd.
	/// </summary>
	public class AT89LP214 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
	{
		/// <summary>
		/// Holds LO_RESET_POLARITY or HI_RESET_POLARITY as set by SetResetPolarity. ResetLink reads
		/// it to choose the ISP reset byte.
		/// </summary>
		private int _ResetPolarity;
		/// <summary>
		/// Frequency used for the current _BaudValue. It changes only together with
		/// _TargetClockDivisor and _BaudValue, in the constructor, ResetBaud or a successful
		/// CreateBaud.
		/// </summary>
		private double _TargetFrequency;
		/// <summary>
		/// Clock divisor paired with _TargetFrequency in the baud calculation. It is never zero,
		/// because CreateBaud rejects zero.
		/// </summary>
		private uint _TargetClockDivisor;
		private string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";
		private string _DeviceBuild = "LP214. Blue.";
		/// <summary>
		/// GetDeviceSignature returns this array itself. readonly fixes only the reference, so a
		/// caller that changes the returned array changes it for this instance.
		/// </summary>
		private readonly byte[] LP214AtmelSignature = new byte[] {0x1E, 0x28, 0xFF};

		public const double DEFAULT_TARGET_FREQUENCY = 8.0;

		/// <summary>
		/// Starts from the same baud defaults that ResetBaud restores, so GetBaud is valid before
		/// any link exists.
		/// </summary>
		public AT89LP214() 
		{
			_ResetPolarity = AT89LP214.DEFAULT_RESET_POLARITY;
			_TargetFrequency = AT89LP214.DEFAULT_TARGET_FREQUENCY;
			_TargetClockDivisor = 1;
			_BaudValue = (byte)_CalculateBaud(_TargetFrequency, _TargetClockDivisor);
		}

		public string GetDeviceClientBuild()
		{
			return _DeviceClientBuild;
		}

		public string GetDeviceBuild()
		{
			return _DeviceBuild;
		}
	
		// constants
		public const string	Vendor	= "Atmel";
		public const string	DeviceType	= "AT89LP";
		public const string DeviceName	= "AT89LP214";
		
		// This should be a reasonably long, human readable description.
		public const string DeviceDescription   = "This is a short description of AT89LP214";
		
		// For flash and EEROM label such as:
		// (100k x 8) FLASH and (2k x 8) EEROM Non-Volatile Memory
		// (2k x 8) Flash and (128 x 8) SRAM On-Chip Memory
		// (4k x 8) FLASH/Code and (128 x 8) XAD (TFR) Non-Volatile Memory
		public const string	FlashLabel	= "(2k x 8 FLASH/Code)";
		public const string	EERomLabel	= "";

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

		/// <summary>
		/// Returns the shared signature array, not a copy.
		/// </summary>
		public byte[] GetDeviceSignature()
		{
			return LP214AtmelSignature;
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
			return AT89LP214.EERomLabel;
		}

		// memory map constants:
		public const uint	FLASHBASE	= 0x0000;
		/// <summary>
		/// 0x0800 is 2048 bytes, which equals NUMBER_OF_CODE_PAGES (64) times PAGE_SIZE_CODE (32).
		/// That is why a page of 63 maps to the last address range, 0x07E0 to 0x07FF.
		/// </summary>
		public const uint	FLASHLEN	= 0x0800;
		public const uint	EEROMBASE	= 0x0000;
		/// <summary>
		/// Zero lengths here match the data, EEROM and XRAM methods below, which return false, null
		/// or zero without touching the link.
		/// </summary>
		public const uint	EEROMLEN	= 0x0000;
		public const uint	EDATABASE	= 0x0000;
		public const uint	EDATALEN	= 0x0000;
		public const uint	XDATABASE	= 0x0000;
		public const uint	XDATALEN	= 0x0000;

		public uint GetFlashBase()
		{
			return AT89LP214.FLASHBASE;
		}

		public uint GetFlashLength()
		{
			return AT89LP214.FLASHLEN;
		}

		public uint GetEERomhBase()
		{
			return AT89LP214.EEROMBASE;
		}

		public uint GetEERomLength()
		{
			return AT89LP214.EEROMLEN;
		}

		public uint GetEDataBase()
		{
			return AT89LP214.EDATABASE;
		}

		public uint GetEDataLength()
		{
			return AT89LP214.EDATALEN;
		}

		public uint GetXDataBase()
		{
			return AT89LP214.XDATABASE;
		}

		public uint GetXDataLength()
		{
			return AT89LP214.XDATALEN;
		}

		// signature constants:
		public const uint ATMEL_SIGNATURE_BASE	= 0x0000;
		/// <summary>
		/// 0x40 is 64 bytes, the span of NUMBER_OF_USER_SIGNATURE_PAGES (2) times 32. The user
		/// signature methods build their addresses from Page and PageIndex alone and do not add
		/// this base.
		/// </summary>
		public const uint USER_SIGNATURE_BASE	= 0x40;

		// page constants:
		public const int PAGE_SIZE_CODE					= 32;
		/// <summary>
		/// Bounds Page in the code page methods: a Page of 64 or more is rejected. A PageIndex or
		/// NumberOfBytes above 32 is also rejected.
		/// </summary>
		public const int NUMBER_OF_CODE_PAGES			= 64;
		/// <summary>
		/// No data pages, consistent with DATA being false.
		/// </summary>
		public const int PAGE_SIZE_DATA					= 0x0;
		public const int NUMBER_OF_DATA_PAGES			= 0x0;
		public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 1;
		/// <summary>
		/// The user signature methods accept only Page 0 or 1.
		/// </summary>
		public const int NUMBER_OF_USER_SIGNATURE_PAGES	= 2;

		public int GetPageSizeCode()
		{
			return AT89LP214.PAGE_SIZE_CODE;
		}

		public int GetPageSizeData()
		{
			return AT89LP214.PAGE_SIZE_DATA;
		}

		public int GetNumberOfCodePages()
		{
			return AT89LP214.NUMBER_OF_CODE_PAGES;
		}

		public int GetNumberOfDataPages()
		{
			return AT89LP214.NUMBER_OF_DATA_PAGES;
		}

		public int GetNumberOfAtmelSignaturePages()
		{
			return AT89LP214.NUMBER_OF_ATMEL_SIGNATURE_PAGES;
		}

		public int GetNumberOfUserSignaturePages()
		{
			return AT89LP214.NUMBER_OF_USER_SIGNATURE_PAGES;
		}

		public uint GetAtmelSignatureBase()
		{
			return ATMEL_SIGNATURE_BASE;
		}
		public uint GetUserSignatureBase()
		{
			return USER_SIGNATURE_BASE;
		}

		// The blank value
		public const byte BLANKVAL = 0xFF;

		public byte GetBlankValue()
		{
			return BLANKVAL;
		}

		// has memory constants:
		public const bool CODE	= true;
		public const bool DATA	= false;
		public const bool EDATA	= false;
		public const bool IMPLEMENTS_OCD = true;

		public bool GetHasDataMemory()
		{
			return AT89LP214.DATA;
		}

		public bool GetHasCodeMemory()
		{
			return AT89LP214.CODE;
		}

		public bool GetHasEDataMemory()
		{
			return AT89LP214.EDATA;
		}	

		public bool GetHasOCD()
		{
			return AT89LP214.IMPLEMENTS_OCD;
		}

		// SFR map stuff
		public int GetNumberOfSFRRegisters()
		{
			// Counts set bits across the SFR bitmap, so the count follows any change made through
			// SetSFRMap.
			return(this._GetNumberOfSFRRegisters());
		}

		/// <summary>
		/// Returns the live map array. Changes made by SetSFRMap are visible through an array
		/// obtained earlier.
		/// </summary>
		public byte[] GetSFRMap()
		{
			return LP214_SFR_MAP;
		}

		/// <summary>
		/// Replaces the map in place, element by element, so references handed out by GetSFRMap
		/// stay valid. Input of any other length is refused and returns false with the map
		/// unchanged. A null argument throws on GetLength.
		/// </summary>
		public bool SetSFRMap(byte[] SFRMap)
		{
			bool Status = false;
			if(SFRMap.GetLength(0) == LP214_SFR_MAP.GetLength(0))
			{
				for(int i = 0; i < LP214_SFR_MAP.GetLength(0); i++)
				{
					// SetValue and GetValue box each byte. That works because both arrays are
					// byte[].
					LP214_SFR_MAP.SetValue(SFRMap.GetValue(i), i);
				}
				
				Status = true;
			}
			return Status;
		}

		// This device has implemented ALL of these registers
		public bool ImplementsSFRRegister(byte SFRRegister)
		{
			// Answers true for every register number without consulting LP214_SFR_MAP, so it can
			// disagree with the bitmap.
			return true;
		}

		// Reset polarity constants:
		private const int DEFAULT_RESET_POLARITY	= LO_RESET_POLARITY;
		private const int LO_RESET_POLARITY			= 0;
		private const int HI_RESET_POLARITY			= 1;
		private const bool IMPLEMENTS_LO_RESET_POLARITY	= true;
		private const bool IMPLEMENTS_HI_RESET_POLARITY = false;
		/// <summary>
		/// Returned by _GetTargetISPType.
		/// </summary>
		private const byte OCD_WR_TYPE = 0x00;
		/// <summary>
		/// Both ISP reset-type values are 0x00. Because of this, ResetLink produces the same reset
		/// byte for either polarity.
		/// </summary>
		private const byte ISP_TYPE_RESET_ACTIVE_LO = 0x00;
		private const byte ISP_TYPE_RESET_ACTIVE_HI = 0x00;

		// Clock source rejected by EnableTargetOCD
		private const int UNSUPPORTED_CLOCK_SOURCE = 1;

		// Link control byte sent before each SFR map entry
		private const byte SFR_MAP_LINK_CONTROL = 0x70;

		public int GetDefaultResetPolarity()
		{
			return AT89LP214.DEFAULT_RESET_POLARITY;
		}

		public bool ImplementsHiResetPolarity()
		{
			return AT89LP214.IMPLEMENTS_HI_RESET_POLARITY;
		}

		public bool ImplementsLoResetPolarity()
		{
			return AT89LP214.IMPLEMENTS_LO_RESET_POLARITY;
		}

		/// <summary>
		/// Stores any int without checking it against the two polarity constants. EnableTargetOCD
		/// overwrites it with the default during link setup.
		/// </summary>
		public void SetResetPolarity(int ResetPolarity)
		{
			_ResetPolarity = ResetPolarity;

			return;
		}

		public int GetResetPolarity()
		{
			int ResetPolarity	= _ResetPolarity;
			
			return ResetPolarity;
		}

		public double GetTargetFrequency()
		{
			return _TargetFrequency;
		}
		
		/// <summary>
		/// Returns the divisor currently in use, the one last accepted by CreateBaud or set by the
		/// constructor or ResetBaud.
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
		/// Restores the constructor's defaults. EnableTargetOCD calls it before sending the baud
		/// byte, so a value from an earlier CreateBaud is not what goes to the target there.
		/// </summary>
		public void ResetBaud()
		{
			_TargetFrequency = DEFAULT_TARGET_FREQUENCY;
			_TargetClockDivisor	= 1;
			_BaudValue = (byte)_CalculateBaud(_TargetFrequency, _TargetClockDivisor);
		}

		/// <summary>
		/// Accepts a frequency and divisor only when the reload value fits a byte. On refusal all
		/// three baud fields keep their old values. Example: 0.2 with divisor 1 gives 44.236/0.2 =
		/// 221.18, ceiling 222, reload 34, which is accepted. 0.1 gives ceiling 443 and reload
		/// -187, which is refused.
		/// </summary>
		public bool CreateBaud(double Frequency, uint Divisor)
		{
			bool Status = false;

			// A zero frequency would make the quotient infinite before the int cast, so it is
			// screened out first. A zero divisor yields 256, which the range check would also
			// refuse.
			if(Frequency == 0 || Divisor == 0)
			{
				return false;
			}

			int CalculatedBaud = _CalculateBaud(Frequency, Divisor);

			// Negative frequencies fail here too. For example, -1.0 gives a ceiling of -44, so the
			// reload is 300.
			if(CalculatedBaud >= 0 && CalculatedBaud <= 255)
			{
				_BaudValue = (byte)CalculatedBaud;
				_TargetFrequency = Frequency;
				_TargetClockDivisor = Divisor;

				Status = true;

			}
			else
			{				
				Status = false;
			}

			return Status;
		}

		/// <summary>
		/// No XRAM on this part (XDATALEN is 0). It returns 0 without any link traffic.
		/// </summary>
		public override byte ReadXRamLocation()
		{
			byte		Status	= 0x00;

			return Status;			
		}

		/// <summary>
		/// Always reports failure without sending anything.
		/// </summary>
		public override bool WriteXRamLocation(byte Value)
		{
			bool	Status	= false;

			return Status;
		}

		/// <summary>
		/// Loads bytes into the page buffer at offset PageIndex within page 0, so the high address
		/// byte is always 0. Sends one frame: the opcode, the two address bytes, the count, and
		/// then the first NumberOfBytes bytes of Buffer.
		/// </summary>
		public bool LoadPageBuffer(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;
			if(_DebugSessionInitialized)
			{
				byte[] NewBuffer, CmdBuffer;
				int i;

				// PageIndex 32 or more would set bit 5, which _GetAddressLo would merge into the
				// page bits, so it is refused.
				if(PageIndex >= AT89LP214.PAGE_SIZE_CODE)
				{
					return false;
				}

				if(NumberOfBytes > AT89LP214.PAGE_SIZE_CODE)
				{
					return false;
				}

				byte AddressHigh	= 0x00;
				// With page 0, the low byte is just PageIndex. For example, PageIndex 5 gives
				// 0x05.
				byte AddressLo		= _GetAddressLo(0, PageIndex);
				// The count and the bytes appended from Buffer both come from NumberOfBytes.
				byte Bytes			= (byte) (NumberOfBytes);
				
				byte[] LCLCmdBuffer = 
				{
					AT89LPLinkOpcodes.LOAD_PAGE_BUFFER,
					AddressHigh, 
					AddressLo, 
					Bytes
				};

				CmdBuffer = LCLCmdBuffer;				

				// The four header bytes and the payload go into one array, so a single
				// _WritePortData call carries the whole frame. Buffer must hold at least
				// NumberOfBytes bytes.
				NewBuffer = new byte[CmdBuffer.GetLength(0) + NumberOfBytes];

				// Indices 0 to 3 copy the header. From index 4 on, the payload is read from Buffer
				// at i - 4.
				for (i = 0; i < NewBuffer.GetLength(0); i++)
				{
					if (i < CmdBuffer.GetLength(0))
					{
						NewBuffer[i] = CmdBuffer[i];
					}
					else
					{
						NewBuffer[i] = Buffer[(i-CmdBuffer.GetLength(0))];
					}
				}

				// The method's result is the result of this single write.
				Status = _WritePortData(NewBuffer, 0, NewBuffer.GetLength(0));
			}

			return Status;
		}

		/// <summary>
		/// Writes up to one page of code at Page and PageIndex, as one combined frame like
		/// LoadPageBuffer.
		/// </summary>
		public bool WriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;
			if(_DebugSessionInitialized)
			{
				byte[] NewBuffer, CmdBuffer;
				int i;

				if(Page >= AT89LP214.NUMBER_OF_CODE_PAGES)
				{
					return false;
				}

				if(PageIndex >= AT89LP214.PAGE_SIZE_CODE)
				{
					return false;
				}

				if(NumberOfBytes > AT89LP214.PAGE_SIZE_CODE)
				{
					return false;
				}

				// Page 10 with PageIndex 3: 10 << 5 is 0x140, so the high byte is 0x01 and the low
				// byte is 0x40 | 0x03, which is 0x43.
				byte AddressHigh	= _GetAddressHigh(Page);
				byte AddressLo		= _GetAddressLo(Page, PageIndex);
				byte Bytes			= (byte) (NumberOfBytes);
				
				byte[] LCLCmdBuffer = 
				{
					AT89LPLinkOpcodes.WRITE_CODE_PAGE,
					AddressHigh, 
					AddressLo, 
					Bytes
				};

				CmdBuffer = LCLCmdBuffer;				

				NewBuffer = new byte[CmdBuffer.GetLength(0) + NumberOfBytes];

				for (i = 0; i < NewBuffer.GetLength(0); i++)
				{
					if (i < CmdBuffer.GetLength(0))
					{
						NewBuffer[i] = CmdBuffer[i];
					}
					else
					{
						NewBuffer[i] = Buffer[(i-CmdBuffer.GetLength(0))];
					}
				}

				Status = _WritePortData(NewBuffer, 0, NewBuffer.GetLength(0));
			}

			return Status;
		}

		/// <summary>
		/// Same frame layout and limits as WriteCodePage. Only the opcode differs.
		/// </summary>
		public bool EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;
			if(_DebugSessionInitialized)
			{
				byte[] NewBuffer, CmdBuffer;
				int i;

				if(Page >= AT89LP214.NUMBER_OF_CODE_PAGES)
				{
					return false;
				}

				if(PageIndex >= AT89LP214.PAGE_SIZE_CODE)
				{
					return false;
				}

				if(NumberOfBytes > AT89LP214.PAGE_SIZE_CODE)
				{
					return false;
				}

				byte AddressHigh	= _GetAddressHigh(Page);
				byte AddressLo		= _GetAddressLo(Page, PageIndex);
				byte Bytes			= (byte) (NumberOfBytes);
				
				byte[] LCLCmdBuffer = 
				{
					AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE,
					AddressHigh, 
					AddressLo, 
					Bytes
				};

				CmdBuffer = LCLCmdBuffer;				

				NewBuffer = new byte[CmdBuffer.GetLength(0) + NumberOfBytes];

				for (i = 0; i < NewBuffer.GetLength(0); i++)
				{
					if (i < CmdBuffer.GetLength(0))
					{
						NewBuffer[i] = CmdBuffer[i];
					}
					else
					{
						NewBuffer[i] = Buffer[(i-CmdBuffer.GetLength(0))];
					}
				}

				Status = _WritePortData(NewBuffer, 0, NewBuffer.GetLength(0));
			}
			return Status;
		}

		/// <summary>
		/// Returns null when the session is not up or any bound check fails. Otherwise it returns a
		/// new array of NumberOfBytes filled by _ReadInBuffer.
		/// </summary>
		public byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
		{
			byte[] Status = null;
			if(_DebugSessionInitialized)
			{
				if(Page >= AT89LP214.NUMBER_OF_CODE_PAGES)
				{
					return null;
				}

				if(PageIndex >= AT89LP214.PAGE_SIZE_CODE)
				{
					return null;
				}

				if(NumberOfBytes > AT89LP214.PAGE_SIZE_CODE)
				{
					return null;
				}

				byte AddressHigh	= _GetAddressHigh(Page);
				byte AddressLo		= _GetAddressLo(Page, PageIndex);
				byte Bytes			= (byte) (NumberOfBytes);
				
				byte[] CmdBuffer = 
				{
					AT89LPLinkOpcodes.READ_CODE_PAGE,
					AddressHigh, 
					AddressLo, 
					Bytes
				};

				// The header goes out first. The reply is read only after this write.
				_WritePortData(CmdBuffer, 0, CmdBuffer.GetLength(0));

				// The array length tells _ReadInBuffer how many bytes to take. A NumberOfBytes of
				// 0 yields an empty array.
				Status = new byte[NumberOfBytes];
				
				_ReadInBuffer(Status);
			}
			return Status;
		}

		/// <summary>
		/// Byte-level code access is not provided. These return false or null without contacting
		/// the target.
		/// </summary>
		public bool WriteCodeByte(int Address, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;
			return Status;
		}
		
		public byte[] ReadCodeByte(int Address, int NumberOfBytes)
		{
			byte[] Status = null;
			return Status;
		}
		/// <summary>
		/// The part has no data memory (DATA is false), so every data page and byte method returns
		/// false or null.
		/// </summary>
		public bool WriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;
			
			return Status;
		}

		public bool EraseAndWriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;
			return Status;
		}
		
		public byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
		{
			byte[] Status = null;
			return Status;
		}
		public bool WriteDataByte(int Address, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;
			return Status;
		}
		
		public byte[] ReadDataByte(int Address, int NumberOfBytes)
		{
			byte[] Status = null;
			return Status;
		}

		/// <summary>
		/// Unlike the code page methods, the header and the payload go out in two separate
		/// _WritePortData calls. The address is page 0 plus PageIndex.
		/// </summary>
		public bool WriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;

			if (_DebugSessionInitialized)
			{
				byte AddressHigh;
				byte AddressLo;
				byte Bytes;

				if (PageIndex >= AT89LP214.PAGE_SIZE_CODE)
				{
					return false;
				}

				if (NumberOfBytes > AT89LP214.PAGE_SIZE_CODE)
				{
					return false;
				}

				AddressHigh = 0x00;
				AddressLo = _GetAddressLo(0, PageIndex);
				Bytes = (byte) (NumberOfBytes);
				
				byte[] CmdBuffer = 
				{
					AT89LPLinkOpcodes.WRITE_USER_FUSES,
					AddressHigh, 
					AddressLo, 
					Bytes
				};

				// The header write's result is discarded. Status reflects only the payload write
				// that follows.
				_WritePortData(CmdBuffer, 0, CmdBuffer.GetLength(0));

				// Here is the "data"
				Status = _WritePortData(Buffer, 0, NumberOfBytes);
			}

			return Status;
		}

		/// <summary>
		/// Same two-write layout and limits as WriteUserFuses, with the erase-and-write opcode.
		/// EnableTargetOCD uses it to commit the clock fuse bytes.
		/// </summary>
		public bool EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;

			if (_DebugSessionInitialized)
			{
				byte AddressHigh;
				byte AddressLo;
				byte Bytes;

				if (PageIndex >= AT89LP214.PAGE_SIZE_CODE)
				{
					return false;
				}

				if (NumberOfBytes > AT89LP214.PAGE_SIZE_CODE)
				{
					return false;
				}

				AddressHigh = 0x00;
				AddressLo = _GetAddressLo(0, PageIndex);
				Bytes = (byte) (NumberOfBytes);
				
				byte[] CmdBuffer = 
				{
					AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES,
					AddressHigh, 
					AddressLo, 
					Bytes
				};

				_WritePortData(CmdBuffer, 0, CmdBuffer.GetLength(0));

				// Here is the "data"
				Status = _WritePortData(Buffer, 0, NumberOfBytes);
			}

			return Status;
		}

		/// <summary>
		/// Sends a header for page 0 at PageIndex and reads NumberOfBytes fuse bytes back.
		/// EnableTargetOCD reads 32 bytes from index 0 twice: once to patch them and once to verify
		/// the write.
		/// </summary>
		public byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
		{
			byte[] Status = null;

			if (_DebugSessionInitialized)
			{
				byte AddressHigh;
				byte AddressLo;
				byte Bytes;

				if (PageIndex >= AT89LP214.PAGE_SIZE_CODE)
				{
					return null;
				}

				if (NumberOfBytes > AT89LP214.PAGE_SIZE_CODE)
				{
					return null;
				}

				AddressHigh = 0x00;
				AddressLo = _GetAddressLo(0, PageIndex);
				Bytes = (byte) (NumberOfBytes);
				
				byte[] CmdBuffer = 
				{
					AT89LPLinkOpcodes.READ_USER_FUSES,
					AddressHigh, 
					AddressLo, 
					Bytes
				};

				_WritePortData(CmdBuffer, 0, CmdBuffer.GetLength(0));

				// Here is the "data"
				Status = new byte[NumberOfBytes];
				
				_ReadInBuffer(Status);
			}

			return Status;
		}
		
		/// <summary>
		/// Hidden fuses are not accessible here. These three return false or null.
		/// </summary>
		public bool WriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;
			return Status;
		}

		public bool EraseAndWriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;			
			return Status;
		}

		public byte[] ReadHiddenFuses(int PageIndex, int NumberOfBytes)
		{
			byte[] Status = null;
			return Status;
		}
		/// <summary>
		/// Lock bits use the same page-0 addressing and two-write layout as the user fuse methods.
		/// </summary>
		public bool WriteLockBits(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;

			if (_DebugSessionInitialized)
			{
				byte AddressHigh;
				byte AddressLo;
				byte Bytes;

				if (PageIndex >= AT89LP214.PAGE_SIZE_CODE)
				{
					return false;
				}

				if (NumberOfBytes > AT89LP214.PAGE_SIZE_CODE)
				{
					return false;
				}

				AddressHigh = 0x00;
				AddressLo = _GetAddressLo(0, PageIndex);
				Bytes = (byte) (NumberOfBytes);
				
				byte[] CmdBuffer = 
				{
					AT89LPLinkOpcodes.WRITE_LOCK_BITS,
					AddressHigh, 
					AddressLo, 
					Bytes
				};

				_WritePortData(CmdBuffer, 0, CmdBuffer.GetLength(0));

				// Here is the "data"
				Status = _WritePortData(Buffer, 0, NumberOfBytes);
			}

			return Status;
		}

		/// <summary>
		/// Same flow as ReadUserFuses with the lock-bit opcode. The result is null on a failed
		/// precondition.
		/// </summary>
		public byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
		{
			byte[] Status = null;

			if (_DebugSessionInitialized)
			{
				byte AddressHigh;
				byte AddressLo;
				byte Bytes;

				if (PageIndex >= AT89LP214.PAGE_SIZE_CODE)
				{
					return null;
				}

				if (NumberOfBytes > AT89LP214.PAGE_SIZE_CODE)
				{
					return null;
				}

				AddressHigh = 0x00;
				AddressLo = _GetAddressLo(0, PageIndex);
				Bytes = (byte) (NumberOfBytes);
				
				byte[] CmdBuffer = 
				{
					AT89LPLinkOpcodes.READ_LOCK_BITS,
					AddressHigh, 
					AddressLo, 
					Bytes
				};

				_WritePortData(CmdBuffer, 0, CmdBuffer.GetLength(0));

				// Here is the "data"
				Status = new byte[NumberOfBytes];
				
				_ReadInBuffer(Status);
			}

			return Status;
		}

		/// <summary>
		/// The single-byte lock-bit calls do no link traffic.
		/// </summary>
		public bool WriteLockBitsByte(byte Value)
		{
			bool Status = false;
			return Status;
		}

		/// <summary>
		/// Returns the fixed byte 0xCC, not a value read from the target.
		/// </summary>
		public byte ReadLockBitsByte()
		{
			byte Status = 0xCC;
			return Status;
		}

		/// <summary>
		/// Page selects one of the two user signature pages. The high address byte is always 0,
		/// because _GetAddressHigh(0) returns 0.
		/// </summary>
		public bool WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;

			if (_DebugSessionInitialized)
			{
				if (Page >= AT89LP214.NUMBER_OF_USER_SIGNATURE_PAGES)
				{
					return false;
				}

				if (PageIndex >= AT89LP214.PAGE_SIZE_CODE)
				{
					return false;
				}

				if (NumberOfBytes > AT89LP214.PAGE_SIZE_CODE)
				{
					return false;
				}

				byte AddressHigh = _GetAddressHigh(0x00);
				// Page 1 with PageIndex 4 gives 0x20 | 0x04, which is 0x24. Any valid page and
				// index stay inside the low byte.
				byte AddressLo = _GetAddressLo(Page, PageIndex);
				byte Bytes = (byte) (NumberOfBytes);
				
				byte[] CmdBuffer = 
				{
					AT89LPLinkOpcodes.WRITE_USER_SIGNATURE,
					AddressHigh, 
					AddressLo, 
					Bytes
				};

				_WritePortData(CmdBuffer, 0, CmdBuffer.GetLength(0));

				// Here is the "data"
				Status = _WritePortData(Buffer, 0, NumberOfBytes);
			}

			return Status;
		}

		/// <summary>
		/// Same addressing and two-write layout as WriteUserSignature, with the erase-and-write
		/// opcode.
		/// </summary>
		public bool EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;

			if (_DebugSessionInitialized)
			{
				byte[] CmdBuffer;

				if (Page >= AT89LP214.NUMBER_OF_USER_SIGNATURE_PAGES)
				{
					return false;
				}

				if (PageIndex >= AT89LP214.PAGE_SIZE_CODE)
				{
					return false;
				}

				if (NumberOfBytes > AT89LP214.PAGE_SIZE_CODE)
				{
					return false;
				}

				byte AddressHigh = _GetAddressHigh(0x00);
				byte AddressLo = _GetAddressLo(Page, PageIndex);
				byte Bytes = (byte) (NumberOfBytes);
				
				byte[] LCLCmdBuffer = 
				{
					AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE,
					AddressHigh, 
					AddressLo, 
					Bytes
				};
				CmdBuffer = LCLCmdBuffer;

				_WritePortData(CmdBuffer, 0, CmdBuffer.GetLength(0));

				// Here is the "data"
				Status = _WritePortData(Buffer, 0, NumberOfBytes);
			}

			return Status;
		}

		/// <summary>
		/// Reads NumberOfBytes from user signature page 0 or 1 using the same address bytes as the
		/// write methods.
		/// </summary>
		public byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
		{
			byte[] Status = null;

			if (_DebugSessionInitialized)
			{
				if (Page >= AT89LP214.NUMBER_OF_USER_SIGNATURE_PAGES)
				{
					return null;
				}

				if (PageIndex >= AT89LP214.PAGE_SIZE_CODE)
				{
					return null;
				}

				if (NumberOfBytes > AT89LP214.PAGE_SIZE_CODE)
				{
					return null;
				}

				byte AddressHigh = _GetAddressHigh(0x00);
				byte AddressLo = _GetAddressLo(Page, PageIndex);
				byte Bytes = (byte) (NumberOfBytes);
				
				byte[] CmdBuffer = 
				{
					AT89LPLinkOpcodes.READ_USER_SIGNATURE_BYTE,
					AddressHigh, 
					AddressLo, 
					Bytes
				};

				_WritePortData(CmdBuffer, 0, CmdBuffer.GetLength(0));

				// Here is the "data"
				Status = new byte[NumberOfBytes];
				
				_ReadInBuffer(Status);
			}

			return Status;
		}

		/// <summary>
		/// Byte-addressed user signature access returns false or null.
		/// </summary>
		public bool WriteUserSignatureByte(int Address, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;
			return Status;
		}
		
		public byte[] ReadUserSignatureByte(int Address, int NumberOfBytes)
		{
			byte[] Status = null;
			return Status;
		}

		/// <summary>
		/// The factory signature cannot be written through this class. Only ReadAtmelSignature
		/// talks to the target.
		/// </summary>
		public bool WriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;
			return Status;
		}
		
		public bool EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;
			return Status;
		}

		/// <summary>
		/// Only page 0 is valid, since NUMBER_OF_ATMEL_SIGNATURE_PAGES is 1. The Page argument is
		/// checked but not used in the address.
		/// </summary>
		public byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
		{
			byte[] Status = null;

			if (_DebugSessionInitialized)
			{
				if (Page >= AT89LP214.NUMBER_OF_ATMEL_SIGNATURE_PAGES)
				{
					return null;
				}

				if (PageIndex >= AT89LP214.PAGE_SIZE_CODE)
				{
					return null;
				}

				if (NumberOfBytes > AT89LP214.PAGE_SIZE_CODE)
				{
					return null;
				}

				byte AddressHigh = 0x00;
				// The address is page 0 plus PageIndex, the same as the fuse methods.
				byte AddressLo = _GetAddressLo(0x00, PageIndex);
				byte Bytes = (byte) (NumberOfBytes);
				
				byte[] CmdBuffer = 
				{
					AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE,
					AddressHigh, 
					AddressLo, 
					Bytes
				};

				_WritePortData(CmdBuffer, 0, CmdBuffer.GetLength(0));

				// Here is the "data"
				Status = new byte[NumberOfBytes];
				
				_ReadInBuffer(Status);
			}

			return Status;
		}
		
		/// <summary>
		/// Returns null without reading. ReadAtmelSignature is the working path.
		/// </summary>
		public byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
		{
			byte[] Status = null;
			return Status;
		}

		/// <summary>
		/// Takes a raw address instead of a page and offset and checks no bounds. It builds one
		/// combined frame like WriteCodePage.
		/// </summary>
		public bool WriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;

			if(_DebugSessionInitialized)
			{
				// The int is split into big-endian bytes. For example, 0x07E0 gives a high byte of
				// 0x07 and a low byte of 0xE0. Bits above 15 are dropped.
				byte AddressHigh	= (byte) (Address >> 8);
				byte AddressLo		= (byte) Address;
				byte Bytes			= (byte) (NumberOfBytes);
			
				byte[] CmdBuffer = 
				{
					AT89LPLinkOpcodes.WRITE_MROW,
					AddressHigh, 
					AddressLo, 
					Bytes
				};

				byte[] NewBuffer = new byte[CmdBuffer.GetLength(0) + NumberOfBytes];

				for (int i = 0; i < NewBuffer.GetLength(0); i++)
				{
					if (i < CmdBuffer.GetLength(0))
					{
						NewBuffer[i] = CmdBuffer[i];
					}
					else
					{
						NewBuffer[i] = Buffer[(i-CmdBuffer.GetLength(0))];
					}
				}

				Status = _WritePortData(NewBuffer, 0, NewBuffer.GetLength(0));
			}

			return Status;
		}

		/// <summary>
		/// Identical to WriteMonitorRow except for the opcode.
		/// </summary>
		public bool EraseAndWriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;

			if (_DebugSessionInitialized)
			{
				byte AddressHigh	= (byte) (Address >> 8);
				byte AddressLo		= (byte) Address;
				byte Bytes			= (byte) (NumberOfBytes);
				
				byte[] CmdBuffer = 
				{
					AT89LPLinkOpcodes.ERASE_AND_WRITE_MROW,
					AddressHigh, 
					AddressLo, 
					Bytes
				};

				byte[] NewBuffer = new byte[CmdBuffer.GetLength(0) + NumberOfBytes];

				for (int i = 0; i < NewBuffer.GetLength(0); i++)
				{
					if (i < CmdBuffer.GetLength(0))
					{
						NewBuffer[i] = CmdBuffer[i];
					}
					else
					{
						NewBuffer[i] = Buffer[(i-CmdBuffer.GetLength(0))];
					}
				}

				Status = _WritePortData(NewBuffer, 0, NewBuffer.GetLength(0));
			}

			return Status;
		}

		/// <summary>
		/// Raw-address read with no bounds checks. It sends the header, then reads NumberOfBytes
		/// back.
		/// </summary>
		public byte[] ReadMonitorRow(int Address, int NumberOfBytes)
		{
			byte[] Status = null;

			if (_DebugSessionInitialized)
			{
				byte AddressHigh	= (byte) (Address >> 8);
				byte AddressLo		= (byte) Address;
				byte Bytes			= (byte) (NumberOfBytes);
				
				byte[] CmdBuffer = 
				{
					AT89LPLinkOpcodes.READ_MROW,
					AddressHigh, 
					AddressLo, 
					Bytes
				};

				_WritePortData(CmdBuffer, 0, CmdBuffer.GetLength(0));

				// Here is the "data"
				Status = new byte[NumberOfBytes];
				
				_ReadInBuffer(Status);
			}

			return Status;
		}

		/// <summary>
		/// Sends the whole SFR bitmap, one entry per round: a link-control byte, then the pair
		/// (index, map byte). It stops and returns false at the first failed write, so the target
		/// may hold a partial table.
		/// </summary>
		public bool WriteSFRMapTable()
		{
			// Same session gate as the memory methods, checked before any byte is sent.
			if(this._DebugSessionInitialized == false)
			{
				return false;
			}

			for(int i = 0; i < this.LP214_SFR_MAP.GetLength(0); i++)
			{
				// A fresh link-control byte precedes each entry, not just the first.
				byte[]CmdBuffer = new byte[] {AT89LP214.SFR_MAP_LINK_CONTROL};
				byte Data = (byte) LP214_SFR_MAP.GetValue(i);

				if(_WritePortLinkControl(CmdBuffer, 0, 1) == false)
				{
					return false;
				}

				// The entry index fits in one byte because the map has 16 entries.
				byte[] DataBuffer = new byte[] {(byte) i, Data};
				
				if(_WritePortData(DataBuffer, 0, DataBuffer.GetLength(0)) == false)
				{
					return false;
				}
			}

			return true;


		}

		/// <summary>
		/// Runs link bring-up as a strict sequence: reset, handshake, optional version 2
		/// negotiation, baud, reset type, test break, target reset, then programming mode. In
		/// programming mode it erases the chip, rewrites fuse bytes 0, 1 and 6 for ClockSource, and
		/// verifies them. Any failed step returns false at once, and later steps assume the earlier
		/// ones succeeded.
		/// </summary>
		public override bool EnableTargetOCD(int ClockSource, int LinkVersion)
		{
			// Refuses this clock source before anything is sent, so the target is left untouched.
			if(ClockSource == AT89LP214.UNSUPPORTED_CLOCK_SOURCE)
			{
				return false;
			}

			// Writes go through LocalPortTalk, while the reads below use the _InterfacePortTalk
			// field directly. Both name the same object.
			IPortTalk	LocalPortTalk = this._InterfacePortTalk;

			byte		WorkingByte;
			int			i;
			uint		j;


			// Reset the hard target:
						
			byte[] ResetLine1					= new byte[] {AT89LPLinkOpcodes.LINK_RESET};
			// The reset opcode is a single byte written straight to the port, not through the
			// link-control helper.
			if(LocalPortTalk.Write(ResetLine1, 0, 1) == false)
			{
				return false;
			}

			// Blocks the calling thread for a full second to let the target come out of reset
			// before the handshake.
			System.Threading.Thread.Sleep(1000); // 1s delay after the reset


			
			// Start up communications:
			byte[] StartComsSequence	= new byte[] {AT89LPLinkOpcodes.LINK_HANDSHAKE};
			if(LocalPortTalk.Write(StartComsSequence, 0, 1) == false)
			{
				return false;
			}

			WorkingByte = _InterfacePortTalk.Read(); // This should return 0x55 if someone is there.

			// Any reply other than an echo of the handshake byte, including no responder, ends
			// bring-up.
			if(WorkingByte != AT89LPLinkOpcodes.LINK_HANDSHAKE)
			{
				return false;
			}

			// Negotiation runs only when version 2 is requested. Otherwise it goes straight to the
			// ISP handshake byte.
			if(LinkVersion == AT89LPLinkOpcodes.LINK_VERSION2)
			{
				byte[] NegotiationByte1		= new byte[] {AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2};
				if(LocalPortTalk.Write(NegotiationByte1, 0, 1) == false)
				{
					return false;
				}

				WorkingByte = _InterfacePortTalk.Read(); // returns 0xAA if VERSION_2 is not supported
				
				// An echo of the version 2 byte means a refusal. An echo of the plain handshake
				// byte means acceptance. Anything else is an error.
				if(WorkingByte == AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2)
				{
					// Version 2.0 is not supported.
					return false;
				}
				else if(WorkingByte == AT89LPLinkOpcodes.LINK_HANDSHAKE)
				{
					// Do nothing, version two has already been negotiated, but we need not be notified.
				}
				else
				{
					return false;
				}
			}

			// Finish the handshake
			byte[] NegotiationByte2 = new byte[] {AT89LPLinkOpcodes.LINK_HANDSHAKE_ISP};
			// This byte closes the handshake in both the version 1 and version 2 paths.
			if(LocalPortTalk.Write(NegotiationByte2, 0, 1) == false)
			{
				return false;
			}

			// Set bidirectional mode on the target
			byte[] LinkCntlBytes		= new byte[] {AT89LPLinkOpcodes.SET_BAUD_RATE};
		
			// The link-control opcode must go first. The following data byte is taken as its
			// argument.
			if(_WritePortLinkControl(LinkCntlBytes, 0, 1) == false)
			{
				return false;
			}



			// Set baud:
			ResetBaud();
			// _BaudValue is the default value just set by ResetBaud, so this always sends the 8.0
			// reload.
			byte[] BaudRate = new byte[] {_BaudValue};
			if(_WritePortData(BaudRate, 0, 1) == false)
			{
				return false;
			}


			//Set Hard Target Polarity
			SetResetPolarity(AT89LP214.DEFAULT_RESET_POLARITY);
			// After forcing the default polarity, which is low, the reset-type byte is always
			// 0x00. The else branch returns false for any other polarity.
			WorkingByte = 0x00;

			if (_ResetPolarity == AT89LP214.LO_RESET_POLARITY)
			{
				WorkingByte = 0x00;
			}
			else
			{
				return false;
			}

			// Same pattern as baud: a link-control opcode, then its one-byte argument.
			byte[] BytesToWrite		= new byte[] {AT89LPLinkOpcodes.SET_TARGET_WR_TYPE};
			if(_WritePortLinkControl(BytesToWrite, 0, 1) == false)
			{
				return false;
			}

			BytesToWrite		= new byte[] {WorkingByte};
			if(_WritePortData(BytesToWrite, 0, 1) == false)
			{
				return false;
			}



			// Send a break command for testing immediately break upon ResetTargetAndResume()
			Trace.WriteLine("About to write AT89LPLinkOpcodes.TEST_BREAK");
			// The target must answer this break with the execution-mode status byte for the link
			// to count as up.
			BytesToWrite		= new byte[] {AT89LPLinkOpcodes.TEST_BREAK};
			if(_WritePortData(BytesToWrite, 0, 1) == false)
			{
				return false;
			}



			//Read feedback in to establish link, this should return 0xF0 if the link is up.
			Trace.WriteLine("About to to read after write AT89LPLinkOpcodes.TEST_BREAK");
			WorkingByte = _InterfacePortTalk.Read();
			if(WorkingByte != AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE)
			{
				return false;
			}


			// Flag that the debug session is up
			_DebugSessionInitialized = true;


			// The session flag is raised before the remaining steps because ReadUserFuses and
			// EraseAndWriteUserFuses return null or false while it is clear.
			Trace.WriteLine("About to call ResetTargetAndResume()");
			if(this.ResetTargetAndResume() == false)
			{
				return false;			
			}
			
			
			// Check the target status after the reset
			Trace.WriteLine("About to read after ResetTargetAndResume()");
			// After ResetTargetAndResume, exactly one 0x00 status byte is expected, and then the
			// input buffer must be empty.
			WorkingByte = _InterfacePortTalk.Read();
			if(WorkingByte != 0x00)
			{
				return false;
			}
				

			// The incoming buffer must be empty now.
			Trace.WriteLine("About to check _GetBytesInBuffer() after ResetTargetAndResume()");
			if(this._GetBytesInBuffer() != 0)
			{
				return false;
			}
			


			Trace.WriteLine("Calling EnterProgramming");
			// Programming mode must be entered and enabled before ChipErase and the fuse commands.
			if(EnterProgramming() == false)
			{
				return false;
			}

			Trace.WriteLine("Calling read ProgrammingEnable()");
			if(ProgrammingEnable() == false)
			{
				return false;
			}

			// The chip erase happens before the fuse read, so code flash does not survive
			// EnableTargetOCD.
			if(ChipErase() == false)
			{
				return false;
			}

			// Reads all 32 fuse bytes, so the full page can be written back with only the chosen
			// bytes changed.
			byte[] FuseBuffer = ReadUserFuses(0, AT89LP214.PAGE_SIZE_CODE);
			// Byte 6 is forced to 0x00 on every write, and the final check requires it to read
			// back as 0x00.
			FuseBuffer[6] = 0x00; // clear the unused bit to mimic.
	     
			// Each clock source sets fuse bytes 0 and 1 to a fixed pair. Any other ClockSource
			// keeps the bytes as read, and the final checks skip them.
			if(ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_00)
			{
				FuseBuffer[0] = 0x0;
				FuseBuffer[1] = 0x0;
			}
			else if(ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_FF)
			{
				FuseBuffer[0] = 0x0;
				FuseBuffer[1] = 0xFF;
			}
			else if(ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_FF)
			{
				FuseBuffer[0] = 0xFF;
				FuseBuffer[1] = 0xFF;
			}

			Trace.WriteLine("---> Printing fuse buffer page");
			// Only traces the 32 bytes about to be written. Nothing is sent.
			for(i = 0; i < AT89LP214.PAGE_SIZE_CODE; i++)
			{
				Trace.WriteLine("Writing back at: 0x" + FuseBuffer[i].ToString("X2"));
			}
			Trace.WriteLine("---> Done printing fuse page buffer");

			Trace.WriteLine("Calling EraseAndWriteUserFuses");
			// Writes back the whole 32-byte page, including the unchanged bytes.
			if(EraseAndWriteUserFuses(0, AT89LP214.PAGE_SIZE_CODE, FuseBuffer) == false)
			{
				return false;
			}

			Trace.WriteLine("Calling ReadFirmwareStatus");
			// Its result is not checked. The call sits between the write and the read-back.
			ReadFirmwareStatus();
			
			Trace.WriteLine("Calling ReadUserFuses so that I can verify what I just wrote");
			// The read-back happens before ExitProgrammingAndResume. The loop below only traces
			// mismatches. The pass or fail decision comes later, from bytes 6, 0 and 1.
			byte[] TestFuseBuffer = ReadUserFuses(0, AT89LP214.PAGE_SIZE_CODE);
			for(i = 0; i < AT89LP214.PAGE_SIZE_CODE; i++)
			{
				if(FuseBuffer[i] != TestFuseBuffer[i])
				{
					Trace.WriteLine("Error in verify fuse write @ index: " + i.ToString() + " . I wrote: 0x" + FuseBuffer[i].ToString("X2") + " I read: 0x" + TestFuseBuffer[i].ToString("X2") + ".");
				}
			}

			Trace.WriteLine("Done testing the fuses that I wrote");



			// Close it off
			// Check to see if stuff is clean:
			Trace.WriteLine("Calling ExitProgrammingAndResume");
			// After leaving programming mode, the code waits for one status byte, requires it to
			// be 0x00, and then requires an empty input buffer.
			ExitProgrammingAndResume();

			j = 0;
			// _WaitOnByteInBuffer must report exactly 1. Any other value fails bring-up before the
			// status byte is read.
			i = _WaitOnByteInBuffer();
			if(i != 1)
			{
				return false;
			}

			WorkingByte = _GetStatusByteInBuffer();
			if (WorkingByte != 0x00)
			{
				return false;
			}

			j = 0;
			// The buffer count is taken from the port object directly, unlike the earlier
			// _GetBytesInBuffer check.
			j = _InterfacePortTalk.GetBytesInBuffer();
			if(j != 0)
			{
				return false;
			}


			/*Test whether the fuses were correctly written. Only the necessary part will be checked*/
			if(TestFuseBuffer[6] != 0x00)
			{
				return false;
			}
							
			// A check fails when either fuse byte differs from what was written for the clock
			// source.
			if(ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_00)
			{
				// Example: for the FUSES_00_FF source, a read-back of 0x00 then 0xFF passes, and
				// 0xFF then 0xFF fails.
				if((TestFuseBuffer[0] != 0x0) || (TestFuseBuffer[1] != 0x0))
				{
					return false;
				}
			}
			else if(ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_FF)
			{
				if((TestFuseBuffer[0] != 0x0) || (TestFuseBuffer[1] != 0xFF))
				{
					return false;
				}
			}
			else if(ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_FF)
			{
				if((TestFuseBuffer[0] != 0xFF) || (TestFuseBuffer[1] != 0xFF))
				{
					return false;
				}
			}

			// Reaching this line means every check passed and the session flag is still set.
			Trace.WriteLine("Successfully returning from EnableTargetOcd(). There are: " + j.ToString() + " on the serial port.");

			return true;
		}

		/// <summary>
		/// Chooses the reset byte for ResetLinkCore. OCD clients always get 0x00, and others get
		/// the byte for the stored polarity. With both ISP constants at 0x00, every branch
		/// currently yields 0x00.
		/// </summary>
		public byte ResetLink(byte ClientType, int LinkVersion)
		{
			byte ResetBit;

			if(ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
			{
				ResetBit = 0x00; 
			}
			else if(_ResetPolarity == AT89LP214.LO_RESET_POLARITY)
			{
				ResetBit = AT89LP214.ISP_TYPE_RESET_ACTIVE_LO;
			}
			else
			{
				ResetBit = AT89LP214.ISP_TYPE_RESET_ACTIVE_HI;
			}
	
			return this.ResetLinkCore(ClientType, LinkVersion, ResetBit);

		}

		/// <summary>
		/// Returns the fixed OCD write-type byte, independent of polarity.
		/// </summary>
		private byte _GetTargetISPType()
		{
			byte ISPType		= AT89LP214.OCD_WR_TYPE;

			return ISPType;
		}

		/// <summary>
		/// High byte of Page times 32. Page 63 gives 2016, which is 0x07E0, so the high byte is
		/// 0x07. Page 8 is the first to give a nonzero high byte, 0x01.
		/// </summary>
		private static byte _GetAddressHigh(int Page)
		{
			byte AddressHigh;
			// A shift of 5 means multiplying by PAGE_SIZE_CODE, 32, which turns a page number into
			// its starting byte address.
			uint TempAddress	= (uint)(Page << 5);
			uint TempAddress2	= TempAddress & 0xFF00;
			
			AddressHigh			= (byte) (TempAddress2 >> 8);

			return AddressHigh;
		}


		/// <summary>
		/// Low byte of the page start, with PageIndex merged into bits 0 to 4. This only holds when
		/// PageIndex is below 32, which every caller checks first.
		/// </summary>
		private static byte _GetAddressLo(int Page, int PageIndex)
		{
			byte AddressLo;
			uint TempAddress	= (uint) (Page << 5);
			uint TempAddress2	= TempAddress & 0x00FF;

			// OR is used instead of addition. With the page start's low five bits always zero and
			// PageIndex below 32, both give the same result. For example, page 7 index 31 gives
			// 0xE0 | 0x1F, which is 0xFF.
			AddressLo			= (byte) (TempAddress2 | (byte) (PageIndex));
			
			return AddressLo;
		}

		// SFR mapping information
		private byte[] LP214_SFR_MAP = new byte[] 
		{
			0x8E,
			0xBF, 0xBF, 0x3F, 0xC4, 0x03, 0x81, 0x03,
			0xCC, 0x00, 0x01, 0x00, 0x01, 0x07, 0x01, 0x00    
		};
		
		/// <summary>
		/// Counts set bits over the map's 16 bytes. A map byte of 0x0F, for example, would add 4 to
		/// the count. The loop bound is fixed at 15, which matches the 16-entry array.
		/// </summary>
		private int _GetNumberOfSFRRegisters()
		{
			int Status = 0x00;			
			
			// The index is hard-coded, not taken from the array length. SetSFRMap only accepts
			// same-length input, so the length stays 16.
			for ( int i = 0; i <= 15; i++)
			{
				uint BitMap = this.LP214_SFR_MAP[i];
				for(int j = 0; j <= 7; j++)
				{
					uint Result = BitMap >> j;
					if((Result & 0x01) == 0x01)
					{
						Status++;
					}
				}				
			}

			return (Status);
		}

		/// <summary>
		/// Baud reload value is 256 - ceil(44.236 * divisor / frequency in MHz). For example, 8.0
		/// MHz with divisor 1 gives ceil(5.5295) = 6, so the value is 250. A quotient above 256
		/// gives a negative value, which CreateBaud refuses.
		/// </summary>
		private int _CalculateBaud(double TargetFrequency, uint TargetDivisor)
		{
			int LocalResult;

			// The multiply happens in double, because the uint divisor is promoted, and the
			// ceiling is taken before the subtraction from 256.
			LocalResult = 256 - (int)Math.Ceiling(44.236 * TargetDivisor / TargetFrequency);

			return LocalResult;
		}

		// If COM Server registration fails...at least you know why...You'll get a system message at the bottom
		[ComVisible(true)]
		[ComRegisterFunction] 
			public static void RegisterFunction(Type t)
			{
				// The CLR calls this during COM registration of the assembly, passing the type
				// being registered. The console output only traces progress.
				Console.WriteLine( "Invoked by the system since Registration is occuring ..."); 

				// Get the registry subkey that contains some path information using
				// the GUID of our class 

				System.Guid guid = t.GUID;

				System.Console.WriteLine (guid.ToString());

				// Builds the path of the class's Implemented Categories key under
				// HKEY_CLASSES_ROOT from the type's GUID.
				string keyname = @"\CLSID\{" + t.GUID.ToString() +  @"}\Implemented Categories" ; 


				// Opens the key for writing. It returns null when the key does not exist, and then
				// nothing is added.
				RegistryKey regkey = Registry.ClassesRoot.OpenSubKey(keyname, true); 
              
				// Adds the component category key as an empty subkey. Creating one that already
				// exists is harmless.
				if( regkey != null ) 
				// We found it,so add our creature 
					regkey.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}") ; 
			}

		//
		// Or if we were to unregister our component...
		[ComUnregisterFunction]
		[ComVisible(true)]
		public static void UnRegisterFunction(Type t)	
		{
			// Mirror of RegisterFunction, run on unregistration. It removes the same category
			// subkey.
			Console.WriteLine( "Invoked by the system since Unregistration is occuring ...");
			string keyname = @"\CLSID\{" + t.GUID.ToString() +  @"}\Implemented Categories" ; 
			RegistryKey regkey = Registry.ClassesRoot.OpenSubKey(keyname, true); 

			// A null key means there is nothing to remove. DeleteSubKey throws if the category
			// subkey itself is absent.
			if( regkey != null )
				// we found it, so delete our creature 
				regkey.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}"); 
		}


	}
}
