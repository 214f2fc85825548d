/*
 * Describes one microcontroller model to the host program and drives its programming and on-chip
 * debug link through port helpers this class inherits. The getters return fixed sizes, page layout
 * and signature bytes. The page, fuse, lock and signature methods turn a page number and an
 * in-page offset into a two-byte address, send a four-byte header of opcode, address high, address
 * low and count, and then either send the data or read back that many bytes. Every one of those
 * transfers does nothing until _DebugSessionInitialized is set, which EnableTargetOCD does partway
 * through its handshake, before it erases the chip, rewrites the clock fuses and checks them. Baud
 * state changes only through ResetBaud and CreateBaud, and the SFR bit map is shared by the
 * register count, the copy-in method and the table sender.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.CSharp;

using IxbeTo;

namespace AT89Devices
{
  /// <summary>
  /// Adds device-specific constants and transfers on top of AT89LPCoreOcd. The mutable state is the
  /// frequency, divisor and baud byte, which change together; the reset polarity; and the SFR map
  /// array, which GetSFRMap hands out by reference.
  /// </summary>
  public class AT89LP51CC01 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
  {

    // general device info
    // ilpcommon
    public const string Vendor = "Atmel";
    public const string DeviceType = "AT89LP";
    public const string DeviceName = "AT89LP51CC01";
    public const string DeviceDescription = "This is a short description of AT89LP51CC01";
    public const string FlashLabel = "(32k x 8 FLASH/Code)";
    public const string EERomLabel = "(6k x 8EEPROM/Data)";
    public const uint FLASHBASE = 0;
    /// <summary>
    /// 32768 equals NUMBER_OF_CODE_PAGES times PAGE_SIZE_CODE, 256 × 128, so the last code page,
    /// 255, starts at 0x7F80.
    /// </summary>
    public const uint FLASHLEN = 32768;
    public const uint EEROMBASE = 0;
    /// <summary>
    /// 6144 equals NUMBER_OF_DATA_PAGES times PAGE_SIZE_DATA, 48 × 128, so data pages run from 0 to
    /// 47.
    /// </summary>
    public const uint EEROMLEN = 6144;
    public const uint EDATABASE = 0;
    public const uint EDATALEN = 2048;
    public const uint  XDATABASE= 0;
    public const uint XDATALEN = 65536;

    /// <summary>
    /// Only GetAtmelSignatureBase reports this value; ReadAtmelSignature builds its request address
    /// from the page and index alone and does not add it.
    /// </summary>
    public const uint ATMEL_SIGNATURE_BASE = 0x200;
    public const uint USER_SIGNATURE_BASE = 0;

    /// <summary>
    /// The 128-byte page size matches the seven-bit shift in _GetAddressHigh and _GetAddressLo.
    /// Changing this constant without changing that shift would put every page at the wrong
    /// address.
    /// </summary>
    public const int  PAGE_SIZE_CODE = 128;
    public const int NUMBER_OF_CODE_PAGES = 256;
    public const int  PAGE_SIZE_DATA = 128;
    public const int NUMBER_OF_DATA_PAGES = 48;
    public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 1;
    /// <summary>
    /// Limits the Page argument of the user signature methods to 0–3, an address span of 0 to 511.
    /// </summary>
    public const int NUMBER_OF_USER_SIGNATURE_PAGES = 4;

    /// <summary>
    /// The constructor and ResetBaud pair this default with divisor 1 when they compute the baud
    /// byte.
    /// </summary>
    public const double DEFAULT_TARGET_FREQUENCY = 8;
    public const byte BLANKVAL = 0xFF;

    // ilcommonlp
    // flash eeprom edata xdata
    public const bool CODE = true;
    public const bool DATA = true;
    public const bool EDATA = true;

    //ilpstatus
    public const bool IMPLEMENTS_OCD = true;

    // AT89LP Core OCD Device Specifc Constants
    private const byte OCD_WR_TYPE = 0x11;

    /// <summary>default reset polarity</summary>
    private const int DEFAULT_RESET_POLARITY = 0;

    /// <summary>Low reset polarity</summary>
    private const int LO_RESET_POLARITY = 0;

    /// <summary>High reset polarity</summary>
    private const int HI_RESET_POLARITY = 1;

    /// <summary>
    /// Both polarities are reported as available. SetResetPolarity still stores any integer, and
    /// ResetLink and _GetTargetISPType treat every nonzero value as active high.
    /// </summary>
    private const bool IMPLEMENTS_LO_RESET_POLARITY = true;
    private const bool IMPLEMENTS_HI_RESET_POLARITY = true;

    /// <summary>ISP type = Active Lo polarity</summary>
    private const byte ISP_TYPE_RESET_ACTIVE_LO = 0x00; //b4 =0
    
    /// <summary>ISP type = Active Hi polarity</summary>
    private const byte ISP_TYPE_RESET_ACTIVE_HI = 0x10; //b4 =1

    /// <summary>link control opcode sent ahead of the baud value</summary>
    private const byte LINK_CONTROL_SET_BAUD = 0x72;

    /// <summary>link control opcode sent ahead of each SFR map entry</summary>
    private const byte LINK_CONTROL_SFR_MAP = 0x70;

    // private variables
    private int _ResetPolarity = DEFAULT_RESET_POLARITY;
    /// <summary>
    /// Kept in step with _TargetClockDivisor and the inherited _BaudValue: ResetBaud and a
    /// successful CreateBaud set all three together, so the getters always describe the byte that
    /// will be sent.
    /// </summary>
    private double _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
    private uint _TargetClockDivisor = 1;

    //client build
    private string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";
    //
    private string _DeviceBuild = "LP51CC01. Blue.";

    //
    // SFR regs available on this device
    //
    private byte[] LP51CC01_SFR_MAP = new byte[] 
    { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 
      0xFF, 0xFF, 0x7F, 0x7F, 0x3F, 0xFF, 0xFF, 0xFF  
    };


    //
    // Atmels signature
    //
    private readonly byte[] LP51CC01AtmelSignature = new byte[] { 0x1E, 0x63, 0x31 };


#region Constructors / Destructors



    /// <summary>
    /// Only the baud byte needs computing here, because the frequency and divisor fields already
    /// hold their defaults from their initializers. Frequency 8 with divisor 1 gives 250.
    /// </summary>
    public AT89LP51CC01()
    {
      _BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, 1);
    }

#endregion



#region Methods - ILPCommon



    // device information methods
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

    /// <summary>
    /// Returns the readonly field's array itself. readonly only stops the field from being
    /// reassigned, so a caller that writes into this array changes the signature that every later
    /// caller sees.
    /// </summary>
    public byte[] GetDeviceSignature()
    {
      return LP51CC01AtmelSignature;
    }

    public string GetDeviceDescription()
    {
      return DeviceDescription;
    }

    public string  GetDeviceFlashLabel()
    {
      return FlashLabel;
    }

    public string GetDeviceEERomLabel()
    {
      return EERomLabel;
    }

    // memory space methods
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

    // memory page access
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

    
    // flash eeprom edata xdata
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



#endregion



#region Methods - ILPStatus



    /// <summary>get the number of sfr registers present on this device</summary>
    public int GetNumberOfSFRRegisters()
    {
      // Each set bit in the map counts as one register, so the result comes from the bits of all
      // sixteen bytes, not from the number of bytes.
      return _GetNumberOfSFRRegisters();
    }

    /// <summary>
    /// Returns the live map array, not a copy. Changing its bytes directly changes what
    /// _GetNumberOfSFRRegisters counts and what WriteSFRMapTable sends.
    /// </summary>
    public byte[] GetSFRMap()
    {
      return LP51CC01_SFR_MAP;
    }

    /// <summary>
    /// Replaces the map contents only when the new array has exactly the same length. Returns true
    /// once every byte has been copied.
    /// </summary>
    public bool SetSFRMap(byte[] SFRMap)
    {
      bool ReturnCode = false;

      // A length mismatch leaves the map untouched and returns false. A null argument throws
      // NullReferenceException at this check.
      if( SFRMap.GetLength(0) == LP51CC01_SFR_MAP.GetLength(0) )
      {
        for( int i = 0; i < LP51CC01_SFR_MAP.GetLength(0); i++ )
        {
          // The bytes are copied into the existing array instead of replacing the field. Any array
          // reference already handed out by GetSFRMap therefore sees the new contents.
          LP51CC01_SFR_MAP.SetValue(SFRMap.GetValue(i), i);
        }

        ReturnCode = true;
      }

      return ReturnCode;
    }

    /// <summary>
    /// Answers true for every register number without looking at the SFR map.
    /// </summary>
    public bool ImplementsSFRRegister(byte SFRRegister)
    {
      return true;
    }

    public int GetDefaultResetPolarity()
    {
      return DEFAULT_RESET_POLARITY;//0 = lo ; 1 = hi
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
    /// Stores the value without checking it. EnableTargetOCD overwrites it with
    /// DEFAULT_RESET_POLARITY each time it runs, so a value set before bring-up does not last
    /// through it.
    /// </summary>
    public void SetResetPolarity(int ResetPolarity)
    {
      _ResetPolarity = ResetPolarity;

      return;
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
    /// Returns the divisor last accepted by CreateBaud or restored by ResetBaud; it is not a limit
    /// read from the hardware.
    /// </summary>
    public uint GetTargetMaxDivisor()
    {
      return _TargetClockDivisor;
    }



#endregion



#region Methods - ILPProgramming



    /// <summary>get the eight bit baud value</summary>
    public byte GetBaud()
    {
      return _BaudValue;
    }

    /// <summary>reset the baud value to defaults</summary>
    public void ResetBaud()
    {
      // All three values are restored together so the getters keep matching the baud byte.
      // EnableTargetOCD calls this method, so a CreateBaud made before bring-up is replaced by the
      // default during bring-up.
      _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
      _TargetClockDivisor = 1;
      _BaudValue = (byte)_CalculateBaud(_TargetFrequency, _TargetClockDivisor);

      return;
    }

    /// <summary>
    /// Updates the stored state only when the reload value fits in a byte; on any rejection the
    /// previous frequency, divisor and baud byte stay in force. Nothing is sent to the target here.
    /// A negative frequency fails the range check: −8 gives 256 − ceil(−5.5295) = 256 + 5 = 261.
    /// </summary>
    public bool CreateBaud(double Frequency, uint Divisor)
    {
      bool ReturnCode = false;

      // Zero frequency would divide by zero inside the baud calculation, and a zero divisor would
      // give a reload value of 256.
      if ( Frequency == 0 || Divisor == 0 )
      {
        return false;
      }

      int TempBaudRateValue = _CalculateBaud( Frequency , Divisor);
      // A value outside 0..255 comes from a frequency too low or a divisor too large.
      if (TempBaudRateValue >= 0 && TempBaudRateValue <= 255)
      {
        _BaudValue = (byte)TempBaudRateValue;
        _TargetFrequency = Frequency;
        _TargetClockDivisor = Divisor;
        ReturnCode = true;
      }
      else
      {
        ReturnCode = false;
      }

      return ReturnCode;
    }

    /// <summary>
    /// Returns false without using the port until EnableTargetOCD has set _DebugSessionInitialized.
    /// Otherwise it sends one frame and returns what _WritePortData returns.
    /// </summary>
    public bool WriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
    {
      bool ReturnCode = false;

      if (_DebugSessionInitialized)
      {
        // The page must be below 256, the index below 128 and the count at most 128. A full page
        // of 128 still fits in the count byte as 0x80.
        if (Page >= NUMBER_OF_CODE_PAGES)
        {
          return false;
        }
        if ( PageIndex >= PAGE_SIZE_CODE )
        {
          return false;
        }
        if ( NumberOfBytes > PAGE_SIZE_CODE )
        {
          return false;
        }

        // Page 3, index 5 gives address 0x185: high byte 0x01 and low byte 0x85. Page bits above
        // bit zero go to the high byte, and page bit zero lands in bit seven of the low byte.
        byte AddressHigh = _GetAddressHigh(Page);
        byte AddressLow  = _GetAddressLo(Page,PageIndex);
        byte NumberOfBytesToWrite = (byte)NumberOfBytes;

        // The frame is opcode, address high, address low and count, then NumberOfBytes bytes of
        // Buffer, so the count byte and the payload agree.
        byte[] TempBuffer = new byte[4 + NumberOfBytes];

        TempBuffer[0] = AT89LPLinkOpcodes.WRITE_CODE_PAGE;
        TempBuffer[1] = AddressHigh;
        TempBuffer[2] = AddressLow;
        TempBuffer[3] = NumberOfBytesToWrite;
        for( int i = 0; i < NumberOfBytes; i++ )
        {
          // Buffer must hold at least NumberOfBytes bytes, or indexing throws
          // IndexOutOfRangeException. Bytes beyond that count are ignored.
          TempBuffer[i + 4] = Buffer[i];
        }

        ReturnCode = _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0) );

      }

      return ReturnCode;
    }

    /// <summary>
    /// Same checks and single-frame layout as WriteCodePage; only the opcode in the first byte
    /// differs.
    /// </summary>
    public bool EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
    {
      bool ReturnCode = false;

      if (_DebugSessionInitialized)
      {
        if (Page >= NUMBER_OF_CODE_PAGES)
        {
          return false;
        }
        if ( PageIndex >= PAGE_SIZE_CODE )
        {
          return false;
        }
        if ( NumberOfBytes > PAGE_SIZE_CODE )
        {
          return false;
        }

        byte AddressHigh = _GetAddressHigh(Page);
        byte AddressLow = _GetAddressLo(Page, PageIndex);
        byte NumberOfBytesToWrite = (byte)NumberOfBytes;

        byte[] TempBuffer = new byte[4 + NumberOfBytes];

        TempBuffer[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE;
        TempBuffer[1] = AddressHigh;
        TempBuffer[2] = AddressLow;
        TempBuffer[3] = NumberOfBytesToWrite;
        for (int i = 0; i < NumberOfBytes; i++)
        {
          TempBuffer[i + 4] = Buffer[i];
        }

        ReturnCode = _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
      }

      return ReturnCode;
    }

    /// <summary>
    /// Sends a four-byte request with no payload, then allocates an array of exactly NumberOfBytes
    /// and passes it to _ReadInBuffer. Returns null for an argument that fails a check, or when no
    /// debug session exists.
    /// </summary>
    public byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
    {
      byte[] ReturnBytes = null;

      if (_DebugSessionInitialized)
      {
        if (Page >= NUMBER_OF_CODE_PAGES)
        {
          return null;
        }
        if ( PageIndex >= PAGE_SIZE_CODE )
        {
          return null;
        }
        if ( NumberOfBytes > PAGE_SIZE_CODE )
        {
          return null;
        }

        byte AddressHigh = _GetAddressHigh(Page);
        byte AddressLow = _GetAddressLo(Page,PageIndex);
        byte NumberOfBytesToRead = (byte)NumberOfBytes;

        byte[] TempBuffer =
          new byte[] {
            AT89LPLinkOpcodes.READ_CODE_PAGE,
            AddressHigh,
            AddressLow,
            NumberOfBytesToRead
          };

        _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
        ReturnBytes = new byte[NumberOfBytes];
        _ReadInBuffer(ReturnBytes);
      }

      return ReturnBytes;
    }

    /// <summary>
    /// Returns false for every input without touching the port; code memory is written through the
    /// page methods only.
    /// </summary>
    public bool WriteCodeByte(int Address, int NumberOfBytes, byte[] Buffer)
    {
      return false;
    }

    /// <summary>
    /// Returns null for every input without touching the port.
    /// </summary>
    public byte[] ReadCodeByte(int Address, int NumberOfBytes)
    {
      return null;
    }
    
    /// <summary>
    /// Mirrors WriteCodePage but limits the page to NUMBER_OF_DATA_PAGES. The highest address is
    /// page 47, index 127: 0x1780 | 0x7F = 0x17FF, sent as high 0x17 and low 0xFF.
    /// </summary>
    public bool WriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
    {
      bool ReturnCode = false;

      if (_DebugSessionInitialized)
      {
        if (Page >= NUMBER_OF_DATA_PAGES)
        {
          return false;
        }
        if ( PageIndex >= PAGE_SIZE_DATA )
        {
          return false;
        }
        if ( NumberOfBytes > PAGE_SIZE_DATA )
        {
          return false;
        }

        byte AddressHigh = _GetAddressHigh(Page);
        byte AddressLow  = _GetAddressLo(Page,PageIndex);
        byte NumberOfBytesToWrite = (byte)NumberOfBytes;

        byte[] TempBuffer = new byte[4 + NumberOfBytes];

        TempBuffer[0] = AT89LPLinkOpcodes.WRITE_DATA_PAGE;
        TempBuffer[1] = AddressHigh;
        TempBuffer[2] = AddressLow;
        TempBuffer[3] = NumberOfBytesToWrite;
        for( int i = 0; i < NumberOfBytes; i++ )
        {
          TempBuffer[i + 4] = Buffer[i];
        }

        ReturnCode = _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0) );

      }
      return ReturnCode;
    }

    /// <summary>
    /// Same checks and single-frame layout as WriteDataPage, with the erase-and-write opcode in the
    /// first byte.
    /// </summary>
    public bool EraseAndWriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
    {
      bool ReturnCode = false;

      if (_DebugSessionInitialized)
      {
        if (Page >= NUMBER_OF_DATA_PAGES)
        {
          return false;
        }
        if ( PageIndex >= PAGE_SIZE_DATA )
        {
          return false;
        }
        if ( NumberOfBytes > PAGE_SIZE_DATA )
        {
          return false;
        }

        byte AddressHigh = _GetAddressHigh(Page);
        byte AddressLow  = _GetAddressLo(Page, PageIndex);
        byte NumberOfBytesToWrite = (byte)NumberOfBytes;

        byte[] TempBuffer = new byte[4 + NumberOfBytes];

        TempBuffer[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_DATA_PAGE;
        TempBuffer[1] = AddressHigh;
        TempBuffer[2] = AddressLow;
        TempBuffer[3] = NumberOfBytesToWrite;
        for( int i = 0; i < NumberOfBytes; i++ )
        {
          TempBuffer[i + 4] = Buffer[i];
        }

        ReturnCode = _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0) );

     }

      return ReturnCode;
    }

    /// <summary>
    /// Data-page counterpart of ReadCodePage: same request layout and null returns, with the page
    /// limited to 0–47.
    /// </summary>
    public byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
    {
      byte[] ReturnBytes = null;

      if (_DebugSessionInitialized)
      {
        if (Page >= NUMBER_OF_DATA_PAGES)
        {
          return null;
        }
        if ( PageIndex >= PAGE_SIZE_DATA )
        {
          return null;
        }
        if ( NumberOfBytes > PAGE_SIZE_DATA )
        {
          return null;
        }

        byte AddressHigh = _GetAddressHigh(Page);
        byte AddressLow = _GetAddressLo(Page,PageIndex);
        byte NumberOfBytesToRead = (byte)NumberOfBytes;

        byte[] TempBuffer =
          new byte[] 
          {
            AT89LPLinkOpcodes.READ_DATA_PAGE,
            AddressHigh,
            AddressLow,
            NumberOfBytesToRead
          };

        _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
        ReturnBytes = new byte[NumberOfBytes];
        _ReadInBuffer(ReturnBytes);
      }

      return ReturnBytes;
    }

    /// <summary>
    /// Both byte-level data methods return false or null for every input and never touch the port.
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
    /// Fuses have no page number: the high address byte is fixed at 0 and the low byte is just
    /// PageIndex, so index 64 addresses fuse byte 0x40. Unlike the code and data page writes, the
    /// header and the payload go out in two separate _WritePortData calls, and only the result of
    /// the payload call is returned.
    /// </summary>
    public bool WriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
    {
      bool ReturnCode = false;

      if (_DebugSessionInitialized)
      {
        if ( PageIndex >= PAGE_SIZE_CODE ) // 128 => 0x80
        {
          return false;
        }
        if ( NumberOfBytes > PAGE_SIZE_CODE ) // >128 => >0x80
        {
          return false;
        }



        byte AddressHigh = 0;
        byte AddressLow = _GetAddressLo(0, PageIndex );
        byte NumberOfBytesToWrite = (byte)NumberOfBytes;

        byte[] TempBuffer =
          new byte[] 
          {
            AT89LPLinkOpcodes.WRITE_USER_FUSES,
            AddressHigh,
            AddressLow,
            NumberOfBytesToWrite
          };

        _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
        // Sends exactly NumberOfBytes bytes from the start of Buffer, so the payload length always
        // matches the count byte in the header.
        ReturnCode = _WritePortData(Buffer, 0, NumberOfBytes);

      }

      return ReturnCode;
    }

    /// <summary>
    /// Same framing as WriteUserFuses with the erase-and-write opcode. EnableTargetOCD uses this
    /// method for fuse bytes 0–63 and the plain write for bytes 64–127.
    /// </summary>
    public bool EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
    {
      bool ReturnCode = false;

      if (_DebugSessionInitialized)
      {
        if ( PageIndex >= PAGE_SIZE_CODE ) // 128 => 0x80
        {
          return false;
        }
        if ( NumberOfBytes > PAGE_SIZE_CODE ) // >128 => >0x80
        {
          return false;
        }



        byte AddressHigh = 0;
        byte AddressLow = _GetAddressLo(0, PageIndex );
        byte NumberOfBytesToWrite = (byte)NumberOfBytes;

        byte[] TempBuffer =
          new byte[] 
          {
            AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES,
            AddressHigh,
            AddressLow,
            NumberOfBytesToWrite
          };

        _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
        ReturnCode = _WritePortData(Buffer, 0, NumberOfBytes);

      }

      return ReturnCode;
    }

    /// <summary>
    /// Returns null when no session exists or an argument fails a check. EnableTargetOCD reads the
    /// 128 fuse bytes as two 64-byte halves through this method.
    /// </summary>
    public byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
    {
      byte[] ReturnBytes = null;

      if (_DebugSessionInitialized)
      {
        if ( PageIndex >= PAGE_SIZE_CODE ) // 128 => 0x80
        {
          return null;
        }
        if ( NumberOfBytes > PAGE_SIZE_CODE ) // >128 => >0x80
        {
          return null;
        }

        byte AddressHigh = 0;
        byte AddressLow = _GetAddressLo(0,PageIndex);
        byte NumberOfBytesToRead = (byte)NumberOfBytes;

        byte[] TempBuffer =
          new byte[] 
          {
            AT89LPLinkOpcodes.READ_USER_FUSES,
            AddressHigh,
            AddressLow,
            NumberOfBytesToRead
          };

        _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
        ReturnBytes = new byte[NumberOfBytes];
        _ReadInBuffer(ReturnBytes);
      }

      return ReturnBytes;
    }

    /// <summary>
    /// The three hidden-fuse methods return false or null for every input and never touch the port.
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
    /// Same two-call framing as WriteUserFuses with the WRITE_LOCK_BITS opcode. The index and count
    /// are checked against the code page size.
    /// </summary>
    public bool WriteLockBits(int PageIndex, int NumberOfBytes, byte[] Buffer)
    {
      bool ReturnCode = false;

      if (_DebugSessionInitialized)
      {
        if ( PageIndex >= PAGE_SIZE_CODE ) // 128 => 0x80
        {
          return false;
        }
        if ( NumberOfBytes > PAGE_SIZE_CODE ) // >128 => >0x80
        {
          return false;
        }



        byte AddressHigh = 0;
        byte AddressLow = _GetAddressLo(0, PageIndex );
        byte NumberOfBytesToWrite = (byte)NumberOfBytes;

        byte[] TempBuffer =
          new byte[] 
          {
            AT89LPLinkOpcodes.WRITE_LOCK_BITS,
            AddressHigh,
            AddressLow,
            NumberOfBytesToWrite
          };

        _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
        ReturnCode = _WritePortData(Buffer, 0, NumberOfBytes);

      }

      return ReturnCode;
    }

    /// <summary>
    /// Sends a lock-bit read request for PageIndex and reads NumberOfBytes bytes back, with the
    /// same null returns as ReadUserFuses.
    /// </summary>
    public byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
    {
      byte[] ReturnBytes = null;

      if (_DebugSessionInitialized)
      {
        if ( PageIndex >= PAGE_SIZE_CODE ) // 128 => 0x80
        {
          return null;
        }
        if ( NumberOfBytes > PAGE_SIZE_CODE ) // >128 => >0x80
        {
          return null;
        }

        byte AddressHigh = 0;
        byte AddressLow = _GetAddressLo(0, PageIndex);
        byte NumberOfBytesToRead = (byte)NumberOfBytes;

        byte[] TempBuffer =
          new byte[] 
          {
            AT89LPLinkOpcodes.READ_LOCK_BITS,
            AddressHigh,
            AddressLow,
            NumberOfBytesToRead
          };

        _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
        ReturnBytes = new byte[NumberOfBytes];
        _ReadInBuffer(ReturnBytes);
      }

      return ReturnBytes;
    }

    /// <summary>
    /// Returns false for every value without touching the port.
    /// </summary>
    public bool WriteLockBitsByte(byte Value)
    {
      return false;
    }

    /// <summary>
    /// Returns a fixed constant without reading the target, so the value says nothing about the
    /// device's actual lock state.
    /// </summary>
    public byte ReadLockBitsByte()
    {
      byte Value = (byte)0xCC;

      return Value;
    }


    /// <summary>
    /// Page is limited to the four user signature pages, so addresses run from 0 to 511. Page 2,
    /// index 0 gives 2 &lt;&lt; 7 = 0x100, sent as high 0x01 and low 0x00. USER_SIGNATURE_BASE is
    /// not added.
    /// </summary>
    public bool WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
    {
      bool ReturnCode = false;

      if (_DebugSessionInitialized)
      {
        if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
        {
          return false;
        }
        if ( PageIndex >= PAGE_SIZE_CODE ) // 128 => 0x80
        {
          return false;
        }
        if ( NumberOfBytes > PAGE_SIZE_CODE ) // >128 => >0x80
        {
          return false;
        }

        byte AddressHigh = _GetAddressHigh(Page);
        byte AddressLow = _GetAddressLo(Page,PageIndex);
        byte NumberOfBytesToWrite = (byte)NumberOfBytes;

        byte[] TempBuffer =
          new byte[] 
          {
            AT89LPLinkOpcodes.WRITE_USER_SIGNATURE,
            AddressHigh,
            AddressLow,
            NumberOfBytesToWrite
          };

        _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
        // As with the fuses, only the payload write's result decides the return value.
        ReturnCode = _WritePortData(Buffer, 0, NumberOfBytes);
      }

      return ReturnCode;
    }

    /// <summary>
    /// Same checks and two-call framing as WriteUserSignature, with the erase-and-write opcode.
    /// </summary>
    public bool EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
    {
      bool ReturnCode = false;

      if (_DebugSessionInitialized)
      {
        if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
        {
          return false;
        }
        if ( PageIndex >= PAGE_SIZE_CODE ) // 128 => 0x80
        {
          return false;
        }
        if ( NumberOfBytes > PAGE_SIZE_CODE ) // >128 => >0x80
        {
          return false;
        }

        byte AddressHigh = _GetAddressHigh(Page);
        byte AddressLow = _GetAddressLo(Page,PageIndex);
        byte NumberOfBytesToWrite = (byte)NumberOfBytes;

        byte[] TempBuffer =
          new byte[] 
          {
            AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE,
            AddressHigh,
            AddressLow,
            NumberOfBytesToWrite
          };

        _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
        ReturnCode = _WritePortData(Buffer, 0, NumberOfBytes);
      }

      return ReturnCode;
    }

    /// <summary>
    /// Sends a read request built from the page and index, then reads NumberOfBytes bytes back into
    /// a new array.
    /// </summary>
    public byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
    {
      byte[] ReturnBytes = null;

      if (_DebugSessionInitialized)
      {
        if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
        {
          return null;
        }
        if ( PageIndex >= PAGE_SIZE_CODE ) // 128 => 0x80
        {
          return null;
        }
        if ( NumberOfBytes > PAGE_SIZE_CODE ) // >128 => >0x80
        {
          return null;
        }

        byte AddressHigh = _GetAddressHigh(Page);
        byte AddressLow  = _GetAddressLo(Page,PageIndex);
        byte NumberOfBytesToRead = (byte)NumberOfBytes;

        byte[] TempBuffer =
          new byte[] 
          {
            AT89LPLinkOpcodes.READ_USER_SIGNATURE,
            AddressHigh,
            AddressLow,
            NumberOfBytesToRead
          };

        _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
        ReturnBytes = new byte[NumberOfBytes];
        _ReadInBuffer(ReturnBytes);
      }

      return ReturnBytes;
    }

    /// <summary>
    /// The byte-level user signature methods return false or null for every input and never touch
    /// the port.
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
    /// Writing the factory signature area is refused: this method and the erase-and-write version
    /// return false for every input.
    /// </summary>
    public bool WriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
    {
      return false;
    }

    public bool EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
    {
      return false;
    }

    /// <summary>
    /// Only page 0 passes the page check. The request's high byte comes from Page and the low byte
    /// from page 0 with PageIndex; the two agree because only page 0 is allowed.
    /// </summary>
    public byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
    {
      byte[] ReturnBytes = null;

      if (_DebugSessionInitialized)
      {
        if (Page >= NUMBER_OF_ATMEL_SIGNATURE_PAGES)
        {
          return null;
        }
        if ( PageIndex >= PAGE_SIZE_CODE ) // 128 => 0x80
        {
          return null;
        }
        if ( NumberOfBytes > PAGE_SIZE_CODE ) // >128 => >0x80
        {
          return null;
        }

        byte AddressHigh = _GetAddressHigh(Page);
        byte AddressLow = _GetAddressLo(0,PageIndex);
        byte NumberOfBytesToRead = (byte)NumberOfBytes;

        byte[] TempBuffer =
          new byte[] 
          {
            AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE,
            AddressHigh,
            AddressLow,
            NumberOfBytesToRead
          };

        _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
        ReturnBytes = new byte[NumberOfBytes];
        _ReadInBuffer(ReturnBytes);
      }

      return ReturnBytes;
    }

    public byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
    {
      return null;
    }




    /// <summary>
    /// Takes a raw 16-bit address instead of a page and index, and checks neither the address nor
    /// the count. Address 0x1234 is sent as 0x12 then 0x34, and only the low 16 bits of Address
    /// reach the target.
    /// </summary>
    public bool WriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
    {
      bool ReturnCode = false;

      if (_DebugSessionInitialized)
      {
        byte AddressHigh = (byte)( Address >> 8 );
        byte AddressLow = (byte)( Address );
        byte NumberOfBytesToWrite = (byte)NumberOfBytes;

        byte[] TempBufferA =
          new byte[] 
          {
            AT89LPLinkOpcodes.WRITE_MROW,
            AddressHigh,
            AddressLow,
            NumberOfBytesToWrite
          };

				byte[] TempBufferB = new byte[TempBufferA.GetLength(0) + NumberOfBytes];

				int j;
				// Builds one frame in a single array: positions 0–3 copy the header, and each
				// position j from 4 on takes Buffer[j − 4]. Buffer must therefore hold at least
				// NumberOfBytes bytes.
				for( j = 0; j < TempBufferB.GetLength(0); j++)
				{
					if( j < TempBufferA.GetLength(0) )
					{
						TempBufferB[j] = TempBufferA[j];
					}
					else
					{
						TempBufferB[j] = Buffer[ j - TempBufferA.GetLength(0) ];
					}
				}

        ReturnCode = _WritePortData(TempBufferB, 0, TempBufferB.GetLength(0));
      }

      return ReturnCode;
    }

    /// <summary>
    /// Same frame construction as WriteMonitorRow; only the opcode differs.
    /// </summary>
    public bool EraseAndWriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
    {
      bool ReturnCode = false;

      if (_DebugSessionInitialized)
      {
        byte AddressHigh = (byte)( Address >> 8 );
        byte AddressLow = (byte)( Address );
        byte NumberOfBytesToWrite = (byte)NumberOfBytes;

        byte[] TempBufferA =
          new byte[] 
          {
            AT89LPLinkOpcodes.ERASE_AND_WRITE_MROW,
            AddressHigh,
            AddressLow,
            NumberOfBytesToWrite
          };

				byte[] TempBufferB = new byte[TempBufferA.GetLength(0) + NumberOfBytes];

				int j;
				for( j = 0; j < TempBufferB.GetLength(0); j++)
				{
					if( j < TempBufferA.GetLength(0) )
					{
						TempBufferB[j] = TempBufferA[j];
					}
					else
					{
						TempBufferB[j] = Buffer[ j - TempBufferA.GetLength(0) ];
					}
				}

        ReturnCode = _WritePortData(TempBufferB, 0, TempBufferB.GetLength(0));
      }

      return ReturnCode;
    }

    /// <summary>
    /// Sends a read request for the raw 16-bit address and reads NumberOfBytes bytes into a new
    /// array. Address and count are not checked.
    /// </summary>
    public byte[] ReadMonitorRow(int Address, int NumberOfBytes)
    {
      byte[] ReturnBytes = null;

      if (_DebugSessionInitialized)
      {
        byte AddressHigh = (byte)( Address >> 8 );
        byte AddressLow = (byte)( Address );
        byte NumberOfBytesToRead = (byte)NumberOfBytes;

        byte[] TempBufferA =
          new byte[] 
          {
            AT89LPLinkOpcodes.READ_MROW,
            AddressHigh,
            AddressLow,
            NumberOfBytesToRead
          };

        _WritePortData(TempBufferA, 0, TempBufferA.GetLength(0));

        ReturnBytes = new byte[NumberOfBytes];
        _ReadInBuffer(ReturnBytes);
      }

      return ReturnBytes;
    }

    /// <summary>
    /// Sends each of the sixteen map bytes as a link-control opcode, then a data pair of entry
    /// index and map value. Entry 10, for example, goes out as LINK_CONTROL_SFR_MAP, then 0x0A and
    /// the map byte. It stops at the first failed write and returns false, so entries after the
    /// failing one are never sent.
    /// </summary>
    public bool WriteSFRMapTable()
    {
      if (! _DebugSessionInitialized )
      {
        return false;
      }

      for( int i = 0; i < LP51CC01_SFR_MAP.GetLength(0); i++ )
      {
        byte[]  TempBuffer1 = new byte[] { LINK_CONTROL_SFR_MAP };
        if( ! _WritePortLinkControl(TempBuffer1, 0, 1) )
        {
          return false;
        }

        byte CurrentByte = (byte)LP51CC01_SFR_MAP.GetValue(i);

        byte[]  TempBuffer2 =
          new byte[] 
          {  
            (byte)i,
            CurrentByte
          };
        if( ! _WritePortData(TempBuffer2, 0, TempBuffer2.GetLength(0)) )
        {
          return false;
        }
      }

      return true;
    }

    /// <exclude/>     
    public override bool EnableTargetOCD(int ClockSource, int LinkVersion)
    {
      // Brings up the link in a fixed order: link reset, handshake, an extra sync for version-2
      // links, ISP sync, baud, reset-type byte and a test break. It then marks the session
      // initialized, resets the target, enters programming, erases the chip, rewrites the fuses
      // with the chosen clock setting and resumes. Each step returns false on the first failed
      // write or unexpected reply byte, and later steps are skipped. Once _DebugSessionInitialized
      // is set, a failure does not clear it.
      byte TempReadValue, TargetInjectedOpcode;
      byte[] TempBufferA, TempBufferB;

      // Send Enable AT89LP Core OCD Command to the host
      byte[] TempOpcodeEnableTargetOCD = new byte[] { AT89LPLinkOpcodes.LINK_RESET };
      // The first handshake bytes go straight to _InterfacePortTalk, unlike the later frames,
      // which use _WritePortData or _WritePortLinkControl.
      if (! _InterfacePortTalk.Write(TempOpcodeEnableTargetOCD, 0, 1) )
      {
        return false;
      }

      // Give it a second to get over to the MCU.
      System.Threading.Thread.Sleep(1000);

      // Request an ACK when it's time to enter Auto-baud
      byte[] TempOpcodeSyncAutoBaud = new byte[] { AT89LPLinkOpcodes.LINK_HANDSHAKE };
      if (!_InterfacePortTalk.Write(TempOpcodeSyncAutoBaud, 0, 1))
      {
        return false;
      }

      // There should be an ACK, time to enter AT89LP OCD Sync.
      TempReadValue = _InterfacePortTalk.Read();
      // 0x55 is expected
      if( TempReadValue != AT89LPLinkOpcodes.LINK_HANDSHAKE )
      {
        return false;
      }


      // Only version-2 links do this extra exchange; any other LinkVersion goes straight to the
      // ISP sync.
      if(LinkVersion == AT89LPLinkOpcodes.LINK_VERSION2)
      {
        // Send Sync Char #1
        TempBufferA = new byte[] { AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2 };
        if( ! _InterfacePortTalk.Write(TempBufferA, 0, 1))
        {
          return false;
        }
        // Read Sync Char #1
        TempReadValue = _InterfacePortTalk.Read();
        // an echoed 0xAA is a failure
        if( TempReadValue == AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2 )
        {
          return false;
        }
        // 0x55 is the protocol
        if( TempReadValue != AT89LPLinkOpcodes.LINK_HANDSHAKE )
        {  
          return false;
        }
      }

      // Send the sync opcode
      TempBufferA = new byte[] { AT89LPLinkOpcodes.LINK_HANDSHAKE_ISP };
      if( ! _InterfacePortTalk.Write(TempBufferA, 0, 1) )
      {
        return false;
      }

      // The SET_BAUD opcode goes out as link control and the baud byte as data, so these two
      // writes must stay in this order.
      TempBufferA = new byte[] { LINK_CONTROL_SET_BAUD };
      if( ! _WritePortLinkControl(TempBufferA, 0, 1))
      {
        return false;
      }

      // Tell the target what the baud should be.
      ResetBaud();
      // ResetBaud has just run, so this is always the default reload value, 250, whatever
      // CreateBaud had stored before.
      TempBufferA = new byte[] { (byte)_BaudValue };
      if( ! _WritePortData(TempBufferA, 0, 1))
      {
        return false;
      }

      // Set the _ResetPolarity variable.
      SetResetPolarity(DEFAULT_RESET_POLARITY);

      // Set the polarity for the break.
      if(_ResetPolarity == LO_RESET_POLARITY)
      {
        TargetInjectedOpcode = ISP_TYPE_RESET_ACTIVE_LO;
      }
      else if(_ResetPolarity == HI_RESET_POLARITY)
      {
        TargetInjectedOpcode = ISP_TYPE_RESET_ACTIVE_HI;
      }
      else
      {
        return false;
      }
      // The reset-type byte follows the SET_TARGET_WR_TYPE link-control opcode. With the polarity
      // forced to the default just above, it is ISP_TYPE_RESET_ACTIVE_LO.
      TempBufferA = new byte[] { AT89LPLinkOpcodes.SET_TARGET_WR_TYPE };
      if(!_WritePortLinkControl(TempBufferA, 0, 1))
      {
        return false;
      }
      TempBufferB = new byte[] { TargetInjectedOpcode };
      if(!_WritePortData(TempBufferB, 0, 1))
      {
        return false;
      }

      TempOpcodeSyncAutoBaud = new byte[] { AT89LPLinkOpcodes.TEST_BREAK };

      Trace.WriteLine("About to write AT89LPLinkOpcodes.TEST_BREAK");
      
      // TEST_BREAK is sent as data, and the single reply byte must be TARGET_IN_EXECUTION_MODE for
      // bring-up to go on.
      if (! _WritePortData(TempOpcodeSyncAutoBaud, 0, 1))
      {
        return false;
      }

      Trace.WriteLine("About to to read after write AT89LPLinkOpcodes.TEST_BREAK");

      TempReadValue = _InterfacePortTalk.Read();

      // I expect to see this ACK at this moment from the target.
      if( TempReadValue != AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE )
      {
        return false;
      }

      // Set before ResetTargetAndResume and the fuse steps, because ReadUserFuses,
      // EraseAndWriteUserFuses and WriteUserFuses all refuse to run while this flag is false.
      _DebugSessionInitialized = true;

      Trace.WriteLine("About to call ResetTargetAndResume()");


      // Send an AT89LP Core OCD GO Instruction to the host.
      if( ! ResetTargetAndResume() )
      {
        return false;
      }


      Trace.WriteLine("About to read after ResetTargetAndResume()");

      // Look for the ACK to ensure the break has been exited.
      TempReadValue = _InterfacePortTalk.Read();

      // I expect to see this ACK at this moment from the target.
      if( TempReadValue != AT89LPBreakPointSources.RESET_OR_FORCE_BREAK )
      {
        return false;
      }

      // Bring-up requires the input to be fully drained at this point; any byte still waiting
      // fails it.
      Trace.WriteLine("About to check _GetBytesInBuffer() after ResetTargetAndResume()");


      // Make sure that we have read all of the data off the comm port.
      if ( _GetBytesInBuffer() != 0 )
      {
        return false;
      }



        Trace.WriteLine("Calling EnterProgramming");
      // Get into programming mode
      if ( ! EnterProgramming() )
      {
        return false;
      }


      Trace.WriteLine("Calling read ProgrammingEnable()");
      // Enable programming
      if ( ! ProgrammingEnable() )
      {
        return false;
      }

      // Programming mode is entered, enabled and the chip erased in that order, before any fuse
      // read.
      if( ! ChipErase() )
      {
        return false;
      }

      // Now read the fuses, because we will update some bytes then re-write them
      byte[] ReadBytes1 = ReadUserFuses( 0, 64);
      // The fuses are read as two 64-byte halves, indices 0–63 and 64–127. Both arrays are later
      // written back and compared with a fresh read.
      byte[] ReadBytes2 = ReadUserFuses( 64, 64);

      // Bytes 4 and 9 are forced to 0xFF and 0x00 whatever was read. Byte 9 is checked again after
      // the resume.
      ReadBytes1[4] = 0xFF;
      ReadBytes1[9] = 0x0;

      // Setting Fuse 1 begin
      if( ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_00 )
      {
        // ClockSource sets bytes 0 and 1 to the pair named by the matching constant. A value that
        // matches none of the four constants leaves both bytes as read, and the final check then
        // skips them as well.
        ReadBytes1[0] = (byte)0x00;
        ReadBytes1[1] = (byte)0x00;
      }
      else if( ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_00 )
      {
        ReadBytes1[0] = (byte)0xFF;
        ReadBytes1[1] = (byte)0x00;
      }
      else if( ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_FF )
      {
        ReadBytes1[0] = (byte)0x00;
        ReadBytes1[1] = (byte)0xFF;
      }
      else if( ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_FF )
      {
        ReadBytes1[0] = (byte)0xFF;
        ReadBytes1[1] = (byte)0xFF;
      }
      // Setting Fuse 1 end

      Trace.WriteLine("---> Printing first half page of fuse buffer");
      // Only traces the first half of the fuse buffer; nothing here changes state.
      for( int FuseIndex = 0;FuseIndex < 64;FuseIndex++)
      {
        Trace.WriteLine("Writing back at: 0x" + ReadBytes1[FuseIndex].ToString("X2"));
      }
      Trace.WriteLine("---> Done printing first half page of fuse buffer");

      // writting back the fuses
      Trace.WriteLine("Calling EraseAndWriteUserFuses");

      // The first half goes through the erase-and-write opcode and the second half through the
      // plain write, in that order.
      if( ! EraseAndWriteUserFuses( 0, 64, ReadBytes1))
      {
        return false;
      }

      Trace.WriteLine("Calling ReadFirmwareStatus");
      // The result is discarded; bring-up does not depend on it.
      ReadFirmwareStatus();


      Trace.WriteLine("Calling WriteUserFuses");
      if( ! WriteUserFuses( 64, 64, ReadBytes2))
      {
        return false;
      }

      Trace.WriteLine("Calling ReadFirmwareStatus");
      ReadFirmwareStatus();


      // Read the fuses back to verify them.
      Trace.WriteLine("Calling ReadUserFuses so that I can verify what I just wrote");

      // Reads all 128 fuse bytes again in the same two halves, to compare them with what was
      // written.
      byte[] ReFFBytes1 = ReadUserFuses(0, 64);
      byte[] ReFFBytes2 = ReadUserFuses(64,64);

      // Mismatches here are only traced, not treated as failures. After the resume, only byte 9
      // and clock bytes 0 and 1 of the first half decide the result.
      for( int i = 0; i < 64; i++)
      {
        if( ReadBytes1[i] != ReFFBytes1[i] )
        {
          Trace.WriteLine("Error in verify fuse write @ index: " + i.ToString() + " . I wrote: 0x" + ReadBytes1[i].ToString("X2") + " I read: 0x" + ReFFBytes1[i].ToString("X2") + ".");
        }
      }

      for( int i = 0; i < 64; i++)
      {
        if( ReadBytes2[i] != ReFFBytes2[i] )
        {
          Trace.WriteLine("Error in verify fuse write @ index: " + (i + 64).ToString() + " . I wrote: 0x" + ReadBytes2[i].ToString("X2") + " I read: 0x" + ReFFBytes2[i].ToString("X2") + ".");
        }
      }
      Trace.WriteLine("Done testing the fuses that I wrote");

      Trace.WriteLine("Calling ExitProgrammingAndResume");

      // Its return value is ignored; success is judged by the single status byte that must follow.
      ExitProgrammingAndResume();

      int BytesWaiting = _WaitOnByteInBuffer();
      // Exactly one waiting byte is required; zero bytes or more than one fail the bring-up.
      if( BytesWaiting != 1)
      {
        return false;
      }



      // Determining the status
      TempReadValue = _GetStatusByteInBuffer();

      if( TempReadValue != AT89LPBreakPointSources.RESET_OR_FORCE_BREAK )
      {
        return false;
      }

      // Make sure nothing is left on the port
      uint NumberOfBytesAvailable = 0;
      NumberOfBytesAvailable = _InterfacePortTalk.GetBytesInBuffer();
      if(NumberOfBytesAvailable != 0)
      {
        return false;
      }

      // Byte 9 was written as 0x00 and must read back as 0x00.
      if (ReFFBytes1[9] != 0x0)
      {
        return false;
      }

      // Verifying that the setting were set properly for the clock source.

      if(ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_00)
      {
        // Setup fails when either byte differs from the expected values.
        if((ReFFBytes1[0] != 0x0) || (ReFFBytes1[1] != 0x0))
        {
          return false;
        }
      }
      else if(ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_00)
      {            
        if( (ReFFBytes1[0] != 0xFF) || (ReFFBytes1[1] != 0x0))
        {
          return false;
        }
      }
      else if(ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_FF)
      {
        if( (ReFFBytes1[0] != 0x0) || (ReFFBytes1[1] != 0xFF))
        {
          return false;
        }
      }
      else if(ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_FF)
      {
        if( (ReFFBytes1[0] != 0xFF) || (ReFFBytes1[1] != 0xFF))
        {
          return false;
        }
      }
        

      Trace.WriteLine("Successfully returning from EnableTargetOcd(). There are: " + NumberOfBytesAvailable.ToString() + " on the serial port.");

      return true;
    }

    /// <exclude/> 
    public byte ResetLink(byte ClientType, int LinkVersion)
    {
      // OCD clients always get 0x11, the same value as OCD_WR_TYPE. Other clients get a
      // reset-polarity type: a stored 0 means active low and any other value means active high.
      // The chosen byte goes to ResetLinkCore together with the client type and link version.
      byte TargetISPType = 0x0;

      if( ClientType == AT89LPLinkOpcodes.CLIENT_OCD )
      {
        TargetISPType = 0x11;
      }
      else if ( _ResetPolarity == 0 )
      {
        TargetISPType = ISP_TYPE_RESET_ACTIVE_LO;
      }
      else
      {
        TargetISPType = ISP_TYPE_RESET_ACTIVE_HI;
      }

      return ResetLinkCore(ClientType, LinkVersion, TargetISPType);
    }



#endregion



#region Methods - Private



    /// <summary>
    /// Page 255 gives 255 &lt;&lt; 7 = 0x7F80, so the high byte is 0x7F. From page 512 up, the
    /// shifted value passes 16 bits and its top bits are lost to the 0xFF00 mask; the callers' page
    /// limits keep the page below that.
    /// </summary>
    private static byte _GetAddressHigh(int Page)
    {
      // Start off with a page number and convert it to an address, then keep the high byte.
      byte TempHighByte = (byte)0;

      // Move it up 7 bits to put it on the 128 byte page boundary
      uint TempNotHighByte = (uint)(Page << 7);

      // bang away the Lower bits we don't need
      uint TempSecondHighAlignedAddr = ( TempNotHighByte & 0xFF00 );

      // Move the high byte of interest to the low byte
      TempHighByte = (byte)(TempSecondHighAlignedAddr >> 8);

      return TempHighByte;
    }

    /// <summary>
    /// Only page bit zero survives the 0xFF mask, and it lands in bit seven. PageIndex must
    /// therefore stay below 128 so the OR does not collide with it, and every caller checks that.
    /// Page 1, index 0x10 gives 0x80 | 0x10 = 0x90.
    /// </summary>
    private static byte _GetAddressLo(int Page, int PageIndex)
    {
      // Start off with a page number and convert it to an address, then keep the low byte.
      byte TempLowByte = 0x0;

      // Move it up 7 bits to put it on the 128 byte page boundary
      uint TempNotLowByte = (uint)(Page << 7);

      // bang away the upper bits we don't need
      uint TempSecondLowAlignedAddr = ( TempNotLowByte & 0xFF );

      // Merge in the index within the page
      TempLowByte = (byte)(TempSecondLowAlignedAddr | (byte)PageIndex);

      return TempLowByte;
    }

    /// <summary>
    /// For each byte the inner loop shifts right by j and tests the lowest bit, so an entry of 0x05
    /// adds two.
    /// </summary>
    private int _GetNumberOfSFRRegisters()
    {
      int ReturnValue = 0;
      uint TempMapValue = 0;
      uint TempLowBit;

      for( int i = 0; i < LP51CC01_SFR_MAP.GetLength(0) ; i++ )
      {
        TempMapValue = LP51CC01_SFR_MAP[i];
        for( int j = 0; j < 8 ; j++ )
        {
          TempLowBit = TempMapValue >> j;
          if( (TempLowBit & 1u) == 1u )
          {
            ReturnValue++;
          }
        }
      }

      return ReturnValue;
    }

    /// <summary>
    /// Maps polarity to a reset-type byte the same way ResetLink's non-OCD branch does: 0 gives
    /// active low and any other value gives active high.
    /// </summary>
    private byte _GetTargetISPType()
    {
      byte TargetISPType = 0x0;

      if ( _ResetPolarity == 0 )
      {
        TargetISPType = ISP_TYPE_RESET_ACTIVE_LO;
      }
      else
      {
        TargetISPType = ISP_TYPE_RESET_ACTIVE_HI;
      }

      return TargetISPType;
    }

    /// <exclude/>     
    private int _CalculateBaud(double TargetFrequency, uint TargetDivisor)
    {
      // Divisor 2 at frequency 8 gives ceil(11.059) = 12, so 244. A higher divisor or a lower
      // frequency gives a smaller reload value.
      int TempInteger = 0;

      // Reload value is 256 minus ceil(44.236 * divisor / frequency); e.g. 8 and 1 give
      // ceil(5.5295) = 6, so 250. A quotient above 256 gives a negative value, which CreateBaud
      // refuses.
      TempInteger = 256 - (int)Math.Ceiling(44.236 * TargetDivisor / TargetFrequency);

      return TempInteger;
    }

#endregion



#region Methods - COM Registration



    /// <summary>
    /// Runs when the assembly is registered for COM. It opens the type's Implemented Categories key
    /// under HKEY_CLASSES_ROOT for writing and adds the category subkey, and does nothing when that
    /// key is absent. Its progress goes only to the console.
    /// </summary>
    [ComVisible(true)]
    [ComRegisterFunction]
    public static void RegisterFunction(Type t)
    {
      Console.WriteLine("Invoked by the system since Registration is occuring ...");
      string KeyName;
      RegistryKey CategoryKey;
      Guid TypeGuid = t.GUID;
      Console.WriteLine(TypeGuid.ToString());
      KeyName = "\\CLSID\\{" + t.GUID.ToString() + "}\\Implemented Categories";
      CategoryKey = Registry.ClassesRoot.OpenSubKey(KeyName, true);
      if (CategoryKey != null)
      {
        CategoryKey.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
      }
    }

    /// <summary>
    /// Deletes the same category subkey. RegistryKey.DeleteSubKey throws ArgumentException if that
    /// subkey is already gone; a missing parent key is simply skipped.
    /// </summary>
    [ComVisible(true)]
    [ComUnregisterFunction]
    public static void UnRegisterFunction(Type t)
    {
      Console.WriteLine("Invoked by the system since Unregistration is occuring ...");
      string KeyName = "\\CLSID\\{" + t.GUID.ToString() + "}\\Implemented Categories";
      RegistryKey CategoryKey = Registry.ClassesRoot.OpenSubKey(KeyName, true);
      if (CategoryKey != null)
      {
        CategoryKey.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
      }
    }

#endregion
  }
}
