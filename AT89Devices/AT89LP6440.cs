/*
 * Describes one flash target device to a host debugger and drives it over a serial link through
 * AT89LPCoreOcd. Most public methods report fixed memory geometry and capability flags from
 * constants. The memory methods build a header of opcode, address high, address low and byte
 * count, and send it with _WritePortData; reads then collect the reply with _ReadInBuffer. Page
 * numbers become addresses through _GetAddressHigh and _GetAddressLo, which assume 128-byte pages.
 * The page, fuse, lock-bit, signature, monitor-row and SFR-map transfers send nothing until
 * EnableTargetOCD has run its handshake, baud and reset-type setup and set
 * _DebugSessionInitialized. The baud byte, target frequency and clock divisor change only as a
 * set, through the constructor, ResetBaud or a successful CreateBaud.
 */
using System;
using IxbeTo;
using System.Diagnostics;

namespace AT89Devices
{
    /// <summary>
    /// Keeps its link state in _DebugSessionInitialized and _BaudValue and reaches the target only
    /// through _WritePortData, _WritePortLinkControl, _ReadInBuffer and _InterfacePortTalk;
    /// EnableTargetOCD overrides the base class's version and chains the programming commands
    /// together.
    /// </summary>
    public class AT89LP6440 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
    {
        #region Data Members
        /// <summary>
        /// The identity strings are returned unchanged by the GetDevice getters below.
        /// </summary>
        public const string Vendor = "Teltarex";
        public const string DeviceType = "AT89LP";
        public const string DeviceName = "AT89LP6440";
        public const string DeviceDescription = "This is a short description of AT89LP6440";

        /// <summary>
        /// The code label is returned by GetDeviceFlashLabel and the data label by
        /// GetDeviceEERomLabel, so the EERom getters describe this data flash area.
        /// </summary>
        public const string CodeLabel_Flash = "(64k x 8 FLASH/Code)";
        public const string DataLabel_Flash = "(8k x 8 FLASH/Data)";

        /// <summary>
        /// Code flash spans 0x0000 to 0xFFFF: CODELEN_FLASH 0x10000 is 65536 bytes, which equals
        /// NUMBER_OF_CODE_PAGES 512 times PAGE_SIZE_CODE 128.
        /// </summary>
        public const uint CODEBASE_FLASH = 0x0000;
        public const uint CODELEN_FLASH = 0x10000;

        /// <summary>
        /// Data flash is reported at 0x1000 with 0x2000 (8192) bytes, matching 64 data pages of 128
        /// bytes. The data page methods send addresses computed from the page number alone, so this
        /// base is only reported by GetEERomhBase and never added to a frame.
        /// </summary>
        public const uint DATABASE_FLASH = 0x1000;
        public const uint DATALEN_FLASH = 0x2000;

        /// <summary>
        /// EDATALEN 0x1000 is 4096 bytes and XDATALEN 0x10000 is 65536 bytes; both areas start at 0
        /// and are only reported through their getters.
        /// </summary>
        public const uint EDATABASE = 0x0000;
        public const uint EDATALEN = 0x1000;
        public const uint XDATABASE = 0x0000;
        public const uint XDATALEN = 0x10000;

        /// <summary>
        /// These bases are only reported by the signature-base getters; the signature page methods
        /// build addresses from zero and do not add them.
        /// </summary>
        public const uint TELTAREX_SIGNATURE_BASE = 0x00;
        public const uint USER_SIGNATURE_BASE = 0x100;

        /// <summary>
        /// _GetAddressHigh and _GetAddressLo hard-code a shift of 7, which assumes 128-byte pages
        /// for both areas. Changing PAGE_SIZE_CODE or PAGE_SIZE_DATA alone would change the bounds
        /// checks but not the addresses sent.
        /// </summary>
        public const int PAGE_SIZE_CODE = 128;
        public const int NUMBER_OF_CODE_PAGES = 512;
        public const int PAGE_SIZE_DATA = 128;
        public const int NUMBER_OF_DATA_PAGES = 64;
        /// <summary>
        /// These are the upper page limits for the signature methods: the fixed signature read
        /// accepts only page 0, and the user signature methods accept pages 0 and 1.
        /// </summary>
        public const int NUMBER_OF_TELTAREX_SIGNATURE_PAGES = 1;
        public const int NUMBER_OF_USER_SIGNATURE_PAGES = 2;

        /// <summary>
        /// Target frequency in MHz used by the constructor, ResetBaud and EnableTargetOCD; with
        /// divisor 1 it yields the baud byte 0xFA.
        /// </summary>
        public const double DEFAULT_TARGET_FREQUENCY = 8.0;

        public const byte BLANKVAL = 0xFF;

        /// <summary>
        /// The four capability flags are all true and are returned by the GetHas methods.
        /// </summary>
        public const bool CODE = true;
        public const bool DATA = true;
        public const bool EDATA = true;
        public const bool IMPLEMENTS_OCD = true;

        //--- interface OCD specific data
        private const byte OCD_WR_TYPE = 0x00;

        /// <summary>
        /// The polarity codes are compared against _ResetPolarity. Default and low share the value
        /// 0, so the default is low polarity.
        /// </summary>
        private const Int32 DEFAULT_RESET_POLARITY = 0;
        private const Int32 LO_RESET_POLARITY = 0;
        private const Int32 HI_RESET_POLARITY = 1;
        private const bool IMPLEMENTS_LO_RESET_POLARITY = true;
        private const bool IMPLEMENTS_HI_RESET_POLARITY = false;
        /// <summary>
        /// Both reset-type bytes are 0x00, so the byte sent by EnableTargetOCD and the one passed
        /// on by ResetLink is 0x00 whichever branch picks it.
        /// </summary>
        private const byte ISP_TYPE_RESET_ACTIVE_LO = 0x00;
        private const byte ISP_TYPE_RESET_ACTIVE_HI = 0x00;

        /// <summary>
        /// SetResetPolarity can write any Int32 here, with no range check, and EnableTargetOCD
        /// overwrites it with the default before using it.
        /// </summary>
        private Int32 _ResetPolarity;
        /// <summary>
        /// _TargetFrequency and the divisor below are the inputs that produced the current
        /// _BaudValue, and they change only together with it.
        /// </summary>
        private double _TargetFrequency;

        /// <summary>
        /// can be 1, 3, or 32.
        /// </summary>
        private UInt32 _TargetClockDivisor;

        private string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";
        private string _DeviceBuild = "LP6440. Blue.";
        /// <summary>
        /// 0x00 - SPE stored in _SFR_MAP
        /// 0x80-0x81 - xmem   stored in _DPL_MAP and _DPH_MAP
        /// 0x82-0x84 - lpsfr  stored in _LP_SFR_MAP
        /// 0x85      - rsfree stored in _RESFREE_MAP
        /// </summary>
        private byte[] LP6440_SFR_MAP = { 0xff, 0xff, 0xff, 0xff,
                                          0xC5, 0xff, 0xF1, 0xCF,
                                          0xFD, 0x3F, 0x3F, 0x36,
                                          0x3F, 0x07, 0x81, 0x00 };
        /// <summary>
        /// GetDeviceSignature returns this array by reference. The readonly keyword fixes the
        /// field, not its elements, so a caller holding the array can change the bytes.
        /// </summary>
        private readonly byte[] LP6440TeltarexSignature = { 0x1E, 0x64, 0xFF };
        #endregion

        #region Constructor
        /// <summary>
        /// The constructor for this class object
        /// </summary>
        public AT89LP6440()
        {
            Trace.WriteLine("In AT89LPCoreOcd() Constructor");
            _ResetPolarity = DEFAULT_RESET_POLARITY; // doesn't work for OCD interface ..
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            // 8.0 with divisor 1 gives 256 - ceil(5.5295) = 250 (0xFA), which fits in a byte, so
            // the cast keeps the value unchanged.
            _BaudValue = (byte)_CalculateBaud(_TargetFrequency, _TargetClockDivisor);
        }
        #endregion

        #region Properties
        /// <summary>
        /// The getters down to GetBlankValue return constants or the build strings and never touch
        /// the port, so they answer correctly before EnableTargetOCD has run.
        /// </summary>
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
        /// Returns the live signature array, not a copy.
        /// </summary>
        public byte[] GetDeviceSignature()
        {
            return LP6440TeltarexSignature;
        }
        public string GetDeviceDescription()
        {
            return DeviceDescription;
        }
        public string GetDeviceFlashLabel()
        {
            return CodeLabel_Flash;
        }
        public string GetDeviceEERomLabel()
        {
            return DataLabel_Flash;
        }
        public UInt32 GetFlashBase()
        {
            return CODEBASE_FLASH;
        }
        public UInt32 GetFlashLength()
        {
            return CODELEN_FLASH;
        }
        public UInt32 GetEERomhBase()
        {
            return DATABASE_FLASH;
        }
        public UInt32 GetEERomLength()
        {
            return DATALEN_FLASH;
        }
        public UInt32 GetEDataBase()
        {
            return EDATABASE;
        }
        public UInt32 GetEDataLength()
        {
            return EDATALEN;
        }
        public UInt32 GetXDataBase()
        {
            return XDATABASE;
        }
        public UInt32 GetXDataLength()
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
        /// <summary>
        /// The new modifier hides a base member of the same name, so a call through a base-typed
        /// reference reaches the base version, not this constant 64.
        /// </summary>
        public new int GetNumberOfDataPages()
        {
            return NUMBER_OF_DATA_PAGES;
        }
        /// <summary>
        /// Reports the single fixed signature page that the signature read further down uses as its
        /// page limit.
        /// </summary>
        public int GetNumberOfAtmelSignaturePages()
        {
            return NUMBER_OF_TELTAREX_SIGNATURE_PAGES;
        }
        public int GetNumberOfUserSignaturePages()
        {
            return NUMBER_OF_USER_SIGNATURE_PAGES;
        }
        public UInt32 GetAtmelSignatureBase()
        {
            return TELTAREX_SIGNATURE_BASE;
        }
        public UInt32 GetUserSignatureBase()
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
        /// Counts the set bits in the current SFR map, so the result follows any change made
        /// through SetSFRMap or through the array returned by GetSFRMap.
        /// </summary>
        public Int32 GetNumberOfSFRRegisters()
        {
            return _GetNumberOfSFRRegisters();
        }
        /// <summary>
        /// Hands out the live map array, not a copy; writing into it changes what WriteSFRMapTable
        /// sends and what the register count reports.
        /// </summary>
        public byte[] GetSFRMap()
        {
            return LP6440_SFR_MAP;
        }
        public bool SetSFRMap(byte[] SFRMap)
        {
            bool ret = false;

            // Only an array of exactly 16 bytes, the map's length, is accepted. Any other length
            // leaves the map untouched and returns false, and a null argument throws
            // NullReferenceException at GetLength.
            if (SFRMap.GetLength(0) == LP6440_SFR_MAP.GetLength(0))
            {
                for (int i = 0; i < LP6440_SFR_MAP.GetLength(0); i++)
                {
                    // The map is copied in place rather than the field being replaced, so
                    // references obtained earlier from GetSFRMap see the new contents.
                    LP6440_SFR_MAP.SetValue(SFRMap.GetValue(i), i);
                }
                ret = true;
            }
            return ret;
        }
        /// <summary>
        /// Answers true for any register number, without consulting the SFR map.
        /// </summary>
        public bool ImplementsSFRRegister(byte SFRRegister)
        {
            bool ret = true;
            return ret;
        }

        /// <summary>
        /// The polarity queries report a default of 0 (low), with the low polarity supported and
        /// the high one not.
        /// </summary>
        public Int32 GetDefaultResetPolarity()
        {
            Int32 ret = DEFAULT_RESET_POLARITY;
            return ret;
        }
        public bool ImplementsHiResetPolarity()
        {
            bool ret = IMPLEMENTS_HI_RESET_POLARITY;
            return ret;
        }
        public bool ImplementsLoResetPolarity()
        {
            bool ret = IMPLEMENTS_LO_RESET_POLARITY;
            return ret;
        }

        /// <summary>
        /// Stores the value as given. ResetLink later compares it with LO_RESET_POLARITY and treats
        /// any other value as high.
        /// </summary>
        public void SetResetPolarity(Int32 ResetPolarity)
        {
            _ResetPolarity = ResetPolarity;
            return;
        }

        public Int32 GetResetPolarity()
        {
            return _ResetPolarity;
        }

        public double GetTargetFrequency()
        {
            return _TargetFrequency;
        }

        /// <summary>
        /// Returns the divisor currently stored: 1 after construction or ResetBaud, or whatever the
        /// last successful CreateBaud accepted.
        /// </summary>
        public UInt32 GetTargetMaxDivisor()
        {
            return _TargetClockDivisor;
        }

        /// <summary>
        /// Returns the baud byte last computed, which is 0xFA after construction or ResetBaud.
        /// </summary>
        public byte GetBaud()
        {
            return _BaudValue;
        }

        /// <summary>
        /// Restores frequency 8.0 and divisor 1 and recomputes 0xFA. EnableTargetOCD calls this
        /// before sending the baud byte, which discards any earlier CreateBaud setting.
        /// </summary>
        public void ResetBaud()
        {
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            _BaudValue = (byte)_CalculateBaud(_TargetFrequency, _TargetClockDivisor);
        }

        public bool CreateBaud(double Frequency, UInt32 Divisor)
        {
            Int32 TempBaud;
            bool ret = false;

            // A zero frequency would make the division in _CalculateBaud infinite, and a zero
            // divisor would give ceil(0) = 0 and a value of 256. Both are therefore refused up
            // front, and no field is changed.
            if (((Frequency == 0) || (Divisor == 0)))
            {
                return false;
            }

            // Divisor 32 at 8.0 gives ceil(176.944) = 177 and 256 - 177 = 79, which is accepted.
            // Frequency 0.1 with divisor 1 gives ceil(442.36) = 443 and -187, which is rejected. A
            // negative frequency such as -8.0 gives ceil(-5.5295) = -5 and 261, which is also
            // rejected.
            TempBaud = _CalculateBaud(Frequency, Divisor);

            // A frequency too low or a divisor too large gives a value outside 0..0xFF.
            // The stored frequency and divisor are replaced together with the baud value.
            if ((TempBaud >= 0x00) && (TempBaud <= 0xff))
            {
                _BaudValue = (byte)TempBaud;
                _TargetFrequency = Frequency;
                _TargetClockDivisor = Divisor;
                ret = true;
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// All low level read/writes to devicle level target.
        /// </summary>
        public bool WriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            // Without an initialized debug session nothing is sent and the result stays false.
            if (_DebugSessionInitialized == true)
            {
                // Only upper limits are tested: Page below 512, and PageIndex below 128 and
                // NumberOfBytes up to 128 separately, so their sum is not limited here. Callers
                // must pass non-negative values.
                if (Page >= NUMBER_OF_CODE_PAGES) { return (false); }
                if (PageIndex >= PAGE_SIZE_CODE) { return (false); }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return (false); }
                // Page 3 with index 5 gives offset 3 << 7 = 0x180, so AddressHigh is 0x01 and
                // AddressLo is 0x80 | 0x05 = 0x85; the last page, 511, gives 0xFF and 0x80 |
                // index.
                byte AddressHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                // NumberOfBytes is at most 128 after the checks, so the byte cast keeps it whole.
                byte TempCount = (byte)NumberOfBytes;

                // The frame is opcode, address high, address low, count, then the payload. The
                // payload length comes from NumberOfBytes, like the count byte.
                byte[] TempBuffer = new byte[4 + NumberOfBytes];
                TempBuffer[0] = AT89LPLinkOpcodes.WRITE_CODE_PAGE;
                TempBuffer[1] = AddressHigh;
                TempBuffer[2] = AddressLo;
                TempBuffer[3] = TempCount;

                // Buffer must hold at least NumberOfBytes bytes, and any extra bytes are ignored.
                // A count of zero sends the 4-byte header alone.
                for (int i = 0; i < NumberOfBytes; i++)
                {
                    TempBuffer[i + 4] = Buffer[i];
                }
                // The whole frame goes out in one port write, and that write's result is the
                // method's result.
                ret = _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
            }
            return ret;
        }
        /// <summary>
        /// Uses the same checks and frame layout as WriteCodePage; only the opcode differs,
        /// selecting the erase-then-write command.
        /// </summary>
        public bool EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            if (_DebugSessionInitialized == true)
            {
                if (Page >= NUMBER_OF_CODE_PAGES) { return (false); }
                if (PageIndex >= PAGE_SIZE_CODE) { return (false); }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return (false); }
                byte AddressHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte TempCount = (byte)NumberOfBytes;

                byte[] TempBuffer = new byte[4 + NumberOfBytes];
                TempBuffer[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE;
                TempBuffer[1] = AddressHigh;
                TempBuffer[2] = AddressLo;
                TempBuffer[3] = TempCount;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    TempBuffer[i + 4] = Buffer[i];
                }
                ret = _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
            }
            return ret;
        }
        public byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] RetVal = null;

            if (_DebugSessionInitialized == true)
            {
                // A failed check returns null, the same result as an uninitialized session.
                if (Page >= NUMBER_OF_CODE_PAGES) { return (null); }
                if (PageIndex >= PAGE_SIZE_CODE) { return (null); }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return (null); }

                byte AddressHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte TempCount = (byte)NumberOfBytes;

                byte[] TempBuffer = {   AT89LPLinkOpcodes.READ_CODE_PAGE,
                                        AddressHigh,
                                        AddressLo,
                                        TempCount
                                   };
                // Only the 4-byte request is sent here. The reply is read separately into an array
                // sized from NumberOfBytes, so the caller receives exactly that many bytes as
                // filled by _ReadInBuffer.
                _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
                RetVal = new byte[NumberOfBytes];
                _ReadInBuffer(RetVal);
            }
            return RetVal;
        }

        // Not available in the AT89LP6440 chipset
        public bool WriteCodeByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }
        public byte[] ReadCodeByte(int Address, int NumberOfBytes)
        {
            return (null);
        }

        /// <summary>
        /// Data pages use the same 128-byte address math as code pages but a limit of 64 pages. The
        /// highest page, 63, gives offset 0x1F80, so AddressHigh is 0x1F and AddressLo is 0x80 |
        /// PageIndex.
        /// </summary>
        public bool WriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            if (_DebugSessionInitialized == true)
            {
                if (Page >= NUMBER_OF_DATA_PAGES) { return (false); }
                if (PageIndex >= PAGE_SIZE_DATA) { return (false); }
                if (NumberOfBytes > PAGE_SIZE_DATA) { return (false); }
                byte AddressHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte TempCount = (byte)NumberOfBytes;

                byte[] TempBuffer = new byte[4 + NumberOfBytes];
                TempBuffer[0] = AT89LPLinkOpcodes.WRITE_DATA_PAGE;
                TempBuffer[1] = AddressHigh;
                TempBuffer[2] = AddressLo;
                TempBuffer[3] = TempCount;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    TempBuffer[i + 4] = Buffer[i];
                }
                ret = _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
            }

            return ret;
        }
        /// <summary>
        /// Mirrors WriteDataPage, including its single combined write, with the erase-then-write
        /// data opcode.
        /// </summary>
        public bool EraseAndWriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            if (_DebugSessionInitialized == true)
            {
                if (Page >= NUMBER_OF_DATA_PAGES) { return (false); }
                if (PageIndex >= PAGE_SIZE_DATA) { return (false); }
                if (NumberOfBytes > PAGE_SIZE_DATA) { return (false); }
                byte AddressHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte TempCount = (byte)NumberOfBytes;
                byte[] TempBuffer = new byte[4 + NumberOfBytes];
                TempBuffer[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_DATA_PAGE;
                TempBuffer[1] = AddressHigh;
                TempBuffer[2] = AddressLo;
                TempBuffer[3] = TempCount;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    TempBuffer[i + 4] = Buffer[i];
                }
                ret = _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
            }

            return ret;
        }
        /// <summary>
        /// Uses the same request and reply pattern as ReadCodePage, with the data-area opcode and
        /// the 64-page limit.
        /// </summary>
        public byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] RetVal = null;

            if (_DebugSessionInitialized == true)
            {
                if (Page >= NUMBER_OF_DATA_PAGES) { return (null); }
                if (PageIndex >= PAGE_SIZE_DATA) { return (null); }
                if (NumberOfBytes > PAGE_SIZE_DATA) { return (null); }
                byte AddressHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte TempCount = (byte)NumberOfBytes;
                byte[] TempBuffer = {   AT89LPLinkOpcodes.READ_DATA_PAGE,
                                        AddressHigh,
                                        AddressLo,
                                        TempCount
                                   };

                _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
                RetVal = new byte[NumberOfBytes];
                _ReadInBuffer(RetVal);
            }
            return RetVal;
        }
        // Not availble for the AT89LP6440 chipset
        public bool WriteDataByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }
        public byte[] ReadDataByte(int Address, int NumberOfBytes)
        {
            return (null);
        }

        /// <summary>
        /// The fuse bytes are addressed as one area from page 0, so AddressHigh is fixed at 0x00
        /// and AddressLo equals PageIndex; for example, PageIndex 64 gives 0x40.
        /// </summary>
        public bool WriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            if (_DebugSessionInitialized == true)
            {
                if (PageIndex >= PAGE_SIZE_CODE) { return (false); }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return (false); }
                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(0x00, PageIndex);
                byte TempCount = (byte)NumberOfBytes;
                byte[] TempBuffer = {   AT89LPLinkOpcodes.WRITE_USER_FUSES,
                                        AddressHigh,
                                        AddressLo,
                                        TempCount
                                   };

                // Unlike the page writes, the header and the payload go out in two separate port
                // writes, and the method's result is that of the payload write.
                _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
                ret = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return ret;
        }

        /// <summary>
        /// EnableTargetOCD uses this call for fuse bytes 0 to 63 and plain WriteUserFuses for bytes
        /// 64 to 127, so only the first half's write carries the erase opcode.
        /// </summary>
        public bool EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            if (_DebugSessionInitialized == true)
            {
                if (PageIndex >= PAGE_SIZE_CODE) { return (false); }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return (false); }
                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(0x00, PageIndex);
                byte TempCount = (byte)NumberOfBytes;
                byte[] TempBuffer = {   AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES,
                                        AddressHigh,
                                        AddressLo,
                                        TempCount
                                   };

                _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
                ret = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return ret;
        }
        /// <summary>
        /// EnableTargetOCD calls this with (0, 64) and (64, 64), once to capture both halves before
        /// rewriting them and once to verify them afterwards.
        /// </summary>
        public byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
        {
            byte[] RetVal = null;

            if (_DebugSessionInitialized == true)
            {
                if (PageIndex >= PAGE_SIZE_CODE) { return (null); }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return (null); }
                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(0x00, PageIndex);
                byte TempCount = (byte)NumberOfBytes;
                byte[] TempBuffer = {   AT89LPLinkOpcodes.READ_USER_FUSES,
                                        AddressHigh,
                                        AddressLo,
                                        TempCount
                                   };

                _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
                RetVal = new byte[NumberOfBytes];
                _ReadInBuffer(RetVal);
            }
            return RetVal;
        }

        // Not available for the AT89LP6440 chipset
        public bool WriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }
        // Not available for the AT89LP6440 chipset
        public bool EraseAndWriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }
        // Not available for the AT89LP6440 chipset
        public byte[] ReadHiddenFuses(int PageIndex, int NumberOfBytes)
        {
            byte[] RetVal = null;
            return RetVal;
        }
        /// <summary>
        /// Sends the lock-bit header and then the payload in a second write; the address is
        /// PageIndex on page 0, as for the fuses.
        /// </summary>
        public bool WriteLockBits(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            if (_DebugSessionInitialized == true)
            {
                if (PageIndex >= PAGE_SIZE_CODE) { return (false); }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return (false); }
                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(0x00, PageIndex);
                byte TempCount = (byte)NumberOfBytes;

                byte[] TempBuffer = {   AT89LPLinkOpcodes.WRITE_LOCK_BITS,
                                        AddressHigh,
                                        AddressLo,
                                        TempCount
                                   };

                _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
                ret = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return ret;
        }
        /// <summary>
        /// Reads lock bits with the same header-then-reply pattern as ReadUserFuses, with the same
        /// 128-byte limits.
        /// </summary>
        public byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
        {
            byte[] RetVal = null;

            if (_DebugSessionInitialized == true)
            {
                if (PageIndex >= PAGE_SIZE_CODE) { return (null); }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return (null); }
                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(0x00, PageIndex);
                byte TempCount = (byte)NumberOfBytes;

                byte[] TempBuffer = {   AT89LPLinkOpcodes.READ_LOCK_BITS,
                                        AddressHigh,
                                        AddressLo,
                                        TempCount
                                   };
                _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
                RetVal = new byte[NumberOfBytes];
                _ReadInBuffer(RetVal);
            }
            return RetVal;
        }
        /// <summary>
        /// Refuses every request without contacting the target.
        /// </summary>
        public bool WriteLockBitsByte(byte Value)
        {
            return false;
        }
        /// <summary>
        /// Returns the fixed byte 0xCC without reading the target or checking the session.
        /// </summary>
        public byte ReadLockBitsByte()
        {
            byte RetVal = 0xCC;
            return RetVal;
        }
        /// <summary>
        /// Two user signature pages fit in the low address byte: page 1 with index 10 gives 0x80 |
        /// 0x0A = 0x8A, while AddressHigh stays 0x00.
        /// </summary>
        public bool WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            if (_DebugSessionInitialized == true)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES) { return (false); }
                if (PageIndex >= PAGE_SIZE_CODE) { return (false); }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return (false); }
                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte TempCount = (byte)NumberOfBytes;
                byte[] TempBuffer = {   AT89LPLinkOpcodes.WRITE_USER_SIGNATURE,
                                        AddressHigh,
                                        AddressLo,
                                        TempCount
                                   };

                _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
                ret = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return ret;
        }

        /// <summary>
        /// Sends the same two-part exchange as WriteUserSignature, with the erase-then-write
        /// opcode.
        /// </summary>
        public bool EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            if (_DebugSessionInitialized == true)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES) { return (false); }
                if (PageIndex >= PAGE_SIZE_CODE) { return (false); }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return (false); }
                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte TempCount = (byte)NumberOfBytes;
                byte[] TempBuffer = {   AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE,
                                        AddressHigh,
                                        AddressLo,
                                        TempCount
                                   };

                _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
                ret = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return ret;
        }
        /// <summary>
        /// Accepts page 0 or 1 only, and the reply is read into an array of NumberOfBytes.
        /// </summary>
        public byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] RetVal = null;
            if (_DebugSessionInitialized == true)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES) { return (null); }
                if (PageIndex >= PAGE_SIZE_CODE) { return (null); }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return (null); }
                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte TempCount = (byte)NumberOfBytes;
                byte[] TempBuffer = {   AT89LPLinkOpcodes.READ_USER_SIGNATURE,
                                        AddressHigh,
                                        AddressLo,
                                        TempCount
                                   };

                _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
                RetVal = new byte[NumberOfBytes];
                _ReadInBuffer(RetVal);
            }
            return RetVal;
        }

        // Not available on the AT89LP6440 chipset
        public bool WriteUserSignatureByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }
        // Not available on the AT89LP6440 chipset
        public byte[] ReadUserSignatureByte(int Address, int NumberOfBytes)
        {
            return (null);
        }
        // Not available for the AT89LP6440 chipset
        public bool WriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }
        /// <summary>
        /// Returns false for any input without contacting the target, like the write above it.
        /// </summary>
        public bool EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }
        /// <summary>
        /// Page is checked against the single fixed signature page, so only page 0 passes. The
        /// address is then built from page 0 and PageIndex.
        /// </summary>
        public byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] RetVal = null;
            if (_DebugSessionInitialized == true)
            {
                if (Page >= NUMBER_OF_TELTAREX_SIGNATURE_PAGES) { return (null); }
                if (PageIndex >= PAGE_SIZE_CODE) { return (null); }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return (null); }
                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(0x00, PageIndex);
                byte TempCount = (byte)NumberOfBytes;
                byte[] TempBuffer = {   AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE,
                                        AddressHigh,
                                        AddressLo,
                                        TempCount
                                   };

                _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
                RetVal = new byte[NumberOfBytes];
                _ReadInBuffer(RetVal);
            }
            return RetVal;
        }

        // Not available for the AT89LP6440 chipset
        public byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
        {
            return (null);
        }

        /// <summary>
        ///     WriteMonitorRow - used to write the contents of the monitor row data cache.
        ///     
        /// </summary>
        /// <param name="Address"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        /// <returns></returns>
        public bool WriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            if (_DebugSessionInitialized == true)
            {
                // Monitor row calls take a flat address and split it directly rather than using
                // the page helpers: 0x1234 gives AddressHigh 0x12 and AddressLo 0x34, and bits
                // above 16 are dropped. No range checks apply here, and counts above 255 wrap in
                // the count byte.
                byte AddressHigh = (byte)(Address >> 8);
                byte AddressLo = (byte)(Address);
                byte TempCount = (byte)NumberOfBytes;
                byte[] TempInputBuffer = {  AT89LPLinkOpcodes.WRITE_MROW,
                                            AddressHigh,
                                            AddressLo,
                                            TempCount };

                // The 4-byte header is placed first, followed by NumberOfBytes bytes of Buffer, and
                // everything is sent in one write.
                byte[] TempOutputBuffer = new byte[TempInputBuffer.GetLength(0) + NumberOfBytes];
                for (int i = 0; i < TempOutputBuffer.GetLength(0); i++)
                {
                    if (i < TempInputBuffer.GetLength(0))
                    {
                        TempOutputBuffer[i] = TempInputBuffer[i];
                    }
                    else
                    {
                        // The Buffer index runs from 0 to NumberOfBytes - 1, so Buffer must hold
                        // that many bytes.
                        TempOutputBuffer[i] = Buffer[i - TempInputBuffer.GetLength(0)];
                    }
                }
                ret = _WritePortData(TempOutputBuffer, 0, TempOutputBuffer.GetLength(0));

            }
            return ret;
        }

        /// <summary>
        ///  EraseAndWriteMonitorRow - used to erase and write the contents into monitor row data cache
        /// </summary>
        /// <param name="Address"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        /// <returns></returns>
        public bool EraseAndWriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            if (_DebugSessionInitialized == true)
            {
                byte AddressHigh = (byte)(Address >> 8);
                byte AddressLo = (byte)(Address);
                byte TempCount = (byte)NumberOfBytes;
                byte[] TempInputBuffer = {  AT89LPLinkOpcodes.ERASE_AND_WRITE_MROW,
                                            AddressHigh,
                                            AddressLo,
                                            TempCount };

                byte[] TempOutputBuffer = new byte[TempInputBuffer.GetLength(0) + NumberOfBytes];
                for (int i = 0; i < TempOutputBuffer.GetLength(0); i++)
                {
                    if (i < TempInputBuffer.GetLength(0))
                    {
                        TempOutputBuffer[i] = TempInputBuffer[i];
                    }
                    else
                    {
                        TempOutputBuffer[i] = Buffer[i - TempInputBuffer.GetLength(0)];
                    }
                }
                ret = _WritePortData(TempOutputBuffer, 0, TempOutputBuffer.GetLength(0));

            }
            return ret;
        }

        /// <summary>
        ///     ReadMonitorRow - used to read the contents of the monitor row data cache
        /// </summary>
        /// <param name="Address"></param>
        /// <param name="NumberOfBytes"></param>
        /// <returns></returns>
        public byte[] ReadMonitorRow(int Address, int NumberOfBytes)
        {
            byte[] RetVal = null;

            if (_DebugSessionInitialized == true)
            {
                byte AddressHigh = (byte)(Address >> 8);
                byte AddressLo = (byte)(Address);
                byte TempCount = (byte)NumberOfBytes;
                byte[] TempBuffer = {   AT89LPLinkOpcodes.READ_MROW,
                                        AddressHigh,
                                        AddressLo,
                                        TempCount };

                // The request carries the count truncated to a byte, but the reply array is sized
                // from the full NumberOfBytes, so the two agree only while the count stays within
                // 255.
                _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
                RetVal = new byte[NumberOfBytes];
                _ReadInBuffer(RetVal);
            }
            return RetVal;
        }

        /// <summary>
        ///      WriteSFRMapTable
        /// </summary>
        /// <returns>true if success</returns>
        public bool WriteSFRMapTable()
        {
            if (_DebugSessionInitialized == false) { return (false); }

            // Each of the 16 map entries is sent as its own exchange: a one-byte link-control
            // opcode, then a data pair of entry index and map byte. The loop stops at the first
            // failed write and returns false, and entries sent before it stay sent.
            for (int i = 0; i < LP6440_SFR_MAP.GetLength(0); i++)
            {
                byte TempValue = (byte)LP6440_SFR_MAP.GetValue(i);
                byte[] TempLinkControl = new byte[1] { AT89LPLinkOpcodes.WRITE_SFR_MAP_TABLE };
                byte[] TempBuffer = new byte[2] { (byte)i, TempValue };

                if (_WritePortLinkControl(TempLinkControl, 0, 1) == false) { return (false); }
                if (_WritePortData(TempBuffer, 0, TempBuffer.GetLength(0)) == false) { return (false); }
            }
            return (true);
        }

        /// <summary>
        /// Brings the target from reset to a running, debug-ready state and returns true only if
        /// every step and check succeeds. The steps run in this order: link reset, handshakes, baud
        /// setup, reset-type setup, test break, session flag, reset and resume, programming entry
        /// and chip erase, fuse rewrite and verify, then exit and resume. ClockSource 0 to 3
        /// selects the values of fuse bytes 0 and 1.
        /// </summary>
        public override bool EnableTargetOCD(int ClockSource, int LinkVersion)
        {
            byte RetVal;
            IPortTalk _CommInterface = _InterfacePortTalk;
            // LINK_RESET is sent with _CommInterface.Write directly, before any link-control mode
            // is set, and the one-second sleep below gives the target time before the handshake.
            byte[] TempBuffer = new byte[1] { AT89LPLinkOpcodes.LINK_RESET };

            // reset target device
            if (_CommInterface.Write(TempBuffer, 0, 1) == false) { return (false); }
            System.Threading.Thread.Sleep(1000); // wait for reset to be released 

            // go to link level 1 and determine if target is in version 2-SP1 or not
            TempBuffer[0] = AT89LPLinkOpcodes.LINK_HANDSHAKE;
            if (_CommInterface.Write(TempBuffer, 0, 1) == false) { return (false); }
            // The target must echo LINK_HANDSHAKE; any other byte ends setup with false.
            RetVal = _InterfacePortTalk.Read();
            if (RetVal != AT89LPLinkOpcodes.LINK_HANDSHAKE) { return (false); }


            // Only LINK_VERSION2 triggers the second handshake, and there only a LINK_HANDSHAKE
            // reply lets setup continue. Other LinkVersion values skip this exchange.
            if (LinkVersion == AT89LPLinkOpcodes.LINK_VERSION2)
            {
                TempBuffer[0] = AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2;
                if (_CommInterface.Write(TempBuffer, 0, 1) == false) { return (false); }
                RetVal = _InterfacePortTalk.Read();
                if (RetVal == AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2) { return (false); }  // target is version 2_SP2
                if (RetVal != AT89LPLinkOpcodes.LINK_HANDSHAKE) { return (false); }   // we got an error
            }

            // host has determined that target is version 2-SP1 (which is what we expect)
            TempBuffer[0] = AT89LPLinkOpcodes.LINK_HANDSHAKE_ISP;
            // No reply is read for this byte; setup moves straight on to the baud command.
            if (_CommInterface.Write(TempBuffer, 0, 1) == false) { return (false); }

            // initialize the serial link control mode to set the baud 
            TempBuffer[0] = AT89LPLinkOpcodes.SET_BAUD_RATE;
            if (_WritePortLinkControl(TempBuffer, 0, 1) == false) { return (false); }  // link mode change 
            ResetBaud();                                                          // sets the baud value to 8Mhz
            // The baud byte sent is therefore 0xFA here, whatever CreateBaud set earlier.
            TempBuffer[0] = _BaudValue;
            if (_WritePortData(TempBuffer, 0, 1) == false) { return (false); }          // actual baud value

            // Polarity is forced to the default, which equals LO_RESET_POLARITY, so the low branch
            // is taken and ResetArg stays 0x00. Any polarity set by a caller is overwritten.
            SetResetPolarity(DEFAULT_RESET_POLARITY);
            byte ResetArg = ISP_TYPE_RESET_ACTIVE_LO;
            if (this._ResetPolarity == LO_RESET_POLARITY)
            {
                ResetArg = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else
            {
                return (false);
            }

            // initialize serial link control mode to set the reset polarity
            TempBuffer[0] = AT89LPLinkOpcodes.SET_TARGET_WR_TYPE;
            if (_WritePortLinkControl(TempBuffer, 0, 1) == false) { return (false); }   // link mode change 
            TempBuffer[0] = ResetArg;
            if (_WritePortData(TempBuffer, 0, 1) == false) { return (false); }          // actual ISP_TYPE value

            // Issue command to perform test break
            Trace.WriteLine("About to write AT89LPLinkOpcodes.TEST_BREAK");
            TempBuffer[0] = AT89LPLinkOpcodes.TEST_BREAK;
            // TEST_BREAK goes out as data, not as a link-control byte, and the single reply must
            // equal TARGET_IN_EXECUTION_MODE.
            if (_WritePortData(TempBuffer, 0, 1) == false) { return (false); }

            //--- get response
            Trace.WriteLine("About to to read after write AT89LPLinkOpcodes.TEST_BREAK");
            RetVal = _InterfacePortTalk.Read();
            if (RetVal != AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE) { return (false); }

            //--- We are all set to talk to the device level target 
            _DebugSessionInitialized = true;

            //--- Force the target to resume execution the way we want it to .. ie with
            //        SWDT disable (low power)
            //        WDT active in IDL and PD
            //        Reset Active High and low 
            //        ISP Pins - tri-stated disable
            Trace.WriteLine("About to call ResetTargetAndResume()");
            // The session flag was set just above because the fuse read and write methods below
            // refuse to reach the port without it. It stays set even if a later step returns
            // false.
            if (ResetTargetAndResume() == false) { return false; }

            //--- Check for a zero
            Trace.WriteLine("About to read after ResetTargetAndResume()");
            RetVal = _InterfacePortTalk.Read();
            if (RetVal != 0x00) { return (false); }

            //--- The serial port control code sends an ack and then a zero
            Trace.WriteLine("About to check _GetBytesInBuffer() after ResetTargetAndResume()");
            if (_GetBytesInBuffer() != 0) { return (false); }

            //--- Now send the chip erase
            Trace.WriteLine("Calling EnterProgramming");
            // Programming entry, programming enable and chip erase must each succeed, in this
            // order, before any fuse access.
            if (EnterProgramming() == false) { return (false); }
            Trace.WriteLine("Calling read ProgrammingEnable()");
            if (ProgrammingEnable() == false) { return (false); }
            if (ChipErase() == false) { return (false); }

            //--- Write the fuses back so that the chip is setup to run 
            byte[] UpperHalfFuses = ReadUserFuses(0, NUMBER_OF_DATA_PAGES);
            // The fuse area is handled as two 64-byte halves, with NUMBER_OF_DATA_PAGES as the
            // half length. The first read starts at fuse index 0 and this one at index 64, giving
            // 128 bytes in all.
            byte[] LowerHalfFuses = ReadUserFuses(NUMBER_OF_DATA_PAGES, NUMBER_OF_DATA_PAGES);
            //---sfr[0] is OSCCON1 and AWUCON 
            //--- bit 7 - SWDT wakeup disable - leave disabled
            //--- bit 6 = 0 - RESFREE register disabled
            //--- bit 5 = 0 - Clear AWU2IF flag and WDT reset is enabled
            //--- bit 4 = 0 - CLKOUT disable
            //--- bit 3 = 0 ignored (LP)
            //--- bit 2 = 0/1 AWU time out value - leave as is
            //--- bit 1 - 0 - Oscillator type - 0 internal, 1 external
            //--- bit 0 - 0/1 user dependent - leave alone
            // 	       sfr[1] is AWUCON 
            //		bit 0 = 0, lsbs of autowake (never happen)
            //		bit 7-1 = user values, so leave alone
            //	   	sfr[2] is set as required
            UpperHalfFuses[6] = (byte)0x00;               // clear everything out
            // Fuse byte 6 was cleared for every ClockSource. ClockSource then picks bytes 0 and 1:
            // 0 gives 0x00/0x00, 1 gives 0xFF/0x00, 2 gives 0x00/0xFF and 3 gives 0xFF/0xFF. Any
            // other value keeps the bytes read from the target.
            if (ClockSource == 0x00)
            {
                UpperHalfFuses[0] = (byte)0x00;                // internal osc, no slow stuff, 
                UpperHalfFuses[1] = (byte)0x00;
            }
            else if (ClockSource == 1)
            {
                UpperHalfFuses[0] = (byte)0xFF;                // external, with the slow stuff
                UpperHalfFuses[1] = (byte)0x00;
            }
            else if (ClockSource == 2)
            {
                UpperHalfFuses[0] = (byte)0x00;                // internal osc, with slow off
                UpperHalfFuses[1] = (byte)0xFF;
            }
            else if (ClockSource == 3)
            {
                UpperHalfFuses[0] = (byte)0xFF;                // complete enable
                UpperHalfFuses[1] = (byte)0xFF;
            }

            Trace.WriteLine("---> Printing first half page of fuse buffer");
            // Only traces the 64 bytes about to be written; nothing is sent in this loop.
            for (int i = 0; i < NUMBER_OF_DATA_PAGES; i++)
            {
                Trace.WriteLine("Writing back at: 0x" + UpperHalfFuses[i].ToString("X2"));
            }
            Trace.WriteLine("---> Done printing first half page of fuse buffer");
            Trace.WriteLine("Calling EraseAndWriteUserFuses");
            // The first half, with bytes 0, 1 and 6 changed, goes out with the erase-then-write
            // command; a failure here ends setup.
            if (EraseAndWriteUserFuses(0, NUMBER_OF_DATA_PAGES, UpperHalfFuses) == false) { return (false); }

            Trace.WriteLine("Calling ReadFirmwareStatus");
            // Called after each fuse write, and its result does not affect the outcome.
            ReadFirmwareStatus();

            Trace.WriteLine("Calling WriteUserFuses");
            // Writes the second half back at index 64 exactly as it was read.
            if (WriteUserFuses(NUMBER_OF_DATA_PAGES, NUMBER_OF_DATA_PAGES, LowerHalfFuses) == false) { return (false); }

            Trace.WriteLine("Calling ReadFirmwareStatus");
            ReadFirmwareStatus();


            //--- check to see that everything went OK
            Trace.WriteLine("Calling ReadUserFuses so that I can verify what I just wrote");
            // Reads both halves again. Mismatches in the two loops below are only traced; just
            // bytes 0, 1 and 6 decide the return value further down.
            byte[] NewUpperHalfFuses = ReadUserFuses(0, NUMBER_OF_DATA_PAGES);
            byte[] NewLowerHalfFuses = ReadUserFuses(NUMBER_OF_DATA_PAGES, NUMBER_OF_DATA_PAGES);
            for (int i = 0; i < NUMBER_OF_DATA_PAGES; i++)
            {
                if (UpperHalfFuses[i] != NewUpperHalfFuses[i])
                {
                    Trace.WriteLine("Error in verify fuse write @ index: " + i + " . I wrote: 0x" + UpperHalfFuses[i].ToString("X2") + " I read: 0x" + NewUpperHalfFuses[i].ToString("X2") + ".");
                }
            }
            for (int i = 0; i < NUMBER_OF_DATA_PAGES; i++)
            {
                if (LowerHalfFuses[i] != NewLowerHalfFuses[i])
                {
                    Trace.WriteLine("Error in verify fuse write @ index: " + (i + NUMBER_OF_DATA_PAGES) + " . I wrote: 0x" + LowerHalfFuses[i].ToString("X2") + " I read: 0x" + NewLowerHalfFuses[i].ToString("X2") + ".");
                }
            }
            Trace.WriteLine("Done testing the fuses that I wrote");


            // Now that we are done, resume execution
            Trace.WriteLine("Calling ExitProgrammingAndResume");
            // The success of the resume is judged from the port: _WaitOnByteInBuffer must report
            // one byte, that byte must be 0, and the buffer must then be empty.
            ExitProgrammingAndResume();

            //--- check for acknowlede
            Int32 ByteCount = _WaitOnByteInBuffer();
            if (ByteCount != 1) { return false; }                         // we didn't get the correct number or ack's or serial port buffer count
            RetVal = _GetStatusByteInBuffer();
            if (RetVal != 0) { return false; }                            // we didn't get the ack


            //--- check for everything to be 0 in the serial port
            UInt32 BytesInBuffer = 0;
            BytesInBuffer = _InterfacePortTalk.GetBytesInBuffer();
            if (BytesInBuffer != 0)
            {
                return (false);
            }

            //---check the fuses, which really is not required, but let's impress the customers
            if (NewUpperHalfFuses[6] != (byte)0x00) { return (false); }  // should be cleared
            // The re-read bytes 0 and 1 must match the values chosen for ClockSource above. For a
            // ClockSource outside 0 to 3 no check on them is made.
            if (ClockSource == 0x00)
            {
                if ((NewUpperHalfFuses[0] != (byte)0x00) || (NewUpperHalfFuses[1] != (byte)0x00)) { return (false); }
            }
            else if (ClockSource == 1)
            {
                if ((NewUpperHalfFuses[0] != (byte)0xFF) || (NewUpperHalfFuses[1] != (byte)0x00)) { return (false); }
            }
            else if (ClockSource == 2)
            {
                if ((NewUpperHalfFuses[0] != (byte)0x00) || (NewUpperHalfFuses[1] != (byte)0xFF)) { return (false); }
            }
            else if (ClockSource == 3)
            {
                if ((NewUpperHalfFuses[0] != (byte)0xFF) || (NewUpperHalfFuses[1] != (byte)0xFF)) { return (false); }
            }

            // All done - do a final serial port check
            Trace.WriteLine("Successfully returning from EnableTargetOcd(). There are: " + BytesInBuffer.ToString() + " on the serial port.");
            return (true);
        }
        /// <summary>
        /// Chooses the reset-type byte and hands the reset to ResetLinkCore. An OCD client gets the
        /// active-low byte; other clients follow _ResetPolarity, where any value other than
        /// LO_RESET_POLARITY selects the active-high byte. Both bytes are 0x00, so ResetLinkCore
        /// receives 0x00 in every case.
        /// </summary>
        public byte ResetLink(byte ClientType, Int32 LinkVersion)
        {
            byte ResetValue = 0x00;
            if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD) { ResetValue = ISP_TYPE_RESET_ACTIVE_LO; }
            else
            {
                if (_ResetPolarity == LO_RESET_POLARITY) { ResetValue = ISP_TYPE_RESET_ACTIVE_LO; }
                else { ResetValue = ISP_TYPE_RESET_ACTIVE_HI; }
            }
            return ResetLinkCore(ClientType, LinkVersion, ResetValue);
        }
        #endregion

        #region Device specific helper routines
        /// <summary>
        /// Shifting by 7 multiplies by the 128-byte page size, and masking with 0xFF00 and shifting
        /// right gives the high byte. Page 300 gives 300 &lt;&lt; 7 = 38400 = 0x9600, so 0x96; page
        /// 512 gives 0x10000, whose masked high byte is 0.
        /// </summary>
        private static byte _GetAddressHigh(Int32 Page)
        {
            byte ret = 0;
            UInt32 OffsetAddress = (UInt32)(Page << 7);
            UInt32 AddressHigh = OffsetAddress & (UInt32)0xFF00;
            ret = (byte)(AddressHigh >> 8);
            return ret;
        }

        /// <summary>
        /// The low byte of Page &lt;&lt; 7 is 0x00 for even pages and 0x80 for odd ones, and a
        /// PageIndex below 128 fills only bits 0 to 6, so the OR acts as an addition. For example,
        /// page 5 with index 0x10 gives 0x90. All callers here check PageIndex against the page
        /// size first.
        /// </summary>
        private static byte _GetAddressLo(Int32 Page, Int32 PageIndex)
        {
            byte ret = 0;
            UInt32 OffsetAddress = (UInt32)(Page << 7);
            UInt32 AddressLo = OffsetAddress & (UInt32)0x00FF;
            ret = (byte)(AddressLo | (byte)PageIndex);
            return ret;
        }

        /// <summary>
        ///     This is used by GetNumberOfSFRRegister
        /// </summary>
        /// <returns>NumberOfSFR</returns>
        private Int32 _GetNumberOfSFRRegisters()
        {
            // Counts the 1 bits in all 16 map bytes, bit by bit: a byte of 0x07 adds 3, 0xFF adds
            // 8 and 0x00 adds nothing. The literal 16 relies on the map staying 16 bytes long,
            // which SetSFRMap preserves.
            Int32 ret = 0;
            for (int i = 0; i < 16; i++)
            {
                UInt32 TempValue = LP6440_SFR_MAP[i];
                for (int j = 0; j < 8; j++)
                {
                    UInt32 Value = TempValue >> j;
                    if ((Value & 0x01) == 0x01) { ret++; }
                }
            }
            return ret;
        }
        /// <summary>
        ///         
        ///         The baud generator clock is 32 MHz for a TargetInterfaceFrequency of 8 MHz, and a
        ///         TargetClockDivisor of 1. 
        /// </summary>
        /// <param name="TargetFrequency"></param>
        /// <param name="TargetDivisor"></param>
        /// <returns>value to be set by host to generate appropriate target interface frequency</returns>
        private Int32 _CalculateBaud(double TargetFrequency, UInt32 TargetDivisor)
        {
            Int32 ret = 0;

            // USER_SIGNATURE_BASE (0x100) is used here as the constant 256, so the result is 256 -
            // ceil(44.236 * divisor / frequency), which CreateBaud checks for 8 bits. For
            // example, 8.0 MHz with divisor 1 gives 44.236 / 8 = 5.5295, which rounds up to 6, and
            // 256 - 6 = 250 (0xFA). 4.0 MHz with divisor 1 gives ceil(11.059) = 12, which yields
            // 244 (0xF4). Changing USER_SIGNATURE_BASE would change every baud value.
            ret = (Int32)USER_SIGNATURE_BASE - (Int32)Math.Ceiling((44.236 * TargetDivisor) / TargetFrequency);

            // The trace shows two hex digits for results in 0 to 255. A negative result such as
            // -187 prints as FFFFFF45, because X2 only sets a minimum width.
            Trace.WriteLine("_CalculateBaud() returned: 0x" + ret.ToString("X2"));
            return ret;
        }
        #endregion

        #region Install/Uninstall
        /// <summary>
        /// Runs during COM registration because of ComRegisterFunctionAttribute. It opens the
        /// type's CLSID key under HKEY_CLASSES_ROOT and adds the category subkey only if
        /// Implemented Categories already exists. When that key is missing, nothing is written and
        /// no error is raised.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true),
        System.Runtime.InteropServices.ComRegisterFunctionAttribute()]
        public static void RegisterFunction(Type t)
        {
            // Register the Controller type to be supported by Teltarex StudioHost.
            Console.WriteLine("Invoked by the system since Registration is occuring ...");
            Guid tGUID = t.GUID;
            Console.WriteLine(tGUID.ToString());

            // The CLSID key name is the type's GUID in braces, and OpenSubKey is asked for write
            // access so the category subkey can be created under it.
            string subKey = @"\CLSID\{" + t.GUID.ToString() + @"}\Implemented Categories";
            Microsoft.Win32.RegistryKey regKey;

            regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(subKey, true);

            if (regKey != null)
            {
                regKey.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }
        }

        /// <summary>
        /// Undoes RegisterFunction when the type is unregistered. The single-argument DeleteSubKey
        /// throws if the category subkey is absent, so this expects an earlier registration to have
        /// created it.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true),
            System.Runtime.InteropServices.ComUnregisterFunctionAttribute()]
        public static void UnRegisterFunction(Type t)
        {
            // Unregister the Controller type to be supported by Teltarex StudioHost.
            Console.WriteLine("Invoked by the system since Unregistration is occuring ...");
            string subKey = @"\CLSID\{" + t.GUID.ToString() + @"}\Implemented Categories";

            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(subKey, true);

            if (regKey != null)
            {
                regKey.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }
        }
        #endregion
    }
}
