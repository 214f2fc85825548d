//////////////////////////////////////////////////////////////
//// Implements:
////   Class AT89LP51ED2
////   This is the main class for the AT89LP51ED2 device. This class holds the specifics
////   of the target device and implements all of the specified access methods for 
////   the client. These methods will be called by the client, and are exposed by the 
////   target DLL.
//////////////////////////////////////////////////////////////

using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;          // used for Register Function
using System.Runtime.InteropServices;
using IxbeTo;

namespace AT89Devices
{
    public class AT89LP51ED2 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
    {
        // This is the string that identifies the device vendor name.
        // It is valid across all devices of this type.
        public const string Vendor = "Atmel";
        
        // This is the string that identifies the device type.
        // It is valid for all devices of this device type
        public const string DeviceType = "AT89LP";
        
        // This is the string that identifies the device name. 
        public const string DeviceName = "AT89LP51ED2";

        // This is the string that describes the device name. 
        public const string DeviceDescription = "This is a short description of AT89LP51ED2";
        
        // This is the memory label for the FLASH
        public const string FlashLabel = "(64k x 8 FLASH/Code)";
        
        // This is the memory label for the EEROM
        public const string EERomLabel = "(4k x 8 EEPROM/Data)";

        // Everything is in BYTES!!!
        // non-contiguous memory sizes (Flash/Code) uses BYTEs and Pages
        public const uint FLASHBASE = 0x0;
        public const uint FLASHLEN = 0x10000; 

        // Everything is in BYTES!
        // contiguous memory sizes, etc. uses bytes only
        public const uint EEROMBASE = 0x0;
        public const uint EEROMLEN = 0x1000;
        public const uint EDATABASE = 0x0;
        public const uint EDATALEN = 0x800;
        public const uint XDATABASE = 0x0;
        public const uint XDATALEN = 0x10000;

        // actual base for Atmel Device Signature read from AT89LPCoreIsp devices
        // unique and non-standard for this given device
        public const uint ATMEL_SIGNATURE_BASE = 0x200;

        // actual base for User Device Signature read from AT89LPCoreIsp devices
        // unique and non-standard for this given device
        public const uint USER_SIGNATURE_BASE = 0x0;

        // all pages are in BYTES!!!
        public const int PAGE_SIZE_CODE = 0x80;
        public const int NUMBER_OF_CODE_PAGES = 0x200;

        // all pages are in BYTES!!!
        public const int PAGE_SIZE_DATA = 0x20;
        public const int NUMBER_OF_DATA_PAGES = 0x80;

        public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 0x01;
        public const int NUMBER_OF_USER_SIGNATURE_PAGES = 0x04;

        // actual frequency (in MHz) on reset is 8MHz
        public const double DEFAULT_TARGET_FREQUENCY = 8.0;
        
        // blank value override - use FF
        public const byte BLANKVAL = 0xFF;

        // Implements Code Memory
        public const bool CODE = true;
        // Implements Data Memory
        public const bool DATA = true;
        // Implements EDATA Memory
        public const bool EDATA = true;
        // Implements OCD
        public const bool IMPLEMENTS_OCD = true;

        // the device specific WRITE_TYPE
        // this is the MASTER Debug Product Splinter 
        private const byte OCD_WR_TYPE = 0x01;

        // active low reset by default
        private const int DEFAULT_RESET_POLARITY = 0;

        // naming parameters the interface will use
        private const int LO_RESET_POLARITY = 0;
        private const int HI_RESET_POLARITY = 1;
        private const bool IMPLEMENTS_LO_RESET_POLARITY = true;
        private const bool IMPLEMENTS_HI_RESET_POLARITY = true;
        private const byte ISP_TYPE_RESET_ACTIVE_LO = 0x00;
        private const byte ISP_TYPE_RESET_ACTIVE_HI = 0x10;                
       
        // local data members
        private int _ResetPolarity;
        private double _TargetFrequency;
        private uint _TargetClockDivisor;

        // current version of the driver
        private string _DeviceClientBuild =
            "AT89Devices: AT89LP Developer Studio. Blue.";
        private string _DeviceBuild =
            "LP51ED2. Blue.";

        // SFR register map; 1 is supported
        private byte[] LP51ED2_SFR_MAP = { 0xEF, 0xFF, 0xFF, 0xFF, 
                                           0xFF, 0xFB, 0x8F, 0xE3, 
                                           0xF9, 0xFF, 0xF7, 0x7F, 
                                           0xFF, 0xFE, 0xFD, 0x7E    };

        // This data is fixed and will not get overridden
        // Signature Read (verbatum): 0x1E 0x64 0x65
        private readonly byte[] LP51ED2AtmelSignature = { 0x1E, 0x64, 0x65 };

        // Constructor
        public AT89LP51ED2()
        {
            _ResetPolarity = DEFAULT_RESET_POLARITY;
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            // The baud is derived straight away, so GetBaud is valid before CreateBaud or
            // EnableTargetOCD is called.
            _BaudValue = (byte)_CalculateBaud(_TargetFrequency, _TargetClockDivisor);
        }

        // returns the build number of this DLL file
        // Synchronous
        public string GetDeviceClientBuild()
        {
            return (_DeviceClientBuild);
        }

        // returns the device specific build type
        // Synchronous
        public string GetDeviceBuild()
        {
            return (_DeviceBuild);
        }

        // returns the vendor type
        // Synchronous
        public string GetDeviceVendor()
        {
            return (Vendor);
        }

        // returns the device type
        // Synchronous
        public string GetDeviceType()
        {
            return (DeviceType);
        }

        // returns the device name
        // Synchronous
        public string GetDeviceName()
        {
            return (DeviceName);
        }

        // returns the Atmel Device Signature
        // Synchronous
        public byte[] GetDeviceSignature()
        {
            return (this.LP51ED2AtmelSignature);
        }

        // returns the device description
        // Synchronous
        public string GetDeviceDescription()
        {
            return (DeviceDescription);
        }

        // returns the flash label
        public string GetDeviceFlashLabel()
        {
            return (FlashLabel);
        }

        // returns the eerom label
        public string GetDeviceEERomLabel()
        {
            return (EERomLabel);
        }

        // returns the base of the flash
        // Synchronous; returns 0x0
        public uint GetFlashBase()
        {
            return (FLASHBASE);
        }

        // returns the length of the flash
        // Synchronous; returns 0x10000
        public uint GetFlashLength()
        {
            return (FLASHLEN);
        }

        // returns the EEROM base
        // Synchronous; returns 0x0
        public uint GetEERomhBase()
        {
            return (EEROMBASE);
        }

        // returns the EEROM length
        // Synchronous; returns 0x1000
        public uint GetEERomLength()
        {
            return (EEROMLEN);
        }

        // returns the EDATA base
        // Synchronous; returns 0x0
        public uint GetEDataBase()
        {
            return (EDATABASE);
        }

        // returns the EDATA length
        // Synchronous; returns 0x800
        public uint GetEDataLength()
        {
            return (EDATALEN);
        }

        // returns the XDATA base
        // Synchronous; returns 0x0
        public uint GetXDataBase()
        {
            return (XDATABASE);
        }

        // returns the XDATA length
        // Synchronous; returns 0x10000
        public uint GetXDataLength()
        {
            return (XDATALEN);
        }

        // returns the PAGE_SIZE for code memory
        // Synchronous; returns 0x80
        public int GetPageSizeCode()
        {
            return (PAGE_SIZE_CODE);
        }

        // returns the PAGE_SIZE for data memory
        // Synchronous; returns 0x20
        public int GetPageSizeData()
        {
            return (PAGE_SIZE_DATA);
        }

        // returns NUMBER_OF_CODE_PAGES (or Page Count)
        // Synchronous; returns 0x200
        public int GetNumberOfCodePages()
        {
            return (NUMBER_OF_CODE_PAGES);
        }

        // returns NUMBER_OF_DATA_PAGES ( or Page Count)
        // Synchronous; returns 0x80
        public int GetNumberOfDataPages()
        {
            return (NUMBER_OF_DATA_PAGES);
        }

        // returns the NUMBER_OF_ATMEL_SIGNATURE_PAGES ( or Page Count)
        // Synchronous; returns 0x01
        public int GetNumberOfAtmelSignaturePages()
        {
            return (NUMBER_OF_ATMEL_SIGNATURE_PAGES);
        }

        // returns NUMBER_OF_USER_SIGNATURE_PAGES ( or Page Count)
        // Synchronous; returns 0x04
        public int GetNumberOfUserSignaturePages()
        {
            return (NUMBER_OF_USER_SIGNATURE_PAGES);
        }

        // returns the Atmel Signature Base
        // Synchronous; returns 0x200
        public uint GetAtmelSignatureBase()
        {
            return (ATMEL_SIGNATURE_BASE);
        }

        // returns the User Signature Base
        // Synchronous; returns 0x0
        public uint GetUserSignatureBase()
        {
            return (USER_SIGNATURE_BASE);
        }

        // returns the BLANKVAL
        public byte GetBlankValue()
        {
            return (BLANKVAL);
        }

        // returns the DATA bool value
        // Synchronous or Asynchronous; returns TRUE
        public bool GetHasDataMemory()
        {
            return (DATA);
        }

        // returns the CODE bool value
        // Synchronous or Asynchronous; returns TRUE (Code)
        public bool GetHasCodeMemory()
        {
            return (CODE);
        }

        // returns the EDATA bool value
        // Synchronous or Asynchronous; returns TRUE
        public bool GetHasEDataMemory()
        {
            return (EDATA);
        }

        // returns the IMPLEMENTS_OCD bool value
        // Synchronous or Asynchronous; returns TRUE
        public bool GetHasOCD()
        {
            return (IMPLEMENTS_OCD);
        }

        // returns the count of valid SFR entries on the device
        // Synchronous
        public int GetNumberOfSFRRegisters()
        {
            return (_GetNumberOfSFRRegisters());
        }

        // returns the device's SFR Map
        // Synchronous; returns 16 bytes
        public byte[] GetSFRMap()
        {
            // The internal array itself is returned, so a caller that writes into it changes the
            // map used by WriteSFRMapTable.
            return (LP51ED2_SFR_MAP);
        }

        public bool SetSFRMap(byte[] SFRMap)
        {
            bool Result = false;

            // Only a map of exactly the same length replaces the current one, and it is copied
            // entry by entry into the existing array. A map of the wrong length leaves the current
            // map unchanged and returns false. A null map throws.
            if (SFRMap.GetLength(0) == LP51ED2_SFR_MAP.GetLength(0))
            {
                for (int i = 0; i < LP51ED2_SFR_MAP.GetLength(0); ++i)
                {
                    // Copying into the existing array keeps the same instance that GetSFRMap hands
                    // out, so callers holding it see the change.
                    LP51ED2_SFR_MAP.SetValue(SFRMap.GetValue(i), i);
                }
                Result = true;
            }
            return (Result);
        }

        // returns if device implements a given SFR register; always true
        // Synchronous
        public bool ImplementsSFRRegister(byte SFRRegister)
        {
            // The answer is true for every register, whatever the SFR map says.
            return (true);
        }

        // returns the default reset polarity
        public int GetDefaultResetPolarity()
        {
            return (DEFAULT_RESET_POLARITY);
        }

        // returns if device implements the ISP_TYPE_RESET_ACTIVE_HI
        public bool ImplementsHiResetPolarity()
        {
            return (true);
        }

        // returns if device implements the ISP_TYPE_RESET_ACTIVE_LO
        public bool ImplementsLoResetPolarity()
        {
            return (true);
        }

        // sets the reset polarity; LO or HI
        public void SetResetPolarity(int ResetPolarity)
        {
            // The value is not checked. EnableTargetOCD rejects anything other than 0 or 1.
            _ResetPolarity = ResetPolarity;
        }

        // returns the reset polarity; LO or HI
        public int GetResetPolarity()
        {
            return (_ResetPolarity);
        }

        // returns the target frequency
        // for the AT89LP this target frequency is the nominal frequency from start time
        public double GetTargetFrequency()
        {
            return (_TargetFrequency);
        }

        // returns _TargetClockDivisor
        // for the AT89LP this is the target divisor (nominal divivor)
        public uint GetTargetMaxDivisor()
        {
            return (_TargetClockDivisor);
        }

        // returns the _BaudValue
        // for the AT89LP this is the derived value from target frequency/divisor
        public byte GetBaud()
        {
            return (_BaudValue);
        }

        // this method resets the _TargetFrequency and _BaudValue 
        // and sets _ClockDivisor to 1        
        public void ResetBaud()
        {
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            _BaudValue = (byte)_CalculateBaud(_TargetFrequency, _TargetClockDivisor);
        }

        // creates the Baud using the sent in Frequency and _ClockDivisor
        // this method used for both targets
        public bool CreateBaud(double Frequency, uint Divisor)
        {
            bool Result = false;
            
            int CalculateBaudResult;

            // A zero divisor would make the ceiling term 0, and a zero frequency would divide by
            // zero. This guard returns before any stored baud state changes.
            if (Frequency == 0 || Divisor == 0)
            {
                return (false);
            }

            CalculateBaudResult = _CalculateBaud(Frequency, Divisor);

            // A ceiling term above 256 gives a value below 0, which is refused.
            if (CalculateBaudResult >= 0 && CalculateBaudResult <= 255)
            {
                _BaudValue = (byte)CalculateBaudResult;
                _TargetFrequency = Frequency;
                _TargetClockDivisor = Divisor;
                Result = true;
            }
            else
            {
                Result = false;
            }

            return (Result);
        }

        // WriteCodePage
        public bool WriteCodePage(int Page,       // 0 to NUMBER_OF_CODE_PAGES      
                                  int PageIndex,  // 0 to 127
                                  int NumberOfBytes, // NumberOfBytes > 0
                                  byte[] Buffer)     // Allocated Buffer to be Written
        {
            bool Result = false;

            byte CommandWrite = AT89LPLinkOpcodes.WRITE_CODE_PAGE;
            byte AddressHi;
            byte AddressLo;
            byte Count;
            byte[] CommandBuffer;

            // Every transfer is skipped until EnableTargetOCD sets _DebugSessionInitialized. Until
            // then this returns the default false.
            if (_DebugSessionInitialized)
            {
                // Negative values are not rejected.
                if (Page >= NUMBER_OF_CODE_PAGES)
                {
                    return (false);
                }

                // this makes sure that we abort on out-of-bounds conditions on Page Index
                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return (false);
                }

                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return (false);
                }

                // compute address
                AddressHi = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                // Values above 255 cannot get here because NumberOfBytes is capped at 128. A value
                // of 0 goes through as a count of 0.
                Count = (byte)(NumberOfBytes);

                // build command
                CommandBuffer = new byte[4 + NumberOfBytes]; // [4+0 to 4+128]
                CommandBuffer[0] = CommandWrite; // 0x50
                CommandBuffer[1] = AddressHi;  // address high
                CommandBuffer[2] = AddressLo;  // address low
                CommandBuffer[3] = Count; // 0x <# of bytes in buffer>

                // copy from source buffer to command buffer with offset of 4
                for (int i = 0; i < NumberOfBytes; ++i)
                {
                    CommandBuffer[i + 4] = Buffer[i];
                }

                // write the command (this includes the bytes that followed)
                Result = _WritePortData(CommandBuffer, 0, CommandBuffer.GetLength(0));
            }

            // this bool value can be true or false
            return (Result);
        }

        // EraseAndWriteCodePage
        public bool EraseAndWriteCodePage(int Page,       // 0 to NUMBER_OF_CODE_PAGES
                                          int PageIndex,  // 0 to 127
                                          int NumberOfBytes, // NumberOfBytes > 0
                                          byte[] Buffer)     // Allocated Buffer to be Written
        {
            bool Result = false;

            byte CommandEraseWrite = AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE;
            byte AddressHi;
            byte AddressLo;
            byte Count;
            byte[] CommandBuffer;

            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_CODE_PAGES)
                {
                    return (false);
                }

                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return (false);
                }

                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return (false);
                }

                // compute address
                AddressHi = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                Count = (byte)(NumberOfBytes);

                // build command
                CommandBuffer = new byte[4 + NumberOfBytes]; // [4+0 to 4+128]
                CommandBuffer[0] = CommandEraseWrite; // 0x70
                CommandBuffer[1] = AddressHi;  // address high
                CommandBuffer[2] = AddressLo;  // address low
                CommandBuffer[3] = Count; // 0x <# of bytes in buffer>

                // copy from source buffer to command buffer with offset of 4
                for (int i = 0; i < NumberOfBytes; ++i)
                {
                    CommandBuffer[i + 4] = Buffer[i];
                }

                // write the command (this includes the bytes that followed)
                Result = _WritePortData(CommandBuffer, 0, CommandBuffer.GetLength(0));
            }

            // this bool value can be true or false
            return (Result);
        }

        // ReadCodePages
        public byte[] ReadCodePage(int Page,
                                   int PageIndex,  // 0 to 127
                                   int NumberOfBytes) // NumberOfBytes > 0
        {
            byte[] Result = null;

            byte CommandRead = AT89LPLinkOpcodes.READ_CODE_PAGE;
            byte AddressHi;
            byte AddressLo;
            byte Count;
            byte[] CommandBuffer;

            // When no session is active this returns null without touching the port. Callers get
            // null both for that case and for out-of-range arguments.
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_CODE_PAGES)
                {
                    return (null);
                }

                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return (null);
                }

                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return (null);
                }

                // compute address
                AddressHi = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                Count = (byte)(NumberOfBytes);

                // build command
                CommandBuffer = new byte[4];
                CommandBuffer[0] = CommandRead; // 0x30
                CommandBuffer[1] = AddressHi;  // address high
                CommandBuffer[2] = AddressLo;  // address low
                CommandBuffer[3] = Count; // 0x <# of bytes in buffer>

                // write the command
                _WritePortData(CommandBuffer, 0, CommandBuffer.GetLength(0));

                // reset the result
                Result = new byte[NumberOfBytes];

                // activate the read buffer
                _ReadInBuffer(Result);
            }

            // paged read can return null byte array
            return (Result);
        }

        // WriteCodeByte
        // This method is not implemented
        public bool WriteCodeByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return (false);
        }

        // ReadCodeByte
        // This method is not implemented
        public byte[] ReadCodeByte(int Address, int NumberOfBytes)
        {
            return (null);
        }

        // WriteDataPage
        public bool WriteDataPage(int Page,       // 0 to NUMBER_OF_DATA_PAGES      
                                  int PageIndex,  // 0 to 31
                                  int NumberOfBytes, // NumberOfBytes > 0
                                  byte[] Buffer)     // Allocated Buffer to be Written
        {
            bool Result = false;

            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_DATA_PAGES)
                {
                    return (false);
                }

                if (PageIndex >= PAGE_SIZE_DATA)
                {
                    return (false);
                }

                if (NumberOfBytes > PAGE_SIZE_DATA)
                {
                    return (false);
                }

                // compute address
                byte AddressHi = _GetAddressHigh(Page, PAGE_SIZE_DATA);
                byte AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_DATA);
                byte Count = (byte)(NumberOfBytes);

                // compute command
                byte CommandWrite = AT89LPLinkOpcodes.WRITE_DATA_PAGE;

                // build command
                byte[] CommandBuffer = new byte[4 + NumberOfBytes]; // [4+0 to 4+32]
                CommandBuffer[0] = CommandWrite; // 0xD0
                CommandBuffer[1] = AddressHi;  // address high
                CommandBuffer[2] = AddressLo;  // address low
                CommandBuffer[3] = Count; // 0x <# of bytes in buffer>

                // copy from source buffer to command buffer with offset of 4
                for (int i = 0; i < NumberOfBytes; ++i)
                {
                    CommandBuffer[i + 4] = Buffer[i];
                }

                // write the command (this includes the bytes that followed)
                Result = _WritePortData(CommandBuffer, 0, CommandBuffer.GetLength(0));
            }

            return (Result);
        }

        // EraseAndWriteDataPage
        public bool EraseAndWriteDataPage(int Page,       // 0 to NUMBER_OF_DATA_PAGES
                                          int PageIndex,  // 0 to 31
                                          int NumberOfBytes, // NumberOfBytes > 0
                                          byte[] Buffer)     // Allocated Buffer to be Written
        {
            bool Result = false;

            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_DATA_PAGES)
                {
                    return (false);
                }

                if (PageIndex >= PAGE_SIZE_DATA)
                {
                    return (false);
                }

                if (NumberOfBytes > PAGE_SIZE_DATA)
                {
                    return (false);
                }

                // compute address
                byte AddressHi = _GetAddressHigh(Page, PAGE_SIZE_DATA);
                byte AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_DATA);
                byte Count = (byte)(NumberOfBytes);

                // compute command
                byte CommandEraseWrite = AT89LPLinkOpcodes.ERASE_AND_WRITE_DATA_PAGE;

                // build command
                byte[] CommandBuffer = new byte[4 + NumberOfBytes]; // [4+0 to 4+32]
                CommandBuffer[0] = CommandEraseWrite; // 0xD2
                CommandBuffer[1] = AddressHi;  // address high
                CommandBuffer[2] = AddressLo;  // address low
                CommandBuffer[3] = Count; // 0x <# of bytes in buffer>

                // copy from source buffer to command buffer with offset of 4
                for (int i = 0; i < NumberOfBytes; ++i)
                {
                    CommandBuffer[i + 4] = Buffer[i];
                }

                // write the command (this includes the bytes that followed)
                Result = _WritePortData(CommandBuffer, 0, CommandBuffer.GetLength(0));
            }

            return (Result);
        }

        // ReadDataPages
        public byte[] ReadDataPage(int Page,
                                   int PageIndex,  // 0 to 31
                                   int NumberOfBytes) // NumberOfBytes > 0
        {
            byte[] Result = null;

            if (_DebugSessionInitialized)
            {
                // prevent reading out of bounds when passed data page > NUMBER_OF_DATA_PAGES
                if (Page >= NUMBER_OF_DATA_PAGES)
                {
                    return (null);
                }

                if (PageIndex >= PAGE_SIZE_DATA)
                {
                    return (null);
                }

                if (NumberOfBytes > PAGE_SIZE_DATA)
                {
                    return (null);
                }

                // compute address
                byte AddressHi = _GetAddressHigh(Page, PAGE_SIZE_DATA);
                byte AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_DATA);
                byte Count = (byte)(NumberOfBytes);

                // compute command
                byte CommandRead = AT89LPLinkOpcodes.READ_DATA_PAGE;

                // build command
                byte[] CommandBuffer = new byte[4];
                CommandBuffer[0] = CommandRead; // 0xB0
                CommandBuffer[1] = AddressHi;  // address high
                CommandBuffer[2] = AddressLo;  // address low
                CommandBuffer[3] = Count; // 0x <# of bytes in buffer>

                // write the command
                _WritePortData(CommandBuffer, 0, CommandBuffer.GetLength(0));

                // reset the result
                Result = new byte[NumberOfBytes];

                // activate the read buffer
                _ReadInBuffer(Result);
            }

            return (Result);
        }

        // WriteDataByte
        // This method is not implemented
        public bool WriteDataByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return (false);
        }

        // ReadDataByte
        // This method is not implemented
        public byte[] ReadDataByte(int Address, int NumberOfBytes)
        {
            return (null);
        }

        // WriteUserFuses
        public bool WriteUserFuses(int PageIndex,
                                   int NumberOfBytes,
                                   byte[] Buffer)
        {
            bool Result = false;

            if (_DebugSessionInitialized)
            {
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return (false);
                }

                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return (false);
                }

                // command
                byte CommandWrite = AT89LPLinkOpcodes.WRITE_USER_FUSES;

                // compute address
                byte AddressHi = _GetAddressHigh(0x00, PAGE_SIZE_CODE);
                byte AddressLo = _GetAddressLo(0x00, PageIndex, PAGE_SIZE_CODE);
                byte Count = (byte)(NumberOfBytes);

                // build command
                byte[] CommandBuffer = new byte[4];
                CommandBuffer[0] = CommandWrite; // 0xE1
                CommandBuffer[1] = AddressHi;  // address high
                CommandBuffer[2] = AddressLo;  // address low
                CommandBuffer[3] = Count; // 0x <# of bytes in buffer>

                // write the command
                _WritePortData(CommandBuffer, 0, CommandBuffer.GetLength(0));

                // write the payload
                Result = _WritePortData(Buffer, 0, NumberOfBytes);

            }

            // we have no guarantee that if this returned true that it has written everything desired
            // that's up to the user of the external API to confirm
            return (Result);
        }

        // EraseAndWriteUserFuses
        public bool EraseAndWriteUserFuses(int PageIndex,
                                           int NumberOfBytes,
                                           byte[] Buffer)
        {
            bool Result = false;

            if (_DebugSessionInitialized)
            {
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return (false);
                }

                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return (false);
                }

                // command
                byte CommandEraseWrite = AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES;

                // compute address
                byte AddressHi = _GetAddressHigh(0x00, PAGE_SIZE_CODE);
                byte AddressLo = _GetAddressLo(0x00, PageIndex, PAGE_SIZE_CODE);
                byte Count = (byte)(NumberOfBytes);

                // build command
                byte[] CommandBuffer = new byte[4];
                CommandBuffer[0] = CommandEraseWrite; // 0xF1
                CommandBuffer[1] = AddressHi;  // address high
                CommandBuffer[2] = AddressLo;  // address low
                CommandBuffer[3] = Count; // 0x <# of bytes in buffer>

                // write the command
                _WritePortData(CommandBuffer, 0, CommandBuffer.GetLength(0));

                // write the payload
                Result = _WritePortData(Buffer, 0, NumberOfBytes);

            }

            // we have no guarantee that if this returned true that it has written everything desired
            // that's up to the user of the external API to confirm
            return (Result);
        }

        // ReadUserFuses
        public byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
        {
            byte[] Result = null;

            if (_DebugSessionInitialized)
            {
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return (null);
                }

                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return (null);
                }

                // command
                byte CommandRead = AT89LPLinkOpcodes.READ_USER_FUSES;

                // compute address
                byte AddressHi = _GetAddressHigh(0x00, PAGE_SIZE_CODE);
                byte AddressLo = _GetAddressLo(0x00, PageIndex, PAGE_SIZE_CODE);
                byte Count = (byte)(NumberOfBytes);

                // build command
                byte[] CommandBuffer = new byte[4];
                CommandBuffer[0] = CommandRead; // 0x61
                CommandBuffer[1] = AddressHi;  // address high
                CommandBuffer[2] = AddressLo;  // address low
                CommandBuffer[3] = Count; // 0x <# of bytes in buffer>

                // write the command
                _WritePortData(CommandBuffer, 0, CommandBuffer.GetLength(0));

                // reset the result
                Result = new byte[NumberOfBytes];

                // activate the read buffer
                _ReadInBuffer(Result);

                // this read is non-destructive
                // assume receiver buffer is clean
                // no confirmation from target is needed
            }

            return (Result);
        }

        // WriteHiddenFuses
        // not implemented
        public bool WriteHiddenFuses(int PageIndex,
                                     int NumberOfBytes,
                                     byte[] Buffer)
        {
            // no hidden fuses on the AT89LP51ED2
            return (false);
        }

        // EraseAndWriteHiddenFuses
        // not implemented
        public bool EraseAndWriteHiddenFuses(int PageIndex,
                                             int NumberOfBytes,
                                             byte[] Buffer)
        {
            // no hidden fuses on the AT89LP51ED2
            return (false);
        }

        // ReadHiddenFuses
        // not implemented
        public byte[] ReadHiddenFuses(int PageIndex, int NumberOfBytes)
        {
            // no hidden fuses on the AT89LP51ED2
            return (null);
        }

        // WriteLockBits
        public bool WriteLockBits(int PageIndex,
                                  int NumberOfBytes,
                                  byte[] Buffer)
        {
            bool Result = false;

            if (_DebugSessionInitialized)
            {
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return (false);
                }

                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return (false);
                }

                // command
                byte CommandWrite = AT89LPLinkOpcodes.WRITE_LOCK_BITS;

                // compute address
                byte AddressHi = _GetAddressHigh(0x00, PAGE_SIZE_CODE);
                byte AddressLo = _GetAddressLo(0x00, PageIndex, PAGE_SIZE_CODE);
                byte Count = (byte)(NumberOfBytes);

                // build command
                byte[] CommandBuffer = new byte[4];
                CommandBuffer[0] = CommandWrite; // 0xE4
                CommandBuffer[1] = AddressHi;  // address high
                CommandBuffer[2] = AddressLo;  // address low
                CommandBuffer[3] = Count; // 0x <# of bytes in buffer>

                // write the command
                _WritePortData(CommandBuffer, 0, CommandBuffer.GetLength(0));

                // write the payload
                Result = _WritePortData(Buffer, 0, NumberOfBytes);

            }

            // we have no guarantee that if this returned true that it has written everything desired
            // that's up to the user of the external API to confirm
            return (Result);
        }

        // ReadLockBits
        public byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
        {
            byte[] Result = null;

            if (_DebugSessionInitialized)
            {
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return (null);
                }

                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return (null);
                }

                // command
                byte CommandRead = AT89LPLinkOpcodes.READ_LOCK_BITS;

                // compute address
                byte AddressHi = _GetAddressHigh(0x00, PAGE_SIZE_CODE);
                byte AddressLo = _GetAddressLo(0x00, PageIndex, PAGE_SIZE_CODE);
                byte Count = (byte)(NumberOfBytes);

                // build command
                byte[] CommandBuffer = new byte[4];
                CommandBuffer[0] = CommandRead; // 0x64
                CommandBuffer[1] = AddressHi;  // address high
                CommandBuffer[2] = AddressLo;  // address low
                CommandBuffer[3] = Count; // 0x <# of bytes in buffer>

                // write the command
                _WritePortData(CommandBuffer, 0, CommandBuffer.GetLength(0));

                // reset the result
                Result = new byte[NumberOfBytes];

                // activate the read buffer
                _ReadInBuffer(Result);

                // this read is non-destructive
                // assume receiver buffer is clean
                // no confirmation from target is needed
            }

            return (Result);
        }

        // WriteLockBitsByte
        public bool WriteLockBitsByte(byte Value)
        {
            // device has no protocol to support this
            return (false);
        }

        // ReadLockBitsByte
        public byte ReadLockBitsByte()
        {
            // 0xCC is returned unchanged, because nothing is read from the device here.
            byte Result = 0xCC;

            // device has no protocol to support this
            return (Result);
        }

        // WriteUserSignature
        public bool WriteUserSignature(int Page,
                                       int PageIndex,
                                       int NumberOfBytes,
                                       byte[] Buffer)
        {
            bool Result = false;

            if (_DebugSessionInitialized)
            {
                // Signature pages are checked against the user signature page count, but the
                // address is still built with code-page size.
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                {
                    return (false);
                }

                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return (false);
                }

                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return (false);
                }

                // command
                byte CommandWrite = AT89LPLinkOpcodes.WRITE_USER_SIGNATURE;

                // compute address
                byte AddressHi = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte Count = (byte)(NumberOfBytes);

                // build command
                byte[] CommandBuffer = new byte[4];
                CommandBuffer[0] = CommandWrite; // 0x52
                CommandBuffer[1] = AddressHi;  // address high
                CommandBuffer[2] = AddressLo;  // address low
                CommandBuffer[3] = Count; // 0x <# of bytes in buffer>

                // write the command
                _WritePortData(CommandBuffer, 0, CommandBuffer.GetLength(0));

                // write the payload
                Result = _WritePortData(Buffer, 0, NumberOfBytes);
            }

            return (Result);
        }

        // EraseAndWriteUserSignature
        public bool EraseAndWriteUserSignature(int Page,
                                               int PageIndex,
                                               int NumberOfBytes,
                                               byte[] Buffer)
        {
            bool Result = false;

            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                {
                    return (false);
                }

                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return (false);
                }

                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return (false);
                }

                // command
                byte CommandEraseWrite = AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE;

                // compute address
                byte AddressHi = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte Count = (byte)(NumberOfBytes);

                // build command
                byte[] CommandBuffer = new byte[4];
                CommandBuffer[0] = CommandEraseWrite; // 0x72
                CommandBuffer[1] = AddressHi;  // address high
                CommandBuffer[2] = AddressLo;  // address low
                CommandBuffer[3] = Count; // 0x <# of bytes in buffer>

                // write the command
                _WritePortData(CommandBuffer, 0, CommandBuffer.GetLength(0));

                // write the payload
                Result = _WritePortData(Buffer, 0, NumberOfBytes);
            }

            return (Result);
        }

        // ReadUserSignature
        public byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] Result = null;

            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                {
                    return (null);
                }

                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return (null);
                }

                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return (null);
                }

                // command
                byte CommandRead = AT89LPLinkOpcodes.READ_USER_SIGNATURE;

                // compute address
                byte AddressHi = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte AddressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte Count = (byte)(NumberOfBytes);

                // build command
                byte[] CommandBuffer = new byte[4];
                CommandBuffer[0] = CommandRead; // 0x32
                CommandBuffer[1] = AddressHi;  // address high
                CommandBuffer[2] = AddressLo;  // address low
                CommandBuffer[3] = Count; // 0x <# of bytes in buffer>

                // write the command
                _WritePortData(CommandBuffer, 0, CommandBuffer.GetLength(0));

                // reset the result
                Result = new byte[NumberOfBytes];

                // activate the read buffer
                _ReadInBuffer(Result);
            }

            return (Result);
        }

        // WriteUserSignatureByte
        // not implemented
        public bool WriteUserSignatureByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return (false);
        }

        // ReadUserSignatureByte
        // not implemented
        public byte[] ReadUserSignatureByte(int Address, int NumberOfBytes)
        {
            return (null);
        }

        // WriteAtmelSignature
        // the Atmel signature is read only
        public bool WriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return (false);
        }

        // EraseAndWriteAtmelSignature
        // the Atmel signature is read only
        public bool EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return (false);
        }

        // ReadAtmelSignature
        public byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] Result = null;

            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_ATMEL_SIGNATURE_PAGES)
                {
                    return (null);
                }

                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return (null);
                }

                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return (null);
                }

                // command
                byte CommandRead = AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE;

                // compute address
                byte AddressHi = _GetAddressHigh(0x00, PAGE_SIZE_CODE);
                byte AddressLo = _GetAddressLo(0x00, PageIndex, PAGE_SIZE_CODE);
                byte Count = (byte)(NumberOfBytes);

                // build command
                byte[] CommandBuffer = new byte[4];
                CommandBuffer[0] = CommandRead; // 0x38
                CommandBuffer[1] = AddressHi;  // address high
                CommandBuffer[2] = AddressLo;  // address low
                CommandBuffer[3] = Count; // 0x <# of bytes in buffer>

                // write the command
                _WritePortData(CommandBuffer, 0, CommandBuffer.GetLength(0));

                // reset the result
                Result = new byte[NumberOfBytes];

                // activate the read buffer
                _ReadInBuffer(Result);
            }

            return (Result);
        }

        // ReadAtmelSignatureByte
        // not implemented
        public byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
        {
            return (null);
        }

        // WriteMonitorRow
        public bool WriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool Result = false;

            if (_DebugSessionInitialized)
            {
                // compute addresses
                byte AddressHi = (byte)(Address >> 8);
                byte AddressLo = (byte)(Address & 0xFF);
                byte Count = (byte)(NumberOfBytes);

                // build command
                byte[] CommandBuffer = new byte[4];
                CommandBuffer[0] = AT89LPLinkOpcodes.WRITE_MROW;
                CommandBuffer[1] = AddressHi;
                CommandBuffer[2] = AddressLo;
                CommandBuffer[3] = Count;

                // command followed by the payload
                byte[] PortBuffer = new byte[CommandBuffer.GetLength(0) + NumberOfBytes];
                // The header and payload are sent in one write, like the code page writes.
                for (int i = 0; i < PortBuffer.GetLength(0); ++i)
                {
                    if (i < CommandBuffer.GetLength(0))
                    {
                        PortBuffer[i] = CommandBuffer[i];
                    }
                    else
                    {
                        PortBuffer[i] = Buffer[i - CommandBuffer.GetLength(0)];
                    }
                }

                Result = _WritePortData(PortBuffer, 0, PortBuffer.GetLength(0));
            }

            return (Result);
        }

        // EraseAndWriteMonitorRow
        public bool EraseAndWriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool Result = false;

            if (_DebugSessionInitialized)
            {
                // compute addresses
                byte AddressHi = (byte)(Address >> 8);
                byte AddressLo = (byte)(Address & 0xFF);
                byte Count = (byte)(NumberOfBytes);

                // build command
                byte[] CommandBuffer = new byte[4];
                CommandBuffer[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_MROW;
                CommandBuffer[1] = AddressHi;
                CommandBuffer[2] = AddressLo;
                CommandBuffer[3] = Count;

                // command followed by the payload
                byte[] PortBuffer = new byte[CommandBuffer.GetLength(0) + NumberOfBytes];
                for (int i = 0; i < PortBuffer.GetLength(0); ++i)
                {
                    if (i < CommandBuffer.GetLength(0))
                    {
                        PortBuffer[i] = CommandBuffer[i];
                    }
                    else
                    {
                        PortBuffer[i] = Buffer[i - CommandBuffer.GetLength(0)];
                    }
                }

                Result = _WritePortData(PortBuffer, 0, PortBuffer.GetLength(0));
            }

            return (Result);
        }

        // ReadMonitorRow
        public byte[] ReadMonitorRow(int Address, int NumberOfBytes)
        {
            byte[] Result = null;

            if (_DebugSessionInitialized)
            {
                // compute addresses
                byte AddressHi = (byte)(Address >> 8);
                byte AddressLo = (byte)(Address & 0xFF);
                byte Count = (byte)(NumberOfBytes);

                // build command
                byte[] CommandBuffer = new byte[4];
                CommandBuffer[0] = AT89LPLinkOpcodes.READ_MROW;
                CommandBuffer[1] = AddressHi;
                CommandBuffer[2] = AddressLo;
                CommandBuffer[3] = Count;

                // write the command
                _WritePortData(CommandBuffer, 0, CommandBuffer.GetLength(0));

                // reset the result
                Result = new byte[NumberOfBytes];

                // activate the read buffer
                _ReadInBuffer(Result);
            }

            return (Result);
        }

        // writes the SFR map table to the link, one entry at a time
        public bool WriteSFRMapTable()
        {
            if (!_DebugSessionInitialized)
            {
                return (false);
            }

            // Each entry goes out as a 0x70 link-control byte followed by an index and value pair.
            // Sending stops at the first failed write, so an early failure leaves only part of the
            // table on the link.
            for (int i = 0; i < LP51ED2_SFR_MAP.GetLength(0); ++i)
            {
                byte[] CommandLinkControl = { AT89LPLinkOpcodes.WRITE_SFR_MAP_TABLE };
                if (!_WritePortLinkControl(CommandLinkControl, 0, 1))
                {
                    return (false);
                }

                // entry index followed by the map value
                byte SFRValue = (byte)LP51ED2_SFR_MAP.GetValue(i);
                // The index is sent as a byte, which holds up because the map has 16 entries.
                byte[] EntryBuffer = { (byte)i, SFRValue };
                if (!_WritePortData(EntryBuffer, 0, EntryBuffer.GetLength(0)))
                {
                    return (false);
                }
            }

            return (true);
        }

        // THIS METHOD SHOULD ONLY BE CALLED BY POLNG
        // AFTER LINK RESET IS INVOKED
        public override bool EnableTargetOCD(int ClockSource, int LinkVersion)
        {
            // bools returned from methods
            bool ResultBool;

            // byte return types
            byte ResultByteA;
            byte ResultByteB;
            byte TargetISPType;

            // byte arrays
            byte[] OpCodes = new byte[1];
            byte[] ClockSourceBuffer;

            // standard counters
            int i;
            uint ResultSizeA;
            int Status;

            // Write the OCD write block opcode
            OpCodes[0] = AT89LPLinkOpcodes.LINK_RESET;

            // The order of this exchange matters: 0x80, a one-second pause, then 0x55, which must
            // be echoed back as 0x55.
            ResultBool = _InterfacePortTalk.Write(OpCodes, 0, 1);
            if (!ResultBool)
            {
                return (false);
            }

            // wait 1000ms
            Thread.Sleep(1000);
            OpCodes[0] = AT89LPLinkOpcodes.LINK_HANDSHAKE;

            // Send password commmand
            ResultBool = _InterfacePortTalk.Write(OpCodes, 0, 1);
            if (!ResultBool)
            {
                return (false);
            }

            ResultByteA = _InterfacePortTalk.Read();
            if (ResultByteA != AT89LPLinkOpcodes.LINK_HANDSHAKE)
            {
                return (false);
            }
            // With link version 2 there is an extra 0xAA exchange. An echo of 0xAA fails here, and
            // only 0x55 lets it go on.
            if (LinkVersion == AT89LPLinkOpcodes.LINK_VERSION2)
            {
                OpCodes[0] = AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2;

                ResultBool = _InterfacePortTalk.Write(OpCodes, 0, 1);
                if (!ResultBool)
                {
                    return (false);
                }
                ResultByteA = _InterfacePortTalk.Read();

                if (ResultByteA == AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2)
                {
                    return (false);
                }

                if (ResultByteA != AT89LPLinkOpcodes.LINK_HANDSHAKE)
                {
                    return (false);
                }
            }
            OpCodes[0] = AT89LPLinkOpcodes.LINK_HANDSHAKE_ISP;
            // Write the OCD Command to bring the Link into OCD mode
            ResultBool = _InterfacePortTalk.Write(OpCodes, 0, 1);
            if (!ResultBool)
            {
                return (false);
            }

            byte[] CommandLinkControl = { AT89LPLinkOpcodes.SET_BAUD_RATE };
            ResultBool = _WritePortLinkControl(CommandLinkControl, 0, 1);
            if (!ResultBool)
            {
                return (false);
            }

            // The baud is put back to the 8 MHz, divisor 1 value before it is sent, so any earlier
            // CreateBaud setting is thrown away for this start-up.
            ResetBaud();
            // Write the BaudValue based on the target frequency and Baud Value
            byte[] MasterBaudBuffer = { _BaudValue };

            // send the master baud data
            ResultBool = _WritePortData(MasterBaudBuffer, 0, 1);
            if (!ResultBool)
            {
                return (false);
            }

            // The power supply provides 2.7V; Therefore the default setting of 
            // ActiveLO is used. When the AT89LPxxx devices are set to ActiveHI,
            // The target cannot communicate with the Splinter device
            SetResetPolarity(DEFAULT_RESET_POLARITY);
            TargetISPType = 0x00;

            if (_ResetPolarity == LO_RESET_POLARITY)
            {
                // Reset Polarity for the target is Active Lo
                TargetISPType = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else if (_ResetPolarity == HI_RESET_POLARITY)
            {
                // Reset Polarity for the target is Active HI
                TargetISPType = ISP_TYPE_RESET_ACTIVE_HI;
            }
            else
            {
                // Invalid Reset Polarity
                return (false);
            }

            byte[] CommandSetThreeWire = { AT89LPLinkOpcodes.SET_TARGET_WR_TYPE };
            ResultBool = _WritePortLinkControl(CommandSetThreeWire, 0, 1);
            if (!ResultBool)
            {
                return (false);
            }

            ClockSourceBuffer = new byte[1];
            ClockSourceBuffer[0] = TargetISPType;
            // Write the Target ISP Type (Active LO or Active HI)
            ResultBool = _WritePortData(ClockSourceBuffer, 0, 1);
            if (!ResultBool)
            {
                return (false);
            }

            // Test for Serial Port Read/Write
            Trace.WriteLine("About to write AT89LPLinkOpcodes.TEST_BREAK");
            OpCodes[0] = AT89LPLinkOpcodes.TEST_BREAK;
            ResultBool = _WritePortData(OpCodes, 0, 1);
            if (!ResultBool)
            {
                return (false);
            }

            // Test for Serial Port Read/Write
            Trace.WriteLine("About to to read after write AT89LPLinkOpcodes.TEST_BREAK");
            ResultByteB = _InterfacePortTalk.Read();
            // After the 0xC0 test byte, the link has to answer 0xF0 before the session counts as
            // usable.
            if (ResultByteB != AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE)
            {
                return (false);
            }

            // The session flag has to be set before ResetTargetAndResume and the fuse reads below,
            // because those return null or false while it is clear. If a later step fails, the
            // flag stays set.
            _DebugSessionInitialized = true;

            // Perform cold start reset and enter OCD in LP target
            Trace.WriteLine("About to call ResetTargetAndResume()");
            ResultBool = ResetTargetAndResume();
            if (!ResultBool)
            {
                return (false);
            }

            // Test for Serial Port Read/Write
            Trace.WriteLine("About to read after ResetTargetAndResume()");
            ResultByteB = _InterfacePortTalk.Read();
            if (ResultByteB != 0x00)
            {
                return (false);
            }

            Trace.WriteLine("About to check _GetBytesInBuffer() after ResetTargetAndResume()");
            // Any leftover byte in the receive buffer makes this fail, so that later reads line up
            // with their commands.
            if (_GetBytesInBuffer() != 0)
            {
                return (false);
            }

            Trace.WriteLine("Calling EnterProgramming");
            ResultBool = EnterProgramming();
            if (!ResultBool)
            {
                return (false);
            }

            // Enable Programming
            Trace.WriteLine("Calling read ProgrammingEnable()");
            ResultBool = ProgrammingEnable();
            if (!ResultBool)
            {
                return (false);
            }

            // Perform a Chip Erase on the 89LP target device
            ResultBool = ChipErase();
            if (!ResultBool)
            {
                return (false);
            }

            // read 0-64 from the target
            byte[] FuseBufferLow = ReadUserFuses(0x0, 0x40);
            // read 64-128 from the target
            byte[] FuseBufferHigh = ReadUserFuses(0x40, 0x40);

            // Fuse bytes 4 and 9 are forced before the write-back. Byte 9 is checked against 0x00
            // after the read-back.
            FuseBufferLow[0x4] = 0xFF;
            FuseBufferLow[0x9] = 0x00;

            // ClockSource 0 to 3 picks the 0x00 or 0xFF pattern for fuse bytes 0 and 1. Any other
            // value leaves those bytes as they were read.
            if (ClockSource == 0)
            {
                FuseBufferLow[0] = 0;
                FuseBufferLow[1] = 0;
            }
            else if (ClockSource == 1)
            {
                FuseBufferLow[0] = 255;
                FuseBufferLow[1] = 0;
            }
            else if (ClockSource == 2)
            {
                FuseBufferLow[0] = 0;
                FuseBufferLow[1] = 255;
            }
            else if (ClockSource == 3)
            {
                FuseBufferLow[0] = 255;
                FuseBufferLow[1] = 255;
            }

            // printout the entire low fuse buffer
            Trace.WriteLine("---> Printing first half page of fuse buffer");
            for (i = 0; i < 0x40; ++i)
            {
                Trace.WriteLine("Writing back at: 0x" + FuseBufferLow[i].ToString("X2"));
            }
            Trace.WriteLine("---> Done printing first half page of fuse buffer");

            // write FuseBufferLow into target
            Trace.WriteLine("Calling EraseAndWriteUserFuses");
            // The low half is written with erase-and-write and the high half with write only, in
            // that order.
            ResultBool = EraseAndWriteUserFuses(0x0, 0x40, FuseBufferLow);
            if (!ResultBool)
            {
                return (false);
            }

            // statement needed to allow device to finish writing user fuses
            Trace.WriteLine("Calling ReadFirmwareStatus");
            // The status read is what lets the device finish the fuse write before the next
            // command. Its result is ignored.
            ReadFirmwareStatus();
            Trace.WriteLine("Calling WriteUserFuses");
            ResultBool = WriteUserFuses(0x40, 0x40, FuseBufferHigh);
            if (!ResultBool)
            {
                return (false);
            }

            // statement needed to allow device to finish writing user fuses
            Trace.WriteLine("Calling ReadFirmwareStatus");
            ReadFirmwareStatus();
            // Read the value back that we wrote
            Trace.WriteLine("Calling ReadUserFuses so that I can verify what I just wrote");
            byte[] FuseBufferLowR = ReadUserFuses(0x0, 0x40);
            // read 64-128 from the target
            byte[] FuseBufferHighR = ReadUserFuses(0x40, 0x40);

            // Mismatches are only traced here. The pass or fail decision comes later from the
            // read-back buffer.
            for (ResultSizeA = 0x00; ResultSizeA < 0x40; ++ResultSizeA)
            {
                if (FuseBufferLow[ResultSizeA] != FuseBufferLowR[ResultSizeA])
                {
                    Trace.WriteLine("Error in verify fuse write @ index: " +
                        ResultSizeA.ToString() + " . I wrote: 0x" + FuseBufferLow[ResultSizeA].ToString("X2") +
                        " I read: 0x" + FuseBufferLowR[ResultSizeA].ToString("X2") + ".");
                }
            }
            for (ResultSizeA = 0x00; ResultSizeA < 0x40; ++ResultSizeA)
            {
                if (FuseBufferHigh[ResultSizeA] != FuseBufferHighR[ResultSizeA])
                {
                    Trace.WriteLine("Error in verify fuse write @ index: " +
                        (ResultSizeA + 0x40).ToString() + " . I wrote: 0x" + FuseBufferHigh[ResultSizeA].ToString("X2") +
                        " I read: 0x" + FuseBufferHighR[ResultSizeA].ToString("X2") + ".");
                }
            }
            Trace.WriteLine("Done testing the fuses that I wrote");

            // Resume execution in target (do not Read StatusByte)
            Trace.WriteLine("Calling ExitProgrammingAndResume");
            // The status is not read inside this call. It is waited for below, and exactly one
            // byte is expected.
            ExitProgrammingAndResume();

            // Wait On Byte should equal 1 here
            Status = _WaitOnByteInBuffer();
            if (Status != 1)
            {
                return (false);
            }

            // Check Status Byte Here
            ResultByteB = _GetStatusByteInBuffer();
            if (ResultByteB != 0x00)
            {
                return (false);
            }

            ResultSizeA = 0;
            ResultSizeA = _InterfacePortTalk.GetBytesInBuffer();
            if (ResultSizeA != 0)
            {
                // Readin Clock Source Error
                return (false);
            }

            // read back to verify fuses
            if (FuseBufferLowR[0x9] != 0x00)
            {
                return (false);
            }
            if (ClockSource == 0 &&
               (FuseBufferLowR[0x0] != 0x00 || FuseBufferLowR[0x1] != 0x00))
            {
                return (false);
            }
            else if (ClockSource == 1 &&
               (FuseBufferLowR[0x0] != 0xFF || FuseBufferLowR[0x1] != 0x00))
            {
                return (false);
            }
            else if (ClockSource == 2 &&
               (FuseBufferLowR[0x0] != 0x00 || FuseBufferLowR[0x1] != 0xFF))
            {
                return (false);
            }
            else if (ClockSource == 3 &&
               (FuseBufferLowR[0x0] != 0xFF || FuseBufferLowR[0x1] != 0xFF))
            {
                return (false);
            }
            Trace.WriteLine("Successfully returning from EnableTargetOcd(). There are: " + ResultSizeA.ToString() + " on the serial port.");
            return (true);
        }

        /// <summary>
        /// Client type 0x01 always sends 0x01. Other clients send the ISP type for the current
        /// reset polarity.
        /// </summary>
        public byte ResetLink(byte ClientType, int LinkVersion)
        {
            byte BaudValue = 0;

            if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
            {
                BaudValue = 0x01;
            }
            else
            {
                // _ResetPolarity is compared with the ISP type constants. This only matches while
                // LO polarity and the active-LO type are both 0.
                if (_ResetPolarity == ISP_TYPE_RESET_ACTIVE_LO)
                {
                    BaudValue = 0x00;
                }
                else
                {
                    BaudValue = 0x10;
                }
            }

            return (ResetLinkCore(ClientType, LinkVersion, BaudValue));
        }
        #region Private Methods
        private static byte _GetAddressHigh(int Page, int PageSize)
        {
            byte AddressHighResult = 0;

            uint AddressTempA = 0;

            // The page size has to match PAGE_SIZE_CODE or PAGE_SIZE_DATA exactly. Any other value
            // gives 0.
            if (PageSize == PAGE_SIZE_CODE)
            {
                // Code pages are 128 bytes, so the page number moves up by 7 bits. For page 0x1FF
                // the address is 0xFF80, which gives a high byte of 0xFF.
                AddressTempA = (uint)Page << 7;
            }
            else if (PageSize == PAGE_SIZE_DATA)
            {
                // Data pages are 32 bytes, so the page number moves up by 5 bits. For page 0x7F
                // the address is 0x0FE0, which gives a high byte of 0x0F.
                AddressTempA = (uint)Page << 5;
            }
            else
            {
                // should not happen
                return (0);
            }

            // Only bits 8 to 15 are kept, so a page number that moves past 16 bits loses its upper
            // part.
            uint AddressTempB = AddressTempA & 0xFF00;
            AddressHighResult = (byte)(AddressTempB >> 8);

            return (AddressHighResult);
        }

        private static byte _GetAddressLo(int Page, int PageIndex, int PageSize)
        {
            byte AddressLoResult = 0;

            uint AddressTempA = 0;

            // This uses the same page-size dispatch as _GetAddressHigh, and both must shift the
            // page by the same amount so the two bytes form one address.
            if (PageSize == PAGE_SIZE_CODE)
            {
                AddressTempA = (uint)Page << 7;
            }
            else if (PageSize == PAGE_SIZE_DATA)
            {
                AddressTempA = (uint)Page << 5;
            }
            else
            {
                // should not happen
                return (0);
            }

            uint AddressTempB = AddressTempA & 0x00FF;
            // PageIndex is ORed in rather than added, so the low byte is only right while
            // PageIndex stays below the page size. For code page 3 with index 5, the low byte is
            // (0x180 & 0xFF) | 5 = 0x85.
            AddressLoResult = (byte)(AddressTempB | (byte)PageIndex);

            return (AddressLoResult);
        }

        // returns the number of SFR registers.
        private int _GetNumberOfSFRRegisters()
        {
            int Result = 0;
            uint TempSFR = 0;

            // The map is walked as 16 bytes of 8 bits each, giving 128 SFR slots. The count is the
            // number of 1 bits across those bytes.
            for (int i = 0; i < 16; ++i)
            {
                TempSFR = LP51ED2_SFR_MAP[i];
                for (int j = 0; j < 8; ++j)
                {
                    uint TempSFRBit = (uint)(TempSFR >> j);
                    if ((TempSFRBit & 0x1) == 0x01)
                    {
                        Result = Result + 1;
                    }
                }
            }
            return (Result);
        }

        // returns the ISP_TYPE_RESET_ACTIVE_HI or _LO
        private byte _GetTargetISPType()
        {
            byte Result = 0;
            if (_ResetPolarity == ISP_TYPE_RESET_ACTIVE_LO)
            {
                Result = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else
            {
                Result = ISP_TYPE_RESET_ACTIVE_HI;
            }

            return (Result);
        }

        // TargetFrequency.
        // TargetDivisor.
        // Result of this forula is a byte-sized number
        // 256 - ceil((44.236 * Divisor) / (TargetFreq))
        private int _CalculateBaud(double TargetFrequency, uint TargetDivisor)
        {
            int Result = 0;
            // Worked example at reset values: 44.236 * 1 / 8.0 = 5.5295, ceil gives 6, and 256 - 6
            // = 250 (0xFA). A larger divisor or a lower frequency makes the subtracted term grow
            // and the baud byte shrink.
            int ResultTemp = (int)Math.Ceiling(((44.236 * (double)TargetDivisor) / (double)TargetFrequency));
            // The subtraction is done in int, so any ResultTemp above 256 gives a value below 0.
            Result = 256 - ResultTemp;

            // Result is valid w/i bounds; checking done in CreateBaud method
            return (Result);
        }
        #endregion Private Methods

        #region Method Registration
        // Register Function is only called when COM API related interface names
        // or input / output parameters are changed. Otherwise, Register function
        // should not be included (for future/extended interface definitions)
        [ComVisible(true)]
        [ComRegisterFunction]
        public static void RegisterFunction(Type t)
        {

            Console.WriteLine("Invoked by the system since Registration is occuring ...");
            string KeyName;
            RegistryKey rk;

            // The GUID comes from the registered type, so this method works for whatever class COM
            // registration passes in.
            Guid g = t.GUID;
            Console.WriteLine(g.ToString());

            KeyName = "\\CLSID\\{" + t.GUID.ToString()
               + "}\\" + "Implemented Categories";

            // The subkey is only added when the class's Implemented Categories key already exists.
            // Otherwise nothing is changed.
            rk = Registry.ClassesRoot.OpenSubKey(KeyName, true);

            if (rk != null)
            {
                rk.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }
        }

        [ComUnregisterFunction]
        [ComVisible(true)]
        public static void UnRegisterFunction(Type t)
        {
            Console.WriteLine("Invoked by the system since Unregistration is occuring ...");
            string KeyName = "\\CLSID\\{" + t.GUID.ToString()
               + "}\\" + "Implemented Categories";

            RegistryKey rk = Registry.ClassesRoot.OpenSubKey(KeyName, true);

            if (rk != null)
            {
                // DeleteSubKey throws if the category subkey is missing.
                rk.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }
        }
        #endregion
    }
}
