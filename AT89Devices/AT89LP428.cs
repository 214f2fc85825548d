using System;
using System.ComponentModel;
using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using IxbeTo;

namespace AT89Devices
{
    public class AT89LP428 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
    {
        public const string Vendor = "Atmel";
        public const string DeviceType = "AT89LP";
        public const string DeviceName = "AT89LP428";
        public const string DeviceDescription = "This is a short description of AT89L428";
        public const string FlashCODELabel = "(4k x 8 FLASH/Code)";
        public const string FlashDATALabel = "(512 x 8 FLASH/Data)";
        public const uint CODE_FLASHBASE = 0x0000;
        public const uint CODE_FLASHLEN = 4096;
        /// <summary>
        /// This value is 512, not 0x200 hex digits read as another number. The data flash is
        /// reported as a separate 512-byte space starting at 512.
        /// </summary>
        public const uint DATA_FLASHBASE = 0x0200; // @512
        public const uint DATA_FLASHLEN = 512;     // 512
        public const uint EDATABASE = 0x0000;
        public const uint EDATALEN = 512;
        public const uint XDATABASE = 0x0;
        public const uint XDATALEN = 0;
        public const uint ATMEL_SIGNATURE_BASE = 0x0;
        public const uint USER_SIGNATURE_BASE = 0x80;
        public const int PAGE_SIZE_CODE = 64;           // In bytes
        public const int NUMBER_OF_CODE_PAGES = 64;
        public const int PAGE_SIZE_DATA = 64;
        public const int NUMBER_OF_DATA_PAGES = 8;
        public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 1;
        public const int NUMBER_OF_USER_SIGNATURE_PAGES = 2;

        public const double DEFAULT_TARGET_FREQUENCY = 8.0; // 8 Mhz
        public const byte BLANKVAL = 0xFF;

        public const bool CODE = true;
        public const bool DATA = true;
        public const bool EDATA = true;
        public const bool IMPLEMENTS_OCD = true;

        // The type that we write at the context when we write breakpoints, step or do Go
        // End instructions. AT89LP devices do not have this behavior and do not need this field.
        // I am keeping it to remind me, in case that I am porting 52 code into this .net object
        // that I might need it.
        private const byte OCD_WR_TYPE = 0x00;

        private const int DEFAULT_RESET_POLARITY = 0x00; // LOW Means ACTIVE.
        private const int LO_RESET_POLARITY = 0x00;
        private const int HI_RESET_POLARITY = 0x01;

        private const bool IMPLEMENTS_LO_RESET_POLARITY = true;
        private const bool IMPLEMENTS_HI_RESET_POLARITY = false;

        private const byte ISP_TYPE_RESET_ACTIVE_LO = 0x00;
        /// <summary>
        /// Both ISP type constants are 0x00, so the byte sent for polarity does not depend on which
        /// one is chosen.
        /// </summary>
        private const byte ISP_TYPE_RESET_ACTIVE_HI = 0x00;

        private int _ResetPolarity;
        private double _TargetFrequency;  // This is base frequency at which we communicate
        private uint _TargetClockDivisor; // in programming mode 
                                          // It is approximated to some baud value which is
                                          // then frurther approximated when write to the serial port
                                          // Due to the limitation of the Serial port on the TX side
                                          // The at89LP devices works the following way
                                          // Though The X1 clock divisor does not apply directly to
                                          // the serial port this is not important in this application
                                          // Default is 8Mhz/1* @ :

        private string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";
        private string _DeviceBuild = "LP428. Blue.";
        private Byte[] LP428_SFR_MAP = {
                // 7   6   5   4   3   2   1   0
                   0xFE,0xBF,0xFF,0xBF,0xC5,0x83,0xF1,0xC3,
                   0xFD,0x3F,0x3f,0x00,0x01,0x07,0x01,0x00
                 };

        private readonly byte[] LP428AtmelSignature = { 0x1E, 0x40, 0xFF };

        //
        // Aux Interface
        //
        public AT89LP428()
        {
            _ResetPolarity = DEFAULT_RESET_POLARITY;
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            // Only divisor 1 is used. ResetBaud and EnableTargetOCD restore this same pair.
            _TargetClockDivisor = 1; // Our one and only supported mode at this time is X1
            // (Divisor == 1)
            _BaudValue = (byte)_CalculateBaud(_TargetFrequency, _TargetClockDivisor);
        }

        // Functions that return strings describing the device

        // ClientBuild
        public string GetDeviceClientBuild()
        {
            return _DeviceClientBuild;
        }
        // DeviceBuild : The build id that apears in the debug info in a HEX file
        public string GetDeviceBuild()
        {
            return _DeviceBuild;
        }

        // Vendor name
        public string GetDeviceVendor()
        {
            return Vendor;
        }
        // Device Type 
        public string GetDeviceType()
        {
            return DeviceType;
        }
        // Device Name
        public string GetDeviceName()
        {
            return DeviceName;
        }
        // Device Signature
        public Byte[] GetDeviceSignature()
        {
            return LP428AtmelSignature;
        }
        // Device Description
        public string GetDeviceDescription()
        {
            return DeviceDescription;
        }
        // Code Flash label
        public string GetDeviceFlashLabel()
        {

            return FlashCODELabel;
        }
        // EEPROM Code Label
        public string GetDeviceEERomLabel()
        {

            return FlashDATALabel;
        }
        // Code Flash Base
        public uint GetFlashBase()
        {
            return CODE_FLASHBASE;
        }
        // Code flash length
        public uint GetFlashLength()
        {
            return CODE_FLASHLEN;
        }
        // ErrPROM Base
        public uint GetEERomhBase()
        {
            return DATA_FLASHBASE;
        }
        // ERRPROM Length
        public uint GetEERomLength()
        {
            return DATA_FLASHLEN;
        }

        // EData Base
        public uint GetEDataBase()
        {
            return EDATABASE;
        }

        // EData Length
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

        // Number of code Pages
        public int GetNumberOfCodePages()
        {
            return NUMBER_OF_CODE_PAGES;
        }
        // Number of data pages
        public int GetNumberOfDataPages()
        {
            return NUMBER_OF_DATA_PAGES;
        }
        // Number of Atmel Signature pages (by default this is 1)
        // Could be up to 4
        public int GetNumberOfAtmelSignaturePages()
        {
            return NUMBER_OF_ATMEL_SIGNATURE_PAGES;
        }

        // Number of user signature pages (this is normally 2, one for debug one for user
        // But might be more for other development boards
        public int GetNumberOfUserSignaturePages()
        {
            return NUMBER_OF_USER_SIGNATURE_PAGES;
        }

        // Base address of the Atmel Signature some board may not have this field
        public uint GetAtmelSignatureBase()
        {
            return ATMEL_SIGNATURE_BASE;
        }
        // Base address of the User Signature fields
        public uint GetUserSignatureBase()
        {
            return USER_SIGNATURE_BASE;
        }
        // Value the the chip will have when it is blank
        public Byte GetBlankValue()
        {
            return BLANKVAL;
        }

        // Informs host on existence of data memory
        public bool GetHasDataMemory()
        {
            return DATA;
        }

        // Informs host that the code memory exists
        public bool GetHasCodeMemory()
        {
            return CODE;
        }
        public bool GetHasEDataMemory()
        {
            return EDATA;
        }

        // Informs host that device implements on-chip debugging
        public bool GetHasOCD()
        {
            return IMPLEMENTS_OCD;
        }

        public int GetNumberOfSFRRegisters()
        {
            return _GetNumberOfSFRRegisters();
        }

        // SFR map is a bit field list with the SFR registers sorted by ranges 80,90 .. F8
        // Every 1 or 0 in that map represnt an existence or not of an SFR register that is a total of 128 bits in total
        // 0 - Non Existent     1 Exists
        public Byte[] GetSFRMap()
        {
            // Returns the live array, not a copy. Changes a caller makes to it alter the map used
            // by WriteSFRMapTable and the register count.
            return LP428_SFR_MAP;
        }
        // Sets SFR Map field based on ref param. 
        public bool SetSFRMap(Byte[] SFRMap)
        {
            bool ret = false;
            // Copies only when the length matches the 16-byte map exactly. Any other length leaves
            // the map unchanged and returns false.
            if (SFRMap.GetLength(0) == LP428_SFR_MAP.GetLength(0))
            {
                for (int i = 0; i < LP428_SFR_MAP.GetLength(0); i++)
                {
                    LP428_SFR_MAP.SetValue(SFRMap.GetValue(i), i);
                }
                ret = true;
            }
            return ret;
        }

        public bool ImplementsSFRRegister(byte SFRRegister)
        {
            bool ret = true;
            return ret;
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
            _ResetPolarity = ResetPolarity;
        }

        public int GetResetPolarity()
        {
            return _ResetPolarity;
        }

        // This is base frequency at which we communicate
        // in programming mode 
        // It is approximated to some baud value which is
        // then frurther approximated when write to the serial port
        // Due to the limitation of the Serial port on the TX side
        // The at89LP devices works the following way
        // Though The X1 clock divisor does not apply directly to
        // the serial port this is not important in this application
        // Default is 8Mhz/1* @ :
        public double GetTargetFrequency()
        {
            return _TargetFrequency;
        }
        public uint GetTargetMaxDivisor()
        {
            return _TargetClockDivisor;
        }

        public Byte GetBaud()
        {
            Byte ret = _BaudValue;
            return ret;
        }

        public void ResetBaud()
        {
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1; // Our one and only supported mode at this time is X1
            // (Divisor == 1)
            _BaudValue = (byte)_CalculateBaud(_TargetFrequency, _TargetClockDivisor);
        }

        public bool CreateBaud(double Frequency, uint Divisor)
        {
            // All values for this chip semm to map on 0 - 255 within (-+) .5
            // If called with Frequency == 0 or Divisor == 0 and return false
            // The baud will then stay as it was before the call to the function
            bool ret = false;

            // A zero frequency or divisor returns false before any field is touched. The previous
            // baud, frequency and divisor stay in effect.
            if (Frequency == 0 || Divisor == 0)
                return false;

            int NewBaud = _CalculateBaud(Frequency, Divisor);
            // Read the Manual 20/20 ratio thing is not possible in this context
            if (NewBaud >= 0 && NewBaud <= 255)
            {
                _BaudValue = (byte)NewBaud;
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

        //
        // Memory Interface
        //

        // Writes a page of the code memory at once
        public bool WriteCodePage(int Page, int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            bool ret = false;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_CODE_PAGES)
                    return false;
                if (PageIndex >= PAGE_SIZE_CODE)
                    return false;
                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return false;

                byte AddresHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                // Cast to byte, so NumberOfBytes of 64 or less fits. Negative values wrap.
                byte Size = (byte)NumberOfBytes;

                // The frame length follows NumberOfBytes, like the size byte.
                byte[] cmd = new Byte[4 + NumberOfBytes];
                cmd[0] = AT89LPLinkOpcodes.WRITE_CODE_PAGE;
                cmd[1] = AddresHigh;
                cmd[2] = AddressLo;
                cmd[3] = Size;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    cmd[i + 4] = Buffer[i];
                }
                ret = _WritePortData(cmd, 0, cmd.GetLength(0));

            }
            return ret;
        }
        // Erases and writes a page of the code memory.
        public bool EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            bool ret = false;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_CODE_PAGES)
                    return false;
                if (PageIndex >= PAGE_SIZE_CODE)
                    return false;
                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return false;

                byte AddresHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte Size = (byte)NumberOfBytes;

                byte[] cmd = new Byte[4 + NumberOfBytes];
                cmd[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE;
                cmd[1] = AddresHigh;
                cmd[2] = AddressLo;
                cmd[3] = Size;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    cmd[i + 4] = Buffer[i];
                }
                ret = _WritePortData(cmd, 0, cmd.GetLength(0));

            }
            return ret;
        }

        // Reads a page of the code memory 
        public Byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
        {
            Byte[] ret = null;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_CODE_PAGES)
                    return null;
                if (PageIndex >= PAGE_SIZE_CODE)
                    return null;
                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return null;

                byte AddresHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte Size = (byte)NumberOfBytes;

                // Read frame layout is opcode, address high, address low, size. The reply is
                // expected to fill NumberOfBytes bytes.
                byte[] cmd = { AT89LPLinkOpcodes.READ_CODE_PAGE, AddresHigh, AddressLo, Size };

                _WritePortData(cmd, 0, cmd.GetLength(0));

                ret = new byte[NumberOfBytes];
                // The write's return value is ignored. A failed request still allocates the buffer
                // and attempts the read.
                _ReadInBuffer(ret);
            }
            return ret;

        }

        // Writes a single code memory cell
        public bool WriteCodeByte(int Address, int NumberOfBytes, Byte[] Buffer)
        {
            // This feature does not exists in the AT89LP428
            return false;
        }
        // Reads a single code memory cell
        public Byte[] ReadCodeByte(int Address, int NumberOfBytes)
        {
            // Feature not supported
            return null;
        }
        // Writes a page of the data memory
        public bool WriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_DATA_PAGES)
                    return false;
                if (PageIndex >= PAGE_SIZE_DATA)
                    return false;
                if (NumberOfBytes > PAGE_SIZE_DATA)
                    return false;

                byte AddresHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte Size = (byte)NumberOfBytes;

                byte[] cmd = new Byte[4 + NumberOfBytes];
                cmd[0] = AT89LPLinkOpcodes.WRITE_DATA_PAGE;
                cmd[1] = AddresHigh;
                cmd[2] = AddressLo;
                cmd[3] = Size;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    cmd[i + 4] = Buffer[i];
                }
                ret = _WritePortData(cmd, 0, cmd.GetLength(0));

            }
            return ret;
        }
        // Erases and writes a page of the data memory.
        public bool EraseAndWriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_DATA_PAGES)
                    return false;
                if (PageIndex >= PAGE_SIZE_DATA)
                    return false;
                if (NumberOfBytes > PAGE_SIZE_DATA)
                    return false;

                byte AddresHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte Size = (byte)NumberOfBytes;

                byte[] cmd = new Byte[4 + NumberOfBytes];
                cmd[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_DATA_PAGE;
                cmd[1] = AddresHigh;
                cmd[2] = AddressLo;
                cmd[3] = Size;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    cmd[i + 4] = Buffer[i];
                }
                ret = _WritePortData(cmd, 0, cmd.GetLength(0));

            }
            return ret;

        }

        // Reads a page of the data memory 
        public Byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
        {
            Byte[] ret = null;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_DATA_PAGES)
                    return null;
                if (PageIndex >= PAGE_SIZE_DATA)
                    return null;
                if (NumberOfBytes > PAGE_SIZE_DATA)
                    return null;

                byte AddresHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte Size = (byte)NumberOfBytes;

                byte[] cmd = { AT89LPLinkOpcodes.READ_DATA_PAGE, AddresHigh, AddressLo, Size };

                _WritePortData(cmd, 0, cmd.GetLength(0));

                ret = new byte[NumberOfBytes];
                _ReadInBuffer(ret);
            }
            return ret;
        }

        // Writes a single data memory cell
        public bool WriteDataByte(int Address, int NumberOfBytes, Byte[] Buffer)
        {
            // Not supported by this device
            return false;

        }
        // Reads a single data memory cell
        public Byte[] ReadDataByte(int Address, int NumberOfBytes)
        {
            // Not supported by this device
            return null;
        }

        // Writes the some user fuses given the PageIndex. All user fuses are on page 0.
        public bool WriteUserFuses(int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            bool ret = false;
            if (_DebugSessionInitialized)
            {
                if (PageIndex >= PAGE_SIZE_DATA)
                    return false;
                if (NumberOfBytes > PAGE_SIZE_DATA)
                    return false;

                // Fuses always sit in page 0, so only PageIndex selects the address.
                byte AddresHigh = _GetAddressHigh(0);
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte Size = (byte)NumberOfBytes;

                byte[] cmd = { AT89LPLinkOpcodes.WRITE_USER_FUSES, AddresHigh, AddressLo, Size };

                // The header and the payload go out as two separate writes. Only the payload write
                // decides the result.
                _WritePortData(cmd, 0, cmd.GetLength(0));
                ret = _WritePortData(Buffer, 0, NumberOfBytes);

            }
            return ret;

        }
        // Erases and writes the some user fuses given the PageIndex. All user fuses are on page 0.
        public bool EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            bool ret = false;
            if (_DebugSessionInitialized)
            {
                if (PageIndex >= PAGE_SIZE_DATA)
                    return false;
                if (NumberOfBytes > PAGE_SIZE_DATA)
                    return false;

                byte AddresHigh = _GetAddressHigh(0);
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte Size = (byte)NumberOfBytes;
                byte[] cmd = { AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES, AddresHigh, AddressLo, Size };

                _WritePortData(cmd, 0, cmd.GetLength(0));
                ret = _WritePortData(Buffer, 0, NumberOfBytes);

            }
            return ret;
        }
        // Reads the some user fuses given the PageIndex. All user fuses are on page 0.
        public Byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
        {
            Byte[] ret = null;
            if (_DebugSessionInitialized)
            {
                if (PageIndex >= PAGE_SIZE_DATA)
                    return null;
                if (NumberOfBytes > PAGE_SIZE_DATA)
                    return null;

                byte AddresHigh = _GetAddressHigh(0);
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte Size = (byte)NumberOfBytes;

                byte[] cmd = { AT89LPLinkOpcodes.READ_USER_FUSES, AddresHigh, AddressLo, Size };
                _WritePortData(cmd, 0, cmd.GetLength(0));

                ret = new byte[NumberOfBytes];
                _ReadInBuffer(ret);
            }
            return ret;
        }

        // Writes the some hidden fuses given the PageIndex. All user fuses are on page 0.
        public bool WriteHiddenFuses(int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            // Not Implemented
            return false;
        }

        // Erase then Writes the some hidden fuses given the PageIndex. All user fuses are on page 0.
        public bool EraseAndWriteHiddenFuses(int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            // Not Implemented
            return false;
        }

        // Reads the some hidden fuses given the PageIndex. All user fuses are on page 0.
        public Byte[] ReadHiddenFuses(int PageIndex, int NumberOfBytes)
        {
            // Not Implemented
            return null;
        }

        // Writes the some lock bits given the PageIndex. All lock bits are on page 0.
        public bool WriteLockBits(int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            bool ret = false;
            if (_DebugSessionInitialized)
            {
                if (PageIndex >= PAGE_SIZE_CODE)
                    return false;
                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return false;

                byte AddresHigh = _GetAddressHigh(0);
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte Size = (byte)NumberOfBytes;
                byte[] cmd = { AT89LPLinkOpcodes.WRITE_LOCK_BITS, AddresHigh, AddressLo, Size };

                _WritePortData(cmd, 0, cmd.GetLength(0));
                ret = _WritePortData(Buffer, 0, NumberOfBytes);


            }
            return ret;
        }
        // Reads the some lock bits given the PageIndex. All lock bits are on page 0.
        public Byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
        {
            Byte[] ret = null;
            if (_DebugSessionInitialized)
            {
                if (PageIndex >= PAGE_SIZE_CODE)
                    return null;
                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return null;

                byte AddresHigh = _GetAddressHigh(0);
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte Size = (byte)NumberOfBytes;

                byte[] cmd = { AT89LPLinkOpcodes.READ_LOCK_BITS, AddresHigh, AddressLo, Size };
                _WritePortData(cmd, 0, cmd.GetLength(0));

                ret = new byte[NumberOfBytes];
                _ReadInBuffer(ret);

            }
            return ret;
        }

        // Writes a single lock bits byte. Not supported by this device.
        public bool WriteLockBitsByte(byte Value)
        {
            return false;
        }

        // Reads a single lock bits byte. Not supported by this device.
        public Byte ReadLockBitsByte()
        {
            // Always returns 0xCC, because this device does not read a single lock-bits byte.
            Byte ret = 0xCC;
            return ret;
        }

        // Writes a page of the user signature
        public bool WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                    return false;
                if (PageIndex >= PAGE_SIZE_DATA)
                    return false;
                if (NumberOfBytes > PAGE_SIZE_DATA)
                    return false;

                byte AddresHigh = _GetAddressHigh(0);
                // The user signature uses page 0 as the high byte but puts Page in the low byte.
                // Page 1 gives 0x40 + index, and page 2 gives 0x80.
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte Size = (byte)NumberOfBytes;
                byte[] cmd = { AT89LPLinkOpcodes.WRITE_USER_SIGNATURE, AddresHigh, AddressLo, Size };

                _WritePortData(cmd, 0, cmd.GetLength(0));
                ret = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return ret;
        }

        // Erase and Writes a page of the user signature
        public bool EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                    return false;
                if (PageIndex >= PAGE_SIZE_DATA)
                    return false;
                if (NumberOfBytes > PAGE_SIZE_DATA)
                    return false;

                byte AddresHigh = _GetAddressHigh(0);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte Size = (byte)NumberOfBytes;
                byte[] cmd = { AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE, AddresHigh, AddressLo, Size };

                _WritePortData(cmd, 0, cmd.GetLength(0));
                ret = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return ret;
        }
        // Reads a page of the user signature 
        public Byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            Byte[] ret = null;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                    return null;
                if (PageIndex >= PAGE_SIZE_DATA)
                    return null;
                if (NumberOfBytes > PAGE_SIZE_DATA)
                    return null;

                byte AddresHigh = _GetAddressHigh(0);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte Size = (byte)NumberOfBytes;

                byte[] cmd = { AT89LPLinkOpcodes.READ_USER_SIGNATURE, AddresHigh, AddressLo, Size };
                _WritePortData(cmd, 0, cmd.GetLength(0));

                ret = new byte[NumberOfBytes];
                _ReadInBuffer(ret);
            }
            return ret;
        }

        // Writes single user signature bytes. Not supported by this device.
        public bool WriteUserSignatureByte(int Address, int NumberOfBytes, Byte[] Buffer)
        {
            return false;
        }

        // Reads single user signature bytes. Not supported by this device.
        public Byte[] ReadUserSignatureByte(int Address, int NumberOfBytes)
        {
            return null;
        }

        // Writes a page of the Atmel signature
        public bool WriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }
        // Erase and Page of the Atmel signature
        public bool EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }
        // Reads a page of the Atmel signature 
        public Byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            Byte[] ret = null;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_ATMEL_SIGNATURE_PAGES)
                    return null;
                if (PageIndex >= PAGE_SIZE_DATA)
                    return null;
                if (NumberOfBytes > PAGE_SIZE_DATA)
                    return null;

                byte AddresHigh = _GetAddressHigh(0);
                // The address is always built from page 0. Page only gates the bound check, so
                // Page 1 reads the same bytes as page 0.
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte Size = (byte)NumberOfBytes;

                byte[] cmd = { AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE, AddresHigh, AddressLo, Size };
                _WritePortData(cmd, 0, cmd.GetLength(0));

                ret = new byte[NumberOfBytes];
                _ReadInBuffer(ret);
            }
            return ret;
        }

        // Reads single Atmel signature bytes. Not supported by this device.
        public Byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
        {
            return null;
        }

        // Writes a row of the monitor ROM 
        public bool WriteMonitorRow(int Address, int NumberOfBytes, Byte[] Buffer)
        {
            bool ret = false;
            if (_DebugSessionInitialized)
            {
                // Monitor rows take a raw 16-bit address with no range or size checks. Only the
                // low 16 bits are sent.
                byte AddresHigh = (byte)(Address >> 8);
                byte AddressLo = (byte)Address;
                byte Size = (byte)NumberOfBytes;

                byte[] cmd = { AT89LPLinkOpcodes.WRITE_MROW, AddresHigh, AddressLo, Size };
                byte[] cmd_aux;
                int xi;
                // The header and the payload go out as a single frame. The fuse and signature
                // writes send them as two writes instead.
                cmd_aux = new Byte[cmd.GetLength(0) + NumberOfBytes];
                for (xi = 0; xi < cmd_aux.GetLength(0); xi++)
                {
                    if (xi < cmd.GetLength(0))
                        cmd_aux[xi] = cmd[xi];
                    else
                        cmd_aux[xi] = Buffer[xi - cmd.GetLength(0)];
                }
                ret = _WritePortData(cmd_aux, 0, cmd_aux.GetLength(0));
            }
            return ret;
        }
        // Erase and Writes a row of data memory in the monitor ROM
        public bool EraseAndWriteMonitorRow(int Address, int NumberOfBytes, Byte[] Buffer)
        {
            bool ret = false;
            if (_DebugSessionInitialized)
            {
                byte AddresHigh = (byte)(Address >> 8);
                byte AddressLo = (byte)Address;
                byte Size = (byte)NumberOfBytes;

                byte[] cmd = { AT89LPLinkOpcodes.ERASE_AND_WRITE_MROW, AddresHigh, AddressLo, Size };
                byte[] cmd_aux;
                int xi;
                cmd_aux = new Byte[cmd.GetLength(0) + NumberOfBytes];
                for (xi = 0; xi < cmd_aux.GetLength(0); xi++)
                {
                    if (xi < cmd.GetLength(0))
                        cmd_aux[xi] = cmd[xi];
                    else
                        cmd_aux[xi] = Buffer[xi - cmd.GetLength(0)];
                }
                ret = _WritePortData(cmd_aux, 0, cmd_aux.GetLength(0));
            }
            return ret;

        }

        // Reads a row of the monitor ROM
        public Byte[] ReadMonitorRow(int Address, int NumberOfBytes)
        {
            Byte[] ret = null;
            if (_DebugSessionInitialized)
            {
                byte AddresHigh = (byte)(Address >> 8);
                byte AddressLo = (byte)Address;
                byte Size = (byte)NumberOfBytes;
                byte[] cmd = { AT89LPLinkOpcodes.READ_MROW, AddresHigh, AddressLo, Size };

                _WritePortData(cmd, 0, cmd.GetLength(0));

                ret = new byte[NumberOfBytes];
                _ReadInBuffer(ret);
            }
            return ret;
        }

        public bool WriteSFRMapTable()
        {
            if (!_DebugSessionInitialized)
                return false;


            // Sends each of the 16 map bytes as a 0x70 link-control byte followed by the pair
            // (index, map byte). The first failed write stops the loop and returns false.
            for (int i = 0; i < LP428_SFR_MAP.GetLength(0); i++)
            {
                byte sfr;
                byte[] cmd_aux = { AT89LPLinkOpcodes.WRITE_SFR_MAP_TABLE };
                if (!_WritePortLinkControl(cmd_aux, 0, 1))
                    return false;

                sfr = (byte)LP428_SFR_MAP.GetValue(i);
                byte[] cmd3 = { (Byte)i, sfr };
                if (!_WritePortData(cmd3, 0, cmd3.GetLength(0)))
                    return false;
            }
            return true;
        }
        public override bool EnableTargetOCD(int ClockSource, int LinkVersion)
        {
            Byte result;

            byte[] cmd1 = { AT89LPLinkOpcodes.LINK_RESET };
            byte ResetPolarity;

            byte[] FusesBuffer;
            int xi;
            uint _BytesInBuffer;
            // Datum 02-FEb-2006 : Due to a problem with the serial port we need to wait 1sec instead of 500mS

            // 0x80 opens the exchange. The one-second sleep after it must stay directly after this
            // write, with nothing inserted between them.
            if (!_InterfacePortTalk.Write(cmd1, 0, cmd1.Length))
                return false;

            // Please do not remove or insert any code in this call //
            System.Threading.Thread.Sleep(1000);
            // #1
            //-----------------------------------------------------------------------

            // Send 55 and get 55
            byte[] cmd2 = { AT89LPLinkOpcodes.LINK_HANDSHAKE };
            if (!_InterfacePortTalk.Write(cmd2, 0, 1))
                return false;
            // The link must echo 0x55 back before anything else is sent.
            result = _InterfacePortTalk.Read();
            if (result != AT89LPLinkOpcodes.LINK_HANDSHAKE)
                return false;

            // Link version 2 adds a probe. An echoed 0xAA is refused, and only 0x55 lets setup go
            // on.
            if (LinkVersion == AT89LPLinkOpcodes.LINK_VERSION2)
            {
                // Send 0xAA and get 0x55, one occasion when this will happen
                // is when the chip has been left in OCD mode and the PC went to
                // autoscan and found it and be nice and reset it.
                byte[] cmd3 = { AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2 };
                if (!_InterfacePortTalk.Write(cmd3, 0, 1))
                    return false;
                result = _InterfacePortTalk.Read();
                if (result == AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2)
                    return false;

                if (result != AT89LPLinkOpcodes.LINK_HANDSHAKE)
                    return false;
            }


            // Send 165
            byte[] cmd4 = { AT89LPLinkOpcodes.LINK_HANDSHAKE_ISP };
            if (!_InterfacePortTalk.Write(cmd4, 0, 1))
                return false;

            byte[] CLOCKCmd = { AT89LPLinkOpcodes.SET_BAUD_RATE };

            if (!_WritePortLinkControl(CLOCKCmd, 0, 1))
                return false;

            // ---------------------------

            ResetBaud();  // Need to reset to 8mhz before we enter ISP mode

            byte[] BaudCmd = { _BaudValue };
            if (!_WritePortData(BaudCmd, 0, 1))
                return false;

            // Polarity is forced to active-low before the check. With the check below as written,
            // the else branch cannot run in this method.
            SetResetPolarity(DEFAULT_RESET_POLARITY); // Make active 0

            ResetPolarity = 0x00;
            if (this._ResetPolarity == LO_RESET_POLARITY)
            {
                ResetPolarity = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else
            {
                return false; // Not Implemented in Device
            }
            byte[] CLinkResetPolarityCmd = { AT89LPLinkOpcodes.SET_TARGET_WR_TYPE };
            if (!_WritePortLinkControl(CLinkResetPolarityCmd, 0, 1))
                return false;
            byte[] ResetPolarityCmd = { ResetPolarity };
            if (!_WritePortData(ResetPolarityCmd, 0, 1))
                return false;

            // OK TEST 

            System.Diagnostics.Trace.WriteLine("About to write AT89LPLinkOpcodes.TEST_BREAK");
            // The link must answer 0xC0 with exactly 0xF0, or setup stops.
            byte[] TestBreakCmd = { AT89LPLinkOpcodes.TEST_BREAK };
            if (!_WritePortData(TestBreakCmd, 0, 1))
                return false;
            System.Diagnostics.Trace.WriteLine("About to to read after write AT89LPLinkOpcodes.TEST_BREAK");

            result = _InterfacePortTalk.Read();
            if (result != AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE)
                return false;

            // Set before ResetTargetAndResume and the page helpers. Every memory method below
            // returns false or null while this flag is false.
            this._DebugSessionInitialized = true;
            System.Diagnostics.Trace.WriteLine("About to call ResetTargetAndResume()");
            if (!ResetTargetAndResume())
                return false;
            System.Diagnostics.Trace.WriteLine("About to read after ResetTargetAndResume()");

            result = _InterfacePortTalk.Read();
            if (result != 0x00)
                return false;
            System.Diagnostics.Trace.WriteLine("About to check _GetBytesInBuffer() after ResetTargetAndResume()");
            // Any byte still waiting after the 0x00 status means the target did not halt cleanly,
            // so setup is abandoned.
            if (_GetBytesInBuffer() != 0)  // This is a UART get == 0
                return false;  // Make sure that OCD is halted
            System.Diagnostics.Trace.WriteLine("Calling EnterProgramming");
            if (!EnterProgramming())
                return false;
            System.Diagnostics.Trace.WriteLine("Calling read ProgrammingEnable()");
            if (!ProgrammingEnable())
                return false;

            // The chip is erased before the fuses are rewritten. Code and data written before this
            // call are lost on every OCD entry.
            if (!ChipErase())
                return false;
            // We are goging to OCD MODE
            FusesBuffer = ReadUserFuses(0x00, 0x40);
            // Fuse byte 6 is cleared on every entry, and the check after the reread requires it to
            // read back as 0.
            FusesBuffer[0x06] = 0;
            // Fuse bytes 0 and 1 encode the clock source as the pairs 00/00, FF/00, 00/FF and
            // FF/FF for sources 0 through 3. Any other ClockSource leaves them as read.
            if (ClockSource == 0) // Internal No Output and Run
            {
                FusesBuffer[0x00] = 0;
                FusesBuffer[0x01] = 0;
            }
            else if (ClockSource == 1)  // Internal Output and Run
            {
                FusesBuffer[0x00] = 0xFF;
                FusesBuffer[0x01] = 0x00;
            }
            else if (ClockSource == 2) // External Port
            {
                FusesBuffer[0x00] = 0x00;
                FusesBuffer[0x01] = 0xFF;
            }
            else if (ClockSource == 3) // Source is the crystal amplifier
            {
                FusesBuffer[0x00] = 0xFF;
                FusesBuffer[0x01] = 0xFF;
            }


            System.Diagnostics.Trace.WriteLine("---> Printing fuse buffer page");
            for (xi = 0; xi < 0x40; xi++)
            {
                System.Diagnostics.Trace.WriteLine("Writing back at: 0x" + FusesBuffer[xi].ToString("X2"));
            }
            System.Diagnostics.Trace.WriteLine("---> Done printing fuse buffer page");

            System.Diagnostics.Trace.WriteLine("Calling EraseAndWriteUserFuses");
            if (!EraseAndWriteUserFuses(0x00, 0x40, FusesBuffer))
                return false;

            // Test read to resync
            System.Diagnostics.Trace.WriteLine("Calling ReadFirmwareStatus");

            // Called for its side effect of resyncing the link after the fuse page write. Its
            // return value is not used.
            ReadFirmwareStatus();

            System.Diagnostics.Trace.WriteLine("Calling ReadUserFuses so that I can verify what I just wrote");

            // Let's do some testing to make sure that we can resync
            byte[] VerifyFusesBuffer = ReadUserFuses(0x00, 0x40);

            // Logging the read again fuses back
            for (int i = 0; i < 0x40; i++)
            {
                // Mismatches are only traced here. Acceptance is decided by the checks on
                // VerifyFusesBuffer after exit.
                if (FusesBuffer[i] != VerifyFusesBuffer[i])
                {
                    System.Diagnostics.Trace.WriteLine("Error in verify fuse write @ index: " + i + " . I wrote: 0x" + FusesBuffer[i].ToString("X2")
                       + " I read: 0x" + VerifyFusesBuffer[i].ToString("X2") + ".");
                }
            }
            System.Diagnostics.Trace.WriteLine("Done testing the fuses that I wrote");

            System.Diagnostics.Trace.WriteLine("Calling ExitProgrammingAndResume");

            ExitProgrammingAndResume();

            int _WaitStatus;
            // After ExitProgrammingAndResume, exactly one status byte of 0x00 must arrive and the
            // buffer must then be empty.
            _WaitStatus = _WaitOnByteInBuffer();
            if (_WaitStatus != 1)
                return false;
            result = _GetStatusByteInBuffer();

            if (result != 0x00)
                return false;

            _BytesInBuffer = 0x0;

            _BytesInBuffer = _InterfacePortTalk.GetBytesInBuffer();

            if (_BytesInBuffer != 0x0)
                return false;

            // Verify that the fuse writes worked
            if (VerifyFusesBuffer[0x06] != 0x00)  // SIG
                return false;

            // Sig already confirmed in EnterProgrammingMode
            if (ClockSource == 0) // Internal No Output and Run
            {
                // Rejects when either byte differs from the expected pair.
                if ((VerifyFusesBuffer[0x00] != 0x00) || (VerifyFusesBuffer[0x01] != 0x00))
                    return false;
            }
            else if (ClockSource == 1)  // Internal Output and Run
            {
                if ((VerifyFusesBuffer[0x00] != 0xFF) || (VerifyFusesBuffer[0x01] != 0x00))
                    return false;
            }
            else if (ClockSource == 2) // External Port
            {
                if ((VerifyFusesBuffer[0x00] != 0x00) || (VerifyFusesBuffer[0x01] != 0xFF))
                    return false;
            }
            else if (ClockSource == 3) // Source is the crystal amplifier
            {
                if ((VerifyFusesBuffer[0x00] != 0xFF) || (VerifyFusesBuffer[0x01] != 0xFF))
                    return false;
            }


            System.Diagnostics.Trace.WriteLine("Successfully returning from EnableTargetOcd(). There are: " + _BytesInBuffer.ToString() + " on the serial port.");
            return true;
        }

        public byte ResetLink(byte ClientType, int LinkVersion)
        {
            byte Polarity = 0;
            // Every branch selects 0x00, so the polarity passed on is the same whatever the client
            // type or _ResetPolarity.
            if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD) // Hyperterminal born ready to go
            {
                Polarity = 0x00;

            }
            else if (_ResetPolarity == LO_RESET_POLARITY)
            {
                Polarity = 0x00;
            }
            else
            {
                Polarity = 0x00;
            }


            return ResetLinkCore(ClientType, LinkVersion, Polarity);

        }
        // -------------- Private Functions -----------------------
        // --------------------------------------------------------
        // --------------------------------------------------------
        // Get Page support functions
        // --------------------------------------------------------
        private static byte _GetAddressHigh(int Page)
        {
            byte ret = (byte)0x00;
            // Each page is 64 bytes, so the page number shifted left by 6 is the page's start
            // address. Page 5 gives 0x0140, so the high byte is 0x01.
            uint _P1 = (uint)(Page << 6);
            uint _P2 = _P1 & (uint)0xFF00;
            ret = (byte)(_P2 >> 8);
            return ret;
        }


        // --------------------------------------------------------
        // Get Page support functions
        // --------------------------------------------------------

        private static byte _GetAddressLo(int Page, int PageIndex)
        {
            byte ret = (byte)0x00;
            // Low byte of page * 64, with PageIndex OR-ed in. Page 5, index 3 gives 0x40 | 0x03 =
            // 0x43. An index of 64 or more sets bits above the page offset and lands in another
            // page.
            uint _P1 = (uint)(Page << 6);
            uint _P2 = _P1 & (uint)0x00FF;
            // The OR adds the index only while it stays below 64. Otherwise it overlaps bit 6 or 7
            // of the page bits.
            ret = (byte)(_P2 | (byte)PageIndex);
            return ret;
        }

        private int _GetNumberOfSFRRegisters()
        {
            int ci1, ci2;
            int t = 0;
            uint MapByte, Bit;

            // Counts set bits across all 16 map bytes, which gives the number of registers that
            // exist, up to 128.
            for (ci1 = 0; ci1 < 16; ci1++)
            {
                MapByte = LP428_SFR_MAP[ci1];
                for (ci2 = 0; ci2 < 8; ci2++)
                {
                    Bit = MapByte >> ci2;
                    if ((Bit & 0x01) == 0x01)
                        t++;
                }
            }
            return t;
        }


        private byte _GetTargetISPType()
        {
            byte t = 0x00;

            return t;
        }

        // ---------------------------------

        // AT89LP428

        private int _CalculateBaud(double TargetFrequency, uint TargetDivisor)
        {
            int t = 0;
            // Reload value from 256 minus ceiling(44.236 * divisor / MHz). At 8 MHz and divisor 1:
            // 44.236/8 = 5.53, ceiling 6, so the result is 250. A quotient above 256 gives a
            // negative value, which CreateBaud refuses.
            t = 256 - (int)Math.Ceiling((44.236 * (double)TargetDivisor) / TargetFrequency);

            return t;
        }

        [ComRegisterFunction]
        [ComVisible(true)]
        public static void RegisterFunction(Type t)
        {
            Console.WriteLine("Invoked by the system since Registration is occuring ...");
            string keyName;
            RegistryKey key;
            Guid guid = t.GUID;
            Console.WriteLine(guid.ToString());
            // Adds the component-category key under the CLSID only if the CLSID key already
            // exists. Otherwise registration adds nothing here.
            keyName = "\\CLSID\\{" + t.GUID.ToString() + "}\\Implemented Categories";
            key = Registry.ClassesRoot.OpenSubKey(keyName, true);
            if (key != null)
            {
                key.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }
        }

        [ComVisible(true)]
        [ComUnregisterFunction]
        public static void UnRegisterFunction(Type t)
        {
            Console.WriteLine("Invoked by the system since Unregistration is occuring ...");
            string keyName = "\\CLSID\\{" + t.GUID.ToString() + "}\\Implemented Categories";
            // DeleteSubKey throws if the category subkey is absent, for example when registration
            // skipped it.
            RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyName, true);
            if (key != null)
            {
                key.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }
        }
    }
}
