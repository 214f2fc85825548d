/*
 * Describes the AT89LP51 part to a host tool and moves its memories over a link. Layout constants
 * (4 kB code flash as 32 pages of 128 bytes, and 256 bytes of data flash as 2 pages) come back
 * through plain getters. Reset polarity, target frequency, divisor and the inherited _BaudValue
 * are instance state, kept consistent by the constructor, ResetBaud and CreateBaud. Page, fuse,
 * lock-bit and signature transfers need the inherited _DebugSessionInitialized flag. They check
 * bounds, send a four-byte header of opcode, address high, address low and size through
 * _WritePortData, and for reads fill a new array via _ReadInBuffer. ResetLink chooses a type byte
 * and delegates to ResetLinkCore.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace AT89Devices
{
	/// <summary>
	/// _BaudValue, _DebugSessionInitialized, _WritePortData and _ReadInBuffer are used unqualified
	/// but not declared here, so they come from AT89LPCoreOcd or its ancestors, as does
	/// ResetLinkCore.
	/// </summary>
	public class AT89LP51 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
	{
		// Device Constants
		public const string Vendor = "Atmel";
		public const string DeviceType = "AT89LP";
		public const string DeviceName = "AT89LP51";

		public const string DeviceDescription = "This is a short description of AT89LP51";
		public const string FlashCODELabel = "(4kB x 8 FLASH/Code)";
		public const string FlashDATALabel = "(256B x 8 FLASH/Data)";

		public const uint CODE_FLASHBASE = 0x00;
		public const uint CODE_FLASHLEN = 4 * 1024;
		public const uint DATA_FLASHBASE = 0x00;
		public const uint DATA_FLASHLEN = 256;

		public const uint EDATABASE = 0x000000;
		public const uint EDATALEN = 0;
		public const uint XDATABASE = 0x100;
		public const uint XDATALEN = 0x00010000;

		public const uint ATMEL_SIGNATURE_BASE = 0x00;
		public const uint USER_SIGNATURE_BASE = 0x100;

		public const int PAGE_SIZE_CODE = 128;
		/// <summary>
		/// 4096 / 128 = 32 code pages, so a valid Page for the code transfers is 0 to 31.
		/// </summary>
		public const int NUMBER_OF_CODE_PAGES = (int)CODE_FLASHLEN / PAGE_SIZE_CODE;
		public const int PAGE_SIZE_DATA = 128;
		/// <summary>
		/// 256 / 128 = 2 data pages, so Page 0 or 1. The user signature transfers also bound Page
		/// by this value rather than by NUMBER_OF_USER_SIGNATURE_PAGES; both are 2 today, so a
		/// change to one must be matched in the other.
		/// </summary>
		public const int NUMBER_OF_DATA_PAGES = (int)DATA_FLASHLEN / PAGE_SIZE_DATA;
		public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 1;
		public const int NUMBER_OF_USER_SIGNATURE_PAGES = 2;

		public const double DEFAULT_TARGET_FREQUENCY = 1.8432;

		public const byte BLANKVAL = 0xFF;

		public const bool CODE = true;
		public const bool DATA = true;
		public const bool EDATA = false;
		public const bool IMPLEMENTS_OCD = false;

		/// <summary>
		/// Type byte that ResetLink hands to ResetLinkCore when the client is CLIENT_OCD.
		/// </summary>
		private const byte OCD_WR_TYPE = 0;

		/// <summary>
		/// A const may refer to one declared later in the class, so this resolves to 0.
		/// </summary>
		private const int DEFAULT_RESET_POLARITY = LO_RESET_POLARITY;
		private const int LO_RESET_POLARITY = 0;
		private const int HI_RESET_POLARITY = 1;
		private const bool IMPLEMENTS_LO_RESET_POLARITY = true;
		private const bool IMPLEMENTS_HI_RESET_POLARITY = true;

		/// <summary>
		/// These two bytes are the type ResetLink and _GetTargetISPType choose for any non-OCD
		/// client, picked by _ResetPolarity.
		/// </summary>
		private const byte ISP_TYPE_RESET_ACTIVE_LO = 0x04;
		private const byte ISP_TYPE_RESET_ACTIVE_HI = 0x14;

		/// <summary>
		/// 0 means active-low. ResetLink and _GetTargetISPType treat every other value as
		/// active-high.
		/// </summary>
		private int _ResetPolarity;

		/// <summary>
		/// Together with _BaudValue, these two always change as a group: in the constructor, in
		/// ResetBaud, and in CreateBaud only when the new reload value fits a byte.
		/// </summary>
		private double _TargetFrequency;
		private uint _TargetClockDivisor;

		// DeviceClientBuild: the client of library.
		private string _DeviceClientBuild = AT89DevicesBuildConfiguration.DeviceClientBuild;

		// DeviceBuild: is a string that identifies the kind of build for this binary. Build names should include the standard plus/red/blue/green labels, a version number, and distinctive keywords.
		private string _DeviceBuild = AT89DevicesBuildConfiguration.DeviceBuildLP51;

		/// <summary>
		/// GetDeviceSignature hands out this array itself, not a copy; readonly only fixes the
		/// reference, so a caller that writes into the returned array changes the signature for
		/// this object.
		/// </summary>
		private readonly byte[] LP51AtmelSignature = new byte[] { 0x1E, 0x54, 0x05 };

		/// <summary>
		/// Default Constructor for AT89LP51. 
		/// </summary>
		public AT89LP51()
		{
			_ResetPolarity = DEFAULT_RESET_POLARITY;
			_TargetFrequency = DEFAULT_TARGET_FREQUENCY;
			_TargetClockDivisor = AT89LPLinkOpcodes.DEFAULT_TARGET_CLOCK_DIVISOR;
			// Same three assignments as ResetBaud, so a new object and a reset one report the same
			// frequency, divisor and baud byte.
			_BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, AT89LPLinkOpcodes.DEFAULT_TARGET_CLOCK_DIVISOR);
		}

		/// <summary>
		/// Get Method for the Client build (not for the device) of the class library.
		/// </summary>
		/// <returns></returns>
		public string GetDeviceClientBuild()
		{
			return _DeviceClientBuild;
		}

		/// <summary>
		/// Get Method for the Device build
		/// </summary>
		/// <returns></returns>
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
			// The caller receives the field's own array; see LP51AtmelSignature.
			return LP51AtmelSignature;
		}

		public string GetDeviceDescription()
		{
			return DeviceDescription;
		}

		public string GetDeviceFlashLabel()
		{
			return FlashCODELabel;
		}

		/// <summary>
		/// Despite the EERom name, this and GetEERomhBase/GetEERomLength report the data flash:
		/// label, base 0 and 256 bytes.
		/// </summary>
		public string GetDeviceEERomLabel()
		{
			return FlashDATALabel;
		}

		public uint GetFlashBase()
		{
			return CODE_FLASHBASE;
		}

		public uint GetFlashLength()
		{
			return CODE_FLASHLEN;
		}

		/// <summary>
		/// Returns the data flash base, the same region ReadDataPage and WriteDataPage address.
		/// </summary>
		public uint GetEERomhBase()
		{
			return DATA_FLASHBASE;
		}

		public uint GetEERomLength()
		{
			return DATA_FLASHLEN;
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

		public int GetNumberOfSFRRegisters()
		{
			return _GetNumberOfSFRRegisters();
		}

		/// <summary>
		/// Not Implemented for LP Devices.
		/// </summary>
		/// <returns></returns>
		public byte[] GetSFRMap()
		{
			return null;
		}

		/// <summary>
		/// Not Implemented for LP Devices
		/// </summary>
		/// <param name="SFRMap"></param>
		/// <returns></returns>
		public bool SetSFRMap(byte[] SFRMap)
		{
			return false;
		}

		/// <summary>
		/// Not Implemented for LP Devices
		/// </summary>
		/// <param name="SFRRegister"></param>
		/// <returns></returns>
		public bool ImplementsSFRRegister(byte SFRRegister)
		{
			return false;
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
		/// At the start of a session, the device needs to know the polarity of the RESET pin so that it can
		/// pull down to initiate a hardware RESET. Therefore, this method makes some suggestions as to the
		/// polarity that the device should run off of, so that the user can select which one  to 
		/// use.
		/// </summary>
		/// <param name="ResetPolarity"></param>
		public void SetResetPolarity(int ResetPolarity)
		{
			// Any int is stored as given, with no check against ImplementsLoResetPolarity or
			// ImplementsHiResetPolarity; a later ResetLink reads it to choose the ISP type byte.
			_ResetPolarity = ResetPolarity;
		}

		/// <summary>
		/// Once the polarity of RESET is selected by the user and OCD is started, then the business layer 
		/// of the software will want to query the device on what its RESET polarity is. 
		/// </summary>
		/// <returns></returns>
		public int GetResetPolarity()
		{
			return _ResetPolarity;
		}

		public double GetTargetFrequency()
		{
			return _TargetFrequency;
		}

		public uint GetTargetMaxDivisor()
		{
			// Returns the divisor last accepted by CreateBaud (or the default 1), not a device
			// maximum.
			return _TargetClockDivisor;
		}

		public byte GetBaud()
		{
			return _BaudValue;
		}

		/// <summary>
		/// This method is used to set back the Target State to the "default" configured
		/// at start.
		/// </summary>
		public void ResetBaud()
		{
			_TargetFrequency = DEFAULT_TARGET_FREQUENCY;
			_TargetClockDivisor = AT89LPLinkOpcodes.DEFAULT_TARGET_CLOCK_DIVISOR;
			_BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, AT89LPLinkOpcodes.DEFAULT_TARGET_CLOCK_DIVISOR);
		}

		public bool CreateBaud(double Frequency, uint Divisor)
		{
			bool Status = false;

			// Frequency and divisor can't be zero.
			if (Frequency == 0 || Divisor == 0)
			{
				return false;						// This call shouldn't have been made.
			}

			// Worked case at 1.8432 with divisor 10: 442.36 / 1.8432 is about 239.996, ceil 240,
			// 256 - 240 = 16, accepted. With divisor 11: 486.596 / 1.8432 is about 263.995, ceil
			// 264, giving -8, refused.
			int CalcBaud = _CalculateBaud(Frequency, Divisor);

			// A frequency too low or a divisor too large gives a value outside 0..0xFF.
			if (CalcBaud >= 0 && CalcBaud <= 0xFF)
			{
				// All three fields are written only on success, so a refused call leaves the
				// previous frequency, divisor and baud byte in force.
				_BaudValue = (byte)CalcBaud;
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

		public override byte ForceBreak()			// done
		{
			return 0x00;
		}

		public override bool ResumeAndExecuteSingleStep()	// done
		{
			return false;
		}

		public override bool ResumeAndRunBySteps()			// done
		{
			return false;
		}

		public override byte RdR0()						// done
		{
			return 0x00;
		}

		public override bool WrR0(byte Value)				// done
		{
			return false;
		}

		public override byte ReadRamLocation(byte Location)	// done
		{
			return 0x00;
		}

		public override bool WriteRamLocation(byte Location, byte Value)	// done
		{
			return false;
		}

		public override byte RdACC()						// done
		{
			return 0;
		}

		public override byte ReadSFRLocation(byte Location)	// done
		{
			return 0;
		}

		public override bool WriteSFRLocation(byte Location, byte Value)	// done
		{
			return false;
		}

		public override byte ReadXRamLocation()			// done
		{
			return 0x00;
		}

		public override bool WriteXRamLocation(byte Value)	// done
		{
			return false;
		}

		public override byte ReadCodeLocation(byte Offset) // done
		{
			return 0;
		}

		public override bool AndSFRLocation(byte Location, byte Mask)	// done
		{
			return false;
		}

		public override bool OrSFRLocation(byte Location, byte Mask)		// done
		{
			return false;
		}

		public override bool WriteCodeFdataLocation(byte Value)		// done
		{
			return false;
		}

		public bool WriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;

			if (_DebugSessionInitialized)
			{
				// Validate bounds of Page, PageIndex, and NumberOfBytes.
				if (Page >= NUMBER_OF_CODE_PAGES)
				{
					return false;
				}

				if (PageIndex >= PAGE_SIZE_CODE)
				{
					return false;
				}

				if (NumberOfBytes > PAGE_SIZE_CODE)
				{
					return false;
				}

				// Address of the page start plus index: page 31, index 0x10 gives 31 << 7 =
				// 0x0F80, so AddrHi 0x0F and AddrLo 0x80 | 0x10 = 0x90.
				byte AddrHi = _GetAddressHigh(Page);
				byte AddrLo = _GetAddressLo(Page, PageIndex);
				// NumberOfBytes has passed the check against 128, so it fits the one-byte size
				// field; 0 is allowed and sends a bare header.
				byte Size = (byte)NumberOfBytes;

				// The packet is a four-byte header (opcode, high address, low address, size)
				// followed by NumberOfBytes bytes of the caller buffer; a null Buffer throws in the
				// copy.
				byte[] PacketData = new byte[4 + NumberOfBytes];
				PacketData[0] = AT89LPLinkOpcodes.WRITE_CODE_PAGE;
				PacketData[1] = AddrHi;
				PacketData[2] = AddrLo;
				PacketData[3] = Size;

				for (int i = 0; i < NumberOfBytes; i++)
				{
					// A Buffer shorter than NumberOfBytes throws IndexOutOfRangeException here,
					// before anything is sent.
					PacketData[i + 4] = Buffer[i];
				}

				// WRITE CODE PAGE Operation
				Status = _WritePortData(PacketData, 0, PacketData.GetLength(0));
			}
			// false when no debug session is open or a bound fails; otherwise whatever
			// _WritePortData reported for the single combined packet.
			return Status;
		}

		public bool EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;

			if (_DebugSessionInitialized)
			{
				// Validate bounds of Page, PageIndex, and NumberOfBytes.
				if (Page >= NUMBER_OF_CODE_PAGES)
				{
					return false;
				}

				if (PageIndex >= PAGE_SIZE_CODE)
				{
					return false;
				}

				if (NumberOfBytes > PAGE_SIZE_CODE)
				{
					return false;
				}

				byte AddrHi = _GetAddressHigh(Page);
				byte AddrLo = _GetAddressLo(Page, PageIndex);
				byte Size = (byte)NumberOfBytes;

				byte[] PacketData = new byte[4 + NumberOfBytes];
				// Same packet layout as WriteCodePage; only the opcode differs.
				PacketData[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE;
				PacketData[1] = AddrHi;
				PacketData[2] = AddrLo;
				PacketData[3] = Size;

				for (int i = 0; i < NumberOfBytes; i++)
				{
					PacketData[i + 4] = Buffer[i];
				}

				// ERASE AND WRTIE CODE PAGE Operation
				Status = _WritePortData(PacketData, 0, PacketData.GetLength(0));
			}
			return Status;
		}

		public byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
		{
			byte[] ReadBuffer = null;

			if (_DebugSessionInitialized)
			{
				// Validate bounds of Page, PageIndex, and NumberOfBytes.
				if (Page >= NUMBER_OF_CODE_PAGES)
				{
					return null;
				}

				if (PageIndex >= PAGE_SIZE_CODE)
				{
					return null;
				}

				if (NumberOfBytes > PAGE_SIZE_CODE)
				{
					return null;
				}

				byte AddrHi = _GetAddressHigh(Page);
				byte AddrLo = _GetAddressLo(Page, PageIndex);
				byte Size = (byte)NumberOfBytes;

				byte[] PacketData =
					new byte[4] { AT89LPLinkOpcodes.READ_CODE_PAGE, AddrHi, AddrLo, Size };

				// READ CODE PAGE Operation
				_WritePortData(PacketData, 0, PacketData.GetLength(0));
				// The header write's result is not checked; the reply is read into a fresh array
				// of exactly NumberOfBytes, so a count of 0 yields an empty array rather than
				// null.
				ReadBuffer = new byte[NumberOfBytes];
				_ReadInBuffer(ReadBuffer);
			}
			// null means either no debug session or a rejected bound; callers cannot tell which.
			return ReadBuffer;
		}

		public bool WriteCodeByte(int Address, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		public byte[] ReadCodeByte(int Address, int NumberOfBytes)
		{
			return null;
		}

		public bool WriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;

			if (_DebugSessionInitialized)
			{
				// Validate bounds of Page, PageIndex, and NumberOfBytes.
				if (Page >= NUMBER_OF_DATA_PAGES)
				{
					return false;
				}

				if (PageIndex >= PAGE_SIZE_DATA)
				{
					return false;
				}

				if (NumberOfBytes > PAGE_SIZE_DATA)
				{
					return false;
				}

				// Data pages are 0 or 1, so AddrHi is always 0 here. Page 1, index 0 gives AddrLo
				// 0x80.
				byte AddrHi = _GetAddressHigh(Page);
				byte AddrLo = _GetAddressLo(Page, PageIndex);
				byte Size = (byte)NumberOfBytes;

				byte[] PacketData = new byte[4 + NumberOfBytes];
				PacketData[0] = AT89LPLinkOpcodes.WRITE_DATA_PAGE;
				PacketData[1] = AddrHi;
				PacketData[2] = AddrLo;
				PacketData[3] = Size;

				for (int i = 0; i < NumberOfBytes; i++)
				{
					PacketData[i + 4] = Buffer[i];
				}

				// WRITE DATA PAGE Operation
				Status = _WritePortData(PacketData, 0, PacketData.GetLength(0));
			}
			return Status;
		}

		public bool EraseAndWriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;

			if (_DebugSessionInitialized)
			{
				// Validate bounds of Page, PageIndex, and NumberOfBytes.
				if (Page >= NUMBER_OF_DATA_PAGES)
				{
					return false;
				}

				if (PageIndex >= PAGE_SIZE_DATA)
				{
					return false;
				}

				if (NumberOfBytes > PAGE_SIZE_DATA)
				{
					return false;
				}

				byte AddrHi = _GetAddressHigh(Page);
				byte AddrLo = _GetAddressLo(Page, PageIndex);
				byte Size = (byte)NumberOfBytes;

				byte[] PacketData = new byte[4 + NumberOfBytes];
				PacketData[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_DATA_PAGE;
				PacketData[1] = AddrHi;
				PacketData[2] = AddrLo;
				PacketData[3] = Size;

				for (int i = 0; i < NumberOfBytes; i++)
				{
					PacketData[i + 4] = Buffer[i];
				}

				// ERASE AND WRITE DATA PAGE Operation
				Status = _WritePortData(PacketData, 0, PacketData.GetLength(0));
			}
			return Status;
		}

		public byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
		{
			byte[] ReadBuffer = null;

			if (_DebugSessionInitialized)
			{
				// Validate bounds of Page, PageIndex, and NumberOfBytes.
				if (Page >= NUMBER_OF_DATA_PAGES)
				{
					return null;
				}

				if (PageIndex >= PAGE_SIZE_DATA)
				{
					return null;
				}

				if (NumberOfBytes > PAGE_SIZE_DATA)
				{
					return null;
				}

				byte AddrHi = _GetAddressHigh(Page);
				byte AddrLo = _GetAddressLo(Page, PageIndex);
				byte Size = (byte)NumberOfBytes;

				byte[] PacketData =
					new byte[4] { AT89LPLinkOpcodes.READ_DATA_PAGE, AddrHi, AddrLo, Size };

				// READ DATA PAGE Operation
				_WritePortData(PacketData, 0, PacketData.GetLength(0));
				ReadBuffer = new byte[NumberOfBytes];
				_ReadInBuffer(ReadBuffer);
			}

			return ReadBuffer;
		}

		public bool WriteDataByte(int Address, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		public byte[] ReadDataByte(int Address, int NumberOfBytes)
		{
			return null;
		}

		public bool WriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;

			if (_DebugSessionInitialized)
			{
				// Validate bounds of PageIndex and NumberOfBytes.
				if (PageIndex >= PAGE_SIZE_DATA)
				{
					return false;
				}

				if (NumberOfBytes > PAGE_SIZE_DATA)
				{
					return false;
				}

				// Fuses always use page 0, so AddrLo equals PageIndex and AddrHi stays 0.
				byte AddrHi = 0x00;
				byte AddrLo = _GetAddressLo(0, PageIndex);
				byte Size = (byte)NumberOfBytes;

				// Unlike the page writes, the header goes out alone and the Buffer bytes follow in
				// a second _WritePortData call.
				byte[] PacketData = new byte[4];
				PacketData[0] = AT89LPLinkOpcodes.WRITE_USER_FUSES;
				PacketData[1] = AddrHi;
				PacketData[2] = AddrLo;
				PacketData[3] = Size;

				// WRITE USER FUSES Operation
				_WritePortData(PacketData, 0, PacketData.GetLength(0));
				// The returned status is that of the data write only.
				Status = _WritePortData(Buffer, 0, NumberOfBytes);
			}
			return Status;
		}

		public bool EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;

			if (_DebugSessionInitialized)
			{
				// Validate bounds of PageIndex and NumberOfBytes.
				if (PageIndex >= PAGE_SIZE_DATA)
				{
					return false;
				}

				if (NumberOfBytes > PAGE_SIZE_DATA)
				{
					return false;
				}

				byte AddrHi = 0x00;
				// Same two-step send as WriteUserFuses with a different opcode.
				byte AddrLo = _GetAddressLo(0, PageIndex);
				byte Size = (byte)NumberOfBytes;

				byte[] PacketData = new byte[4];
				PacketData[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES;
				PacketData[1] = AddrHi;
				PacketData[2] = AddrLo;
				PacketData[3] = Size;

				// ERASE AND WRITE USER FUSES Operation
				_WritePortData(PacketData, 0, PacketData.GetLength(0));
				Status = _WritePortData(Buffer, 0, NumberOfBytes);
			}
			return Status;
		}

		public byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
		{
			byte[] ReadBuffer = null;

			if (_DebugSessionInitialized)
			{
				// Validate bounds of PageIndex and NumberOfBytes.
				if (PageIndex >= PAGE_SIZE_DATA)
				{
					return null;
				}

				if (NumberOfBytes > PAGE_SIZE_DATA)
				{
					return null;
				}

				byte AddrHi = 0x00;
				// Page 0 again, so the fuse read starts at PageIndex.
				byte AddrLo = _GetAddressLo(0, PageIndex);
				byte Size = (byte)NumberOfBytes;

				byte[] PacketData = new byte[4];
				PacketData[0] = AT89LPLinkOpcodes.READ_USER_FUSES;
				PacketData[1] = AddrHi;
				PacketData[2] = AddrLo;
				PacketData[3] = Size;

				// READ USER FUSES Operation
				_WritePortData(PacketData, 0, PacketData.GetLength(0));
				// The reply is sized by the caller's NumberOfBytes, matching the size byte sent in
				// the header.
				ReadBuffer = new byte[NumberOfBytes];
				_ReadInBuffer(ReadBuffer);
			}
			return ReadBuffer;
		}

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

		public bool WriteLockBits(int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;

			if (_DebugSessionInitialized)
			{
				// Validate bounds of PageIndex and NumberOfBytes.
				if (PageIndex >= PAGE_SIZE_DATA)
				{
					return false;
				}

				if (NumberOfBytes > PAGE_SIZE_DATA)
				{
					return false;
				}

				byte AddrHi = 0x00;
				// Lock bits share the fuse layout: page 0, AddrHi 0, AddrLo = PageIndex, with the
				// data in a second write.
				byte AddrLo = _GetAddressLo(0, PageIndex);
				byte Size = (byte)NumberOfBytes;

				byte[] PacketData = new byte[4];
				PacketData[0] = AT89LPLinkOpcodes.WRITE_LOCK_BITS;
				PacketData[1] = AddrHi;
				PacketData[2] = AddrLo;
				PacketData[3] = Size;

				// WRITE LOCK BITS Operation
				_WritePortData(PacketData, 0, PacketData.GetLength(0));
				Status = _WritePortData(Buffer, 0, NumberOfBytes);
			}
			return Status;
		}

		public byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
		{
			byte[] ReadBuffer = null;

			if (_DebugSessionInitialized)
			{
				// Validate bounds of PageIndex and NumberOfBytes.
				if (PageIndex >= PAGE_SIZE_DATA)
				{
					return null;
				}

				if (NumberOfBytes > PAGE_SIZE_DATA)
				{
					return null;
				}

				byte AddrHi = 0x00;
				byte AddrLo = _GetAddressLo(0, PageIndex);
				byte Size = (byte)NumberOfBytes;

				byte[] PacketData = new byte[4];
				PacketData[0] = AT89LPLinkOpcodes.READ_LOCK_BITS;
				PacketData[1] = AddrHi;
				PacketData[2] = AddrLo;
				PacketData[3] = Size;

				// READ LOCK BITS Operation
				_WritePortData(PacketData, 0, PacketData.GetLength(0));
				ReadBuffer = new byte[NumberOfBytes];
				// As with the other reads, the header result is not checked before the reply is
				// collected.
				_ReadInBuffer(ReadBuffer);
			}
			return ReadBuffer;
		}

		public bool WriteLockBitsByte(Byte Value)
		{
			return false;
		}

		public Byte ReadLockBitsByte()
		{
			return 0;
		}

		public bool WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;

			if (_DebugSessionInitialized)
			{
				// Validate bounds of Page, PageIndex, and NumberOfBytes.
				if (Page >= NUMBER_OF_DATA_PAGES)
				{
					return false;
				}

				if (PageIndex >= PAGE_SIZE_DATA)
				{
					return false;
				}

				if (NumberOfBytes > PAGE_SIZE_DATA)
				{
					return false;
				}

				byte AddrHi = 0x00;
				// Page enters only the low byte: page 1, index 5 gives AddrLo 0x80 | 5 = 0x85,
				// while AddrHi stays 0.
				byte AddrLo = _GetAddressLo(Page, PageIndex);
				byte Size = (byte)NumberOfBytes;

				byte[] PacketData = new byte[4];
				PacketData[0] = AT89LPLinkOpcodes.WRITE_USER_SIGNATURE;
				PacketData[1] = AddrHi;
				PacketData[2] = AddrLo;
				PacketData[3] = Size;

				// WRITE USER SIGNATURE Operation
				_WritePortData(PacketData, 0, PacketData.GetLength(0));
				// Status comes from the data write, the second of the two sends.
				Status = _WritePortData(Buffer, 0, NumberOfBytes);
			}
			return Status;
		}

		public bool EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			bool Status = false;

			if (_DebugSessionInitialized)
			{
				// Validate bounds of Page, PageIndex, and NumberOfBytes.
				if (Page >= NUMBER_OF_DATA_PAGES)
				{
					return false;
				}

				if (PageIndex >= PAGE_SIZE_DATA)
				{
					return false;
				}

				if (NumberOfBytes > PAGE_SIZE_DATA)
				{
					return false;
				}


				byte AddrHi = 0x00;
				// Same address rule as WriteUserSignature; page 1 offsets land at 0x80 and above.
				byte AddrLo = _GetAddressLo(Page, PageIndex);
				byte Size = (byte)NumberOfBytes;

				byte[] PacketData = new byte[4];
				PacketData[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE;
				PacketData[1] = AddrHi;
				PacketData[2] = AddrLo;
				PacketData[3] = Size;

				// ERASE AND WRITE USER SIGNATURE Operation
				_WritePortData(PacketData, 0, PacketData.GetLength(0));
				Status = _WritePortData(Buffer, 0, NumberOfBytes);
			}
			return Status;
		}

		public byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
		{
			byte[] ReadBuffer = null;

			if (_DebugSessionInitialized)
			{
				// Validate bounds of Page, PageIndex, and NumberOfBytes.
				if (Page >= (int)NUMBER_OF_DATA_PAGES)
				{
					return null;
				}

				if (PageIndex >= PAGE_SIZE_DATA)
				{
					return null;
				}

				if (NumberOfBytes > PAGE_SIZE_DATA)
				{
					return null;
				}

				byte AddrHi = 0x00;
				// Page 0 or 1, mapped into AddrLo the same way as the signature writes.
				byte AddrLo = _GetAddressLo(Page, PageIndex);
				byte Size = (byte)NumberOfBytes;

				byte[] PacketData = new byte[4];
				PacketData[0] = AT89LPLinkOpcodes.READ_USER_SIGNATURE;
				PacketData[1] = AddrHi;
				PacketData[2] = AddrLo;
				PacketData[3] = Size;

				// READ USER SIGNATURE Operation
				_WritePortData(PacketData, 0, PacketData.GetLength(0));
				ReadBuffer = new byte[NumberOfBytes];
				_ReadInBuffer(ReadBuffer);
			}
			return ReadBuffer;
		}

		public bool WriteUserSignatureByte(int Address, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		public byte[] ReadUserSignatureByte(int Address, int NumberOfBytes)
		{
			return null;
		}

		public bool WriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		public bool EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		public byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
		{
			byte[] ReadBuffer = null;

			if (_DebugSessionInitialized)
			{
				// Validate bounds of Page, PageIndex, and NumberOfBytes.
				if (Page >= NUMBER_OF_ATMEL_SIGNATURE_PAGES)
				{
					return null;
				}

				if (PageIndex >= PAGE_SIZE_DATA)
				{
					return null;
				}

				if (NumberOfBytes > PAGE_SIZE_DATA)
				{
					return null;
				}

				byte AddrHi = 0x00;
				// Only Page 0 passes the bound, and Page is not used for the address, so AddrLo is
				// simply PageIndex.
				byte AddrLo = _GetAddressLo(0, PageIndex);
				byte Size = (byte)NumberOfBytes;

				byte[] PacketData = new byte[4];
				PacketData[0] = AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE;
				PacketData[1] = AddrHi;
				PacketData[2] = AddrLo;
				PacketData[3] = Size;

				// READ ATMEL SIGNATURE Operation
				_WritePortData(PacketData, 0, PacketData.GetLength(0));
				ReadBuffer = new byte[NumberOfBytes];
				_ReadInBuffer(ReadBuffer);
			}
			return ReadBuffer;
		}

		public byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
		{
			return null;
		}

		public bool WriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		public bool EraseAndWriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
		{
			return false;
		}

		public byte[] ReadMonitorRow(int Address, int NumberOfBytes)
		{
			return null;
		}


		public bool WriteSFRMapTable()
		{
			return false;
		}

		public override bool WriteLinkBreakPoint(int BreakNumber, int PCAddress)	// done
		{
			return false;
		}

		public override byte[] SFRBurstRead(int NumberOfBytes)						// done
		{
			return null;
		}

		public override byte[] RAMBurstRead(byte Location, int NumberOfBytes)			// done
		{
			return null;
		}

		public override bool ClearSFRMapTable()											// done
		{
			return false;
		}

		public override bool ClearAllLinkBreakPoints()									// done
		{
			return false;
		}

		public byte ResetLink(byte ClientType, int LinkVersion)
		{
			byte Resp = 0x00;

			// Only CLIENT_OCD takes this branch; CLIENT_ISP and any other byte get an ISP type
			// from the reset polarity.
			if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
			{
				Resp = OCD_WR_TYPE;
			}
			else
			{
				if (_ResetPolarity == LO_RESET_POLARITY)
				{
					Resp = ISP_TYPE_RESET_ACTIVE_LO;
				}
				else
				{
					Resp = ISP_TYPE_RESET_ACTIVE_HI;
				}
			}

			// LinkVersion and ClientType pass through unchanged; this method only chooses the type
			// byte for ResetLinkCore.
			return base.ResetLinkCore(ClientType, LinkVersion, Resp);
		}

		//----------------- HELPER Methods ------------------
		private static byte _GetAddressHigh(int Page)
		{
			byte AddressHigh = 0;
			// Shifting by 7 multiplies by the 128-byte page size. Pages 0 to 31 give addresses up
			// to 0x0F80, and the mask keeps bits 8 to 15.
			UInt32 Address = (UInt32)(Page << 7);
			UInt32 Temp = Address & 0xFF00;
			AddressHigh = (byte)(Temp >> 8);
			return AddressHigh;
		}

		private static byte _GetAddressLo(int Page, int PageIndex)
		{
			byte AddressLo = 0;
			UInt32 Address = (UInt32)(Page << 7);
			UInt32 Temp = Address & 0x00FF;
			// The low 7 bits of Page << 7 are zero, so OR with a PageIndex below 128 acts as
			// addition. Page 3, index 2: 0x180 & 0xFF = 0x80, and 0x80 | 2 = 0x82.
			AddressLo = (byte)(Temp | (byte)PageIndex);
			return AddressLo;
		}

		private int _GetNumberOfSFRRegisters()
		{
			return 0;
		}

		private byte _GetTargetISPType()
		{
			byte TargetISPType = 0;
			// Same choice as the ISP branch of ResetLink: 0 picks the active-low byte, anything
			// else the active-high one.
			if (_ResetPolarity == LO_RESET_POLARITY)
			{
				TargetISPType = ISP_TYPE_RESET_ACTIVE_LO;
			}
			else
			{
				TargetISPType = ISP_TYPE_RESET_ACTIVE_HI;
			}
			return TargetISPType;
		}

		/// <summary>
		/// The reload value is 256 minus ceil(44.236 * divisor / frequency). With the defaults
		/// 1.8432 and 1 this is ceil(24.0) = 24, so 256 - 24 = 232 (0xE8). CreateBaud refuses a
		/// result outside a byte.
		/// </summary>
		private int _CalculateBaud(double TargetFrequency, uint TargetDivisor)
		{
			int BaudRate = 0;

			// The difference is not cast, so CreateBaud can refuse a result outside 0..255.
			BaudRate = 256 - (int)Math.Ceiling(
				44.236 * TargetDivisor / (double)TargetFrequency
				);

			return BaudRate;
		}

		//---------------------------------------------------------------------------------------------------
		// Register Function

		[ComVisible(true)]
		[ComRegisterFunction]
		public static void RegisterFunction(Type t)
		{
			// ComRegisterFunction makes the .NET COM registration step call this with the class's
			// Type, so t.GUID is the CLSID being registered.
			Console.WriteLine("Invoked by the system since Registration is occuring ...");
			Console.WriteLine(t.GUID);

			string keyName = "\\CLSID\\{" + t.GUID.ToString() + "}\\Implemented Categories";
			// Opened writable; if the class's Implemented Categories key does not exist, nothing
			// is written.
			RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyName, true);
			if (key != null)
			{
				// Adds the fixed category subkey; CreateSubKey opens it instead if it already
				// exists.
				key.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
			}
		}

		[ComVisible(true)]
		[ComUnregisterFunction]
		public static void UnRegisterFunction(Type t)
		{
			Console.WriteLine("Invoked by the system since Unregistration is occuring ...");
			string keyName = "\\CLSID\\{" + t.GUID.ToString() + "}\\Implemented Categories";
			// Uses the same key path as RegisterFunction, so it removes exactly the subkey added
			// there.
			RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyName, true);
			if (key != null)
			{
				key.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
			}
		}
	}
}
