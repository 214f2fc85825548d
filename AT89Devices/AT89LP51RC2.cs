using IxbeTo;
using AT89Devices;
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace AT89Devices
{
    /// <summary>
    /// This is a class for programming Atmel AT89LP51RC2.\n
    /// A bunch of access methods for the programmer hardware are defined for programming flash, EEPROM, fuses, lockbits as well as Atmel and User signatures.
    /// </summary>
    public class AT89LP51RC2 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
    {
        // *********************************************************************
        #region CONSTANTS AND DATA MEMBERS

        public const string Vendor = "Atmel";

        public const string DeviceType = "AT89LP";

        public const string DeviceName = "AT89LP51RC2";

        public const string DeviceDescription = "This is a short description of AT89LP51RC2";

        public const string FlashLabel = "(32k x 8 FLASH/Code)";

        public const string EERomLabel = "";


        public const UInt32 FLASHBASE = 0x0;

        public const UInt32 FLASHLEN = 32768;

        public const UInt32 EEROMBASE = 0x0;

        public const UInt32 EEROMLEN = 0;


        public const UInt32 EDATABASE = 0x0;

        public const UInt32 EDATALEN = 1024;

        public const UInt32 XDATABASE = 0x0;

        public const UInt32 XDATALEN = 0x10000;

        public const UInt32 ATMEL_SIGNATURE_BASE = 0x200;

        public const UInt32 USER_SIGNATURE_BASE = 0x0;


        public const int PAGE_SIZE_CODE = 128;

        public const int NUMBER_OF_CODE_PAGES = 256;

        public const int PAGE_SIZE_DATA = 0;

        public const int NUMBER_OF_DATA_PAGES = 0;

        public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 1;

        public const int NUMBER_OF_USER_SIGNATURE_PAGES = 4;


        public const double DEFAULT_TARGET_FREQUENCY = 8.0;


        public const byte BLANKVAL = 0xff;


        public const bool CODE = true;

        public const bool DATA = false;

        public const bool EDATA = true;

        public const bool IMPLEMENTS_OCD = true;

        private const byte OCD_WR_TYPE = 0x01;


        private const int DEFAULT_RESET_POLARITY = 0x00;

        private const int LO_RESET_POLARITY = 0x00;

        private const int HI_RESET_POLARITY = 0x01;

        private const bool IMPLEMENTS_LO_RESET_POLARITY = true;

        private const bool IMPLEMENTS_HI_RESET_POLARITY = true;

        private const byte ISP_TYPE_RESET_ACTIVE_LO = 0x00;

        private const byte ISP_TYPE_RESET_ACTIVE_HI = 0x01 << 4;

        // Module specific data members
        private int _ResetPolarity;

        private double _TargetFrequency;

        private UInt32 _TargetClockDivisor;


        /// <summary>
        /// SFR map for this Device.\n
        /// Describes the bit-addressable locations within the SFR page (bits 0..7) of this device.\n
        /// The upper nibble (bits 7..4) is accessed into the byte-wide array.\n
        /// The lower nibble (bits 3..0) indicate which bit is defined for that access point.\n
        /// Reset values.\n
        /// </summary>
        byte[] LP51RC2_SFR_MAP = 
        {
	    // 0    1       2       3       4       5       6       7
	    0xef,   0xff,   0xff,   0xff,   0xff,   0xfb,   0x8f,   0xe3, // 0x80
	    0xf9,   0xff,   0xf7,   0x7f,   0xff,   0xfe,   0xfd,   0x7e, // 0x88
        };


        private readonly byte[] LP51RC2AtmelSignature = { 0x1E, 0x63, 0x72 };

        string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";

        string _DeviceBuild = "LP51RC2. Blue.";

        #endregion

        // *********************************************************************
        #region CONSTRUCTORS AND DESTRUCTORS

        /// <summary>
        /// Constructor
        /// </summary>
        public AT89LP51RC2()
        {
            _ResetPolarity = DEFAULT_RESET_POLARITY;

            // ResetBaud() and CreateBaud() rely on some internal data members that need to be initialized first. 
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            // _BaudValue is set here as well as in ResetBaud. Both must be given the same
            // frequency and divisor, or the baud state before the first ResetBaud will differ from
            // the state after it.
            _BaudValue = (byte)_CalculateBaud(_TargetFrequency, _TargetClockDivisor);
        }

        #endregion

        // *********************************************************************
        #region PUBLIC METHODS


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
            return LP51RC2AtmelSignature;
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

        public UInt32 GetFlashBase()
        {
            return FLASHBASE;
        }
        public UInt32 GetFlashLength()
        {
            return FLASHLEN;
        }
        public UInt32 GetEERomhBase()
        {
            return EEROMBASE;
        }
        public UInt32 GetEERomLength()
        {
            return EEROMLEN;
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

        public UInt32 GetAtmelSignatureBase()
        {
            return ATMEL_SIGNATURE_BASE;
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


        public int GetNumberOfSFRRegisters()
        {
            return _GetNumberOfSFRRegisters();
        }
        public byte[] GetSFRMap()
        {
            return LP51RC2_SFR_MAP;
        }
        public bool SetSFRMap(byte[] SFRMap)
        {
            bool Result = false;

            // The new map is accepted only when its length matches exactly; any other length
            // leaves the current map unchanged and returns false. The values are copied element by
            // element into the existing array, so the reference already handed out by GetSFRMap
            // sees the change.
            if (SFRMap.GetLength(0) == LP51RC2_SFR_MAP.GetLength(0))
            {
                for (int i = 0; i < LP51RC2_SFR_MAP.GetLength(0); i++)
                {
                    LP51RC2_SFR_MAP.SetValue(SFRMap.GetValue(i), i);
                }
                Result = true;
            }

            return Result;
        }
        public bool ImplementsSFRRegister(byte SFRRegister)
        {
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




        /// <summary>
        /// SetResetPolarity
        /// </summary>
        public void SetResetPolarity(int ResetPolarity)
        {
            _ResetPolarity = ResetPolarity;
        }
        /// <summary>
        /// GetResetPolarity
        /// </summary>
        public int GetResetPolarity()
        {
            return _ResetPolarity;
        }


        /// <summary>
        /// GetTargetFrequency
        /// </summary>
        public double GetTargetFrequency()
        {
            return _TargetFrequency;
        }

        /// <summary>
        /// GetTargetMaxDivisor
        /// </summary>
        public UInt32 GetTargetMaxDivisor()
        {
            return _TargetClockDivisor;
        }

        /// <summary>
        /// GetBaud
        /// </summary>
        public byte GetBaud()
        {
            return _BaudValue;
        }


        /// <summary>
        /// ResetBaud
        /// \n
        /// \n Sets the Frequency to the Default value and the Divisor to 1.
        /// </summary>
        public void ResetBaud()
        {
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;

            _BaudValue = (byte)_CalculateBaud(_TargetFrequency, _TargetClockDivisor);
        }
        /// <summary>
        /// CreateBaud
        /// </summary>
        public bool CreateBaud(double Frequency, UInt32 Divisor)
        {
            bool Result = false;

            // Zero is rejected here because a zero frequency divides by zero in _CalculateBaud,
            // and a zero divisor gives 256 - 0, which is no reload value.
            if (Frequency == 0 || Divisor == 0)
            {
                return false;
            }

            int Value = _CalculateBaud(Frequency, Divisor);

            // A count above 256 in _CalculateBaud gives a value below zero, which is refused.
            if (Value >= 0 && Value <= 255)
            {
                _BaudValue = (byte)Value;
                _TargetFrequency = Frequency;
                _TargetClockDivisor = Divisor;
                Result = true;
            }
            else
            {
                Result = false;
            }

            return Result;
        }


        /// <summary>
        /// WriteCodePage
        /// </summary>
        public bool WriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            // For the ISP programmer, called by host program 
            // Writes up to 128 bytes to the user code space to this page

            bool Result = false;

            if (_DebugSessionInitialized)
            {
                // A count above 255 would wrap when cast to byte.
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

                byte AddrHi = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte AddrLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte NumB = (byte)(NumberOfBytes);

                byte[] Opcode =
                {
                    AT89LPLinkOpcodes.WRITE_CODE_PAGE, AddrHi, AddrLo, NumB
                };

                // Wire format: a 4-byte header (opcode, address high, address low, count) followed
                // by NumberOfBytes bytes of the buffer, as the count byte says.
                byte[] Msg = new byte[4 + NumberOfBytes];

                for (int i = 0; i < Opcode.GetLength(0); i++)
                {
                    Msg[i] = Opcode[i];
                }

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    Msg[i + 4] = Buffer[i];
                }

                Result = _WritePortData(Msg, 0, Msg.GetLength(0));
            }

            return Result;
        }

        /// <summary>
        /// EraseAndWriteCodePage
        /// </summary>
        public bool EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            // For the ISP programmer, called by host program 
            // Writes up to 128 bytes to the user code space to this page

            bool Result = false;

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

                byte AddrHi = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte AddrLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte NumB = (byte)(NumberOfBytes);

                byte[] Opcode =
                {
                    AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE, AddrHi, AddrLo, NumB
                };

                byte[] Msg = new byte[4 + NumberOfBytes];

                for (int i = 0; i < Opcode.GetLength(0); i++)
                {
                    Msg[i] = Opcode[i];
                }

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    Msg[i + 4] = Buffer[i];
                }

                Result = _WritePortData(Msg, 0, Msg.GetLength(0));
            }

            return Result;
        }

        /// <summary>
        /// ReadCodePage
        /// </summary>
        public byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
        {
            // For the ISP programmer, called by host program 
            // Reads up to 128 bytes of the user code space from this page

            byte[] InBuffer = null;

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

                byte AddrHi = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte AddrLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte NumB = (byte)(NumberOfBytes);

                byte[] Opcode =
                {
                    AT89LPLinkOpcodes.READ_CODE_PAGE, AddrHi, AddrLo, NumB
                };

                // The write result is ignored. The reply is read into a buffer sized to
                // NumberOfBytes, so the count sent in the header and the read size must match.
                _WritePortData(Opcode, 0, Opcode.GetLength(0));

                InBuffer = new byte[NumberOfBytes];
                _ReadInBuffer(InBuffer);
            }

            return InBuffer;
        }

        /// <summary>
        /// WriteCodeByte
        /// </summary>
        public bool WriteCodeByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            // Target does not support direct byte access to the code (Flash) memory space

            return false;
        }

        /// <summary>
        /// ReadCodeByte
        /// </summary>
        public byte[] ReadCodeByte(int Address, int NumberOfBytes)
        {
            // Target does not support direct byte access to the code (Flash) memory space

            return null;
        }



        /// <summary>
        /// WriteDataPage
        /// </summary>
        public bool WriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            // For the ISP programmer, called by host program 
            bool Result = false;

            if (_DebugSessionInitialized)
            {
                // With NUMBER_OF_DATA_PAGES and PAGE_SIZE_DATA both 0, only page 0, index 0 and a
                // count of 0 pass these checks. With a page size of 0, AddrHi is always 0 and
                // AddrLo is PageIndex.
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

                byte AddrHi = _GetAddressHigh(Page, PAGE_SIZE_DATA);
                byte AddrLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_DATA);
                byte NumB = (byte)NumberOfBytes;

                byte[] Opcode =
                {
                    AT89LPLinkOpcodes.WRITE_DATA_PAGE, AddrHi, AddrLo, NumB
                };

                byte[] Msg = new byte[4 + NumberOfBytes];

                for (int i = 0; i < Opcode.GetLength(0); i++)
                {
                    Msg[i] = Opcode[i];
                }

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    Msg[i + 4] = Buffer[i];
                }

                    Result = _WritePortData(Msg, 0, Msg.GetLength(0));
                }

                return Result;
            }

        /// <summary>
        /// EraseAndWriteDataPage
        /// </summary>
        public bool EraseAndWriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            // For the ISP programmer, called by host program 
            bool Result = false;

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

                byte AddrHi = _GetAddressHigh(Page, PAGE_SIZE_DATA);
                byte AddrLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_DATA);
                byte NumB = (byte)NumberOfBytes;

                byte[] Opcode =
                {
                    AT89LPLinkOpcodes.ERASE_AND_WRITE_DATA_PAGE, AddrHi, AddrLo, NumB
                };

                byte[] Msg = new byte[4 + NumberOfBytes];

                for (int i = 0; i < Opcode.GetLength(0); i++)
                {
                    Msg[i] = Opcode[i];
                }

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    Msg[i + 4] = Buffer[i];
                }

                Result = _WritePortData(Msg, 0, Msg.GetLength(0));
            }

            return Result;
        }

        /// <summary>
        /// ReadDataPage
        /// </summary>
        public byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
        {
            // For the ISP programmer, called by host program 

            byte[] InBuffer = null;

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

                byte AddrHi = _GetAddressHigh(Page, PAGE_SIZE_DATA);
                byte AddrLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_DATA);
                byte NumB = (byte)(NumberOfBytes);

                byte[] Opcode =
                {
                    AT89LPLinkOpcodes.READ_DATA_PAGE, AddrHi, AddrLo, NumB
                };

                _WritePortData(Opcode, 0, Opcode.GetLength(0));

                InBuffer = new byte[NumberOfBytes];
                _ReadInBuffer(InBuffer);
            }

            return InBuffer;
        }

        /// <summary>
        /// WriteDataByte
        /// </summary>
        public bool WriteDataByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            // Target does not support direct byte access to the data memory space

            return false;
        }

        /// <summary>
        /// ReadDataByte
        /// </summary>
        public byte[] ReadDataByte(int Address, int NumberOfBytes)
        {
            // Target does not support direct byte access to the data memory space
            return null;
        }



        /// <summary>
        /// WriteUserFuses
        /// \n
        /// Writes to the User Configuration Fuses, PageIndex 32..63 are valid.\n
        /// \n
        /// These configuration fuses replicate the "Z" locations at AVR.\n
        /// Writing the WDTCR fuse brings the chip out of the Standby state.\n
        /// </summary>
        public bool WriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Result = false;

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

                // The fuse rows have a fixed high address of 0, and page 0 is passed, so AddrLo is
                // just the PageIndex. Index 64 gives 0x40 for the second half.
                byte AddrHi = 0x00;
                byte AddrLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte NumB = (byte)(NumberOfBytes);

                byte[] Msg =
                {
                    AT89LPLinkOpcodes.WRITE_USER_FUSES, AddrHi, AddrLo, NumB
                };

                // The header and the data go out as two writes. Only the result of the second
                // write is returned; a failed header write is not reported.
                _WritePortData(Msg, 0, Msg.GetLength(0));
                Result = _WritePortData(Buffer, 0, NumberOfBytes);
            }

            return Result;
        }

        /// <summary>
        /// EraseAndWriteUserFuses
        /// \n
        /// Writes to the User Configuration Fuses, PageIndex 32..63 are valid.\n
        /// \n
        /// These configuration fuses replicate the "Z" locations at AVR.\n
        /// Writing the WDTCR fuse brings the chip out of the Standby state.\n
        /// </summary>
        public bool EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Result = false;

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

                byte AddrHi = 0x00;
                byte AddrLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte NumB = (byte)(NumberOfBytes);

                byte[] Msg =
               {
                    AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES, AddrHi, AddrLo, NumB
                };

                _WritePortData(Msg, 0, Msg.GetLength(0));
                Result = _WritePortData(Buffer, 0, NumberOfBytes);
            }

            return Result;
        }

        /// <summary>
        /// ReadUserFuses
        /// \n
        /// Reads to the User Configuration Fuses, PageIndex 32..63 are valid.\n
        /// \n
        /// These configuration fuses replicate the "Z" locations  at AVR.\n
        /// Writing the WDTCR fuse brings the chip out of the Standby state.\n
        /// </summary>
        public byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
        {
            byte[] InBuffer = null;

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

                byte AddrHi = 0x00;
                byte AddrLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte NumB = (byte)(NumberOfBytes);

                byte[] Msg =
                {
                    AT89LPLinkOpcodes.READ_USER_FUSES, AddrHi, AddrLo, NumB
                };

                _WritePortData(Msg, 0, Msg.GetLength(0));
                InBuffer = new byte[NumberOfBytes];
                _ReadInBuffer(InBuffer);
            }


            return InBuffer;
        }

        /// <summary>
        /// WriteHiddenFuses
        /// \n
        /// The hidden configuration fuses are not writable at this time.\n
        /// \n
        /// An application that has specific knowledge could write them using the\n
        /// OCD_WRITE_MONITOR_ROW and _ERASE_AND_WRITE_MONITOR_ROW commands.\n
        /// \n
        /// Only chip erase can clear the "hw security" setting.
        /// </summary>
        public bool WriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            // Target does not support direct byte access to the code (Flash) memory space
            return false;
        }

        /// <summary>
        /// EraseAndWriteHiddenFuses
        /// \n
        /// The hidden configuration fuses are not writable at this time.\n
        /// \n
        /// An application that has specific knowledge could write them using the\n
        /// OCD_WRITE_MONITOR_ROW and _ERASE_AND_WRITE_MONITOR_ROW commands.\n
        /// \n
        /// Only chip erase can clear the "hw security" setting.
        /// </summary>
        public bool EraseAndWriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            // Target does not support direct byte access to the code (Flash) memory space
            return false;
        }

        /// <summary>
        /// ReadHiddenFuses
        /// \n
        /// The hidden configuration fuses read as the over-clocking values from Fosc,Fws=[32..35]\n
        /// \n
        /// An application that has specific knowledge could read them using the\n
        /// OCD_READ_MONITOR_ROW command.\n
        /// </summary>
        public byte[] ReadHiddenFuses(int PageIndex, int NumberOfBytes)
        {
            // Target does not support direct byte access to the code (Flash) memory space
            return null;
        }


        /// <summary>
        /// WriteLockBits
        /// \n
        /// Writes the lockbits.
        /// </summary>
        public bool WriteLockBits(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Result = false;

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

                byte AddrHi = 0x00;
                byte AddrLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte NumB = (byte)(NumberOfBytes);

                byte[] Msg =
                {
                    AT89LPLinkOpcodes.WRITE_LOCK_BITS, AddrHi, AddrLo, NumB
                };

                _WritePortData(Msg, 0, Msg.GetLength(0));
                Result = _WritePortData(Buffer, 0, NumberOfBytes);
            }

            return Result;
        }

        /// <summary>
        /// ReadLockBits
        /// \n
        /// The lockbits read a "modified data retention" value.\n
        /// \n
        /// An application that has specific knowledge could read them using the\n
        /// OCD_READ_MONITOR_ROW command.
        /// </summary>
        public byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
        {
            byte[] InBuffer = null;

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

                byte AddrHi = 0x00;
                byte AddrLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte NumB = (byte)(NumberOfBytes);

                byte[] Msg =
                {
                    AT89LPLinkOpcodes.READ_LOCK_BITS, AddrHi, AddrLo, NumB
                };

                _WritePortData(Msg, 0, Msg.GetLength(0));
                InBuffer = new byte[NumberOfBytes];
                _ReadInBuffer(InBuffer);
            }


            return InBuffer;
        }

        /// <summary>
        /// WriteLockBitsByte
        /// \n
        /// The lockbits is not writable at this time.\n
        /// \n
        /// An application that has specific knowledge could write it using the\n
        /// OCD_WRITE_MONITOR_ROW and _ERASE_AND_WRITE_MONITOR_ROW commands.
        /// </summary>
        public bool WriteLockBitsByte(byte Value)
        {
            // Target does not support direct byte access to the code (Flash) memory space
            return false;
        }

        /// <summary>
        /// ReadLockBitsByte
        /// \n
        /// The lockbits read a "modified data retention" value.\n
        /// \n
        /// An application that has specific knowledge could read it using the\n
        /// OCD_READ_MONITOR_ROW command.
        /// </summary>
        public byte ReadLockBitsByte()
        {
            // Target does not support direct byte access to the code (Flash) memory space
            byte Value = 0xcc;
            // A fixed 0xCC is returned without contacting the device, so this value does not
            // reflect the chip's lock bits.
            return Value;
        }

        /// <summary>
        /// WriteUserSignature
        /// \n
        /// Writes the User Configuration rows\n
        /// PageIndex is 0..3
        /// </summary>
        public bool WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Result = false;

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

                // Page numbers here are shifted by 7 like code pages, so user-signature page 1
                // starts at address 0x80.
                byte AddrHi = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte AddrLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte NumB = (byte)(NumberOfBytes);

                byte[] Msg =
                {
                    AT89LPLinkOpcodes.WRITE_USER_SIGNATURE, AddrHi, AddrLo, NumB
                };

                _WritePortData(Msg, 0, Msg.GetLength(0));
                Result = _WritePortData(Buffer, 0, NumberOfBytes);
            }

            return Result;
        }

        /// <summary>
        /// EraseAndWriteUserSignature
        /// \n
        /// Writes the User Configuration rows\n
        /// PageIndex is 0..3
        /// </summary>
        public bool EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Result = false;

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

                byte AddrHi = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte AddrLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte NumB = (byte)(NumberOfBytes);

                byte[] Msg =
                {
                    AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE, AddrHi, AddrLo, NumB
                };

                _WritePortData(Msg, 0, Msg.GetLength(0));
                Result = _WritePortData(Buffer, 0, NumberOfBytes);
            }

            return Result;
        }

        /// <summary>
        /// ReadUserSignature
        /// \n
        /// Reads the User Configuration rows\n
        /// PageIndex is 0..3
        /// </summary>
        public byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] InBuffer = null;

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

                byte AddrHi = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte AddrLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte NumB = (byte)(NumberOfBytes);

                byte[] Msg =
                {
                    AT89LPLinkOpcodes.READ_USER_SIGNATURE, AddrHi, AddrLo, NumB
                };

                _WritePortData(Msg, 0, Msg.GetLength(0));
                InBuffer = new byte[NumberOfBytes];
                _ReadInBuffer(InBuffer);
            }

            return InBuffer;
        }
        /// <summary>
        /// WriteUserSignatureByte
        /// \n
        /// The User Signature Rows are not directly byte-writable.
        /// </summary>
        public bool WriteUserSignatureByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            // Target does not support direct byte access to the code (Flash) memory space
            return false;
        }

        /// <summary>
        /// ReadUserSignatureByte
        /// \n
        /// The User Signature Rows are not directly byte-readable.
        /// </summary>
        public byte[] ReadUserSignatureByte(int Address, int NumberOfBytes)
        {
            // Target does not support direct byte access to the code (Flash) memory space
            return null;
        }

        /// <summary>
        /// WriteAtmelSignature
        /// </summary>
        public bool WriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            // Not implemented.
            return false;
        }

        /// <summary>
        /// EraseAndWriteAtmelSignature
        /// </summary>
        public bool EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            // Not implemented.
            return false;
        }

        /// <summary>
        /// ReadAtmelSignature
        /// \n
        /// Reads the Atmel Signature Row
        /// PageIndex is 0..3
        /// </summary>
        public byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] InBuffer = null;

            if (_DebugSessionInitialized)
            {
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

                // The high byte is always 0 and page 0 is always used, so the Page argument only
                // takes part in the range check and does not change the address.
                byte AddrHi = 0x00;
                byte AddrLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte NumB = (byte)(NumberOfBytes);

                byte[] Msg =
                {
                AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE, AddrHi, AddrLo, NumB
            };

                _WritePortData(Msg, 0, Msg.GetLength(0));
                InBuffer = new byte[NumberOfBytes];
                _ReadInBuffer(InBuffer);
            }

            return InBuffer;
        }

        /// <summary>
        /// ReadAtmelSignatureByte
        /// \n
        /// The Atmel Signature Row is not directly byte-readable.
        /// </summary>
        public byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
        {
            // Target does not support direct byte access to the code (Flash) memory space
            return null;
        }



        /// <summary>
        /// WriteMonitorRow
        /// \n
        /// The Monitor ROM space is writable.\n
        /// \n
        /// An application that has specific knowledge could write it using the\n
        /// OCD_WRITE_MONITOR_ROW and _ERASE_AND_WRITE_MONITOR_ROW commands.
        /// </summary>
        public bool WriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool Result = false;

            if (_DebugSessionInitialized)
            {
                // Monitor-row addresses are sent as given, split into high and low bytes, with no
                // range check. Bits above 15 are dropped, and the count is truncated to a byte.
                byte AddrHi = (byte)(Address >> 8);
                byte AddrLo = (byte)(Address);
                byte NumB = (byte)(NumberOfBytes);

                byte[] Opcode =
                {
                    AT89LPLinkOpcodes.WRITE_MROW, AddrHi, AddrLo, NumB
                };

                byte[] Msg = new byte[Opcode.GetLength(0) + NumberOfBytes];

                // The header and the data are copied into a single message so that they go out in
                // one write.
                for (int i = 0; i < Msg.GetLength(0); i++)
                {
                    if (i < Opcode.GetLength(0))
                    {
                        Msg[i] = Opcode[i];
                    }
                    else
                    {
                        Msg[i] = Buffer[i - Opcode.GetLength(0)];
                    }
                }

                Result = _WritePortData(Msg, 0, Msg.GetLength(0));
            }

            return Result;
        }

        /// <summary>
        /// EraseAndWriteMonitorRow
        /// \n
        /// The Monitor ROM space is writable.\n
        /// \n
        /// An application that has specific knowledge could write it using the\n
        /// OCD_WRITE_MONITOR_ROW and _ERASE_AND_WRITE_MONITOR_ROW commands.
        /// </summary>
        public bool EraseAndWriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool Result = false;

            if (_DebugSessionInitialized)
            {
                byte AddrHi = (byte)(Address >> 8);
                byte AddrLo = (byte)(Address);
                byte NumB = (byte)(NumberOfBytes);

                byte[] Opcode =
                {
                    AT89LPLinkOpcodes.ERASE_AND_WRITE_MROW, AddrHi, AddrLo, NumB
                };

                byte[] Msg = new byte[Opcode.GetLength(0) + NumberOfBytes];

                for (int i = 0; i < Msg.GetLength(0); i++)
                {
                    if (i < Opcode.GetLength(0))
                    {
                        Msg[i] = Opcode[i];
                    }
                    else
                    {
                        Msg[i] = Buffer[i - Opcode.GetLength(0)];
                    }
                }

                Result = _WritePortData(Msg, 0, Msg.GetLength(0));
            }

            return Result;
        }

        /// <summary>
        /// ReadMonitorRow
        /// \n
        /// Reads the Monitor ROM space.
        /// </summary>
        public byte[] ReadMonitorRow(int Address, int NumberOfBytes)
        {
            byte[] InBuffer = null;

            if (_DebugSessionInitialized)
            {
                byte AddrHi = (byte)(Address >> 8);
                byte AddrLo = (byte)(Address);
                byte NumB = (byte)(NumberOfBytes);

                byte[] Msg =
                {
                    AT89LPLinkOpcodes.READ_MROW, AddrHi, AddrLo, NumB
                };

                _WritePortData(Msg, 0, Msg.GetLength(0));
                InBuffer = new byte[NumberOfBytes];
                _ReadInBuffer(InBuffer);
            }

            return InBuffer;
        }


        /// <summary>
        /// WriteSFRMapTable
        /// </summary>
        public bool WriteSFRMapTable()
        {
            if (!_DebugSessionInitialized)
            {
                return false;
            }

            for (int i = 0; i < LP51RC2_SFR_MAP.GetLength(0); i++)
            {
                // Each entry is sent as its own two-byte message, (index, bit mask), after its own
                // link-control opcode. The firmware therefore sees a link-control byte before
                // every entry, and the loop stops at the first failed write.
                byte Map = (byte)LP51RC2_SFR_MAP.GetValue(i);
                byte[] Msg;

                byte[] MsgLnk = { AT89LPLinkOpcodes.WRITE_SFR_MAP_TABLE }; // Write onto the sfr map table


                if (!_WritePortLinkControl(MsgLnk, 0, 1))
                {
                    return false;
                }
                // Contains the set location (the 0x80+ bits) as the upper nibble of the byte, the offset in the map
                // as a bit selector
                Msg = new byte[] { (byte)i, Map };
                if (!_WritePortData(Msg, 0, Msg.GetLength(0)))
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// EnableTargetOCD
        /// </summary>
        public override bool EnableTargetOCD(int ClockSource, int LinkVersion)
        {


            byte InByte;
            byte ISPType;

            // Set the baud rate of the link
            byte[] MsgSetSpeed = { PAGE_SIZE_CODE };
            // The first byte sent on the link is PAGE_SIZE_CODE (128), used as the speed-setting
            // byte. The one-second sleep that follows gives the adapter time to time out and
            // resync before the sync byte is sent.
            if (!_InterfacePortTalk.Write(MsgSetSpeed, 0, 1))
            {
                return false;
            }

            // Give it a moment to time out and resync
            System.Threading.Thread.Sleep(1000);

            // Sync up the link
            IPortTalk _localPortTalk1 = _InterfacePortTalk;
            byte[] tempbuffer1 = { AT89LPLinkOpcodes.LINK_HANDSHAKE };

            if (!_localPortTalk1.Write(tempbuffer1, 0, 1))
            {
                return false;
            }

            // The adapter must echo the sync byte; anything else means the link is not in step and
            // the enable sequence is abandoned.
            InByte = _InterfacePortTalk.Read();
            if (InByte != AT89LPLinkOpcodes.LINK_HANDSHAKE)
            {
                return false;
            }

            if (LinkVersion == AT89LPLinkOpcodes.LINK_VERSION2)
            {
                IPortTalk _localPortTalk2 = _InterfacePortTalk;
                byte[] tempbuffer1b = { AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2 };
                if (!_localPortTalk2.Write(tempbuffer1b, 0, 1))
                {
                    return false;
                }

                // On link version 2 the adapter is expected to answer with SYNC_BYTE. An echo of
                // SYNC_BYTE_VER2 is treated as an adapter without Link2 support, and both that and
                // any other reply fail.
                InByte = _InterfacePortTalk.Read();
                if (InByte == AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2)
                {
                    // the 52rclnk does not implement Link2, it cannot respond back with the 170 byte!
                    return false;
                }
                else if (InByte != AT89LPLinkOpcodes.LINK_HANDSHAKE)
                {
                    // Error!
                    // Buffer should return 170 ("Got it"), then 85 ("Ready")
                    return false;
                }
            }

            // Declare OCD to the programmer hardware
            IPortTalk _localPortTalk3 = _InterfacePortTalk;
            byte[] tempbuffer2 = { AT89LPLinkOpcodes.LINK_HANDSHAKE_ISP };
            if (!_localPortTalk3.Write(tempbuffer2, 0, 1))
            {
                return false;
            }



            // Set Link control to write baud rate
            byte[] MsgSetBaud = { AT89LPLinkOpcodes.SET_BAUD_RATE };
            if (!_WritePortLinkControl(MsgSetBaud, 0, 1))
            {
                return false;
            }

            // Write the baud rate
            ResetBaud();
            byte[] buf = { _BaudValue };
            if (!_WritePortData(buf, 0, 1))
            {
                return false;
            }


            // Set the reset polarity of the target, 
            SetResetPolarity(DEFAULT_RESET_POLARITY);
            ISPType = 0x00;
            if (_ResetPolarity == 0)
            {
                ISPType = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else if (_ResetPolarity == 1)
            {
                ISPType = ISP_TYPE_RESET_ACTIVE_HI;
            }
            else
            {
                return false;
            }

            // Set for hw-define OCD
            byte[] MsgSetType = { AT89LPLinkOpcodes.SET_TARGET_WR_TYPE };
            if (!_WritePortLinkControl(MsgSetType, 0, 1))
            {
                return false;
            }

            byte[] buffer1 = { ISPType };
            if (!_WritePortData(buffer1, 0, 1))
            {
                return false;
            }



            // Run the Enable Protocol to get to TRAPPED. The programmer hw will do the work.
            System.Diagnostics.Trace.WriteLine("About to write AT89LPLinkOpcodes.TEST_BREAK");
            byte[] MsgBreak = { AT89LPLinkOpcodes.TEST_BREAK };
            if (!_WritePortData(MsgBreak, 0, 1))
            {
                return false;
            }

            // The lnk writes back 0xF0 to show it got an OCD _TEST_BREAK
            System.Diagnostics.Trace.WriteLine("About to to read after write AT89LPLinkOpcodes.TEST_BREAK");
            InByte = AT89LPBreakPointSources.GARBAGE_BREAK_VALUE;
            // The preset value is overwritten straight away by the read; the test-break is
            // accepted only when the adapter reports LNK_OCD_PREVIOUS_STATUS.
            InByte = _InterfacePortTalk.Read();
            if (InByte != AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE)
            {
                return false;
            }

            // Better be 4 bytes in the queue - two will be junk from the reset
            _DebugSessionInitialized = true;

            // Reset the target so it stops clocking.
            // And not just in the lnk_firmware, the _TEST_BREAK didn't stop the target
            System.Diagnostics.Trace.WriteLine("About to call ResetTargetAndResume()");
            if (!ResetTargetAndResume())
            {
                return false;
            }

            // Purge by reading the status from the lnk firmware
            System.Diagnostics.Trace.WriteLine("About to read after ResetTargetAndResume()");
            InByte = AT89LPBreakPointSources.GARBAGE_BREAK_VALUE;
            InByte = _InterfacePortTalk.Read();
            if (InByte != AT89LPBreakPointSources.RESET_OR_FORCE_BREAK)
            {
                return false;
            }

            System.Diagnostics.Trace.WriteLine("About to check _GetBytesInBuffer() after ResetTargetAndResume()");
            // Any byte still waiting at this point means the link is out of step, so enabling
            // fails rather than let later replies be misread.
            if (_GetBytesInBuffer() != 0)
            {
                return false;
            }

            // Enter hw-programming before trying to change over the fuses
            System.Diagnostics.Trace.WriteLine("Calling EnterProgramming");
            if (!EnterProgramming())
            {
                return false;
            }

            System.Diagnostics.Trace.WriteLine("Calling read ProgrammingEnable()");
            if (!ProgrammingEnable())
            {
                return false;
            }

            // The chip is fully erased before the fuses are rewritten, so enabling OCD wipes the
            // target's flash contents.
            if (!ChipErase())
            {
                return false;
            }

            // Both reads return null if the session flag is clear. The code then indexes LastFuses
            // without a null check.
            byte[] LastFuses = ReadUserFuses(0, 64); // returns only 63 on a bad day!

            byte[] LastAUXFuses = ReadUserFuses(64, 64);


            // Configure the chip to exit into STANDBY. Part is blank.
            // Initialize the fuses as an array of 64 values, fill it with
            // the information that we know about the part, and call EraseAndWriteUserFuses
            LastFuses[4] = 0xff; // Unknown values: might be able to read them, but we ignore.
            LastFuses[9] = 0x00; // Reset value is 0x00 when blank, is what we need to write back in at ChipErase
            if (ClockSource == 0)
            {
                // Externally created clock source 0.454 to 8 MHz
                LastFuses[0] = 0x00;
                LastFuses[1] = 0x00;

            }
            else if (ClockSource == 1)
            {
                // Internal 
                LastFuses[0] = 0xff;
                LastFuses[1] = 0x00;
            }
            else if (ClockSource == 2)
            {
                // Crystal
                LastFuses[0] = 0x00;
                LastFuses[1] = 0xff;
            }
            else if (ClockSource == 3)
            {
                // Internal, 6x divider, no cpu clock
                LastFuses[0] = 0xff;
                LastFuses[1] = 0xff;
            }


            // This is what the standby mode fuses look like, making the point that we didn't really mess around with the hidden fuses per se
            // 20 FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
            // 00 FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
            // 00 FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
            // 00 FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
            // 00 FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
            // FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
            // FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
            // FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF





            // And write them back out to the chip.
            System.Diagnostics.Trace.WriteLine("---> Printing first half page of fuse buffer");
            for (int i = 0; i < 64; i++)
            {
                System.Diagnostics.Trace.WriteLine("Writing back at: 0x" + LastFuses[i].ToString("X2"));

            }
            System.Diagnostics.Trace.WriteLine("---> Done printing first half page of fuse buffer");

            System.Diagnostics.Trace.WriteLine("Calling EraseAndWriteUserFuses");
            // The first 64 fuse bytes are erased and rewritten; the second 64 are written back
            // without an erase. The firmware status is read after each write to consume the reply.
            if (!EraseAndWriteUserFuses(0, 64, LastFuses))
            {
                return false;
            }

            System.Diagnostics.Trace.WriteLine("Calling ReadFirmwareStatus");
            ReadFirmwareStatus();
            System.Diagnostics.Trace.WriteLine("Calling WriteUserFuses");
            if (!WriteUserFuses(64, 64, LastAUXFuses))
            {
                return false;
            }
            System.Diagnostics.Trace.WriteLine("Calling ReadFirmwareStatus");
            ReadFirmwareStatus();


            System.Diagnostics.Trace.WriteLine("Calling ReadUserFuses so that I can verify what I just wrote");
            byte[] VerifyFuses = ReadUserFuses(0, 64);
            byte[] VerifyAUXFuses = ReadUserFuses(64, 64);

            // A verify mismatch is only traced here and does not fail the enable. Only byte 9 and
            // the clock-source bytes are checked later.
            for (int i = 0; i < 64; i++)
            {
                if (LastFuses[i] != VerifyFuses[i])
                {
                    System.Diagnostics.Trace.WriteLine("Error in verify fuse write @ index: " + i + " . I wrote: 0x" + LastFuses[i].ToString("X2") + " I read: 0x" + VerifyFuses[i].ToString("X2") + ".");
                }

            }

            for (int i = 0; i < 64; i++)
            {
                if (LastAUXFuses[i] != VerifyAUXFuses[i])
                {
                    System.Diagnostics.Trace.WriteLine("Error in verify fuse write @ index: " + (i + 64) + " . I wrote: 0x" + LastAUXFuses[i].ToString("X2") + " I read: 0x" + VerifyAUXFuses[i].ToString("X2") + ".");

                }
            }

            System.Diagnostics.Trace.WriteLine("Done testing the fuses that I wrote");


            System.Diagnostics.Trace.WriteLine("Calling ExitProgrammingAndResume");
            ExitProgrammingAndResume();


            // A value of 1 from the wait means a status byte arrived after leaving programming
            // mode, which indicates that the target reached standby.
            int iWaitTimeout = _WaitOnByteInBuffer();
            if (iWaitTimeout != 1) // 1 is returned into data area when we have the break status
            {
                // The chip should be in standby mode - we should read a status byte of 1, as set by the fw
                return false;
            }

            // Check to make sure the target is in standby (- verify the link status)
            InByte = _GetStatusByteInBuffer();

            if (InByte != AT89LPBreakPointSources.RESET_OR_FORCE_BREAK)
            {
                return false;
            }

            uint BytesInBuffer = 0; // Check that there's no junk in the buffer.
            BytesInBuffer = _InterfacePortTalk.GetBytesInBuffer();
            // The serial buffer must be empty at the end. Leftover bytes would be misread as
            // replies to the next command.
            if (BytesInBuffer != 0)
            {
                return false;
            }


            // The check uses the value read back from the chip, not the buffer that was written,
            // so the chip's actual state decides success.
            if (VerifyFuses[9] != 0x00)
            {
                return false; // should return 0x02 in auto clock configurations
            }

            // Verify the oscillator settings
            if (ClockSource == 0)
            {
                // Externally created clock source 0.454 to 8 MHz
                if ((VerifyFuses[0] != 0x00) || (VerifyFuses[1] != 0x00))
                {
                    return false;
                }
            }
            else if (ClockSource == 1)
            {
                // Internal 
                if ((VerifyFuses[0] != 0xff) || (VerifyFuses[1] != 0x00))
                {
                    return false;
                }

            }
            else if (ClockSource == 2)
            {
                // Crystal
                if ((VerifyFuses[0] != 0x00) || (VerifyFuses[1] != 0xff))
                {
                    return false;
                }

            }
            else if (ClockSource == 3)
            {
                // Internal, 6x divider, no cpu clock
                if ((VerifyFuses[0] != 0xff) || (VerifyFuses[1] != 0xff))
                {
                    return false;
                }
            }

            System.Diagnostics.Trace.WriteLine("Successfully returning from EnableTargetOcd(). There are: " + BytesInBuffer + " on the serial port.");
            return true;
        }

        /// <summary>
        /// ResetLink
        /// \n
        /// Called  by the ISP Programmer DLL, this method selects protocol based on the 
        /// device resettime and the target clock setting (Fosc).
        /// </summary>
        public byte ResetLink(byte ClientType, int LinkVersion)
        {
            byte ISPType = 0;

            // OCD clients always use OCD_WR_TYPE. For other clients only a polarity of exactly 0
            // selects active-low reset; every other value selects active-high.
            if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
            {
                ISPType = OCD_WR_TYPE;
            }
            else
            {
                if (_ResetPolarity == 0)
                {
                    ISPType = ISP_TYPE_RESET_ACTIVE_LO;
                }
                else
                {
                    ISPType = ISP_TYPE_RESET_ACTIVE_HI;
                }
            }


            return ResetLinkCore(ClientType, LinkVersion, ISPType);
        }

        private static byte _GetAddressHigh(int Page, int PageSize)
        {
            byte Address = 0x00;
            UInt32 Addr = 0;

            if (PageSize == PAGE_SIZE_CODE)
            {
                // User Code Space
                Addr = (UInt32)(Page << 7);
            }
            else if (PageSize == PAGE_SIZE_DATA)
            {
                // EEPROM or Atmel or User Signature Row
                Addr = (UInt32)(Page << 5);
            }

            UInt32 Temp = Addr & 0xff00;

            // Bits above 15 are dropped. Page 256 (0x8000) still gives 0x80, but any page of 512
            // or more wraps around.
            Address = (byte)(Temp >> 8);

            return Address;
        }

        private static byte _GetAddressLo(int Page, int PageIndex, int PageSize)
        {
            byte Address = 0x00;
            UInt32 Addr = 0;

            if (PageSize == PAGE_SIZE_CODE)
            {
                // User Code Space
                Addr = (UInt32)(Page << 7);
            }
            else if (PageSize == PAGE_SIZE_DATA)
            {
                // EEPROM or Atmel or User Signature Row
                Addr = (UInt32)(Page << 5);
            }

            UInt32 Temp = Addr & 0xff;
            // PageIndex is ORed, not added, into the low byte. For code pages the page contributes
            // only bit 7, so an index of 0..127 lands on free bits. Example: page 3, index 5 gives
            // 0x85. An index of 128, which the callers' range checks still allow, collides with
            // bit 7.
            Temp |= (byte)(PageIndex);

            Address = (byte)(Temp);

            return Address;
        }

        /// <summary>
        /// Function to determine how may of the 128 locations are bit addressable
        /// as SFRs
        /// </summary>
        /// <returns>int</returns>
        private int _GetNumberOfSFRRegisters()
        {
            // Returns how many of the 128 locations are bit addressable
            // as SFRs
            int NumberOfRegisters = 0;

            // Walks all 16 map bytes, 0x80 to 0xF8 in steps of 8, and counts the set bits. Each
            // set bit marks one bit-addressable SFR, so the result is at most 128.
            for (int i = 0; i < 0x10; i++)
            {
                UInt32 SFRByte = LP51RC2_SFR_MAP[i];
                for (int j = 0; j < 8; j++)
                {
                    UInt32 Temp = 0;

                    Temp = SFRByte >> j;
                    if ((Temp & 0x01) == 0x01)
                    {
                        NumberOfRegisters++;
                    }
                }
            }

            return NumberOfRegisters;
        }

        /// <summary>
        /// _GetTargetISPType
        /// </summary>
        private byte _GetTargetISPType()
        {
            byte ISPType = 0x00;

            if (_ResetPolarity == 0x00)
            {
                ISPType = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else
            {
                ISPType = ISP_TYPE_RESET_ACTIVE_HI;
            }

            return ISPType;
        }

        private int _CalculateBaud(double TargetFrequency, UInt32 TargetDivisor)
        {
            int Value = 0;

            // Reload value for an 8-bit up-counter: 256 minus the counts per bit. Example: 8.0
            // MHz, divisor 1 gives ceil(44.236 / 8.0) = 6, so the value is 250. Counts above 256,
            // from a very low frequency or a large divisor, give a negative value, which
            // CreateBaud refuses.
            Value = 256 - (Int32)Math.Ceiling(44.236 * TargetDivisor / (double)TargetFrequency);

            return Value;
        }


        // ********************************************************
        #region ATMEL TRACE

        [ComRegisterFunction]
        [ComVisible(true)]
        public static void RegisterFunction(Type t)
        {
            Console.WriteLine("Invoked by the system since Registration is occuring ...");
            string strKeyName;
            Microsoft.Win32.RegistryKey regKey;
            Guid guid = t.GUID;

            Console.WriteLine(guid.ToString());
            // The registry path is built from the type's GUID. If the Implemented Categories key
            // does not exist, registration adds nothing, because OpenSubKey returns null.
            strKeyName = "\\CLSID\\{" + t.GUID + "}\\Implemented Categories";

            regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(strKeyName, true);

            if (regKey != null)
            {
                regKey.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }
        }

        [ComUnregisterFunction]
        [ComVisible(true)]
        public static void UnRegisterFunction(Type t)
        {
            Console.WriteLine("Invoked by the system since Unregistration is occuring ...");
            string strKeyName = "\\CLSID\\{" + t.GUID + "}\\Implemented Categories";
            Microsoft.Win32.RegistryKey regKey;


            regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(strKeyName, true);

            if (regKey != null)
            {
                // DeleteSubKey throws if the category subkey is missing while its parent key
                // exists.
                regKey.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }
        }
        #endregion
        #endregion
    }
}
