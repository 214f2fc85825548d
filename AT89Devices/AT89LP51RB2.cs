/*
 * Describes one flash microcontroller and drives it over a serial debug link, on top of the port
 * and session helpers inherited from AT89LPCoreOcd. Fixed geometry, signature bytes and labels are
 * constants returned by plain getters. The mutable state is the SFR bitmap, the reset polarity,
 * the target frequency and clock divisor, and the baud byte derived from those two. Each page,
 * fuse, lock-bit, signature and monitor-row call builds a frame of opcode, address high, address
 * low and count, and sends it with _WritePortData, with any payload either in the same write or in
 * a second one; reads then hand a new array to _ReadInBuffer. Those calls return false or null
 * until _DebugSessionInitialized is set, and EnableTargetOCD sets that flag partway through its
 * fixed handshake, baud, reset and fuse-rewrite sequence, so it has to run before any of them. Two
 * static functions add and remove a component category key during COM registration.
 */
using System;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace AT89Devices
{
    public class AT89LP51RB2 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
    {
        public const string Vendor = "Atmel";
        public const string DeviceType = "AT89LP";
        public const string DeviceName = "AT89LP51RB2";
        public const string DeviceDescription = "This is a short description of AT89LP51RB2";
        public const string FlashLabel = "(24k x 8 FLASH/Code)";
        public const string EERomLabel = "";
        public const uint FLASHBASE = 0x00000;
        /// <summary>
        /// The code space is 24 KB, NUMBER_OF_CODE_PAGES × PAGE_SIZE_CODE as 192 × 128, as the
        /// flash label reports.
        /// </summary>
        public const uint FLASHLEN = 24 * 1024;
        public const uint EEROMBASE = 0;
        public const uint EEROMLEN = 0;
        public const uint EDATABASE = 0;
        public const uint EDATALEN = 1024;
        public const uint XDATABASE = 0;
        public const uint XDATALEN = 64 * 1024;
        public const uint ATMEL_SIGNATURE_BASE = 0x200;
        public const uint USER_SIGNATURE_BASE = 0;
        /// <summary>
        /// PAGE_SIZE_CODE also selects the shift-by-7 branch in _GetAddressHigh and _GetAddressLo.
        /// The shift literal there does not follow this constant, so changing the page size means
        /// changing those shifts too.
        /// </summary>
        public const int PAGE_SIZE_CODE = 128;
        public const int NUMBER_OF_CODE_PAGES = 192;
        /// <summary>
        /// With PAGE_SIZE_DATA and NUMBER_OF_DATA_PAGES both zero, the data-page bounds checks
        /// reject any Page or PageIndex of zero or more. A PageSize of 0 also picks the shift-by-5
        /// branch in the address helpers.
        /// </summary>
        public const int PAGE_SIZE_DATA = 0;
        public const int NUMBER_OF_DATA_PAGES = 0;
        public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 1;
        /// <summary>
        /// Bounds Page in the user-signature calls, which place page N at N × 128. Pages 0 to 3
        /// therefore span addresses 0x000 to 0x1FF.
        /// </summary>
        public const int NUMBER_OF_USER_SIGNATURE_PAGES = 4;
        /// <summary>
        /// Paired with divisor 1 in the constructor, ResetBaud and EnableTargetOCD, this frequency
        /// gives the baud byte 250 through _CalculateBaud.
        /// </summary>
        public const double DEFAULT_TARGET_FREQUENCY = 8.0;
        public const byte BLANKVAL = 0xFF;
        /// <summary>
        /// CODE, DATA and EDATA are only the answers of GetHasCodeMemory, GetHasDataMemory and
        /// GetHasEDataMemory. No transfer method uses them to choose a memory space.
        /// </summary>
        public const bool CODE = true;
        public const bool DATA = false;
        public const bool EDATA = true;
        public const bool IMPLEMENTS_OCD = true;

        private const byte OCD_WR_TYPE = 1;

        //The following constants are used in the EnableTargetOCD command
        private const int DEFAULT_RESET_POLARITY = 0;
        private const int LO_RESET_POLARITY = 0;
        private const int HI_RESET_POLARITY = 1;
        private const bool IMPLEMENTS_LO_RESET_POLARITY = true;
        private const bool IMPLEMENTS_HI_RESET_POLARITY = true;
        /// <summary>
        /// One of these two bytes is sent as the data byte after SET_TARGET_WR_TYPE in
        /// EnableTargetOCD. ResetLink and _GetTargetISPType choose between them the same way.
        /// </summary>
        private const byte ISP_TYPE_RESET_ACTIVE_LO = 0x00;
        private const byte ISP_TYPE_RESET_ACTIVE_HI = 0x10;

        //Class data members
        private int _ResetPolarity;
        /// <summary>
        /// Changed only by ResetBaud and by a CreateBaud whose result fits a byte. Frequency,
        /// divisor and the inherited _BaudValue are always updated together, so they describe one
        /// setting.
        /// </summary>
        private double _TargetFrequency;
        private uint _TargetClockDivisor;

        //AT89LPCommon Members
        string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";
        //This is the device build 
        string _DeviceBuild = "LP51RB2. Blue.";
        /// <summary>
        /// Sixteen bytes, one for each row of eight SFR addresses from 0x80 to 0xFF, as the inline
        /// labels give them. Each set bit counts as one register in _GetNumberOfSFRRegisters.
        /// GetSFRMap hands out this array itself and SetSFRMap overwrites it in place, so both
        /// change what WriteSFRMapTable later sends.
        /// </summary>
        private byte[] LP51RB2_SFR_MAP = {
                                0xEF,			//0x80 - 0x87	P0
                                0xFF,			//0x88 - 0x8F	TCON, TMOD, TL0, TL1, TH0, TH1, ----, WDTCON
                                0xFF,			//0x90 - 0x97	P1, ----, ----, SPCON, SPSTAT, SPDAT, ----, ----
                                0xFF,		    //0x98 - 0x9F	SCON, SBUF, ----, ----, P4, ----, ----, P4CON
                                0xFF,			//0xA0 - 0xA7	P2, ----, ----, ----, ----, IE, P5, SADDR
                                0xFB,			//0xA8 - 0xAF	IE, P5CON, PCON, SBUF2, SSTAT, ART2CON, ----, SADEN
                                0x8F,			//0xB0 - 0xB7	P3, ----, ----, ----, PMR, DERIVID, ARTCON, CCON
                                0xE3,			//0xB8 - 0xBF	IP, SADEN, RTCSEL, ----, ----, LCDTC, TA, PWMCON
                                0xF9,			//0xC0 - 0xC7	T2CON, ----, RTCDT0, RTCDT1, CCAPM0, CCAPM1, C2CON, ACON
                                0xFF,			//0xC8 - 0xCF	T2MOD, RCAP2L, RCAP2H, TL2, RTCDT2, TH2, RLDH, CCDAT0
                                0xF7,			//0xD0 - 0xD7	PSW, ----, ----, ----, VDTCON, ----, CCDAT1, ----
                                0x7F,			//0xD8 - 0xDF	CCON0, ----, C2DAT, C2ADR, ARTDAT, ----, LCDFC, PWMP
                                0xFF,			//0xE0 - 0xE7	ACC, ----, ----, ----, ----, CH, CL, LPMCON
		                        0xFE,			//0xE8 - 0xEF	ADCON0, ----, SCON2, SBUF2CON, ARTCON0, ----, ADC, ----
		                        0xFD,			//0xF0 - 0xF7	B, ----, ST_TA, ----, TAKEY, ERTC, ----, ----
		                        0x7E			//0xF8 - 0xFF	SPCON0, ARTCON2, PDCON, ----, ----, ----, ----, ----
                            };

        //AT89LP Device IDs
        private readonly byte[] LP51RB2AtmelSignature = { 0x1E, 0x62, 0x72 };

        //Constructors
        public AT89LP51RB2()
        {
            // Starts with low polarity, frequency 8.0 and divisor 1, so _BaudValue already holds
            // 250 before any link traffic. ResetBaud repeats the same three assignments.
            _ResetPolarity = DEFAULT_RESET_POLARITY;
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            _BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, 1);
        }
        
        //AT89LP_Core Members and prototypes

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
            // Returns the readonly field's array. readonly only prevents reassigning the field, so
            // a caller writing into the result changes the stored signature bytes.
            return LP51RB2AtmelSignature;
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
        public int GetNumberOfSFRRegisters()
        {
            // The count is recomputed from the current map on every call, so it follows any
            // SetSFRMap.
            return _GetNumberOfSFRRegisters();
        }
        public byte[] GetSFRMap()
        {
            // The live table is returned, not a copy; element writes by the caller take effect at
            // once.
            return LP51RB2_SFR_MAP;
        }
        public bool SetSFRMap(byte[] SFRMap)
        {
            bool rv = false;
            // Only an array of exactly the map's sixteen bytes is accepted; any other length
            // returns false and leaves the map untouched. A null argument throws
            // NullReferenceException at GetLength. The values are copied one by one, so later
            // edits to the caller's array do not reach the map.
            if (SFRMap.GetLength(0) == LP51RB2_SFR_MAP.GetLength(0))
            {
                for (int Index = 0; Index < LP51RB2_SFR_MAP.GetLength(0); Index++)
                {
                    LP51RB2_SFR_MAP.SetValue(SFRMap.GetValue(Index), Index);
                }
                rv = true;
            }
            return rv;
        }
        public bool ImplementsSFRRegister(byte SFRRegister)
        {
            // Returns true for every register number without consulting the SFR map.
            return true;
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
        public void SetResetPolarity(int ResetPolarity)
        {
            // Any int is stored without a range check. EnableTargetOCD overwrites it with the
            // default before using it, while ResetLink and _GetTargetISPType treat every value
            // other than 0 as active-high.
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
        public uint GetTargetMaxDivisor()
        {
            // Returns the divisor stored by the last ResetBaud or accepted CreateBaud, 1 from
            // construction onward.
            return _TargetClockDivisor;
        }
        public byte GetBaud()
        {
            return _BaudValue;
        }
        public void ResetBaud()
        {
            // EnableTargetOCD calls this before sending the baud byte, so whatever CreateBaud set
            // earlier is replaced by 8.0, divisor 1 and baud 250 at session start.
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            _BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, 1);
        }
        public bool CreateBaud(double Frequency, uint Divisor)
        {
            bool rv = false;

            // A zero frequency would divide by zero in _CalculateBaud, giving infinity before the
            // casts. A zero divisor would give a reload value of 256. Both are
            // refused before any field changes, so the stored frequency, divisor and baud stay as
            // they were.
            if (Frequency == 0.0 || Divisor == 0)
            {
                return false;
            }

            // Worked values: 16.0 with divisor 1 gives ceiling(2.7648) = 3 and baud 253. 11.0592
            // gives ceiling(3.99993) = 4 and baud 252. A negative frequency such as -8.0 gives
            // ceiling(-5.53) = -5 and 261, which the range check below also refuses.
            int NewBaudValue = _CalculateBaud(Frequency, Divisor);
            // A value outside 0..255 comes from a frequency too low or a divisor too large.
            if ( ( NewBaudValue >= 0 ) && ( NewBaudValue <= 255 ) )
            {
                _BaudValue = (byte)NewBaudValue;
                _TargetFrequency = Frequency;
                _TargetClockDivisor = Divisor;
                rv = true;
            }
            else
            {
                rv = false;
            }
            return rv;
        }
        //AT89LP Core Programming Functions Members and prototypes
        public bool WriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool rv = false;
            if (_DebugSessionInitialized)
            {
                // These are upper-bound checks only. Negative values, or an index plus count that
                // runs past the page end, get through to the address helpers.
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
                // The header carries a 16-bit address split into high and low bytes, plus a
                // one-byte count. The payload follows in the same write. The count field and the
                // bytes actually sent both come from NumberOfBytes.
                byte AddressHigh = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                // Example: page 2, index 16 and 32 bytes give address 0x0110, so the header is
                // opcode, 0x01, 0x10, 0x20, followed by the payload, 36 bytes in one write.
                byte[] BufferToWrite = new Byte[4+NumberOfBytes];
                BufferToWrite[0] = AT89LPLinkOpcodes.WRITE_CODE_PAGE;
                BufferToWrite[1] = AddressHigh;
                BufferToWrite[2] = AddressLo;
                BufferToWrite[3] = NumberOfBytesByte;
                // Only the first NumberOfBytes bytes of Buffer are used. A shorter Buffer throws
                // IndexOutOfRangeException here, before anything reaches the port.
                for (int Index = 0; Index < NumberOfBytes; Index++)
                {
                    BufferToWrite[Index + 4] = Buffer[Index];
                }

                // The method's result is this single write's result; it is false without any
                // traffic when the session flag is clear.
                rv = _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));
            }
            return rv;
        }
        public bool EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool rv = false;
            if (_DebugSessionInitialized)
            {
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
                byte AddressHigh = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] BufferToWrite = new Byte[4 + NumberOfBytes];
                // Identical to WriteCodePage in bounds, address bytes and frame length; only the
                // opcode differs.
                BufferToWrite[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE;
                BufferToWrite[1] = AddressHigh;
                BufferToWrite[2] = AddressLo;
                BufferToWrite[3] = NumberOfBytesByte;
                for (int Index = 0; Index < NumberOfBytes; Index++)
                {
                    BufferToWrite[Index + 4] = Buffer[Index];
                }

                rv = _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));
            }
            return rv;
        }
        public byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] rv = null;
            if (_DebugSessionInitialized)
            {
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
                byte AddressHigh = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte NumberOfBytesByte = (byte)NumberOfBytes;
                byte[] BufferToWrite;

                // The read request is the four-byte header alone. The result of its write is not
                // checked before the reply is read.
                BufferToWrite = new byte[4] { AT89LPLinkOpcodes.READ_CODE_PAGE, AddressHigh, AddressLo, NumberOfBytesByte };
                _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));
                // The reply array is sized from NumberOfBytes and returned as _ReadInBuffer leaves
                // it. A null return means the session flag was clear or a bound was exceeded.
                rv = new byte[NumberOfBytes];
                _ReadInBuffer(rv);
            }
            return rv;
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
            bool rv = false;
            if (_DebugSessionInitialized)
            {
                // NUMBER_OF_DATA_PAGES is 0, so any non-negative Page returns false here before
                // the port is touched.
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
                // PAGE_SIZE_DATA is 0, which steers both address helpers into their shift-by-5
                // branch.
                byte AddressHigh = _GetAddressHigh(Page, PAGE_SIZE_DATA);
                byte AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_DATA);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] BufferToWrite = new Byte[4 + NumberOfBytes];
                BufferToWrite[0] = AT89LPLinkOpcodes.WRITE_DATA_PAGE;
                BufferToWrite[1] = AddressHigh;
                BufferToWrite[2] = AddressLo;
                BufferToWrite[3] = NumberOfBytesByte;
                for (int Index = 0; Index < NumberOfBytes; Index++)
                {
                    BufferToWrite[Index + 4] = Buffer[Index];
                }

                rv = _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));
            }
            return rv;
        }
        public bool EraseAndWriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool rv = false;
            if (_DebugSessionInitialized)
            {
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
                byte AddressHigh = _GetAddressHigh(Page, PAGE_SIZE_DATA);
                byte AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_DATA);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] BufferToWrite = new Byte[4 + NumberOfBytes];
                // Same frame as WriteDataPage, with the erase-and-write opcode.
                BufferToWrite[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_DATA_PAGE;
                BufferToWrite[1] = AddressHigh;
                BufferToWrite[2] = AddressLo;
                BufferToWrite[3] = NumberOfBytesByte;
                for (int Index = 0; Index < NumberOfBytes; Index++)
                {
                    BufferToWrite[Index + 4] = Buffer[Index];
                }

                rv = _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));
            }
            return rv;
        }
        public byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] rv = null;
            if (_DebugSessionInitialized)
            {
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
                byte AddressHigh = _GetAddressHigh(Page, PAGE_SIZE_DATA);
                byte AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_DATA);
                byte NumberOfBytesByte = (byte)NumberOfBytes;
                byte[] BufferToWrite;

                // Same header layout as ReadCodePage, using the data-page read opcode and the
                // shift-by-5 address.
                BufferToWrite = new byte[4] { AT89LPLinkOpcodes.READ_DATA_PAGE, AddressHigh, AddressLo, NumberOfBytesByte };
                _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));
                rv = new byte[NumberOfBytes];
                _ReadInBuffer(rv);
            }
            return rv;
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
            bool rv = false;
            if (_DebugSessionInitialized)
            {
                // Fuse, lock-bit and fixed-signature calls take no page. PageIndex below 128 is
                // the whole address, and the count is at most one 128-byte page.
                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return false;
                }
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return false;
                }
                byte AddressHigh = 0;
                // With page 0, the low address byte equals PageIndex, so index 64 gives 0x40 and
                // the high byte is always 0.
                byte AddressLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte NumberOfBytesByte = (byte)NumberOfBytes;
                byte[] BufferToWrite;

                BufferToWrite = new byte[4] { AT89LPLinkOpcodes.WRITE_USER_FUSES, AddressHigh, AddressLo, NumberOfBytesByte };
                // Unlike the code-page writes, the header goes out alone and its result is not
                // checked. The payload follows in a second write, and only that write's result is
                // returned.
                _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));

                rv = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return rv;
        }
        public bool EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool rv = false;
            if (_DebugSessionInitialized)
            {
                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return false;
                }
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return false;
                }
                byte AddressHigh = 0;
                byte AddressLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte NumberOfBytesByte = (byte)NumberOfBytes;
                byte[] BufferToWrite;

                // Same two-write sequence as WriteUserFuses, with the erase-and-write opcode.
                // EnableTargetOCD uses it for the first half of the fuse page.
                BufferToWrite = new byte[4] { AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES, AddressHigh, AddressLo, NumberOfBytesByte };
                _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));

                rv = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return rv;
        }
        public byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
        {
            byte[] rv = null;
            if (_DebugSessionInitialized)
            {
                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return null;
                }
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return null;
                }
                byte AddressHigh = 0;
                byte AddressLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte NumberOfBytesByte = (byte)NumberOfBytes;
                byte[] BufferToWrite;

                // EnableTargetOCD reads the fuse page through here in two halves, index 0 and
                // index 64, each 64 bytes long.
                BufferToWrite = new byte[4] { AT89LPLinkOpcodes.READ_USER_FUSES, AddressHigh, AddressLo, NumberOfBytesByte };
                _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));
                rv = new byte[NumberOfBytes];
                _ReadInBuffer(rv);
            }
            return rv;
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
            bool rv = false;
            if (_DebugSessionInitialized)
            {
                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return false;
                }
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return false;
                }
                byte AddressHigh = 0;
                byte AddressLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte NumberOfBytesByte = (byte)NumberOfBytes;
                byte[] BufferToWrite;

                // Same addressing and two-write sequence as the fuse writes, under the lock-bit
                // opcode.
                BufferToWrite = new byte[4] { AT89LPLinkOpcodes.WRITE_LOCK_BITS, AddressHigh, AddressLo, NumberOfBytesByte };
                _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));
                rv = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return rv;
        }
        public byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
        {
            byte[] rv = null;
            if (_DebugSessionInitialized)
            {
                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return null;
                }
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return null;
                }
                byte AddressHigh = 0;
                byte AddressLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte NumberOfBytesByte = (byte)NumberOfBytes;
                byte[] BufferToWrite;

                // Header then reply, in the same pattern as ReadUserFuses.
                BufferToWrite = new byte[4] { AT89LPLinkOpcodes.READ_LOCK_BITS, AddressHigh, AddressLo, NumberOfBytesByte };
                _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));
                rv = new byte[NumberOfBytes];
                _ReadInBuffer(rv);
            }
            return rv;
        }
        public bool WriteLockBitsByte(byte Value)
        {
            return false;
        }
        public byte ReadLockBitsByte()
        {
            byte rv = 0xCC;
            return rv;
        }
        public bool WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool rv = false;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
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
                // The page does enter the address here. For example, page 3 at index 0x10 gives
                // the bytes 0x01 and 0x90.
                byte AddressHigh = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte NumberOfBytesByte = (byte)NumberOfBytes;
                byte[] BufferToWrite;

                BufferToWrite = new byte[4] { AT89LPLinkOpcodes.WRITE_USER_SIGNATURE, AddressHigh, AddressLo, NumberOfBytesByte };
                _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));
                rv = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return rv;
        }
        public bool EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool rv = false;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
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
                byte AddressHigh = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte NumberOfBytesByte = (byte)NumberOfBytes;
                byte[] BufferToWrite;

                // Same two-write sequence as WriteUserSignature, with the erase-and-write opcode.
                BufferToWrite = new byte[4] { AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE, AddressHigh, AddressLo, NumberOfBytesByte };
                _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));
                rv = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return rv;
        }
        public byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] rv = null;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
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
                byte AddressHigh = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte NumberOfBytesByte = (byte)NumberOfBytes;
                byte[] BufferToWrite;

                // Reply is read the same way as the other page reads, into an array of
                // NumberOfBytes.
                BufferToWrite = new byte[4] { AT89LPLinkOpcodes.READ_USER_SIGNATURE, AddressHigh, AddressLo, NumberOfBytesByte };
                _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));
                rv = new byte[NumberOfBytes];
                _ReadInBuffer(rv);
            }
            return rv;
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
            byte[] rv = null;
            if (_DebugSessionInitialized)
            {
                // Only page 0 passes this check, and the address ignores Page in any case: the
                // high byte is 0 and the low byte is PageIndex.
                if (Page >= NUMBER_OF_ATMEL_SIGNATURE_PAGES)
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
                byte AddressHigh = 0;
                byte AddressLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte NumberOfBytesByte = (byte)NumberOfBytes;
                byte[] BufferToWrite;

                BufferToWrite = new byte[4] { AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE, AddressHigh, AddressLo, NumberOfBytesByte };
                _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));
                rv = new byte[NumberOfBytes];
                _ReadInBuffer(rv);
            }
            return rv;
        }
        public byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
        {
            return null;
        }
        public bool WriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool rv = false;
            if (_DebugSessionInitialized)
            {
                // Takes a raw address instead of a page, with no bounds checks. Bits 15 to 8 and 7
                // to 0 become the two address bytes, so 0x1234 sends 0x12 and 0x34. The count byte
                // keeps only the low 8 bits of NumberOfBytes.
                byte AddressHigh = (byte)(Address >> 8);
                byte AddressLo = (byte)Address;
                byte NumberOfBytesByte = (byte)NumberOfBytes;
                byte[] BufferSegment1 = new byte[4] { AT89LPLinkOpcodes.WRITE_MROW, AddressHigh, AddressLo, NumberOfBytesByte };
                byte[] BufferToWrite = new byte[BufferSegment1.GetLength(0) + NumberOfBytes];

                // Indices 0 to 3 take the header and the rest take Buffer shifted by four. A
                // Buffer shorter than NumberOfBytes throws before anything is sent.
                for (int i = 0; i < BufferToWrite.GetLength(0); i++)
                {
                    if (i < BufferSegment1.GetLength(0))
                    {
                        BufferToWrite[i] = BufferSegment1[i];
                    }
                    else
                    {
                        BufferToWrite[i] = Buffer[i - BufferSegment1.GetLength(0)];
                    }
                }
                rv = _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));
            }
            return rv;
        }
        public bool EraseAndWriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool rv = false;
            if (_DebugSessionInitialized)
            {
                byte AddressHigh = (byte)(Address >> 8);
                byte AddressLo = (byte)Address;
                byte NumberOfBytesByte = (byte)NumberOfBytes;
                // Same frame building as WriteMonitorRow, with the erase-and-write opcode.
                byte[] BufferSegment1 = new byte[4] { AT89LPLinkOpcodes.ERASE_AND_WRITE_MROW, AddressHigh, AddressLo, NumberOfBytesByte };
                byte[] BufferToWrite = new byte[BufferSegment1.GetLength(0) + NumberOfBytes];

                for (int i = 0; i < BufferToWrite.GetLength(0); i++)
                {
                    if (i < BufferSegment1.GetLength(0))
                    {
                        BufferToWrite[i] = BufferSegment1[i];
                    }
                    else
                    {
                        BufferToWrite[i] = Buffer[i - BufferSegment1.GetLength(0)];
                    }
                }
                rv = _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));
            }
            return rv;
        }
        public byte[] ReadMonitorRow(int Address, int NumberOfBytes)
        {
            byte[] rv = null;
            if (_DebugSessionInitialized)
            {
                byte AddressHigh = (byte)(Address >> 8);
                byte AddressLo = (byte)Address;
                byte NumberOfBytesByte = (byte)NumberOfBytes;
                byte[] BufferToWrite;

                // Same raw-address header as the row writes; the reply is read into an array of
                // NumberOfBytes.
                BufferToWrite = new byte[4] { AT89LPLinkOpcodes.READ_MROW, AddressHigh, AddressLo, NumberOfBytesByte };
                _WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0));
                rv = new byte[NumberOfBytes];
                _ReadInBuffer(rv);
            }
            return rv;
        }
        public bool WriteSFRMapTable()
        {
            if (!_DebugSessionInitialized)
            {
                return false;
            }

            // One round for each map byte, sixteen with the current table. Each round sends the
            // opcode on the link-control path, then the pair of offset and value on the data path.
            // The first failed write returns false, leaving the earlier entries sent and the later
            // ones not.
            for (int SFRByteOffset = 0; SFRByteOffset < LP51RB2_SFR_MAP.GetLength(0); SFRByteOffset++)
            {
                byte[] BufferToWrite = new byte[1] { AT89LPLinkOpcodes.WRITE_SFR_MAP_TABLE };
                if (!_WritePortLinkControl(BufferToWrite, 0, 1))
                {
                    return false;
                }
                byte Value = (byte)LP51RB2_SFR_MAP.GetValue(SFRByteOffset);
                BufferToWrite = new byte[2] { (byte)SFRByteOffset, Value };
                if (!_WritePortData(BufferToWrite, 0, BufferToWrite.GetLength(0)))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns true only when every step below succeeds in order. LinkVersion only decides
        /// whether the extra version-2 check runs. ClockSource 0 to 3 selects the pattern written
        /// to fuse bytes 0 and 1.
        /// </summary>
        public override bool EnableTargetOCD(int ClockSource, int LinkVersion)
        {
            
            //First takes us out of pull clock.
            byte[] buffer = new byte[1] { AT89LPLinkOpcodes.LINK_RESET };
            // Until the handshake completes, bytes go straight to _InterfacePortTalk instead of
            // through the link-control and data wrappers used afterwards.
            if (!_InterfacePortTalk.Write(buffer, 0, 1))
            {
                return false;
            }
            // Blocks the calling thread for one second after the link reset before the handshake
            // byte is sent.
            Thread.Sleep(1000);

            //Now send the PULLE_CLOCK_SYNC signal and wait for its echo
            byte[] bufferSync = new byte[1] { AT89LPLinkOpcodes.LINK_HANDSHAKE };
            if (!_InterfacePortTalk.Write(bufferSync, 0, 1))
            {
                return false;
            }
            // The handshake counts only if the very next byte read is the same opcode echoed back.
            byte Echo = _InterfacePortTalk.Read();
            if (Echo != AT89LPLinkOpcodes.LINK_HANDSHAKE)
            {
                return false;
            }
            // For a version-2 link a second check byte is sent. The reply must be the plain
            // handshake byte; an echo of the version-2 byte counts as failure.
            if (LinkVersion == AT89LPLinkOpcodes.LINK_VERSION2)
            {
                byte[] bufferCheck = new byte[1] { AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2 };
                if (!_InterfacePortTalk.Write(bufferCheck, 0, 1))
                {
                    return false;
                }
                Echo = _InterfacePortTalk.Read();
                if (Echo == AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2)
                {
                    return false;
                }
                if (Echo != AT89LPLinkOpcodes.LINK_HANDSHAKE)
                {
                    return false;
                }
            }
            // No reply is read for the ISP handshake byte; the baud setup follows directly.
            byte[] bufferStart = new byte[1] { AT89LPLinkOpcodes.LINK_HANDSHAKE_ISP };
            if (!_InterfacePortTalk.Write(bufferStart, 0, 1))
            {
                return false;
            }

            //Set up the UART. 
            
            //Step 1 and 3.
            byte[] buffer1 = new byte[1];
            buffer1[0] = AT89LPLinkOpcodes.SET_BAUD_RATE;
            if (!_WritePortLinkControl(buffer1, 0, 1))
            {
                return false;
            }
             // ResetBaud runs between the opcode and the value, so the byte sent is always the
             // default 250 and any earlier CreateBaud setting is discarded.
             ResetBaud();
            byte[] buffer2 = new byte[1];
            buffer2[0] = _BaudValue;
            if (!_WritePortData(buffer2, 0, 1))
            {
                return false;
            }
            //Step 6 and 7
            SetResetPolarity(DEFAULT_RESET_POLARITY);
            byte TargetISPType = 0x00;
            if (_ResetPolarity == LO_RESET_POLARITY)
            {
                TargetISPType = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else if (_ResetPolarity == HI_RESET_POLARITY)
            {
                TargetISPType = ISP_TYPE_RESET_ACTIVE_HI;
            }
            else
            {
                return false;
            }

            //Step 8 and 9
            byte[] buffer3 = new byte[1];
            buffer3[0] = AT89LPLinkOpcodes.SET_TARGET_WR_TYPE;
            if (!_WritePortLinkControl(buffer3, 0, 1))
            {
                return false;
            }
            byte[] buffer4 = new byte[1];
            buffer4[0] = TargetISPType;
            if (!_WritePortData(buffer4, 0, 1))
            {
                return false;
            }
            System.Diagnostics.Trace.WriteLine("About to write AT89LPLinkOpcodes.TEST_BREAK");
            // TEST_BREAK goes on the data path, and exactly one status byte is expected back,
            // meaning the target is executing.
            byte[] buffer5 = new byte[1] { AT89LPLinkOpcodes.TEST_BREAK };
            if (!_WritePortData(buffer5, 0, 1))
            {
                return false;
            }

            System.Diagnostics.Trace.WriteLine("About to to read after write AT89LPLinkOpcodes.TEST_BREAK");
            byte Status = _InterfacePortTalk.Read();
            if (Status != AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE)
            {
                return false;
            }
            // The flag is set here because ReadUserFuses, EraseAndWriteUserFuses and
            // WriteUserFuses further down return null or false while it is clear. A failure after
            // this point returns false with the flag still set.
            _DebugSessionInitialized = true;
            System.Diagnostics.Trace.WriteLine("About to call ResetTargetAndResume()");
            if (!ResetTargetAndResume())
            {
                return false;
            }
            System.Diagnostics.Trace.WriteLine("About to read after ResetTargetAndResume()");
            // After the reset the next byte must be the reset-or-forced-break status.
            Status = _InterfacePortTalk.Read();
            if (Status != AT89LPBreakPointSources.RESET_OR_FORCE_BREAK)
            {
                return false;
            }
            System.Diagnostics.Trace.WriteLine("About to check _GetBytesInBuffer() after ResetTargetAndResume()");
            // Any byte left waiting after that status makes the setup fail.
            if (_GetBytesInBuffer() != (uint)0)
            {
                return false;
            }

            System.Diagnostics.Trace.WriteLine("Calling EnterProgramming");
            // EnterProgramming, ProgrammingEnable and ChipErase run in that order, and any false
            // from one aborts the setup.
            if (!EnterProgramming())
            {
                return false;
            }
            System.Diagnostics.Trace.WriteLine("Calling read ProgrammingEnable()");
            
            if (!ProgrammingEnable())
            {
                return false;
            }
            if (!ChipErase())
            {
                return false;
            }

            byte[] FirstFuses;
            byte[] SecondFuses;
            // The 128-byte fuse page is read as two 64-byte halves. The flag is set and both calls
            // pass the bounds checks, so neither returns null here.
            FirstFuses = ReadUserFuses(0, 64);
            SecondFuses = ReadUserFuses(64, 64);
            // Bytes 4 and 9 are set whatever the ClockSource is. Only byte 9 is checked again at
            // the end.
            FirstFuses[4] = 0xff;
            FirstFuses[9] = 0x00;
            // Byte 0 follows bit 0 of ClockSource and byte 1 follows bit 1. For example, 2 gives
            // 0x00 and 0xFF. Values outside 0 to 3 leave both bytes as read.
            if (ClockSource == 0)
            {
                FirstFuses[0] = 0x00;
                FirstFuses[1] = 0x00;
            }
            else if (ClockSource == 1)
            {
                FirstFuses[0] = 0xff;
                FirstFuses[1] = 0x00;
            }
            else if (ClockSource == 2)
            {
                FirstFuses[0] = 0x00;
                FirstFuses[1] = 0xff;
            }
            else if (ClockSource == 3)
            {
                FirstFuses[0] = 0xff;
                FirstFuses[1] = 0xff;
            }

            System.Diagnostics.Trace.WriteLine("---> Printing first half page of fuse buffer");
            // Trace output only; nothing in this loop affects the result.
            for (int j = 0; j < 64; j++)
            {
                System.Diagnostics.Trace.WriteLine("Writing back at: 0x" + FirstFuses[j].ToString("X2"));
            }
            System.Diagnostics.Trace.WriteLine("---> Done printing first half page of fuse buffer");

           System.Diagnostics.Trace.WriteLine("Calling EraseAndWriteUserFuses");
           // The modified first half is written with the erase-and-write opcode. The second half
           // is then written back unchanged with the plain write opcode. ReadFirmwareStatus is
           // called after each, and its result is not used.
           if (!EraseAndWriteUserFuses(0, 64, FirstFuses))
           {
               return false;
           }

            System.Diagnostics.Trace.WriteLine("Calling ReadFirmwareStatus");
            ReadFirmwareStatus();
            
           System.Diagnostics.Trace.WriteLine("Calling WriteUserFuses");
           if (!WriteUserFuses(64, 64, SecondFuses))
           {
               return false;
           }

            System.Diagnostics.Trace.WriteLine("Calling ReadFirmwareStatus");
            ReadFirmwareStatus();

            System.Diagnostics.Trace.WriteLine("Calling ReadUserFuses so that I can verify what I just wrote");
            byte[] VerifyFirstFuses = null;
            byte[] VerifySecondFuses = null;
            // Both halves are re-read for comparison, but mismatches are only traced. The checks
            // that can fail come after the resume.
            VerifyFirstFuses = ReadUserFuses(0, 64);
            VerifySecondFuses = ReadUserFuses(64, 64);
            for (int i = 0; i < 64; i++)
            {
                if (FirstFuses[i] != VerifyFirstFuses[i])
                {
                    System.Diagnostics.Trace.WriteLine("Error in verify fuse write @ index: " + i + " . I wrote: 0x" + FirstFuses[i].ToString("X2") + " I read: 0x" + VerifyFirstFuses[i].ToString("X2") + ".");
                }
            }
            for (int i = 0; i < 64; i++)
            {
                if (SecondFuses[i] != VerifySecondFuses[i])
                {
                    System.Diagnostics.Trace.WriteLine("Error in verify fuse write @ index: " + (i + 64) + " . I wrote: 0x" + SecondFuses[i].ToString("X2") + " I read: 0x" + VerifySecondFuses[i].ToString("X2") + ".");
                }
            }
            System.Diagnostics.Trace.WriteLine("Done testing the fuses that I wrote");

            //Bring the chip out of reset
            System.Diagnostics.Trace.WriteLine("Calling ExitProgrammingAndResume");
            // The result of ExitProgrammingAndResume is not checked. Instead exactly one byte must
            // arrive, it must be the reset-or-forced-break status, and nothing may remain after
            // it.
            ExitProgrammingAndResume();
            int temp1;
            temp1 = _WaitOnByteInBuffer();
            if (temp1 != 1)
            {
                return false;
            }
            Status = _GetStatusByteInBuffer();
            if (Status != AT89LPBreakPointSources.RESET_OR_FORCE_BREAK)
            {
                return false;
            }
            uint BytesInBuffer = 0;
            BytesInBuffer = _InterfacePortTalk.GetBytesInBuffer();
            if (BytesInBuffer != 0)
            {
                return false;
            }

            //double check the fuses
            if (VerifyFirstFuses[9] != 0x00)
            {
                return false;
            }
            if (ClockSource == 0)
            {
                // The check fails when either byte differs from the expected pattern.
                if ((VerifyFirstFuses[0] != 0x00) || (VerifyFirstFuses[1] != 0x00))
                {
                    return false;
                }
            }
            else if (ClockSource == 1)
            {
                if ((VerifyFirstFuses[0] != 0xff) || (VerifyFirstFuses[1] != 0x00))
                {
                    return false;
                }
            }
            else if (ClockSource == 2)
            {
                if ((VerifyFirstFuses[0] != 0x00) || (VerifyFirstFuses[1] != 0xff))
                {
                    return false;
                }
            }
            else if (ClockSource == 3)
            {   
                if ((VerifyFirstFuses[0] != 0xff) || (VerifyFirstFuses[1] != 0xff))
                {
                    return false;
                }
            }

            System.Diagnostics.Trace.WriteLine("Successfully returning from EnableTargetOcd(). There are: " + BytesInBuffer.ToString() + " on the serial port.");
            return true;
        }
        public byte ResetLink(byte ClientType, int LinkVersion)
        {
            // An OCD client passes CLIENT_OCD itself as the type byte. Any other client gets the
            // polarity mapping, where every value other than 0 means active-high, the same rule as
            // _GetTargetISPType.
            byte TargetISPType = 0x00;
            if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
            {
                TargetISPType = AT89LPLinkOpcodes.CLIENT_OCD;
            }
            else
            {
                if (_ResetPolarity == LO_RESET_POLARITY)
                {
                    TargetISPType = ISP_TYPE_RESET_ACTIVE_LO;
                }
                else
                {
                    TargetISPType = ISP_TYPE_RESET_ACTIVE_HI;
                }
            }
            // The reset sequence itself lives in the inherited ResetLinkCore, which receives the
            // chosen type byte.
            return ResetLinkCore(ClientType, LinkVersion, TargetISPType);
        }
        // AT89LP_51RB2 Private Member Functions
        private static byte _GetAddressHigh(int Page, int PageSize)

        {
            // Example: page 191 becomes 191 × 128 = 0x5F80, so the high byte is 0x5F. A PageSize
            // matching neither constant leaves the address at 0.
            byte rv = 0;

            uint WorkingAddress = 0;
            //This is equivalent to multiplying by the page size

            if (PageSize == PAGE_SIZE_CODE)
            {
                // Shifting by 7 multiplies by 128, and shifting by 5 multiplies by 32. These
                // literals do not track the page-size constants.
                WorkingAddress = (uint)(Page << 7);
            }
            else if (PageSize == PAGE_SIZE_DATA)
            {
                WorkingAddress = (uint)(Page << 5);
            }
            // Only bits 15 to 8 survive, so a page address at or above 0x10000 loses its upper
            // bits.
            uint addressTemp = WorkingAddress & 0xFF00;
            rv = (byte) (addressTemp >> 8);
            return rv;
        }
        private static byte _GetAddressLo(int Page, int PageIndex, int PageSize)
        {
            byte rv = 0;

            uint WorkingAddress = 0;
            //This is equivalent to multiplying by the page size

            if (PageSize == PAGE_SIZE_CODE)
            {
                WorkingAddress = (uint)(Page << 7);
            }
            else if (PageSize == PAGE_SIZE_DATA)
            {
                WorkingAddress = (uint)(Page << 5);
            }
            uint addressTemp = WorkingAddress & 0xFF;
            // The low byte of Page × 128 is either 0x00 or 0x80, so for PageIndex 0 to 127 the OR
            // equals an addition. Page 191 with index 5 gives 0x85.
            rv = (byte)(addressTemp | (byte)PageIndex);
            return rv;
        }
        private int _GetNumberOfSFRRegisters()
        {
            int rv = 0;
            for (int SFRByteOffset = 0; SFRByteOffset < LP51RB2_SFR_MAP.GetLength(0); SFRByteOffset++)
            {
                // Counts the set bits of each map byte. The first entry, 0xEF, adds 7.
                uint WorkingByteValue = LP51RB2_SFR_MAP[SFRByteOffset];
                for (int SFRBitOffset = 0; SFRBitOffset < 8; SFRBitOffset++)
                {
                    uint WorkingMaskValue = WorkingByteValue >> SFRBitOffset;
                    if ((WorkingMaskValue & (uint)0x01) == 0x01)
                    {
                        rv++;
                    }
                }
            }
            return rv;
        }
        private byte _GetTargetISPType()
        {
            // Any polarity other than 0 maps to active-high, with no failure case, unlike the
            // mapping in EnableTargetOCD.
            byte rv = 0;
            if (_ResetPolarity == LO_RESET_POLARITY)
            {
                rv = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else
            {
                rv = ISP_TYPE_RESET_ACTIVE_HI;
            }
            return rv;
        }
        private int _CalculateBaud(double TargetFrequency, uint TargetDivisor)
        {
            int rv = 0;
            // Baud reload value is 256 minus the ceiling of 44.236 × divisor / frequency. With the
            // default 8.0 and divisor 1 this gives ceiling(5.5295) = 6, so the value is 250. A
            // quotient above 256, from a very low frequency or a large divisor, gives a negative
            // value, which CreateBaud refuses.
            rv = 256 - (int)Math.Ceiling(44.236 * TargetDivisor / (double)TargetFrequency);
            return rv;
        }

        // Registration Member Functions

        // RegisterFunction
        [ComRegisterFunctionAttribute()]
        [ComVisibleAttribute(true)]
        // This function is called from RegAsm.exe
        public static void RegisterFunction(Type t)
        {
            Console.WriteLine("Invoked by the system since Registration is occuring ...");

            // open the Implemented Categories subkey  
            string sKeyName = "\\CLSID\\{" + t.GUID.ToString() + "}\\Implemented Categories";
            RegistryKey rk = Registry.ClassesRoot.OpenSubKey(sKeyName, true);
            System.Guid Agg = t.GUID;
            Console.WriteLine(Agg.ToString());
            // add new key
            if (rk != null)
            {
                // Adds the fixed category GUID as an empty subkey under Implemented Categories.
                rk.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }
        }

        // UnRegisterFunction
        [ComVisibleAttribute(true)]
        [ComUnregisterFunctionAttribute()]
        // This function is called from RegAsm.exe
        public static void UnRegisterFunction(Type t)
        {
            Console.WriteLine("Invoked by the system since Unregistration is occuring ...");

            // Open the HKCR\CLSID\{<Your GUID>}\Implemented Categories subkey
            string sKeyName = "\\CLSID\\{" + t.GUID.ToString() + "}\\Implemented Categories";
            // Builds the same key path as RegisterFunction, so it removes exactly the subkey that
            // registration added.
            RegistryKey rk = Registry.ClassesRoot.OpenSubKey(sKeyName, true);

            // Remove the category key we added during Registration
            if (rk != null)
            {
                // DeleteSubKey with one argument throws ArgumentException when that subkey is
                // absent, for example after a registration that found no Implemented Categories
                // key.
                rk.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }
        }
    }
}
