/*
 * Describes one target device for a serial debug and programming link. Constants give its memory
 * geometry and capabilities, getters return them, and the other methods build byte frames sent
 * through helpers inherited from AT89LPCoreOcd. EnableTargetOCD must run first: it does the reset,
 * handshake, baud and polarity setup, sets _DebugSessionInitialized and rewrites the user fuses.
 * Every memory transfer method that uses the port returns false or null until that flag is set.
 * The constructor, ResetBaud and CreateBaud share _CalculateBaud so that _BaudValue,
 * _TargetFrequency and _TargetClockDivisor change together.
 */
#region NAMESPACES
using System;
using System.Threading;
using IxbeTo;
using System.Diagnostics;
using Microsoft.Win32;
#endregion

namespace AT89Devices
{
    /// <summary>
    /// Device class built on AT89LPCoreOcd. The port helpers (_WritePortData,
    /// _WritePortLinkControl, _ReadInBuffer, _InterfacePortTalk), _BaudValue and
    /// _DebugSessionInitialized all come from that base.
    /// </summary>
    public class AT89LP3240 : AT89LPCoreOcd , ILPStatus, ILPCommon , IOCDAT89LP
    {
        #region CONSTANTS
        //Public Constants. 
        public const String Vendor = "Atmel";
        public const String DeviceType = "AT89LP";
        public const String DeviceName = "AT89LP3240";
        public const String DeviceDescription = "This is a short description of AT89LP3240";

        /// <summary>
        /// Returned unchanged by GetDeviceFlashLabel and GetDeviceEERomLabel. They are display text
        /// only and are not used in any address calculation.
        /// </summary>
        public const String FlashLabel = "(32k x 8 FLASH/Code)";
        public const String EERomLabel = "(8k x 8 FLASH/Data)";

        public const uint FLASHBASE = 0x0000;
        /// <summary>
        /// 0x8000 is 32768 bytes, which equals NUMBER_OF_CODE_PAGES times PAGE_SIZE_CODE (256 ×
        /// 128). The last code page, 255, therefore addresses up to 0x7FFF.
        /// </summary>
        public const uint FLASHLEN = 0x8000;
        public const uint EEROMBASE = 0x1000;
        /// <summary>
        /// 0x2000 is 8192 bytes, which equals NUMBER_OF_DATA_PAGES times PAGE_SIZE_DATA (64 × 128).
        /// The data page methods address from zero, so they reach 0x0000–0x1FFF rather than
        /// starting at EEROMBASE.
        /// </summary>
        public const uint EEROMLEN = 0x2000;
        public const uint EDATABASE = 0x0000;
        public const uint EDATALEN = 0x1000;
        public const uint XDATABASE = 0x0000;
        /// <summary>
        /// 0x10000 is 65536 bytes, the whole 16-bit address range.
        /// </summary>
        public const uint XDATALEN = 0x10000;

        public const uint ATMEL_SIGNATURE_BASE = 0x0000;
        /// <summary>
        /// Both signature bases are only reported to callers. ReadUserSignature and
        /// ReadAtmelSignature send an address high byte of 0x00 and build the low byte from the
        /// page and index alone.
        /// </summary>
        public const uint USER_SIGNATURE_BASE = 0x0100;

        /// <summary>
        /// Every range check in the page, fuse, lock-bit and signature methods compares PageIndex
        /// and NumberOfBytes with PAGE_SIZE_CODE. This includes the data methods, where that gives
        /// the same limit because both page sizes are 128.
        /// </summary>
        public const int PAGE_SIZE_CODE = 128;
        public const int NUMBER_OF_CODE_PAGES = 256;
        public const int PAGE_SIZE_DATA = 128;
        public const int NUMBER_OF_DATA_PAGES = 64;
        public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 1;
        /// <summary>
        /// ReadUserSignature and the signature writes accept Page 0 or 1. Page 1 sets bit 7 of the
        /// address low byte.
        /// </summary>
        public const int NUMBER_OF_USER_SIGNATURE_PAGES = 2;

        /// <summary>
        /// Used by the constructor and ResetBaud with divisor 1. _CalculateBaud then gives 256 −
        /// ceil(44.236 / 8.0) = 256 − 6 = 250.
        /// </summary>
        public const double DEFAULT_TARGET_FREQUENCY = 8.0;

        /// <summary>
        /// Reported by GetBlankValue as the value of an erased byte.
        /// </summary>
        public const byte BLANKVAL = (byte)0xFF;

        /// <summary>
        /// These capability flags are all true and are returned unchanged by the GetHas… methods.
        /// </summary>
        public const bool CODE = true;
        public const bool DATA = true;
        public const bool EDATA = true;
        public const bool IMPLEMENTS_OCD = true;
        private const byte OCD_WR_TYPE = 0x00;

        //Device specific constants.
        private const int DEFAULT_RESET_POLARITY = 0;
        /// <summary>
        /// Only the low polarity is supported. EnableTargetOCD returns false if _ResetPolarity is
        /// anything other than LO_RESET_POLARITY, so HI_RESET_POLARITY is never accepted there.
        /// </summary>
        private const int LO_RESET_POLARITY = 0;
        private const int HI_RESET_POLARITY = 1;
        private const bool IMPLEMENTS_LO_RESET_POLARITY = true;
        private const bool IMPLEMENTS_HI_RESET_POLARITY = false;
        private const byte ISP_TYPE_RESET_ACTIVE_LO = (byte)0x00;
        private const byte ISP_TYPE_RESET_ACTIVE_HI = (byte)0x00;
        #endregion
        #region FIELDS
        //Private Variables.
        private int _ResetPolarity;
        /// <summary>
        /// This and the divisor below are changed only together with _BaudValue, by the
        /// constructor, ResetBaud and a successful CreateBaud.
        /// </summary>
        private double _TargetFrequency;	//Default to 8 Mhz
        private uint _TargetClockDivisor;   //Default to 1

        /// <summary>
        /// Returned unchanged by GetDeviceClientBuild and GetDeviceBuild respectively.
        /// </summary>
        private String _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";
        private String _DeviceBuild = "LP3240. Blue.";

        /// <summary>
        /// A 16-byte table. _GetNumberOfSFRRegisters counts each set bit as one register, SetSFRMap
        /// overwrites the table in place, and WriteSFRMapTable sends it entry by entry. Changes
        /// made through SetSFRMap are therefore what the device receives.
        /// </summary>
        private byte[] LP3240_SFR_MAP =
                  { (byte)0xFF, (byte)0xFF, (byte)0xFF, (byte)0xFF,
                    (byte)0xC5, (byte)0xFF, (byte)0xF1, (byte)0xCF,
                    (byte)0xFD, (byte)0x3F, (byte)0x3F, (byte)0x36,
                    (byte)0x3F, (byte)0x07, (byte)0x81, (byte)0x00 };

        /// <summary>
        /// Returned by GetDeviceSignature. Readonly fixes only the array reference, so a caller can
        /// still change the bytes.
        /// </summary>
        private readonly byte[] LP3240AtmelSignature = { (byte)0x1E, (byte)0x32, (byte)0xFC };

        #endregion
        #region CONSTRUCTORS
        /// <summary>
        /// Leaves _DebugSessionInitialized untouched. The object can describe the device, but it
        /// cannot transfer memory until EnableTargetOCD succeeds.
        /// </summary>
        public AT89LP3240() : base()
        {
            _ResetPolarity = DEFAULT_RESET_POLARITY;
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            // The cast is unchecked here. With the default 8.0 and divisor 1 the value is 250,
            // which fits in a byte.
            _BaudValue = (byte)_CalculateBaud(_TargetFrequency, _TargetClockDivisor);
        }

        #endregion
        #region ICOMMON CONFIRMED METHODS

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
        /// Returns the field array itself, not a copy, so edits by a caller show up in later calls.
        /// </summary>
        public byte[] GetDeviceSignature()
        {
            return LP3240AtmelSignature;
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
            // The count comes from the set bits of LP3240_SFR_MAP, so it follows any change made
            // by SetSFRMap.
            return _GetNumberOfSFRRegisters();
        }

        public byte[] GetSFRMap()
        {
            // Returns the live table; writing into it has the same effect as SetSFRMap.
            return LP3240_SFR_MAP;
        }

        /// <summary>
        /// Copies element by element into the existing table only when the lengths match, which is
        /// 16. Otherwise the table is left unchanged and the method returns false. The caller's
        /// array is not kept, so changing it afterwards has no effect.
        /// </summary>
        public bool SetSFRMap(byte[] SFRMap)
        {
            Boolean isSet = false;
            if (SFRMap.GetLength(0) == LP3240_SFR_MAP.GetLength(0))
            {
                for (int i = 0; i < LP3240_SFR_MAP.GetLength(0); i++)
                {
                    LP3240_SFR_MAP.SetValue(SFRMap.GetValue(i), i);
                }
                isSet = true;
            }
            return isSet;
        }

        public bool ImplementsSFRRegister(byte SFRRegister)
        {
            // Returns true for every register value without consulting LP3240_SFR_MAP.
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
            // Accepts any integer. The value is not checked until EnableTargetOCD, which resets it
            // to the default anyway.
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
            // Returns the divisor currently stored by the constructor, ResetBaud or the last
            // successful CreateBaud.
            return _TargetClockDivisor;
        }

        public byte GetBaud()
        {
            return _BaudValue;
        }

        public void ResetBaud()
        {
            // Restores 8.0 and divisor 1, giving _BaudValue 250. EnableTargetOCD calls this, so a
            // rate set earlier with CreateBaud is replaced at link setup.
            _TargetFrequency = AT89LP3240.DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            _BaudValue = (byte)_CalculateBaud(_TargetFrequency, _TargetClockDivisor);
        }

        /// <summary>
        /// Creates a baudrate for the programming algorithm based on the variables of frequency and divisor.
        /// </summary>
        /// <param name="Frequency">target frequency</param>
        /// <param name="Divisor">target clock divisor</param>
        /// <returns>True or false</returns>
        public bool CreateBaud(double Frequency, uint Divisor)
        {
            Boolean isBaudSet = false;

            // Zero frequency would divide by zero, and zero divisor would give a reload of 256,
            // so both are rejected before anything is stored.
            if (Frequency == 0 || Divisor == 0)
            {
                return false;
            }

            // Example: Frequency 8.0 with Divisor 2 gives 256 − ceil(11.059) = 244 and is
            // accepted. Frequency 0.1 with Divisor 1 gives 256 − 443 = −187 and is rejected.
            int tempBaudValue = _CalculateBaud(Frequency, Divisor);

            // A reload value outside 0..0xFF comes from a too low frequency or too large divisor.
            if (tempBaudValue >= 0 && tempBaudValue <= 0xFF)
            {
                // All three fields are stored only on success, so a rejected call leaves the
                // previous rate, frequency and divisor in place.
                _BaudValue = (byte)tempBaudValue;
                _TargetFrequency = Frequency;
                _TargetClockDivisor = Divisor;
                isBaudSet = true;
            }
            else
            {
                isBaudSet = false;
            }

            return isBaudSet;
        }
        #endregion
        #region POR QUE MEM ARCH CONFIRMED METHODS

        /// <summary>
        /// Sends one frame: WRITE_CODE_PAGE, the address high and low bytes, the count, then
        /// NumberOfBytes bytes of Buffer. Buffer must hold at least NumberOfBytes elements or the
        /// copy loop throws IndexOutOfRangeException.
        /// </summary>
        public Boolean WriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            Boolean isCommandWritten = false;
            // Without an initialized session the method returns false and the range checks are
            // never reached.
            if (_DebugSessionInitialized == true)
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

                // The address is Page × 128 + PageIndex split into two bytes. Page 3 with
                // PageIndex 5 gives 0x0180 | 5 = 0x0185, sent as 0x01 and 0x85.
                byte AddressHi = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page,PageIndex);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                // The frame is the opcode, two address bytes, the count byte, and then the
                // payload. NumberOfBytes bytes of Buffer are copied, so the count byte and the
                // payload length agree.
                byte[] IppBuffer = new byte[4 + NumberOfBytes];

                IppBuffer[0] = AT89LPLinkOpcodes.WRITE_CODE_PAGE;
                IppBuffer[1] = AddressHi;
                IppBuffer[2] = AddressLo;
                IppBuffer[3] = NumberOfBytesByte;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    IppBuffer[i + 4] = Buffer[i];
                }
                // The result is whatever _WritePortData reports for the whole frame.
                isCommandWritten = _WritePortData(IppBuffer, 0, IppBuffer.GetLength(0));
            }
            return isCommandWritten;
        }

        /// <summary>
        /// Same checks, addressing and frame layout as WriteCodePage. Only the opcode differs:
        /// ERASE_AND_WRITE_CODE_PAGE.
        /// </summary>
        public Boolean EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            Boolean isCommandWritten = false;
            if (_DebugSessionInitialized == true)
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

                byte AddressHi = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[4 + NumberOfBytes];

                IppBuffer[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE;
                IppBuffer[1] = AddressHi;
                IppBuffer[2] = AddressLo;
                IppBuffer[3] = NumberOfBytesByte;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    IppBuffer[i + 4] = Buffer[i];
                }
                isCommandWritten = _WritePortData(IppBuffer, 0, IppBuffer.GetLength(0));
            }
            return isCommandWritten;
        }

        /// <summary>
        /// Sends a four-byte request with READ_CODE_PAGE, then has _ReadInBuffer fill a new array
        /// of NumberOfBytes. That array is the return value.
        /// </summary>
        public byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] ReadResult = null;
            if (_DebugSessionInitialized == true)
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

                byte AddressHi = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[] { AT89LPLinkOpcodes.READ_CODE_PAGE, AddressHi, AddressLo, NumberOfBytesByte };

                // The result of this request write is not checked. The read below runs even if
                // sending failed.
                _WritePortData(IppBuffer, 0, IppBuffer.GetLength(0));

                // The array length sets how many bytes are requested from _ReadInBuffer. A count
                // of 0 yields an empty array, not null.
                ReadResult = new byte[NumberOfBytes];

                _ReadInBuffer(ReadResult);
            }
            return ReadResult;
        }

        /// <summary>
        /// Always returns false and sends nothing.
        /// </summary>
        public Boolean WriteCodeByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }

        public byte[] ReadCodeByte(int Address, int NumberOfBytes)
        {
            return null; //ENTIRELY UNSUPPORTED
        }

        /// <summary>
        /// Uses the same address formula as the code pages, limited to 64 pages. Page 63 with
        /// PageIndex 127 gives 0x1F80 | 0x7F = 0x1FFF, the last byte of EEROMLEN.
        /// </summary>
        public Boolean WriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            Boolean isCommandWritten = false;
            if (_DebugSessionInitialized == true)
            {
                if (Page >= NUMBER_OF_DATA_PAGES)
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

                byte AddressHi = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[4 + NumberOfBytes];

                IppBuffer[0] = AT89LPLinkOpcodes.WRITE_DATA_PAGE;
                IppBuffer[1] = AddressHi;
                IppBuffer[2] = AddressLo;
                IppBuffer[3] = NumberOfBytesByte;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    IppBuffer[i + 4] = Buffer[i];
                }
                isCommandWritten = _WritePortData(IppBuffer, 0, IppBuffer.GetLength(0));
            }
            return isCommandWritten;
        }

        /// <summary>
        /// Same frame as WriteDataPage with ERASE_AND_WRITE_DATA_PAGE as the opcode.
        /// </summary>
        public Boolean EraseAndWriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            Boolean isCommandWritten = false;
            if (_DebugSessionInitialized == true)
            {
                if (Page >= NUMBER_OF_DATA_PAGES)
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

                byte AddressHi = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[4 + NumberOfBytes];

                IppBuffer[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_DATA_PAGE;
                IppBuffer[1] = AddressHi;
                IppBuffer[2] = AddressLo;
                IppBuffer[3] = NumberOfBytesByte;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    IppBuffer[i + 4] = Buffer[i];
                }
                isCommandWritten = _WritePortData(IppBuffer, 0, IppBuffer.GetLength(0));
            }
            return isCommandWritten;
        }

        /// <summary>
        /// Same request-then-read pattern as ReadCodePage, using READ_DATA_PAGE and the data page
        /// limit.
        /// </summary>
        public byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] ReadResult = null;

            if (_DebugSessionInitialized == true)
            {
                if (Page >= NUMBER_OF_DATA_PAGES)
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

                byte AddressHi = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[] { AT89LPLinkOpcodes.READ_DATA_PAGE, AddressHi, AddressLo, NumberOfBytesByte };

                _WritePortData(IppBuffer, 0, IppBuffer.GetLength(0));

                ReadResult = new byte[NumberOfBytes];

                _ReadInBuffer(ReadResult);
            }
            return ReadResult;
        }

        public Boolean WriteDataByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return false; //ENTIRELY UNSUPPORTED

        }

        public byte[] ReadDataByte(int Address, int NumberOfBytes)
        {
            return null; //ENTIRELY UNSUPPORTED
        }

        /// <summary>
        /// Unlike the page writes, sends the four-byte header and the payload as two separate port
        /// writes.
        /// </summary>
        public Boolean WriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            Boolean isCommandWritten = false;
            if (_DebugSessionInitialized == true)
            {
                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return false;
                }
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return false;
                }

                byte AddressHi = 0x00;
                // With page 0 the low byte is PageIndex itself. PageIndex 64 gives 0x40.
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[] { AT89LPLinkOpcodes.WRITE_USER_FUSES, AddressHi, AddressLo, NumberOfBytesByte };

                // This header write's result is ignored. The return value reflects only the
                // payload write below.
                _WritePortData(IppBuffer, 0, IppBuffer.GetLength(0));

                isCommandWritten = _WritePortData(Buffer, 0, NumberOfBytes);

            }
            return isCommandWritten;
        }

        /// <summary>
        /// Same two-write sequence as WriteUserFuses with ERASE_AND_WRITE_USER_FUSES.
        /// EnableTargetOCD uses it for the first half of the fuses.
        /// </summary>
        public Boolean EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            Boolean isCommandWritten = false;
            if (_DebugSessionInitialized == true)
            {
                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return false;
                }
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return false;
                }

                byte AddressHi = 0x00;
                byte AddressLo = _GetAddressLo(0,PageIndex);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[] { AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES, AddressHi, AddressLo, NumberOfBytesByte };

                _WritePortData(IppBuffer, 0, IppBuffer.GetLength(0));

                isCommandWritten = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return isCommandWritten;
        }

        /// <summary>
        /// EnableTargetOCD calls this with PageIndex 0 and 64 and a count of 64, reading fuse
        /// addresses 0x00–0x3F and 0x40–0x7F.
        /// </summary>
        public byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
        {
            byte[] ReadResult = null;
            if (_DebugSessionInitialized == true)
            {
                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return null;
                }
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return null;
                }

                byte AddressHi = 0x00;
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[] { AT89LPLinkOpcodes.READ_USER_FUSES, AddressHi, AddressLo, NumberOfBytesByte };

                _WritePortData(IppBuffer, 0, IppBuffer.GetLength(0));
                
                ReadResult = new byte[NumberOfBytes];

                _ReadInBuffer(ReadResult);
            }
            return ReadResult;
        }

        public Boolean WriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return false; //ENTIRELY UNSUPPORTED
        }

        public Boolean EraseAndWriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return false; //ENTIRELY UNSUPPORTED
        }

        public byte[] ReadHiddenFuses(int PageIndex, int NumberOfBytes)
        {
            return null; //ENTIRELY UNSUPPORTED
        }

        /// <summary>
        /// Same header-then-payload pair of writes as WriteUserFuses, with WRITE_LOCK_BITS. Only
        /// the payload write's result is returned.
        /// </summary>
        public Boolean WriteLockBits(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            Boolean isCommandWritten = false;
            if (_DebugSessionInitialized == true)
            {
                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return false;
                }
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return false;
                }

                byte AddressHi = 0x00;
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[] { AT89LPLinkOpcodes.WRITE_LOCK_BITS, AddressHi, AddressLo, NumberOfBytesByte };

                _WritePortData(IppBuffer, 0, IppBuffer.GetLength(0));

                isCommandWritten = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return isCommandWritten;
        }

        /// <summary>
        /// Same request-then-read pattern as ReadUserFuses, with READ_LOCK_BITS.
        /// </summary>
        public byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
        {
            byte[] ReadResult = null;
            if (_DebugSessionInitialized == true)
            {
                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return null;
                }
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return null;
                }

                byte AddressHi = 0x00;
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[] { AT89LPLinkOpcodes.READ_LOCK_BITS, AddressHi, AddressLo, NumberOfBytesByte };

                _WritePortData(IppBuffer, 0, IppBuffer.GetLength(0));

                ReadResult = new byte[NumberOfBytes];

                _ReadInBuffer(ReadResult);
            }
            return ReadResult;
        }

        /// <summary>
        /// Always returns false and sends nothing.
        /// </summary>
        public Boolean WriteLockBitsByte(byte Value)
        {
            return false; //ENTIRELY UNSUPPORTED
        }

        public byte ReadLockBitsByte()
        {
            // Returns the fixed value 0xCC with no port traffic and no session check.
            byte retval = (byte)0xCC;
            return retval;
        }

        /// <summary>
        /// The address high byte is fixed at 0x00. Page 1 with PageIndex 4 gives low byte 0x80 | 4
        /// = 0x84.
        /// </summary>
        public Boolean WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            Boolean isCommandWritten = false;
            if (_DebugSessionInitialized == true)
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

                byte AddressHi = 0x00;
                byte AddressLo = _GetAddressLo(Page,PageIndex);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[] { AT89LPLinkOpcodes.WRITE_USER_SIGNATURE, AddressHi, AddressLo, NumberOfBytesByte };

                _WritePortData(IppBuffer, 0, IppBuffer.GetLength(0));
                
                // Only this payload write's result decides the return value. The header write
                // above is not checked.
                isCommandWritten = _WritePortData(Buffer, 0, NumberOfBytes);

            }
            return isCommandWritten;
        }

        /// <summary>
        /// Same as WriteUserSignature but with ERASE_AND_WRITE_USER_SIGNATURE as the opcode.
        /// </summary>
        public Boolean EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            Boolean isCommandWritten = false;
            if (_DebugSessionInitialized == true)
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

                byte AddressHi = 0x00;
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[] { AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE, AddressHi, AddressLo, NumberOfBytesByte };

                _WritePortData(IppBuffer, 0, IppBuffer.GetLength(0));

                isCommandWritten = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return isCommandWritten;

        }

        /// <summary>
        /// Same request-then-read pattern, addressing the signature page by Page and PageIndex
        /// under a high byte of 0x00.
        /// </summary>
        public byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] ReadResult = null;
            if (_DebugSessionInitialized == true)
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

                byte AddressHi = 0x00;
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[] { AT89LPLinkOpcodes.READ_USER_SIGNATURE, AddressHi, AddressLo, NumberOfBytesByte };

                _WritePortData(IppBuffer, 0, IppBuffer.GetLength(0));

                ReadResult = new byte[NumberOfBytes];

                _ReadInBuffer(ReadResult);
            }
            return ReadResult;
        }

        public Boolean WriteUserSignatureByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return false; //ENTIRELY UNSUPPORTED
        }

        public byte[] ReadUserSignatureByte(int Address, int NumberOfBytes)
        {
            return null; //ENTIRELY UNSUPPORTED
        }

        /// <summary>
        /// Writing this signature is refused: this method and EraseAndWriteAtmelSignature always
        /// return false.
        /// </summary>
        public Boolean WriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return false; //ENTIRELY UNSUPPORTED
        }

        public Boolean EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return false; //ENTIRELY UNSUPPORTED
        }

        /// <summary>
        /// Page must be 0 to pass the check, and the address is then built from page 0 and
        /// PageIndex alone.
        /// </summary>
        public byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] ReadResult = null;
            if (_DebugSessionInitialized == true)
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

                byte AddressHi = 0x00;
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[] { AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE, AddressHi, AddressLo, NumberOfBytesByte };

                _WritePortData(IppBuffer, 0, IppBuffer.GetLength(0));

                ReadResult = new byte[NumberOfBytes];

                _ReadInBuffer(ReadResult);
            }
            return ReadResult;
        }

        public byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
        {
            return null; //ENTIRELY UNSUPPORTED
        }

        /// <summary>
        /// Unlike the page writes there are no range checks. The address is split directly into
        /// bytes, so 0x1234 is sent as 0x12 and 0x34. Any bits above 16 are dropped by the byte
        /// casts.
        /// </summary>
        public Boolean WriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            Boolean isCommandWritten = false;
            if (_DebugSessionInitialized == true)
            {
                byte AddressHi = (byte)(Address >> 8);
                byte AddressLo = (byte)Address;
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[] { AT89LPLinkOpcodes.WRITE_MROW, AddressHi, AddressLo, NumberOfBytesByte };
                // Header and payload are merged into one array so the whole row goes out in a
                // single _WritePortData call.
                byte[] TotalBuffer = new byte[IppBuffer.GetLength(0) + NumberOfBytes];

                // The first four positions take the header; each later position i takes Buffer[i −
                // 4].
                for (int i = 0; i < TotalBuffer.GetLength(0); i++)
                {
                    if (i < IppBuffer.GetLength(0))
                    {
                        TotalBuffer[i] = IppBuffer[i];
                    }
                    else
                    {
                        TotalBuffer[i] = Buffer[i - IppBuffer.GetLength(0)];
                    }
                }

                isCommandWritten = _WritePortData(TotalBuffer, 0, TotalBuffer.GetLength(0));

            }
            return isCommandWritten;
        }

        /// <summary>
        /// Same single-frame layout as WriteMonitorRow with ERASE_AND_WRITE_MROW.
        /// </summary>
        public Boolean EraseAndWriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            Boolean isCommandWritten = false;
            if (_DebugSessionInitialized == true)
            {
                byte AddressHi = (byte)(Address >> 8);
                byte AddressLo = (byte)Address;
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[] { AT89LPLinkOpcodes.ERASE_AND_WRITE_MROW, AddressHi, AddressLo, NumberOfBytesByte };
                byte[] TotalBuffer = new byte[IppBuffer.GetLength(0) + NumberOfBytes];

                for (int i = 0; i < TotalBuffer.GetLength(0); i++)
                {
                    if (i < IppBuffer.GetLength(0))
                    {
                        TotalBuffer[i] = IppBuffer[i];
                    }
                    else
                    {
                        TotalBuffer[i] = Buffer[i - IppBuffer.GetLength(0)];
                    }
                }

                 isCommandWritten = _WritePortData(TotalBuffer, 0, TotalBuffer.GetLength(0));
            }
            return isCommandWritten;
        }

        /// <summary>
        /// Sends a four-byte READ_MROW request built from the raw 16-bit address, then fills a new
        /// array of NumberOfBytes through _ReadInBuffer.
        /// </summary>
        public byte[] ReadMonitorRow(int Address, int NumberOfBytes)
        {
            byte[] ReadResult = null;
            if (_DebugSessionInitialized == true)
            {
                byte AddressHi = (byte)(Address >> 8);
                byte AddressLo = (byte)Address;
                byte NumberOfBytesByte = (byte)NumberOfBytes;

                byte[] IppBuffer = new byte[] { AT89LPLinkOpcodes.READ_MROW, AddressHi, AddressLo, NumberOfBytesByte };

                _WritePortData(IppBuffer, 0, IppBuffer.GetLength(0));

                ReadResult = new byte[NumberOfBytes];

                _ReadInBuffer(ReadResult);
            }
            return ReadResult;
        }
        #endregion
        #region POR QUE STATUS CONFIRMED METHODS

        /// <summary>
        /// Needs an initialized session. Entries are sent in index order 0–15, and the first failed
        /// write returns false, leaving earlier entries already sent.
        /// </summary>
        public Boolean WriteSFRMapTable()
        {
            if (_DebugSessionInitialized == false) { return false; }

                //For each SFR register value in map
                for (int i = 0; i < LP3240_SFR_MAP.GetLength(0); i++)
                {
                    byte SFRByte = (byte)LP3240_SFR_MAP.GetValue(i);
                    byte[] IppBuffer;
                    
                    // Each entry needs its own link-control opcode, followed by a data pair made
                    // of the entry index and the map byte.
                    byte[] SetLinkControlMemTable = { AT89LPLinkOpcodes.WRITE_SFR_MAP_TABLE };

                    if (_WritePortLinkControl(SetLinkControlMemTable,0,1) == false)
                    {
                        return false; //COMM FAILURE
                    }
                    //Write the SFR map data table
                    IppBuffer = new byte[] { (byte)i, SFRByte };

                    if (_WritePortData(IppBuffer,0,IppBuffer.GetLength(0)) == false)
                    {
                        return false; //COMM FAILURE
                    }
                }
            return true;
        }
        #endregion
        #region OCD METHODS
        /// <summary>
        /// Runs the full bring-up in a fixed order, each step only after the previous one
        /// succeeded. The order is link reset, handshake, ISP confirm, baud, polarity, break test
        /// and session flag, then reset and resume, programming mode, chip erase, fuse rewrite and
        /// exit. Any failed step returns false at once.
        /// </summary>
        public override bool EnableTargetOCD(int ClockSource, int LinkVersion)
        {

            // These first steps write straight to _InterfacePortTalk instead of using the framed
            // helpers.
            byte[] ResetCommand = { AT89LPLinkOpcodes.LINK_RESET };
            if (_InterfacePortTalk.Write(ResetCommand, 0, 1) == false)
            {
                return false; //COMM FAILURE
            }
            // Blocks the calling thread for one second after the reset command, before the
            // handshake byte is sent.
            Thread.Sleep(1000);

            byte[] SyncCommand = { AT89LPLinkOpcodes.LINK_HANDSHAKE };
            if (_InterfacePortTalk.Write(SyncCommand, 0, 1) == false)
            {
                return false; //COMM FAILURE
            }
            // The link must echo LINK_HANDSHAKE; any other byte ends setup.
            byte readResult = _InterfacePortTalk.Read();
            if (readResult != AT89LPLinkOpcodes.LINK_HANDSHAKE) { return false; }

            // The extra version handshake is sent only when LinkVersion asks for version 2. The
            // reply must be LINK_HANDSHAKE, and a reply equal to LINK_HANDSHAKE_VERSION2 fails.
            if (LinkVersion == AT89LPLinkOpcodes.LINK_VERSION2)
            {
                byte[] LinkVersionCommand = { AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2 };
                if (_InterfacePortTalk.Write(LinkVersionCommand, 0, 1) == false)
                {
                    return false; //COMM FAILURE
                }
                readResult = _InterfacePortTalk.Read();
                if (readResult == AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2) { return false; }
                if (readResult != AT89LPLinkOpcodes.LINK_HANDSHAKE) { return false; }
            }

            // No reply is read after this confirmation byte.
            byte[] ConfirmCommand = { AT89LPLinkOpcodes.LINK_HANDSHAKE_ISP };
            if (_InterfacePortTalk.Write(ConfirmCommand, 0, 1) == false)
            {
                return false; //COMM FAILURE
            }

            // The baud setting goes out as a link-control opcode followed by one data byte.
            byte[] SetGuardTime = { AT89LPLinkOpcodes.SET_BAUD_RATE };
            if (_WritePortLinkControl(SetGuardTime, 0, 1) == false)
            {
                return false; //COMM FAILURE
            }

            // Resetting here means the byte sent is always the default 250, whatever CreateBaud
            // set before.
            ResetBaud();

            byte[] BaudData = { _BaudValue };
            if (_WritePortData(BaudData, 0, 1) == false)
            {
                return false; //COMM FAILURE
            }

            // Polarity is forced to the low default before the check, so with the current
            // constants the not-supported branch is not taken.
            this.SetResetPolarity(DEFAULT_RESET_POLARITY);
            byte Polarity1 = 0x00;
            if (_ResetPolarity == AT89LP3240.LO_RESET_POLARITY)
            {
                Polarity1 = 0x00;
            }
            else
            {
                return false; //Not Supported
            }

            // SET_TARGET_WR_TYPE is followed by the polarity byte, which is 0x00 on the only path
            // that reaches here.
            byte[] SetResetPolarity = { AT89LPLinkOpcodes.SET_TARGET_WR_TYPE };

            if (_WritePortLinkControl(SetResetPolarity, 0, 1) == false)
            {
                return false; //Communications failed
            }

            byte[] SetResetPolarityData = { Polarity1 };


            if (_WritePortData(SetResetPolarityData, 0, 1) == false)
            {
                return false; //Communications failed
            }

            Trace.WriteLine("About to write AT89LPLinkOpcodes.TEST_BREAK");
            byte[] TestBreakBuffer = { AT89LPLinkOpcodes.TEST_BREAK };

            // The single reply to TEST_BREAK must equal TARGET_IN_EXECUTION_MODE.
            if (_WritePortData(TestBreakBuffer, 0, 1) == false)
            {
                return false; //COMM FAILURE
            }

            Trace.WriteLine("About to to read after write AT89LPLinkOpcodes.TEST_BREAK");
            byte StatusByte = _InterfacePortTalk.Read();

            if (StatusByte != AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE)
            {
                return false;
            }

            // The flag is set before the later steps because ReadUserFuses, EraseAndWriteUserFuses
            // and WriteUserFuses do nothing without it. If a later step fails, the method returns
            // false but the flag stays true.
            _DebugSessionInitialized = true;

            Trace.WriteLine("About to call ResetTargetAndResume()");
            if (ResetTargetAndResume() == false)
            {
                return false; //COMM FAILURE
            }

            Trace.WriteLine("About to read after ResetTargetAndResume()");
            // After the reset and resume, a single status byte of 0x00 is required, and then no
            // further bytes may be waiting.
            StatusByte = _InterfacePortTalk.Read();

            if (StatusByte != (byte)0x00)
            {
                return false;
            }

            Trace.WriteLine("About to check _GetBytesInBuffer() after ResetTargetAndResume()");
            if (_GetBytesInBuffer() != 0)
            {
                return false; //There should be no bytes in the buffer
            }

            //Enter programming mode
            Trace.WriteLine("Calling EnterProgramming");
            // EnterProgramming, ProgrammingEnable and ChipErase run in that order, and each must
            // succeed. The fuse reads that follow happen after the chip erase.
            if (EnterProgramming() == false)
            {
                return false;
            }

            Trace.WriteLine("Calling read ProgrammingEnable()");
            if (ProgrammingEnable() == false)
            {
                return false;
            }

            //Erase the chip first
            if (ChipErase() == false)
            {
                return false; //Communications failed.
            }

            //Read the user fuses first
            byte[] UserFusesForREAD = ReadUserFuses(0, AT89LP3240.NUMBER_OF_DATA_PAGES);
            //Read the second half of the user fuses second
            byte[] UserFusesForREAD2 = ReadUserFuses(AT89LP3240.NUMBER_OF_DATA_PAGES, AT89LP3240.NUMBER_OF_DATA_PAGES);

            //Change the user fuses data
            UserFusesForREAD[6] = 0x00;

            //We will change the fuses 0,1 at page {0000 0000}
            if (ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_00)
            {
                // ClockSource chooses the pair written to fuse bytes 0 and 1. This branch clears
                // both; the next three set 0xFF/0x00, 0x00/0xFF and 0xFF/0xFF.
                UserFusesForREAD[0] = (byte)0x00;
                UserFusesForREAD[1] = (byte)0x00;
            }
            else if (ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_00)
            {
                UserFusesForREAD[0] = (byte)0xFF;
                UserFusesForREAD[1] = (byte)0x00;
            }
            else if (ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_FF)
            {
                UserFusesForREAD[0] = (byte)0x00;
                UserFusesForREAD[1] = (byte)0xFF;
            }
            else if (ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_FF)
            {
                UserFusesForREAD[0] = (byte)0xFF;
                UserFusesForREAD[1] = (byte)0xFF;
            }

            // At this point fuse byte 6 has been cleared, and bytes 0 and 1 hold the chosen clock
            // pair, or the values read if ClockSource matched none of the four constants.
            Trace.WriteLine("---> Printing first half page of fuse buffer");

            // Only the 64 bytes of the first half are logged; the second half is written back
            // unchanged.
            for (int i = 0; i < AT89LP3240.NUMBER_OF_DATA_PAGES; i++)
            {
                Trace.WriteLine("Writing back at: 0x" + UserFusesForREAD[i].ToString("X2"));
            }

            Trace.WriteLine("---> Done printing first half page of fuse buffer");


            // The first half goes through EraseAndWriteUserFuses and the second half through plain
            // WriteUserFuses, so only the first of the two writes uses the erase opcode.
            Trace.WriteLine("Calling EraseAndWriteUserFuses");
            //Write user fuses back
            if(EraseAndWriteUserFuses(0, AT89LP3240.NUMBER_OF_DATA_PAGES, UserFusesForREAD) == false)
            {
                return false;
            }

            Trace.WriteLine("Calling ReadFirmwareStatus");
            // The returned status is not used here, here and after the second write.
            ReadFirmwareStatus();

            Trace.WriteLine("Calling WriteUserFuses");
            //Write the second half of the user fuses
            if (WriteUserFuses(AT89LP3240.NUMBER_OF_DATA_PAGES, AT89LP3240.NUMBER_OF_DATA_PAGES, UserFusesForREAD2) == false)
            {
                return false;
            }

            Trace.WriteLine("Calling ReadFirmwareStatus");
            ReadFirmwareStatus();

            Trace.WriteLine("Calling ReadUserFuses so that I can verify what I just wrote");
            // Both halves are read back using the same PageIndex values, 0 and 64, as the original
            // reads.
            byte[] VerifyFirstHalfUserFuses = ReadUserFuses(0, AT89LP3240.NUMBER_OF_DATA_PAGES);
            byte[] VerifySecondHalfUserFuses = ReadUserFuses(AT89LP3240.NUMBER_OF_DATA_PAGES, AT89LP3240.NUMBER_OF_DATA_PAGES);

            // Mismatches are only traced and do not fail the method. The return value depends only
            // on the checks of bytes 6, 0 and 1 further down.
            for (int i = 0; i < AT89LP3240.NUMBER_OF_DATA_PAGES; i++)
            {
                if (UserFusesForREAD[i] != VerifyFirstHalfUserFuses[i])
                {
                    Trace.WriteLine("Error in verify fuse write @ index: " + i + " . I wrote: 0x" + UserFusesForREAD[i].ToString("X2") + " I read: 0x" + VerifyFirstHalfUserFuses[i].ToString("X2") + ".");
                }
            }
            
            for (int i = 0; i < AT89LP3240.NUMBER_OF_DATA_PAGES; i++)
            {
                if (UserFusesForREAD2[i] != VerifySecondHalfUserFuses[i])
                {
                    Trace.WriteLine("Error in verify fuse write @ index: " + (i + AT89LP3240.NUMBER_OF_DATA_PAGES) + " . I wrote: 0x" + UserFusesForREAD2[i].ToString("X2") + " I read: 0x" + VerifySecondHalfUserFuses[i].ToString("X2") + ".");
                }
            }

            Trace.WriteLine("Done testing the fuses that I wrote");

            //Enter OCD reset
            Trace.WriteLine("Calling ExitProgrammingAndResume");
            // The return value of ExitProgrammingAndResume is not checked. Success is judged from
            // the single byte that must arrive afterwards.
            ExitProgrammingAndResume();

            //Wait for a response byte
            int Result = _WaitOnByteInBuffer();

            // Anything other than 1 from _WaitOnByteInBuffer ends setup with false.
            if (Result != 1)
            {
                return false;
            }

            StatusByte = _GetStatusByteInBuffer();

            // That byte must be 0x00, and the port buffer must then be empty.
            if (StatusByte != (byte)0x00)
            {
                return false;
            }

            UInt32 ExpectedEmptyBytes = (UInt32)0x00;
            ExpectedEmptyBytes = _InterfacePortTalk.GetBytesInBuffer();

            if (ExpectedEmptyBytes != 0)
            {
                return false; //There should be no bytes in the communications buffer
            }

            // The final decision uses the read-back values. Byte 6 must read 0, and bytes 0 and 1
            // must match the pair chosen for ClockSource. An unrecognised ClockSource skips the
            // pair check.
            if (VerifyFirstHalfUserFuses[6] != 0)
            {
                return false;
            }

            if (ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_00)
            {
                // The method fails when either clock byte differs from the expected pair.
                if (VerifyFirstHalfUserFuses[0] != 0 || VerifyFirstHalfUserFuses[1] != 0)
                {
                    return false;
                }
            }
            else if (ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_00)
            {
                if (VerifyFirstHalfUserFuses[0] != (byte)0xFF || VerifyFirstHalfUserFuses[1] != (byte)0x00)
                {
                    return false;
                }
            }
            else if (ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_FF)
            {
                if (VerifyFirstHalfUserFuses[0] != (byte)0x00 || VerifyFirstHalfUserFuses[1] != (byte)0xFF)
                {
                    return false;
                }
            }
            else if (ClockSource == AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_FF && (VerifyFirstHalfUserFuses[0] != (byte)0xFF || VerifyFirstHalfUserFuses[1] != (byte)0xFF))
            {
                return false;
            }

            // ExpectedEmptyBytes was checked above, so this trace always reports zero bytes.
            Trace.WriteLine("Successfully returning from EnableTargetOcd(). There are: " + ExpectedEmptyBytes.ToString() + " on the serial port.");
            return true;
        }
        #endregion
        #region METHOD SPECIAL FUNCTIONS AND INTERRUPTS FEATURES

        /// <summary>
        /// Every branch sets ResetPolarity to 0x00, so ResetLinkCore always receives 0x00 whatever
        /// ClientType or _ResetPolarity hold.
        /// </summary>
        public byte ResetLink(byte ClientType, int LinkVersion)
        {
            byte ResetPolarity = 0x00;

            if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
            {
                ResetPolarity = (byte)0x00;
            }
            else
            {
                if (_ResetPolarity == AT89LP3240.LO_RESET_POLARITY)
                {
                    ResetPolarity = (byte)0x00;
                }
                else
                {
                    ResetPolarity = (byte)0x00;
                }
            }
            return ResetLinkCore(ClientType, LinkVersion, ResetPolarity);
        }
        #endregion
        #region PRIVATE UTILITIES
        /// <summary>
        /// Takes bits 8–15 of Page × 128. Page 255 gives 0x7F80, so the high byte is 0x7F.
        /// </summary>
        private static byte _GetAddressHigh(int Page)
        {
            byte AddressHi = 0x00;
            uint PageX128 = (uint)Page << 7;
            uint AddHi = (uint)PageX128 & (uint)0xFF00;
            AddressHi = (byte)(AddHi >> 8);
            return AddressHi;
        }

        /// <summary>
        /// Takes the low byte of Page × 128, which is 0x00 for even pages and 0x80 for odd ones,
        /// and ORs in PageIndex. Page 255 with PageIndex 127 gives 0x80 | 0x7F = 0xFF. Because
        /// callers keep PageIndex under 128, the index does not overlap bit 7.
        /// </summary>
        private static byte _GetAddressLo(int Page,int PageIndex)
        {
            byte AddressLo = 0x00;
            uint PageX128 = (uint)Page << 7;
            uint AddLo = (uint)PageX128 & (uint)0x00FF;
            AddressLo = (byte)(AddLo | (byte)PageIndex);
            return AddressLo;
        }


        //Chip specific utilities
        private int _GetNumberOfSFRRegisters()
        {
            // Counts set bits across all 16 map bytes; a byte of 0x05 adds 2.
            int sfrNum = 0;
            for (int i = 0; i < 16; i++)
            {
                uint temp = LP3240_SFR_MAP[i];
                for (int j = 0; j < 8; j++)
                {
                    uint tempShift = temp >> j;
                    if ((tempShift & 0x01) == 0x01)
                    {
                        sfrNum++;
                    }
                }
            }
            return sfrNum;

        }

        private byte _GetTargetISPType()
        {
            // Returns 0x00 without consulting any state.
            byte retval = (byte)0x00;
            
            return retval;

        }

        /// <summary>
        /// Returns 256 minus the ceiling of 44.236 × divisor / frequency, with no range check.
        /// CreateBaud rejects results outside 0–255, while the constructor and ResetBaud cast
        /// directly. Example: 16.0 and 1 give 256 − ceil(2.765) = 253.
        /// </summary>
        private int _CalculateBaud(double TargetFrequency, uint TargetDivisor)
        {

            int tempBaudValue = 0x00;

            //This value has to be an integer to be acceptable by the device, hence the 
            //ceiling function. It is not a float.

            tempBaudValue = 256 - (int)System.Math.Ceiling((double)(44.236 * TargetDivisor / TargetFrequency));

            return tempBaudValue;

        }
        #endregion
        #region COM REGISTRATION

        /// <summary>
        /// The ComRegisterFunction attribute makes COM registration of the assembly call this
        /// method with the registered type.
        /// </summary>
        [System.Runtime.InteropServices.ComRegisterFunction]
        [System.Runtime.InteropServices.ComVisible(true)]
        public static void RegisterFunction(Type t)
        {
            System.Console.WriteLine("Invoked by the system since Registration is occuring ...");
            string SubKey;
            RegistryKey RegistryKey;


            Guid AT89LP3240CLSID = new Guid();
            AT89LP3240CLSID = t.GUID;
            System.Console.WriteLine(AT89LP3240CLSID.ToString());

            // Guid.ToString gives the value without braces, so they are added here to match the
            // CLSID key name.
            SubKey = "\\CLSID\\{" + t.GUID.ToString() + "}\\Implemented Categories";
            RegistryKey = Registry.ClassesRoot.OpenSubKey(SubKey, true);
            // If the Implemented Categories key does not exist, nothing is created and
            // registration finishes silently.
            if (RegistryKey != null)
            {


                RegistryKey.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");

            }

        }

        /// <summary>
        /// Called during COM unregistration through the ComUnregisterFunction attribute. It removes
        /// the category subkey added by RegisterFunction.
        /// </summary>
        [System.Runtime.InteropServices.ComUnregisterFunction]
        [System.Runtime.InteropServices.ComVisible(true)]
        public static void UnRegisterFunction(Type t)
        {
            System.Console.WriteLine("Invoked by the system since Unregistration is occuring ...");
            string SubKey;
            RegistryKey RegistryKey;
            SubKey = "\\CLSID\\{" + t.GUID.ToString() + "}\\Implemented Categories";
            RegistryKey = Registry.ClassesRoot.OpenSubKey(SubKey, true);
            if (RegistryKey != null)
            {

                // When that category subkey is absent, this one-argument DeleteSubKey throws
                // ArgumentException.
                RegistryKey.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }
        }
        #endregion

    }


}
