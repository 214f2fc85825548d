using System;
using Microsoft.Win32;
using System.Threading;                // For thread.sleep
using System.Runtime.InteropServices;  // For registration
using IxbeTo;              // Communication

namespace AT89Devices
{
	/// <summary>
	/// Describes one AT89S51 part to the host tool: fixed memory layout, signature, reset polarity
	/// and baud setting, plus the code, signature and lock-bit link commands. Most debug and
	/// memory-page members return a fixed "no result" value.
	/// </summary>
	public class AT89S51:AT89LPCoreOcd,ILPStatus,ILPCommon,IOCDAT89LP
		{
	
		public const string Vendor = "Atmel";
		public const string DeviceType = "AT89";
		public const string DeviceName = "AT89S51";
		public const string DeviceDescription = "This is a short description of AT89S51";
		public const string FlashCODELabel = "(4kB x 8 FLASH/Code)";
		public const string FlashDATALabel = "";
		public const uint CODE_FLASHBASE = 0;
		public const uint CODE_FLASHLEN = 4096;
		public const uint DATA_FLASHBASE = 0;
		public const uint DATA_FLASHLEN = 0;
		public const uint EDATABASE = 0;
		public const uint EDATALEN = 0;
		public const uint XDATABASE = 0;
		public const uint XDATALEN = 0;
		public const uint ATMEL_SIGNATURE_BASE = 0;
		public const uint USER_SIGNATURE_BASE = 0;
		public const int PAGE_SIZE_CODE = 256; 
		/// <summary>
		/// 16 pages of 256 bytes give 4096 bytes, so this must stay in step with PAGE_SIZE_CODE and
		/// CODE_FLASHLEN.
		/// </summary>
		public const int NUMBER_OF_CODE_PAGES = 16;
		public const int PAGE_SIZE_DATA = 0;
		public const int NUMBER_OF_DATA_PAGES = 0;
		public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 1;
		public const int NUMBER_OF_USER_SIGNATURE_PAGES = 0;
		public const double DEFAULT_TARGET_FREQUENCY = 12;
		public const byte BLANKVAL = 0xFF;
		public const bool CODE = true;
		public const bool DATA = false;
		public const bool EDATA = false;
		public const bool IMPLEMENTS_OCD = false;
		private const byte OCD_WR_TYPE    = 0x00; // OCD Write Type
		/// <summary>
		/// Defaults to high polarity, the only polarity this part reports as implemented
		/// (IMPLEMENTS_HI_RESET_POLARITY).
		/// </summary>
		private const int DEFAULT_RESET_POLARITY = 1;
		private const int LO_RESET_POLARITY = 0;
		private const int HI_RESET_POLARITY = 1;
		private const bool IMPLEMENTS_LO_RESET_POLARITY = false;
		private const bool IMPLEMENTS_HI_RESET_POLARITY = true;
		private const byte ISP_TYPE_RESET_ACTIVE_LO = 0x00;
		/// <summary>
		/// ResetLink sends these bytes as the reset mode, chosen from the current polarity.
		/// </summary>
		private const byte ISP_TYPE_RESET_ACTIVE_HI = 0x11;

		private int _ResetPolarity;
		private double _TargetFrequency;
		private uint _TargetClockDivisor;

		/// <summary>
		/// Starts at 12 MHz with divisor 1. The baud value is computed from the same figures
		/// ResetBaud uses, giving 256 - ceil(44.236 / 12) = 256 - 4 = 252.
		/// </summary>
		public AT89S51():base()
		{
		    _ResetPolarity = DEFAULT_RESET_POLARITY;
			_TargetFrequency = DEFAULT_TARGET_FREQUENCY;
			_TargetClockDivisor = 1;
			_BaudValue = (byte)_CalculateBaud((double)12,(uint)1);
		}

		// These strings describe the version.

		private string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";
		private string _DeviceBuild = "S51. Blue.";

		/// <summary>
		/// The array itself is returned by GetDeviceSignature, so a caller that changes its
		/// elements changes it for every later call on this instance.
		/// </summary>
		private readonly byte[] S51AtmelSignature = { 0x1E, 0x52, 0x05 };

		/////////////////////////////////////////////////
		//
		//  ILibrary : List<3>
		//
		//  <3> returns the device client version as installed
		//      on the PC.
		//
		//  <4> returns the device version as installed on the
		//      PC.
		//
		//
		//  <5> returns the vendor name: Atmel
		//
		//  <6> returns the device type: ATxxxx
		//
		//  <7> returns the part number: ATxxxx
		//
		//  <8> returns the part description: Some short text description
		//
		//  <9> returns a string: FLASH/EEPROM/DATA/XDATA
		//
		//  If this device block is a "composite" of more than 1 address
		//  block, then we redefine GetDevice memory layout as follows:
		//
		//  <9> returns a string where FLASH and EEPROM are entities unto
		//      themselves. i.e. (Flash) xxKB (EEPROM) xxKB (Data) xxKB
		//      (XData) xxKB
		//  <10> returns the FLASH base address as uint
		//  <11> returns the FLASH length in bytes as uint
		//  <12> returns the device data space base address as uint
		//  <13> returns the device data space length in bytes as uint
		//  <14> returns the EEPROM base address as uint
		//  <15> returns the EEPROM length in bytes as uint
		//  <16> returns the EDATA base address as uint
		//  <17> returns the EDATA length in bytes as uint
		//  <18> returns the XDATA base address as uint
		//  <19> returns the XDATA length in bytes as uint
		//  <20> returns the page size of a Flash page as int
		//       representing the number of bytes on one page
		//  <21> returns the number of data bytes on a page.
		//  <22> returns the number of code pages
		//  <23> returns the number of data pages
		//  <24> returns the number of signature pages
		//  <25> returns the number of user signature pages
		//  <26> returns the address of the Atmel Signature area
		//  <27> returns the address of the User Signature area
		//  <28> returns flash blank value as a byte
		//  <29> returns whether the device has Data Memory
		//  <30> returns whether the device has Code Memory
		//  <31> returns whether the device has EData Memory
		//
		///////////////////////////////////////////////////

		//  <3> returns the device client version as installed
		//      on the PC.
		public string GetDeviceClientBuild()
		{
			return _DeviceClientBuild ;
		}

		//  <4> returns the device version as installed on the
		//      PC.
		public string GetDeviceBuild()
		{
			return  _DeviceBuild;
		}

		//  <5> returns the vendor name: Atmel
		public string GetDeviceVendor()
		{
			return Vendor;
		}

		//  <6> returns the device type: ATxxxx
		public string GetDeviceType()
		{
			return DeviceType;
		}
			
		//  <7> returns the part number: ATxxxx
		public string GetDeviceName()
		{
			return DeviceName;
		}
		
		public byte[] GetDeviceSignature()
		{
			return S51AtmelSignature;
		}

		//  <8> returns the part description: Some short text description
		public string GetDeviceDescription()
		{
			return DeviceDescription;
		}

		//  <9> returns a string: FLASH/EEPROM/DATA/XDATA
		public string GetDeviceFlashLabel()
		{
			return FlashCODELabel;
		}

		public string GetDeviceEERomLabel()
		{
			return  "";
		}

		public uint GetFlashBase()					// <10>
		{
			return CODE_FLASHBASE;
		}

		public uint GetFlashLength()				// <11>
		{
            return CODE_FLASHLEN;
		}

		public uint GetEERomhBase()						// <14>
		{
			return 0;
		}

		public uint GetEERomLength()					// <15>
		{
			return 0;
		}

		public uint GetEDataBase()						// <16>
		{
			return EDATABASE;
		}

		public uint GetEDataLength()					// <17>
		{
			return EDATALEN;
		}

		public uint GetXDataBase()						// <18>
		{
			return XDATABASE;
		}

		public uint GetXDataLength()					// <19>
		{
			return XDATALEN;
		}

		public int GetPageSizeCode()					// <20>
		{
			return PAGE_SIZE_CODE;						// counted in bytes
		}

		public int GetPageSizeData()					// <21>
		{
			return PAGE_SIZE_DATA;						// counted in bytes
		}

		public int GetNumberOfCodePages()				// <22>
		{
            return NUMBER_OF_CODE_PAGES;
		}

		public  int GetNumberOfDataPages()				// <23>
		{
			return NUMBER_OF_DATA_PAGES;
		}

		public int GetNumberOfAtmelSignaturePages()  // <24>
		{
			return NUMBER_OF_ATMEL_SIGNATURE_PAGES;
		}

		public int GetNumberOfUserSignaturePages()   // <25>
		{
			return NUMBER_OF_USER_SIGNATURE_PAGES;
		}

		public uint GetAtmelSignatureBase()			 // <26>
		{
			return ATMEL_SIGNATURE_BASE;				// counted in bytes
		}

		public uint GetUserSignatureBase()			 // <27>
		{
			return USER_SIGNATURE_BASE;					// counted in bytes
		}

		public byte GetBlankValue()						// <28>
		{
			return BLANKVAL;
		}

		public bool GetHasDataMemory()					// <29>
		{
			return DATA;
		}

		public bool GetHasCodeMemory()					// <30>
		{
			return CODE;
		}

		public bool GetHasEDataMemory()					// <31>
		{
			return EDATA;
		}

		public bool GetHasOCD()							// <32>	
		{
			return IMPLEMENTS_OCD;
		}

		public int GetNumberOfSFRRegisters()			// <33>
		{
			return _GetNumberOfSFRRegisters();				
		}
		
		/// <summary>
		/// Returns the SFR Map of the device.
		/// </summary>
		/// <returns>byte[]</returns>
		public byte[] GetSFRMap()
		{
			return null;
		}

		public bool SetSFRMap(byte[] SFRMap)
		{
			return false;
		}

		/// <summary>
		/// Determines if device implements a given SFR register.
		/// </summary>
		/// <param name="SFRRegister">Location of SFR Register byte to examine</param>
		/// <returns>bool</returns>
		public bool ImplementsSFRRegister(byte SFRRegister)
		{
			return false;
		}

		/// <summary>
		/// Returns the default Reset polarity of device.
		/// Polarity is the state that asserts the Reset. For AT89LP,
		/// LO = 0, and HI = 1
		/// </summary>
		/// <returns>int</returns>
		public int GetDefaultResetPolarity()			// <34>
		{
			return DEFAULT_RESET_POLARITY;
		}

		/// <summary>
		/// Determines if device uses high polarity reset
		/// </summary>
		/// <returns>bool</returns>
		public bool ImplementsHiResetPolarity()			// <35>
		{
			return IMPLEMENTS_HI_RESET_POLARITY;
		}

		/// <summary>
		/// Determines if device uses low polarity reset
		/// </summary>
		/// <returns>bool</returns>
		public bool ImplementsLoResetPolarity()			// <36>
		{
			return IMPLEMENTS_LO_RESET_POLARITY;
		}

		/// <summary>
		/// Sets the Reset polarity of device
		/// Polarity is the state that asserts the Reset. For AT89LP,
		/// LO = 0, and HI = 1
		/// </summary>
		/// <param name="ResetPolarity">Reset polarity as int</param>
		public void SetResetPolarity(int ResetPolarity)		// <37>
		{
			// Any int is stored. ResetLink only compares it with LO_RESET_POLARITY, so every other
			// value acts as active-high.
			_ResetPolarity = ResetPolarity;
		}

		/// <summary>
		/// Gets the Reset polarity of device
		/// Polarity is the state that asserts the Reset. For AT89LP,
		/// LO = 0, and HI = 1
		/// </summary>
		/// <returns>int</returns>
		public int GetResetPolarity()						// <38>
		{
			return _ResetPolarity;
		}


		/// <summary>
		/// Returns the frequency of the target clock (in MHz. as decimal)
		/// </summary>
		/// <returns>double</returns>
		public double GetTargetFrequency()
		{
			return _TargetFrequency;
		}

		/// <summary>
		/// Returns the maximum divisor for target clock.
		/// </summary>
		/// <returns>uint</returns>
		public uint GetTargetMaxDivisor()
		{
			return _TargetClockDivisor;
		}

		/// <summary>
		/// Returns the baud setting.
		/// </summary>
		/// <returns>byte</returns>
		public byte GetBaud()
		{
			return _BaudValue;
		}

		/// <summary>
		/// Resets baud to initial values.
		/// </summary>
		public void ResetBaud()
		{
			// Restores the same state the constructor sets up. Keep the two in step.
			_TargetFrequency = DEFAULT_TARGET_FREQUENCY;
			_TargetClockDivisor = 1;
			_BaudValue = (byte)_CalculateBaud((double)12,(uint)1);
		}

		/// <summary>
		/// Uses calculations determined by vendor to load a different frequency.
		/// The calculation is made and stored in baud value store of device, but this
		/// method returns TRUE if the calculations were OK and the values valid.
		/// </summary>
		/// <param name="Frequency">Target frequency to calculate</param>
		/// <param name="Divisor">Divisor to calculate</param>
		/// <returns>bool</returns>
		public bool CreateBaud(double Frequency, uint Divisor)
		{
			bool success = false;
			// Zero is rejected before _CalculateBaud divides by the frequency, and the stored
			// frequency, divisor and baud are left unchanged.
			if (Frequency == 0 || Divisor == 0)
				return false;

			int BaudValue = _CalculateBaud(Frequency,Divisor);

			if (BaudValue >= 0 && BaudValue < 256)
			{
				// The three fields are only updated together, so GetBaud always matches
				// GetTargetFrequency and GetTargetMaxDivisor.
				_BaudValue = (byte)BaudValue;
				_TargetFrequency = Frequency;
				_TargetClockDivisor = Divisor;
				success = true;
			}
			else success = false;
			return success;
		}


//******************************************************************************
//
// New Non Blocking methods

		// Helper methods
		private static byte _GetAddressHigh(int Page)
		{
			byte AddressHigh = 0;
			// The page number is shifted left by 7, so each page here spans 128 addresses. For
			// example, Page 3 gives 384 (0x180), so the high byte is 0x01.
			uint Address = (uint)(Page << 7);
			uint temp = (uint)(Address & 0xFF00);
			AddressHigh = (byte)(temp >> 8);
			return AddressHigh;
		}

		private static byte _GetAddressLo(int Page, int PageIndex)
		{
			// The code size of a page is 128 bytes. bit 8 is part of the
			// page address (high address) and the lower 7 bits of the page
			// selects the byte within the page.
			byte AddressLo = 0;
			// Only bit 7 of the low byte comes from the page. Page 3, PageIndex 5 gives 0x80 |
			// 0x05 = 0x85. A PageIndex above 127 would overlap the page bit.
			uint Address = (uint)(Page << 7);
			uint temp = (uint)(Address & 0x00FF);
			AddressLo = (byte)(temp | (byte)PageIndex);
			return AddressLo;
		}

		/// <summary>
		/// Internal method that returns the number of SFR registers
		/// </summary>
		/// <returns>int</returns>
		private int _GetNumberOfSFRRegisters()
		{
			return 0;
		}

		/// <summary>
		/// ISP type -- used in a DTR event.
		/// </summary>
		/// <returns>byte</returns>		
		private byte _GetTargetISPType()
		{
			// Always yields ISP_TYPE_RESET_ACTIVE_HI. ResetLink uses it as the fallback reset
			// mode.
			byte bResultByte = 0x01;
			bResultByte = ISP_TYPE_RESET_ACTIVE_HI;
			return bResultByte;
		}
				
		/// <summary>
		/// Computes the baud value from the clock speed of the target device.
		/// We also accept a divisor that changes the frequency of CLK, such that the frequency
		/// is divided by the divisor.
		/// </summary>
		/// <param name="TargetFrequency">In MHz</param>
		/// <param name="TargetDivisor">int</param>
		/// <returns>int</returns>
		private int _CalculateBaud(double TargetFrequency, uint TargetDivisor)
		{
			int BaudValue        = 0;
			// The quotient is rounded up before it is subtracted from 256. At 12 MHz with divisor
			// 1: 44.236 / 12 = 3.69, which rounds to 4, giving 252. At 6 MHz with divisor 2:
			// 44.236 * 2 / 6 = 14.75, which rounds to 15, giving 241. The cast to byte is
			// left to CreateBaud, so a rounded quotient above 256 gives a value it refuses.
			BaudValue = 256 - (int)Math.Ceiling((44.236 * TargetDivisor)/(TargetFrequency));
			return BaudValue ;

		}

		/// <summary>
		/// Performs a breakpoint command. Not supported by this device.
		/// </summary>
		public override byte ForceBreak()
		{
			byte ResultByte = 0;
			return ResultByte;
		}

		/// <summary>
		/// Executes a single step OCD command
		/// </summary>
		public override bool ResumeAndExecuteSingleStep()
		{		
			bool ResultByte = false;
			return ResultByte;
		}


		/// <summary>
		/// Executes a run by step OCD command
		/// </summary>
		public override bool ResumeAndRunBySteps()
		{
			bool ResultByte = false;
			return ResultByte;
		}

		/// <summary>
		/// Reads R0 from virtual machine status area.
		/// </summary>
		/// <returns>byte</returns>
		public override byte RdR0()
		{
			byte ResultByte = 0;
			return ResultByte;
		}


		/// <summary>
		/// Writes R0 to virtual machine status area.
		/// </summary>
		/// <param name="Value">New value to place in R0</param>
		/// <returns>bool</returns>
		public override bool WrR0(byte Value)
		{
			bool ResultByte = false;
			return ResultByte;
		}
		/// 
		/// <summary>
		/// Reads general purpose ram location
		/// </summary>
		/// <param name="Location">Desired memory location to read</param>
		/// <returns>byte</returns>
		public override byte ReadRamLocation(byte Location)
		{
			 byte ResultByte = 0;
			 return ResultByte;		
		}

		public override bool WriteRamLocation(byte Location,byte Value)
		{
			bool ResultByte = false;
			return ResultByte;
		}

		/// <summary>
		/// Reads ACC from virtual machine status area.
		/// </summary>
		/// <returns>byte</returns>
		public override byte RdACC()
		{
			byte ResultByte = 0;
			return ResultByte;
		}

		/// 
		/// <summary>
		/// Reads an SFR Location 
		/// </summary>
		/// <param name="Location">Desired memory location to read</param>
		/// <returns>byte</returns>
		public override byte ReadSFRLocation(byte Location)
		{
			  byte ResultByte = 0;
			return ResultByte;
		}


 		public override bool WriteSFRLocation(byte Location,byte Value)
		{
			bool ResultByte = false;
			return ResultByte;
		}
		/// <summary>
		/// Reads xram location using special optimization.
		/// </summary>
		/// <returns>byte</returns>
		public override byte ReadXRamLocation()
		{
			// Not IMPLEMENTED
			byte ResultByte = 0;
			return ResultByte;
		}

		/// <summary>
		/// Writes a character at the current location without a new address. Uses
		/// optimization.
		/// </summary>
		/// <param name="Value">Value to be written.</param>
		/// <returns>bool</returns>
		public override bool WriteXRamLocation(byte Value)
		{
			// Not IMPLEMENTED
			bool ResultByte = false;
			return ResultByte;
		}


		public override byte ReadCodeLocation(byte Offset)
		{
			byte ResultByte = 0;
			return ResultByte;
		}

		/// <summary>
		/// Changes bits of an SFR by using a mask.
		/// </summary>
		/// <param name="Location">Location of SFR to AND</param>
		/// <param name="Mask">Mask of bits to AND</param>
		/// <returns>bool</returns>
		public override bool AndSFRLocation(byte Location,byte Mask)
		{
			bool ResultByte = false;
			return ResultByte;		
		}

		/// <summary>
		/// Changes bits of an SFR by using a mask. Mask bits that are high will
		/// cause SFR bits to be changed to high, else will remain unchanged.
		/// </summary>
		/// <param name="Location">Location of SFR to OR</param>
		/// <param name="Mask">Mask of bits to OR</param>
		/// <returns>bool</returns>
		public override bool OrSFRLocation(byte Location,byte Mask)
		{
			bool ResultByte = false;
			return ResultByte;
		}

		public override bool WriteCodeFdataLocation(byte Value)
		{
			bool ResultByte = false;
			return ResultByte;
		
		}

		///////////////////////////////////
		//  <2> Boolean (TRUE) = Device has device server capability
		//
		/// <summary>
		/// Performs communication handshake with device. For this device, simply return TRUE if
		/// called.
		/// </summary>
		/// <returns>bool</returns>
		public override bool TestOn()
		{
			// This device needs no exchange for the handshake, so it always reports success.
			return true;
		}


		public override byte ReadStatus()
		{
			// Always reports 0x01 without talking to the target.
			byte ResultByte = 0x01;
			return ResultByte;
		}

		/// <summary>
		/// Writes Code Flash
		/// </summary>
		/// <param name="Page">Page to write (as int)</param>
		/// <param name="PageIndex">Page offset to start writing (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to write (as int)</param>
		/// <param name="Buffer">Array holding data to write</param>
		/// <returns>bool</returns>
		// There is a artificial 'page' size of 256 bytes.
		public bool WriteCodePage(int Page,int PageIndex,int NumberOfBytes,byte[] Buffer)
		{
			bool success = false;
			return success;
		}

		/// <summary>
		/// Erases and writes Code Flash
		/// </summary>
		/// <param name="Page">Page to write (as int)</param>
		/// <param name="PageIndex">Page offset to start writing (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to write (as int)</param>
		/// <param name="Buffer">Array holding data to write</param>
		/// <returns>bool</returns>
		public bool EraseAndWriteCodePage(int Page,int PageIndex,int NumberOfBytes,byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Reads Code Flash
		/// </summary>
		/// <param name="Page">Page to read (as int)</param>
		/// <param name="PageIndex">Page offset to start reading (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to read (as int)</param>
		/// <returns>byte[]</returns>
		public byte[] ReadCodePage(int Page,int PageIndex,int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Writes a code byte to an addressed location
		/// </summary>
		/// <param name="Address">Address offset.</param>
		/// <param name="NumberOfBytes">Number of bytes to write.</param>
		/// <param name="Buffer">Buffer of data to write.</param>
		/// <returns>bool</returns>
		public bool WriteCodeByte(int Address,int NumberOfBytes,
			byte[] Buffer)
		{
			bool success = false;
			// Nothing is sent unless a debug session is open, and the method then returns false.
			if (_DebugSessionInitialized)
			{			
				// The Address is broken into high & low     
				byte AddressHigh = (byte)((byte)(Address >> 8));
				byte AddressLo   = (byte)((byte)Address);
				// The count is truncated to one byte, so 256 is sent as 0. The data that follows
				// is NumberOfBytes bytes of Buffer.
				byte NumBytes    = (byte)NumberOfBytes;

				// Command frame: 0x40, address high, address low, count, then the data bytes, all
				// sent in one write so the header and payload go out back to back.
				byte[] CommandHdr = new byte[4] {AT89LPLinkOpcodes.WRITE_CODE_BYTE,AddressHigh,AddressLo,NumBytes};
				byte[] CommandBuff = new byte[CommandHdr.GetLength(0) + NumberOfBytes];

				// copy the commmand header and the data into the CommandBuffer
				for(int i=0; i< CommandBuff.GetLength(0); i++)
				{
					if (i < CommandHdr.GetLength(0))
						CommandBuff[i] = CommandHdr[i];
					else
						CommandBuff[i] = Buffer[i-CommandHdr.GetLength(0)];
				}
				// The result of this single write is the method's result.
				success = _WritePortData(CommandBuff,0,CommandBuff.GetLength(0));
			}
			return success;
		}


		/// <summary>
		/// Reads a code byte from an addressed location
		/// </summary>
		/// <param name="Address">Address offset.</param>
		/// <param name="NumberOfBytes">Number of bytes to read.</param>
		/// <returns>byte[]</returns>
		public byte[] ReadCodeByte(int Address,int NumberOfBytes)
		{
			byte[] ResultByte = null;
			// Returns null when no debug session is open. Otherwise the array always has
			// NumberOfBytes elements.
			if (_DebugSessionInitialized)
			{						
				// The Address is broken into high & low     
				byte AddressHigh = (byte)((byte)(Address >> 8));
				byte AddressLo	 = (byte)((byte)Address);
				byte NumBytes    = (byte)NumberOfBytes;

				// The read request is the same four-byte header with 0x20 and no payload. The
				// reply is then read into a new buffer sized to NumberOfBytes.
				byte[] CommandBuff = new byte[4] {AT89LPLinkOpcodes.READ_CODE_BYTE,AddressHigh,
					AddressLo,NumBytes}; 
				// The request must be sent before the reply is read, because the read waits on the
				// data this command asks for.
				_WritePortData(CommandBuff,0,CommandBuff.GetLength(0));
				ResultByte = new byte[NumberOfBytes];
				_ReadInBuffer(ResultByte);
			}
			return ResultByte;
		}

		/// <summary>
		/// Writes Data Memory
		/// </summary>
		/// <param name="Page">Page to write (as int)</param>
		/// <param name="PageIndex">Page offset to start writing (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to write (as int)</param>
		/// <param name="Buffer">Array holding data to write</param>
		/// <returns>bool - true if the write succeded and data was valid</returns>
		public bool WriteDataPage(int Page,int PageIndex,
			int NumberOfBytes,byte[] Buffer)
		{
			return false;
		}


		/// <summary>
		/// Erases and Writes Data Memory
		/// </summary>
		/// <param name="Page">Page to write (as int)</param>
		/// <param name="PageIndex">Page offset to start writing (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to write (as int)</param>
		/// <param name="Buffer">Array holding data to write</param>
		/// <returns>bool - true if the write succeded and data was valid</returns>
		public bool EraseAndWriteDataPage(int Page,int PageIndex,
			int NumberOfBytes,byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Reads Data Memory
		/// </summary>
		/// <param name="Page">Page to read (as int)</param>
		/// <param name="PageIndex">Page offset to start reading (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to read (as int)</param>
		/// <returns>byte[]</returns>
		public byte[] ReadDataPage(int Page,int PageIndex, int NumberOfBytes)
		{
			return null;
		}
		/// <summary>
		/// Writes a Data byte to an addressed location have
		/// </summary>
		/// <param name="Address">Address offset.</param>
		/// <param name="NumberOfBytes">Number of bytes to write.</param>
		/// <param name="Buffer">Buffer of data to write.</param>
		/// <returns>bool</returns>		
		public bool WriteDataByte(int Address,int NumberOfBytes,
			byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Reads a Data byte from an addressed location.
		/// </summary>
		/// <param name="Address">Address offset.</param>
		/// <param name="NumberOfBytes">Number of bytes to read.</param>
		/// <returns>byte[]</returns>
		public byte[] ReadDataByte(int Address,int NumberOfBytes)
		{
			return null;
		}


		/// <summary>
		/// Writes the Fuse bits
		/// </summary>
		/// <param name="PageIndex">Page offset to start writing (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to write (as int)</param>
		/// <param name="Buffer">Array holding data to write</param>
		/// <returns>bool - true if the write succeded and data was valid</returns>
		public bool WriteUserFuses(int PageIndex,int NumberOfBytes,byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Erases and Writes the Fuse bits
		/// </summary>
		/// <param name="PageIndex">Page offset to start writing (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to write (as int)</param>
		/// <param name="Buffer">Array holding data to write</param>
		/// <returns>bool - true if the write succeded and data was valid</returns>
		public bool EraseAndWriteUserFuses(int PageIndex,int NumberOfBytes,byte[] Buffer)
		{
			return false;
		}


		/// <summary>
		/// Reads the Fuse bits.
		/// </summary>
		/// <param name="PageIndex">Page offset to start reading (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to read (as int)</param>
		/// <returns>byte[] - Get buffer of data from device</returns>
		public byte[] ReadUserFuses(int PageIndex,int NumberOfBytes)
		{
			return null;
		}


		/// <summary>
		/// Writes the "HIDDEN" Fuse bits
		/// </summary>
		/// <param name="PageIndex">Page offset to start writing (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to write (as int)</param>
		/// <param name="Buffer">Array holding data to write</param>
		/// <returns>bool - true if the write succeded and data was valid</returns>
		public bool WriteHiddenFuses(int PageIndex,int NumberOfBytes,byte[] Buffer)
		{
			return false;
		}


		/// <summary>
		/// Erase and Writes the "HIDDEN" Fuse bits
		/// </summary>
		/// <param name="PageIndex">Page offset to start writing (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to write (as int)</param>
		/// <param name="Buffer">Array holding data to write</param>
		/// <returns>bool - true if the write succeded and data was valid</returns>
		public bool EraseAndWriteHiddenFuses(int PageIndex,int NumberOfBytes,byte[] Buffer)
		{
			return false;
		}


		/// <summary>
		/// Reads the Fuse bits
		/// </summary>
		/// <param name="PageIndex">Page offset to start reading (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to read (as int)</param>
		/// <returns>byte[] - Get buffer of data from device</returns>
		public byte[] ReadHiddenFuses(int PageIndex,int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Writes the Lock Bits
		/// </summary>
		/// <param name="PageIndex">Page offset to start writing (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to write (as int)</param>
		/// <param name="Buffer">Array holding data to write</param>
		/// <returns>bool - true if the write succeded and data was valid</returns>
		public bool WriteLockBits(int PageIndex,int NumberOfBytes,
			byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Reads the Lock Bits
		/// </summary>
		/// <param name="PageIndex">Page offset to start Reading (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to read (as int)</param>
		/// <returns>byte[] - Get buffer of data from device</returns>		
		public byte[] ReadLockBits(int PageIndex,int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Writes the Lock Bits simplified
		/// </summary>
		/// <param name="Value">value to write to lock bits</param>
		/// <returns>bool - true if the write succeded</returns>		
		public bool WriteLockBitsByte(byte Value)					// <69>
		{
			bool ResultByte = false;
			// Returns false without sending anything if no debug session is open.
			if (_DebugSessionInitialized)
			{	
				// The Address is broken into high & low     
				byte AddressHigh = (byte)(0x00);
				byte AddressLo	 = (byte)(0x00);
				byte NumBytes    = (byte)(0x01);
			
				// The lock-bit write is a fixed header (0xCE, address 0, count 1) followed by the
				// value as a separate write.
				byte[] CommandBuff = { AT89LPLinkOpcodes.WRITE_LOCK_BITS_BYTE,AddressHigh,AddressLo,NumBytes};
				
				_WritePortData(CommandBuff,0,CommandBuff.GetLength(0));
				
				byte[] DataBuff = new byte[1]{Value};

				// Only this second write decides the result. The outcome of the header write is
				// not checked.
				ResultByte = _WritePortData(DataBuff,0,DataBuff.GetLength(0));
			}
			return ResultByte;
		}

		/// <summary>
		/// Reads the Lock Bits simplified
		/// </summary>
		/// <returns>value read from the device</returns>		
		public byte ReadLockBitsByte()								// <70>
		{
			// This value is returned as is when no debug session is open.
			byte ResultByte = 0xCC;
			if (_DebugSessionInitialized)
			{	
				// The Address is broken into high & low     
				byte AddressHigh = (byte)(0x00);
				byte AddressLo	 = (byte)(0x00);
				byte NumBytes    = (byte)(0x01);

			
				// Reads one lock-bit byte using command 0x24 at address 0. The single reply byte
				// is taken straight from the port.
				byte[] CommandBuff = {AT89LPLinkOpcodes.READ_LOCK_BITS_BYTE, AddressHigh,AddressLo,NumBytes};

				_WritePortData(CommandBuff,0,CommandBuff.GetLength(0));
				ResultByte = _InterfacePortTalk.Read();

			}
			return ResultByte;
		}

		/// <summary>
		/// Writes User Signature
		/// </summary>
		/// <param name="Page">Page to write</param>
		/// <param name="PageIndex">Page offset to start writing (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to write (as int)</param>
		/// <param name="Buffer">Array holding data to write</param>
		/// <returns>bool - true if the write succeded and data was valid</returns>
		public bool WriteUserSignature(int Page,int PageIndex,
			int NumberOfBytes,byte[] Buffer)
		{
			return false;
		}


		/// <summary>
		/// Erases and Writes User Signature
		/// </summary>
		/// <param name="Page">Page to write</param>
		/// <param name="PageIndex">Page offset to start writing (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to write (as int)</param>
		/// <param name="Buffer">Array holding data to write</param>
		/// <returns>bool - true if the write succeded and data was valid</returns>
		public bool EraseAndWriteUserSignature(int Page,int PageIndex,
			int NumberOfBytes,byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Reads User Signature
		/// </summary>
		/// <param name="Page">Page to read</param>
		/// <param name="PageIndex">Page offset to start reading (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to read (as int)</param>
		/// <returns>byte[] - Get buffer of data from device</returns>
		public byte[] ReadUserSignature(int Page,int PageIndex,
			int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Writes an 8-bit User Signature point
		/// </summary>
		/// <param name="Address">Address offset.</param>
		/// <param name="NumberOfBytes">Number of bytes to write.</param>
		/// <param name="Buffer">Buffer of data to write.</param>
		/// <returns>bool - true if the write succeded and data was valid</returns>
		public bool WriteUserSignatureByte(int Address,int NumberOfBytes,
			byte[] Buffer)
		{
			return false;
		}


		/// <summary>
		/// Reads an 8-bit User Signature point
		/// </summary>
		/// <param name="Address">Address offset.</param>
		/// <param name="NumberOfBytes">Number of bytes to read.</param>
		/// <returns>byte[] - Get buffer of data from device</returns>
		public byte[] ReadUserSignatureByte(int Address, int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Write Atmel Signature Item
		/// </summary>
		/// <param name="Page">Page to write</param>
		/// <param name="PageIndex">Page offset to start writing (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to write (as int)</param>
		/// <param name="Buffer">Array holding data to write</param>
		/// <returns>bool - true if the write succeded and data was valid</returns>
		public bool WriteAtmelSignature(int Page,int PageIndex,int NumberOfBytes,byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Erase and Write Atmel Signature Item
		/// </summary>
		/// <param name="Page">Page to write</param>
		/// <param name="PageIndex">Page offset to start writing (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to write (as int)</param>
		/// <param name="Buffer">Array holding data to write</param>
		/// <returns>bool - true if the write succeded and data was valid</returns>
		public bool EraseAndWriteAtmelSignature(int Page,int PageIndex,int NumberOfBytes,byte[] Buffer)
		{
			return false;
		}

		/// <summary>
		/// Read Atmel Signature Item
		/// </summary>
		/// <param name="Page">Page to read</param>
		/// <param name="PageIndex">Page offset to start reading (as int)</param>
		/// <param name="NumberOfBytes">Number of bytes to read (as int)</param>
		/// <returns>byte[] - Get buffer of data from device</returns>
		public byte[] ReadAtmelSignature(int Page,int PageIndex,
			int NumberOfBytes)
		{
			return null;
		}


		/// <summary>
		/// Reads an 8 bit Atmel Signature point
		/// </summary>
		/// <param name="Address">Address offset.</param>
		/// <param name="NumberOfBytes">Number of bytes to read.</param>
		/// <returns>byte[] - Get buffer of data from device</returns>
		public byte[] ReadAtmelSignatureByte(int Address, 
			int NumberOfBytes)
		{
			byte[] ResultByte = null;
			// Returns null when no debug session is open.
			if (_DebugSessionInitialized)
			{
				// The Address is broken into high & low     
				byte AddressHigh = (byte)((byte)(Address >> 8));
				byte AddressLo	 = (byte)((byte)Address);
				byte NumBytes    = (byte)NumberOfBytes;

			
				// Same frame layout as ReadCodeByte, with command 0x28 selecting the signature
				// area.
				byte[] CommandBuff = new byte[4] {AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE_BYTE,AddressHigh,
												  AddressLo,NumBytes}; 
				 _WritePortData(CommandBuff,0,CommandBuff.GetLength(0));
				ResultByte = new byte[NumberOfBytes];
				// Fills exactly NumberOfBytes bytes from the reply.
				_ReadInBuffer(ResultByte);
			}
			return ResultByte;
		}

		/// <summary>
		/// Writes a Monitor Row 
		/// </summary>
		/// <param name="Address">Address location (passed as Int)</param>
		/// <param name="NumberOfBytes">Number of bytes to write (as int)</param>
		/// <param name="Buffer">Array holding data to write</param>
		/// <returns>bool - true if the write succeded and data was valid</returns>
		public bool WriteMonitorRow(int Address,int NumberOfBytes,byte[] Buffer)
		{	
			return false;
		}


		/// <summary>
		/// Erase and Writes a Monitor Row 
		/// </summary>
		/// <param name="Address">Address location (passed as Int)</param>
		/// <param name="NumberOfBytes">Number of bytes to write (as int)</param>
		/// <param name="Buffer">Array holding data to write</param>
		/// <returns>bool - true if the write succeded and data was valid</returns>
		public bool EraseAndWriteMonitorRow(int Address,int NumberOfBytes,byte[] Buffer)
		{
			return false;
		}



		/// <summary>
		/// Reads a Monitor Row 
		/// </summary>
		/// <param name="Address">Address location (passed as Int)</param>
		/// <param name="NumberOfBytes">Number of bytes to write (as int)</param>
		/// <returns>byte[]</returns>	
		public byte[] ReadMonitorRow(int Address,int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Writes SFR Map Table
		/// </summary>
		/// <returns>bool - true if the write succeded and data was valid</returns>
		public bool WriteSFRMapTable()
		{
			return false;
		}

		/// <summary>
		/// Executes a write link breakpoint command.
		/// </summary>
		/// <param name="BreakNumber">Break number - AT89 has only 1 breakpoint</param>
		/// <param name="PCAddress">PC location</param>
		/// <returns>bool</returns>
		public override bool WriteLinkBreakPoint(int BreakNumber, 
			int PCAddress)
		{
			return false;
		}

		///<summary>
		/// Reads all locations of the SFR space. Not supported by this device.
		///</summary>
		public override byte[] SFRBurstRead(int NumberOfBytes)
		{
			return null;
		}


		/// <summary>
		/// Performs sequential burst read of RAM
		/// </summary>
		/// <param name="Location">First memory location to read</param>
		/// <param name="NumberOfBytes">Number of locations to read</param>
		/// <returns>byte[]</returns>
		public override byte[] RAMBurstRead(byte Location, 
			int NumberOfBytes)
		{
			return null;
		}

		/// <summary>
		/// Clears SFR Map table, resets all to 0.
		/// </summary>
		/// <returns>bool</returns>
		public override bool ClearSFRMapTable()
		{
			return false;
		}
		
		/// <summary>
		/// Executes the target oscillator counter application.
		/// </summary>
		public override int ExecuteTargetOscCounterApp()
		{
			return 0;
		}


		/// <summary>
		/// Calibrates the device internal RC oscillator. Call
		/// ExecuteTargetOscCounterApp to set.
		/// </summary>
		/// <param name="Data">Target Oscillator</param>
		public override int ExecuteTargetOscCalibrationApp(int Data)
		{
			return 0;
		}

		/// <summary>
		/// Performs a clear link breakpoints command
		/// </summary>
		public override bool ClearAllLinkBreakPoints()
		{
			return false;
		}

		///<summary>
		/// Performs a communications handshake with the target; in this 
		/// case, must compose reset signal and call inherited method to
		/// finish handshake.
		/// 
		/// For devices that need reset to complete handshake (that is,
		/// any target device that uses DTR to reset the device) the
		/// custom method sets appropriate polarity. 
		///</summary>
		public byte ResetLink(byte ClientType, int LinkVersion)		// <402>
		{
			byte ResetMode = 0x00;
			// Client type 0x01 always gets reset mode 0x00, whatever the stored polarity.
			if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
			{
				ResetMode = 0x00;
			}
			else if (_ResetPolarity == LO_RESET_POLARITY)
			{
				ResetMode = ISP_TYPE_RESET_ACTIVE_LO;
			}
			else
			{
				// as a default we choose ACTIVE_HI.
				ResetMode = _GetTargetISPType();
			}
			// The chosen mode is passed to the base handshake, which finishes the link reset.
			return ResetLinkCore(ClientType,LinkVersion,ResetMode);
		}

		/// <summary>
		/// Run by COM registration. It marks the class as implementing the component category below
		/// under its CLSID.
		/// </summary>
		[ComVisible(true)]
		[ComRegisterFunction]
		public static void RegisterFunction(Type t)
		{
			System.Console.WriteLine("Invoked by the system since Registration is occuring ...");
		
			// start component category registration
			Guid catID = t.GUID;
			System.Console.WriteLine(catID.ToString());
			
			// open the Implemented Categories key and add the category
			string inKeyName = "\\CLSID\\{" + t.GUID.ToString() + 
				"}\\Implemented Categories";
			RegistryKey inKey = Registry.ClassesRoot.OpenSubKey( 
				inKeyName, true );
			// If the key does not exist, nothing is created and registration still completes
			// without error.
			if (inKey != null)
			{			
				// CreateSubKey opens the key if it already exists, so registering twice leaves one
				// entry.
				inKey.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
			}
		}

		/// <summary>
		/// Mirror of RegisterFunction. It removes the same category GUID.
		/// </summary>
		[ComVisible(true)]
		[ComUnregisterFunction]
		public static void UnRegisterFunction(Type t)
		{
			// this will delete the AT89 Category ID from the list of
			// catIDs this object has.
			System.Console.WriteLine("Invoked by the system since Unregistration is occuring ...");
		
			// open the Implemented Categories key and remove the category
			string inKeyName = "\\CLSID\\{" + t.GUID.ToString() + 
				"}\\Implemented Categories";
			RegistryKey inKey = Registry.ClassesRoot.OpenSubKey( 
				inKeyName, true );
			// A missing Implemented Categories key is skipped quietly.
			if (inKey != null)
			{			
				// DeleteSubKey with one argument throws if this category key is not present, for
				// example after an unregistration that already ran.
				inKey.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
			}
		}
	}

}
