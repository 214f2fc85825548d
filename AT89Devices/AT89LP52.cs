/*
 * Models one AT89LP-family target for a host programming link: fixed memory geometry and identity
 * values come from getters, while reset polarity, target frequency, clock divisor and the derived
 * baud byte form its mutable state. Page operations check page, index and count against the page
 * constants, pack page and index into a two-byte address, and send an opcode, address and count
 * header through _WritePortData; reads then fill a buffer of the requested size via _ReadInBuffer.
 * None of them act unless _DebugSessionInitialized is set. ResetLink picks an ISP type from the
 * client type and the stored polarity, and OCD and byte-level members return fixed 0x00, false or
 * null.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace AT89Devices
{
    public class AT89LP52 : AT89LPCoreOcd, ILPStatus , ILPCommon , IOCDAT89LP
    {

        public const string Vendor = "Atmel";
        public const string DeviceType = "AT89LP";
        public const string DeviceName = "AT89LP52";
        public const string DeviceDescription = "This is a short description of AT89LP52";     

        public const string FlashCODELabel = "(8kB x 8 FLASH/Code)";
        public const string FlashDATALabel = "(256B x 8 FLASH/Data)";

        // Code/Data info
        public const UInt32 CODE_FLASHBASE = 0x0000;
        /// <summary>
        /// 0x2000 is 8192 bytes, which is exactly NUMBER_OF_CODE_PAGES (64) times PAGE_SIZE_CODE
        /// (128), so the page checks in the code-page methods cover the whole flash length.
        /// </summary>
        public const UInt32 CODE_FLASHLEN = 0x2000;
        public const UInt32 DATA_FLASHBASE = 0x0000;
        /// <summary>
        /// 0x100 is 256 bytes, which is NUMBER_OF_DATA_PAGES (2) times PAGE_SIZE_DATA (128). Code
        /// and data flash both start at 0, so the two spaces are told apart by the opcode sent, not
        /// by the address.
        /// </summary>
        public const UInt32 DATA_FLASHLEN = 0x100;

        public const UInt32 EDATABASE = 0x0000;
        public const UInt32 EDATALEN = 0x0000;  // The devices DOESN'T HAVE an external data memory space
        /// <summary>
        /// These extended-data values are only reported through GetXDataBase and GetXDataLength; no
        /// page command in this class builds an address from them.
        /// </summary>
        public const UInt32 XDATABASE = 0x100;
        public const UInt32 XDATALEN = 0x10000;


        // Signatures
        public const UInt32 ATMEL_SIGNATURE_BASE = 0x0000;
        /// <summary>
        /// Reported only by GetUserSignatureBase. The user-signature page commands build their
        /// address from Page and PageIndex alone, with the high byte forced to 0x00, so this base
        /// never enters the command header.
        /// </summary>
        public const UInt32 USER_SIGNATURE_BASE = 0x000100;


        // Page Size info ...
        public const int PAGE_SIZE_CODE = 128;
        /// <summary>
        /// Together with PAGE_SIZE_CODE this fixes the valid code page numbers at 0 to 63, the
        /// range the code-page methods test with Page &gt;= NUMBER_OF_CODE_PAGES.
        /// </summary>
        public const int NUMBER_OF_CODE_PAGES = 64;	
        // flash mem/data aka eeprom
        public const int PAGE_SIZE_DATA = 128;
        /// <summary>
        /// Data page numbers 0 and 1 are the only ones that pass the data-page checks, so every
        /// data address fits in the low byte (0x00 to 0xFF).
        /// </summary>
        public const int NUMBER_OF_DATA_PAGES = 2;


        public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 1;
        /// <summary>
        /// Two pages of 128 bytes give 256 user-signature bytes, which _GetAddressLo covers exactly
        /// in one byte: page 0 maps to 0x00 to 0x7F and page 1 to 0x80 to 0xFF.
        /// </summary>
        public const int NUMBER_OF_USER_SIGNATURE_PAGES = 2;


        /// <summary>
        /// Used by the constructor and ResetBaud as the frequency passed to _CalculateBaud; with
        /// divisor 1 it yields the baud byte 232.
        /// </summary>
        public const double DEFAULT_TARGET_FREQUENCY = 1.8432;


        /// <summary>
        /// Reported to callers by GetBlankValue as the value of erased memory; nothing in this
        /// class compares against it.
        /// </summary>
        public const byte BLANKVAL = 0xff;

        /// <summary>
        /// These four flags are returned unchanged by GetHasCodeMemory, GetHasDataMemory,
        /// GetHasEDataMemory and GetHasOCD.
        /// </summary>
        public const bool CODE = true	;
        public const bool DATA = true	;
        public const bool EDATA = false	;
        public const bool IMPLEMENTS_OCD = false;

       
        // this is mask to read/write using ocd in the cmd field (bit 0)
        private const byte OCD_WR_TYPE = 0x00;


        // Below are reset pin defaults ....
        private const int DEFAULT_RESET_POLARITY = 0;
        /// <summary>
        /// ResetLink and _GetTargetISPType compare the stored polarity only against
        /// LO_RESET_POLARITY; every other stored value, including HI_RESET_POLARITY, selects the
        /// active-high ISP type.
        /// </summary>
        private const int LO_RESET_POLARITY = 0;
        private const int HI_RESET_POLARITY = 1;
        /// <summary>
        /// Returned as they stand by ImplementsLoResetPolarity and ImplementsHiResetPolarity;
        /// SetResetPolarity does not consult them.
        /// </summary>
        private const bool IMPLEMENTS_LO_RESET_POLARITY = true;
        private const bool IMPLEMENTS_HI_RESET_POLARITY = true;


        /// <summary>
        /// ISP type bytes handed to ResetLinkCore by ResetLink; which one is sent depends on
        /// _ResetPolarity, and an OCD client gets 0x00 instead of either.
        /// </summary>
        private const byte ISP_TYPE_RESET_ACTIVE_LO = 0x04;
        private const byte ISP_TYPE_RESET_ACTIVE_HI = 0x14;

        // instance variable to keep track of ISP
        private int _ResetPolarity;

        // Diagnostics ... // These are reported under Port Status ...
        private string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";
         /// <summary>
         /// Returned verbatim by GetDeviceClientBuild and GetDeviceBuild; the existing comment
         /// notes they are shown under port status.
         /// </summary>
         private string _DeviceBuild = "LP52. Blue.";

         // variable keep track of target baud setting
         private double _TargetFrequency;
         /// <summary>
         /// Starts at 1 and changes only when CreateBaud accepts a new frequency and divisor pair
         /// or when ResetBaud sets it back to 1.
         /// </summary>
         private UInt32 _TargetClockDivisor;



         // AtmelSignature array
         private readonly byte[] LP52AtmelSignature = { 0x1E, 0x54, 0x06 };

       



        // Constructor ...
        public AT89LP52()
        {
            // Set default reset polarity ...
            _ResetPolarity = DEFAULT_RESET_POLARITY;

            // Init Target frequency and divisor ...
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            // Frequency and divisor are stored before the baud byte is derived so the three fields
            // describe the same setting from the start; ResetBaud repeats the same three
            // assignments.
            _TargetClockDivisor = 1;

            // Calculate baud
            _BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, _TargetClockDivisor);

        }

        #region  ILPCommon Interface Methods...
	
	    // version and build info..
        public string GetDeviceClientBuild()
        {
            return _DeviceClientBuild;
        }
        public string GetDeviceBuild()
        {
            return _DeviceBuild;
        }

        // General  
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
            // Returns the readonly field's array itself; readonly fixes the reference, not the
            // contents, so a caller writing into the returned array changes what later calls
            // return.
            return LP52AtmelSignature;
        }
        public string GetDeviceDescription()
        {
            return DeviceDescription;
        }

        // Flash size
        public string GetDeviceFlashLabel()
        {
            // The label strings are display text only; the sizes used for checks come from the
            // numeric constants.
            return FlashCODELabel;
        }
        public string GetDeviceEERomLabel()
        {
            return FlashDATALabel;
        }
        public UInt32 GetFlashBase()
        {
            return CODE_FLASHBASE;
        }

        // Code and Data Base info ... (Addresses)
        public UInt32 GetFlashLength()
        {
            return CODE_FLASHLEN;
        }
        /// <summary>
        /// Despite the EERom naming, these two getters return the data flash base and length (0 and
        /// 0x100).
        /// </summary>
        public  UInt32 GetEERomhBase()
        {
             return DATA_FLASHBASE;
        }
        public UInt32 GetEERomLength()
        {
            return DATA_FLASHLEN;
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

        // Page Size info ...
        public  int GetPageSizeCode()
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

        // Signatures 
        public int GetNumberOfAtmelSignaturePages()
        {
            return NUMBER_OF_ATMEL_SIGNATURE_PAGES;
        }
        public int GetNumberOfUserSignaturePages()
        {
            return NUMBER_OF_USER_SIGNATURE_PAGES;
        }

        // Signatures (No SBV is implemented in this device)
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
            // Delegates to _GetNumberOfSFRRegisters, which returns 0, in line with GetSFRMap
            // returning null and ImplementsSFRRegister returning false for every register.
            return _GetNumberOfSFRRegisters();
        }

        public byte[] GetSFRMap()
        {
            // AT89LP52 does not implement SFR map!
            return null;
        }
        /// <summary>
        /// Rejects any map, including null, without reading it, so callers always get false.
        /// </summary>
        public bool SetSFRMap(byte[] SFRMap)
        {
            // AT89LP52 does not implement SFR map!
            return false;
        }
        public bool ImplementsSFRRegister(byte SFRRegister)
        {
            // the device does not implement SFR Map!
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
        public void SetResetPolarity(int ResetPolarity)
        {
            // Stores the value without range checking; any value other than 0 later behaves as
            // active-high in ResetLink.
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
        public UInt32 GetTargetMaxDivisor()
        {
            // Returns the divisor last accepted by CreateBaud (or 1 after construction or
            // ResetBaud), not a separately stored maximum.
            return _TargetClockDivisor;
        }

        // supports changing the configured baud rate on the target ...
        public byte GetBaud()
        {
            // Returns the cached byte; it is recomputed only by the constructor, ResetBaud and a
            // successful CreateBaud, so changing frequency elsewhere would not alter it.
            return _BaudValue;
        }
        public void ResetBaud()
        {

            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            // Restores the constructor's state: 1.8432 and divisor 1 give 232 again, whatever
            // CreateBaud stored before.
            _BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, _TargetClockDivisor);

        }
        public bool CreateBaud(double Frequency, UInt32 Divisor)
        {
            bool Result = false;

            // Rejecting a zero frequency keeps _CalculateBaud from dividing by zero; a zero
            // divisor would make the quotient 0 and the result 256, which the range check would
            // refuse anyway.
            if ((Frequency == 0) || (Divisor == 0))
            {
                return false;
            }

            // Kept as int rather than byte so an out-of-range result survives for the check below.
            // Example: 11.0592 with divisor 1 gives 256 minus 4, which is 252 and accepted; 1.8432
            // with divisor 12 gives 256 minus 288, which is -32 and refused.
            int NewByte = _CalculateBaud(Frequency, Divisor);

            if (NewByte >= 0 && NewByte <= 255)
            {
                // All three fields are written together only on success, so after a refused
                // request the previous frequency, divisor and baud byte stay in effect as a
                // matching set.
                _BaudValue = (byte)NewByte;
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
        #endregion 

        /****************************************************************************/
        /***                       IOCDAT89LP METHODS                            ***/
        /**************************************************************************/
        // OCD commands ... these are not supported by this device
        public override byte ForceBreak()
        {          
            // This override and the others up to WriteCodeFdataLocation do no I/O; reads return
            // 0x00 and writes or commands return false, so a caller cannot tell a refused request
            // from a stored zero.
            return 0x00;
        }
        public override bool ResumeAndExecuteSingleStep()
        {
            return false;
        }
        public override bool ResumeAndRunBySteps()
        {
            return false;

        }
        public override byte RdR0()
        {
            return 0x00;
        }

        public override bool WrR0(byte Value)
        {
            return false;
        }
        public override byte ReadRamLocation(byte Location)
        {
            return 0x00;
        }
        public override bool WriteRamLocation(byte Location, byte Value)
        {
            return false;
        }
        public override byte RdACC()
        {
            return 0x00;
        }
        public override byte ReadSFRLocation(byte Location)
        {
            return 0x00;
        }
        public override bool WriteSFRLocation(byte Location, byte Value)
        {
            return false;
        }
        public override byte ReadXRamLocation() 
        {
            return 0x00;
        }
        public override bool WriteXRamLocation(byte Value) 
        {
            return false;
        }
        public override byte ReadCodeLocation(byte Offset) 
        {
            return 0x00;
        }
        public override bool AndSFRLocation(byte Location, byte Mask) 
        {
            return false;
        }
        public override bool OrSFRLocation(byte Location, byte Mask) 
        {
            return false;
        }
        public override bool WriteCodeFdataLocation(byte Value)
        {
            return false;
        }


        #region  IOCDAT89LP Interface Methods...

        /// <summary>
        /// Sends one frame of opcode, address high, address low, count and then the data. Page must
        /// be below 64, PageIndex below 128 and NumberOfBytes at most 128, which also keeps the
        /// count within a byte. With no debug session it returns false without sending.
        /// </summary>
        public bool WriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {

            bool Result = false;

            if (_DebugSessionInitialized)
            {
                // check page ...                      
                if (Page >= NUMBER_OF_CODE_PAGES)
                {
                    return false;
                }

                // check page index
                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return false;
                }

                // check number of bytes
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return false;
                }

                // Example: Page 5 and PageIndex 10 give address 5 × 128 + 10 = 650 = 0x028A, so
                // AddressHigh is 0x02 and AddressLo 0x8A.
                byte AddressHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte PageBytes = (byte)NumberOfBytes;

                // The frame length follows NumberOfBytes, so that many bytes of Buffer are sent
                // after the 4-byte header.
                byte[] Cmd = new byte[4 + NumberOfBytes];

                Cmd[0] = AT89LPLinkOpcodes.WRITE_CODE_PAGE;
                Cmd[1] = AddressHigh;
                Cmd[2] = AddressLo;
                Cmd[3] = PageBytes;

                // Buffer must hold at least NumberOfBytes bytes or this copy throws
                // IndexOutOfRangeException; a count of 0 leaves a 4-byte header-only frame.
                for (int i = 0; i < NumberOfBytes; i++)
                {
                    Cmd[i+4] = Buffer[i];
                }

                // The result is whatever the single port write reports; no reply is read back.
                Result = _WritePortData(Cmd, 0, Cmd.GetLength(0));

            }
     
            return Result;
        }
        /// <summary>
        /// Builds the same frame as WriteCodePage with the same checks; only the opcode differs, so
        /// the erase step is left to the target.
        /// </summary>
        public bool EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {

            bool Result = false;

            if (_DebugSessionInitialized)
            {
                // check page ...                      
                if (Page >= NUMBER_OF_CODE_PAGES)
                {
                    return false;
                }

                // check page index
                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return false;
                }

                // check number of bytes
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return false;
                }

                byte AddressHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte PageBytes = (byte)NumberOfBytes;

                byte[] Cmd = new byte[4 + NumberOfBytes];

                Cmd[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE;
                Cmd[1] = AddressHigh;
                Cmd[2] = AddressLo;
                Cmd[3] = PageBytes;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    Cmd[i + 4] = Buffer[i];
                }

                Result = _WritePortData(Cmd, 0, Cmd.GetLength(0));

            }

            return Result;

        }

        /// <summary>
        /// Sends only the 4-byte header, then reads NumberOfBytes bytes of reply. It returns null
        /// when there is no debug session or any check fails, so null does not distinguish the two.
        /// </summary>
        public byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
        {

            byte[] Response = null;

            if(_DebugSessionInitialized)
            {
                // check page ...                      
                if (Page >= NUMBER_OF_CODE_PAGES) 
                {
                    return null;
                }

                // check page index
                if (PageIndex >= PAGE_SIZE_CODE)
                {
                    return null;
                }

                // check number of bytes
                if (NumberOfBytes > PAGE_SIZE_CODE)
                {
                    return null;
                }


                byte AddressHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte PageBytes = (byte)NumberOfBytes;

                byte[] Cmd ={ AT89LPLinkOpcodes.READ_CODE_PAGE, AddressHigh, AddressLo, PageBytes };

                // write command ...
                _WritePortData(Cmd, 0, Cmd.GetLength(0));

                // The reply array is sized by the request, so a count of 0 yields an empty array
                // rather than null.
                Response = new byte[NumberOfBytes];

                // read data from target and return ...
                _ReadInBuffer(Response);
            }
            return Response;

        }
        /// <summary>
        /// Byte-level code access is not provided; callers must go through the page methods.
        /// </summary>
        public bool WriteCodeByte(int Address, int NumberOfBytes, byte[] Buffer) 
        {

            return false;
            
        }
        public byte[] ReadCodeByte(int Address, int NumberOfBytes)
        {
            return null;
        }
        /// <summary>
        /// Same frame layout as WriteCodePage but checked against the data-page constants; since
        /// Page can only be 0 or 1, Page &lt;&lt; 7 is at most 0x80 and AddressHigh is always 0x00.
        /// </summary>
        public bool WriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Result = false;

            if (_DebugSessionInitialized)
            {
                // check page ...                      
                if (Page >= NUMBER_OF_DATA_PAGES)
                {
                    return false;
                }

                // check page index
                if (PageIndex >= PAGE_SIZE_DATA)
                {
                    return false;
                }

                // check number of bytes
                if (NumberOfBytes > PAGE_SIZE_DATA)
                {
                    return false;
                }

                // Example: Page 1 and PageIndex 5 give AddressHigh 0x00 and AddressLo 0x80 | 0x05
                // = 0x85.
                byte AddressHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte PageBytes = (byte)NumberOfBytes;

                byte[] Cmd = new byte[4 + NumberOfBytes];

                Cmd[0] = AT89LPLinkOpcodes.WRITE_DATA_PAGE;
                Cmd[1] = AddressHigh;
                Cmd[2] = AddressLo;
                Cmd[3] = PageBytes;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    Cmd[i + 4] = Buffer[i];
                }

                Result = _WritePortData(Cmd, 0, Cmd.GetLength(0));

            }

            return Result;             
        }

        /// <summary>
        /// Identical to WriteDataPage apart from the opcode, including the limits of 2 pages of 128
        /// bytes.
        /// </summary>
        public bool EraseAndWriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Result = false;

            if (_DebugSessionInitialized)
            {
                // check page ...                      
                if (Page >= NUMBER_OF_DATA_PAGES)
                {
                    return false;
                }

                // check page index
                if (PageIndex >= PAGE_SIZE_DATA)
                {
                    return false;
                }

                // check number of bytes
                if (NumberOfBytes > PAGE_SIZE_DATA)
                {
                    return false;
                }

                byte AddressHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte PageBytes = (byte)NumberOfBytes;

                byte[] Cmd = new byte[4 + NumberOfBytes];

                Cmd[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_DATA_PAGE;
                Cmd[1] = AddressHigh;
                Cmd[2] = AddressLo;
                Cmd[3] = PageBytes;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    Cmd[i + 4] = Buffer[i];
                }

                Result = _WritePortData(Cmd, 0, Cmd.GetLength(0));
            }

            return Result;
        }

        /// <summary>
        /// Mirrors ReadCodePage for data flash: the header goes out, then exactly NumberOfBytes
        /// bytes are read into a fresh array.
        /// </summary>
        public byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
        {

            byte[] Response = null;

            if (_DebugSessionInitialized)
            {
                // check page ...                      
                if (Page >= NUMBER_OF_DATA_PAGES)
                {
                    return null;
                }

                // check page index
                if (PageIndex >= PAGE_SIZE_DATA)
                {
                    return null;
                }

                // check number of bytes
                if (NumberOfBytes > PAGE_SIZE_DATA)
                {
                    return null;
                }


                byte AddressHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte PageBytes = (byte)NumberOfBytes;

                byte[] Cmd = { AT89LPLinkOpcodes.READ_DATA_PAGE, AddressHigh, AddressLo, PageBytes };

                // write command ...
                _WritePortData(Cmd, 0, Cmd.GetLength(0));

                Response = new byte[NumberOfBytes];

                // read data from target and return ...
                _ReadInBuffer(Response);
            }
            return Response;

        }

        /// <summary>
        /// Byte-level data access always refuses; only the page methods reach data flash.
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
        /// Unlike the code and data writes, this sends the 4-byte header and the data as two
        /// separate port writes. The address is fixed to page 0, so AddressLo equals PageIndex
        /// (index 3 gives 0x03), and the limits reuse PAGE_SIZE_DATA.
        /// </summary>
        public bool WriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer) 
        {

            bool Result = false;

            if (_DebugSessionInitialized)
            {
                // check page index
                if (PageIndex >= PAGE_SIZE_DATA)
                {
                    return false;
                }

                // check number of bytes
                if (NumberOfBytes > PAGE_SIZE_DATA)
                {
                    return false;
                }

                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte PageBytes = (byte)NumberOfBytes;


                byte[] Cmd = new byte[4];

                Cmd[0] = AT89LPLinkOpcodes.WRITE_USER_FUSES;
                Cmd[1] = AddressHigh;
                Cmd[2] = AddressLo;
                Cmd[3] = PageBytes;


                _WritePortData(Cmd, 0, Cmd.GetLength(0));

                // Result comes from this second write; Buffer must hold at least NumberOfBytes
                // bytes for the range written here.
                Result = _WritePortData(Buffer, 0, NumberOfBytes);

            }
            return Result;
            
        }
        /// <summary>
        /// Same two-write sequence and limits as WriteUserFuses, with only the opcode changed.
        /// </summary>
        public bool EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
           bool Result = false;

            if (_DebugSessionInitialized)
            {
                // check page index
                if (PageIndex >= PAGE_SIZE_DATA)
                {
                    return false;
                }

                // check number of bytes
                if (NumberOfBytes > PAGE_SIZE_DATA)
                {
                    return false;
                }

                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte PageBytes = (byte)NumberOfBytes;


                byte[] Cmd = new byte[4];

                Cmd[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES;
                Cmd[1] = AddressHigh;
                Cmd[2] = AddressLo;
                Cmd[3] = PageBytes;


                _WritePortData(Cmd, 0, Cmd.GetLength(0));

                Result = _WritePortData(Buffer, 0, NumberOfBytes);

            }
            return Result; 
        }

        /// <summary>
        /// Sends the header with page 0 and PageIndex as the low address byte, then reads
        /// NumberOfBytes reply bytes; limits follow PAGE_SIZE_DATA.
        /// </summary>
        public byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
        {

            byte[] Response = null;

            if (_DebugSessionInitialized)
            {
                // check page index
                if (PageIndex >= PAGE_SIZE_DATA)
                {
                    return null;
                }

                // check number of bytes
                if (NumberOfBytes > PAGE_SIZE_DATA)
                {
                    return null;
                }

                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte PageBytes = (byte)NumberOfBytes;

                byte[] Cmd = new byte[4];

                Cmd[0] = AT89LPLinkOpcodes.READ_USER_FUSES;
                Cmd[1] = AddressHigh;
                Cmd[2] = AddressLo;
                Cmd[3] = PageBytes;

                // write command ...
                _WritePortData(Cmd, 0, Cmd.GetLength(0));

                // read data
                Response = new byte[NumberOfBytes];
                
                _ReadInBuffer(Response);
            
            }
            return Response;
        }
        /// <summary>
        /// The three hidden-fuse members do no I/O and return false or null regardless of
        /// arguments.
        /// </summary>
        public bool  WriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer) 
        {
            // not supported by this device
            return false;
            
        }
        public bool EraseAndWriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            // not supported by this device
            return false;
        }

        public byte[] ReadHiddenFuses(int PageIndex, int NumberOfBytes)
        {
            // not supported by this device
            return null;


        }


        /// <summary>
        /// Follows the user-fuse pattern: page 0 addressing, header then data as two writes, result
        /// taken from the data write.
        /// </summary>
        public bool WriteLockBits(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {

            bool Result = false;

            if (_DebugSessionInitialized)
            {
                // check page index
                if (PageIndex >= PAGE_SIZE_DATA)
                {
                    return false;
                }

                // check number of bytes
                if (NumberOfBytes > PAGE_SIZE_DATA)
                {
                    return false;
                }

                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte PageBytes = (byte)NumberOfBytes;


                byte[] Cmd = new byte[4];

                Cmd[0] = AT89LPLinkOpcodes.WRITE_LOCK_BITS;
                Cmd[1] = AddressHigh;
                Cmd[2] = AddressLo;
                Cmd[3] = PageBytes;


                _WritePortData(Cmd, 0, Cmd.GetLength(0));

                Result = _WritePortData(Buffer, 0, NumberOfBytes);

            }
            return Result; 

        }


        /// <summary>
        /// Reads lock bits with the same header layout as ReadUserFuses; the reply length equals
        /// NumberOfBytes.
        /// </summary>
        public byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
        {

            byte[] Response = null;

            if (_DebugSessionInitialized)
            {
                // check page index
                if (PageIndex >= PAGE_SIZE_DATA)
                {
                    return null;
                }

                // check number of bytes
                if (NumberOfBytes > PAGE_SIZE_DATA)
                {
                    return null;
                }

                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte PageBytes = (byte)NumberOfBytes;

                byte[] Cmd = new byte[4];

                Cmd[0] = AT89LPLinkOpcodes.READ_LOCK_BITS;
                Cmd[1] = AddressHigh;
                Cmd[2] = AddressLo;
                Cmd[3] = PageBytes;

                // write command ...
                _WritePortData(Cmd, 0, Cmd.GetLength(0));

                // read data
                Response = new byte[NumberOfBytes];
                

                _ReadInBuffer(Response);

            }
            
            return Response;

        }

        /// <summary>
        /// The single-byte lock-bit pair does no I/O; ReadLockBitsByte always reports 0x00.
        /// </summary>
        public bool WriteLockBitsByte(byte Value) 
        {
            return false;
            
        }
        public byte ReadLockBitsByte() 
        {
            return 0x00;
            
        }

        /// <summary>
        /// Page is checked against the two user-signature pages and folded into AddressLo while
        /// AddressHigh stays 0x00. Example: Page 1 and PageIndex 16 give AddressLo 0x80 | 0x10 =
        /// 0x90. Header and data go out as two writes.
        /// </summary>
        public bool WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer) 
        {
            bool Result = false;

            if (_DebugSessionInitialized)
            {

                // check page ...                      
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                {
                    return false;
                }

                // check page index
                if (PageIndex >= PAGE_SIZE_DATA)
                {
                    return false;
                }

                // check number of bytes
                if (NumberOfBytes > PAGE_SIZE_DATA)
                {
                    return false;
                }

                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte PageBytes = (byte)NumberOfBytes;


                byte[] Cmd = new byte[4];

                Cmd[0] = AT89LPLinkOpcodes.WRITE_USER_SIGNATURE;
                Cmd[1] = AddressHigh;
                Cmd[2] = AddressLo;
                Cmd[3] = PageBytes;


                _WritePortData(Cmd, 0, Cmd.GetLength(0));

                Result = _WritePortData(Buffer, 0, NumberOfBytes);

            }

            return Result; 
        }

        /// <summary>
        /// Same addressing and two-write sequence as WriteUserSignature, differing only in the
        /// opcode.
        /// </summary>
        public bool EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer) 
        {
            bool Result = false;

            if (_DebugSessionInitialized)
            {

                // check page ...                      
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                {
                    return false;
                }

                // check page index
                if (PageIndex >= PAGE_SIZE_DATA)
                {
                    return false;
                }

                // check number of bytes
                if (NumberOfBytes > PAGE_SIZE_DATA)
                {
                    return false;
                }

                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte PageBytes = (byte)NumberOfBytes;


                byte[] Cmd = new byte[4];

                Cmd[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE;
                Cmd[1] = AddressHigh;
                Cmd[2] = AddressLo;
                Cmd[3] = PageBytes;


                _WritePortData(Cmd, 0, Cmd.GetLength(0));

                Result = _WritePortData(Buffer, 0, NumberOfBytes);

            }

            return Result; 
        }

        /// <summary>
        /// Uses the user-signature page check and addressing, then reads NumberOfBytes bytes after
        /// the header.
        /// </summary>
        public byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
        {


            byte[] Response = null;

            if (_DebugSessionInitialized)
            {
                // check page ...                      
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                {
                    return null;
                }

                // check page index
                if (PageIndex >= PAGE_SIZE_DATA)
                {
                    return null;
                }

                // check number of bytes
                if (NumberOfBytes > PAGE_SIZE_DATA)
                {
                    return null;
                }

                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte PageBytes = (byte)NumberOfBytes;

                byte[] Cmd = new byte[4];

                Cmd[0] = AT89LPLinkOpcodes.READ_USER_SIGNATURE;
                Cmd[1] = AddressHigh;
                Cmd[2] = AddressLo;
                Cmd[3] = PageBytes;

                // write command ...
                _WritePortData(Cmd, 0, Cmd.GetLength(0));

                // read data
                Response = new byte[NumberOfBytes];


                _ReadInBuffer(Response);

            }

            return Response;
        }

        /// <summary>
        /// Byte-level user-signature access and both Atmel signature writes do no I/O and always
        /// return false or null.
        /// </summary>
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

        /// <summary>
        /// Only page 0 passes the check, and the address is built from page 0 directly, so
        /// AddressLo equals PageIndex. The reply holds NumberOfBytes bytes read from the target,
        /// separate from the fixed array returned by GetDeviceSignature.
        /// </summary>
        public byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
        {


            byte[] Response = null;

            if (_DebugSessionInitialized)
            {
                // check page ...                      
                if (Page >= NUMBER_OF_ATMEL_SIGNATURE_PAGES)
                {
                    return null;
                }

                // check page index
                if (PageIndex >= PAGE_SIZE_DATA)
                {
                    return null;
                }

                // check number of bytes
                if (NumberOfBytes > PAGE_SIZE_DATA)
                {
                    return null;
                }

                byte AddressHigh = 0x00;
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte PageBytes = (byte)NumberOfBytes;

                byte[] Cmd = new byte[4];

                Cmd[0] = AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE;
                Cmd[1] = AddressHigh;
                Cmd[2] = AddressLo;
                Cmd[3] = PageBytes;

                // write command ...
                _WritePortData(Cmd, 0, Cmd.GetLength(0));

                // read data
                Response = new byte[NumberOfBytes];


                _ReadInBuffer(Response);

            }

            return Response;

   


        }

        /// <summary>
        /// The byte-level signature read, the monitor-row members and WriteSFRMapTable below do no
        /// I/O and return null or false.
        /// </summary>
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


        /// <summary>
        /// These OCD overrides also send nothing; burst reads return null and the breakpoint and
        /// SFR-map commands return false.
        /// </summary>
        public override bool WriteLinkBreakPoint(int BreakNumber, int PCAddress)
        {
            return false;
        }

        public override byte[] SFRBurstRead(int NumberOfBytes) 
        {
            return null;
        }
        public override byte[] RAMBurstRead(byte Location, int NumberOfBytes)
        {
            return null;
        }
        public override bool ClearSFRMapTable()
        { 
           return  false;
        }
        public override bool ClearAllLinkBreakPoints()
        {
            return false;
        }


        // this device uses reset pin ...
        public byte ResetLink(byte ClientType, Int32 LinkVersion)
        {

            // An OCD client gets ISP type 0x00; otherwise stored polarity 0 selects
            // ISP_TYPE_RESET_ACTIVE_LO and any other value ISP_TYPE_RESET_ACTIVE_HI. The choice
            // matches _GetTargetISPType except for the OCD case.
            byte IspType = 0x00;

            // Don't allow reset command for GUI
            if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
            {
                IspType = 0x00;
            }
             else if (_ResetPolarity == LO_RESET_POLARITY)
            {
                IspType = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else
            {
                IspType = ISP_TYPE_RESET_ACTIVE_HI;
            }

            // The chosen type, client type and link version are all passed on, so what this
            // returns is whatever ResetLinkCore returns.
            return ResetLinkCore(ClientType, LinkVersion, IspType);

        }

        #endregion


        // private methods used to calculate location in memory

        // return HI byte of specified address
        private static byte _GetAddressHigh(Int32 Page)
        {

            // Computes Page × 128 by shifting left 7 and keeps bits 8 to 15. Example: Page 63
            // gives 0x1F80, so the result is 0x1F; pages 0 and 1 both give 0x00.
            byte AddressHigh = 0x00;

            UInt32 Address = 0x00;

            // The shift of 7 matches the 128-byte page size used by every caller; a different page
            // size would need a different shift here and in _GetAddressLo.
            Address = (UInt32)(Page << 7);

            UInt32 AddressField = (Address & 0xff00);

            AddressHigh = (byte)(AddressField >> 8);

            return AddressHigh;
        }

        // return LO byte of specified address
        private static byte _GetAddressLo(Int32 Page, Int32 PageIndex)
        {
            // The low byte of Page × 128 is either 0x00 or 0x80, and callers pass PageIndex below
            // 128, which fills only bits 0 to 6, so the OR equals addition. Example: Page 3 and
            // PageIndex 20 give 0x80 | 0x14 = 0x94, the low byte of 404.
            byte AddressLo = 0x00;

            UInt32 Address = 0x00;

            Address = (UInt32)(Page << 7);

            UInt32 AddressField = (Address & 0x00ff);

            AddressLo =  (byte)(AddressField | (byte)PageIndex);

            return AddressLo;
        }



        // returns number of SFRs implemented ...
        private Int32 _GetNumberOfSFRRegisters()
        {
            // Always 0; this is the value GetNumberOfSFRRegisters passes on.
            return 0;

        }




        // returns calculated value of ISP Type based on reset polarity
        private byte _GetTargetISPType()
        {

            // Same polarity test as ResetLink without the OCD client case: 0 selects the
            // active-low type and any other value the active-high type.
            byte ISPType = 0x00;

            if (_ResetPolarity == LO_RESET_POLARITY)
            {
                ISPType = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else
            {
                ISPType = ISP_TYPE_RESET_ACTIVE_HI;
            }

            return ISPType;

        }



        // returns value in BRL register for Target Frequency
        private int _CalculateBaud(double TargetFrequency, UInt32 TargetDivisor)
        {
            // Value holds the raw result, which can fall outside a byte; the constructor and
            // ResetBaud cast it directly, while CreateBaud range-checks it first.
            int Value = 0x00;

            // This computes 256 minus the ceiling of (44.236 * divisor / frequency in MHz). With
            // 1.8432 MHz and divisor 1, 44.236 / 1.8432 is about 23.9996, which rounds up to 24,
            // giving 232 (0xE8). CreateBaud refuses any result outside 0 to 255.
            Value = 256 - (Int32)System.Math.Ceiling((44.236 * TargetDivisor) / TargetFrequency);

            return Value;
        }

        // regstration functions 
        #region Com Registration Functions ...

        // register the control as a component category
        [ComVisible(true)]
        [ComRegisterFunction]
        public static void RegisterFunction(Type t)
        {
            // Run when the assembly is registered for COM. It builds the CLSID path from the
            // type's GUID, adding braces because Guid.ToString() returns the bare digits, then
            // opens that key writable.
            Console.WriteLine("Invoked by the system since Registration is occuring ...");
            string keyPath = @"\CLSID\{" + t.GUID.ToString() + "}\\" + "Implemented Categories";
            Guid guid = t.GUID;
            Console.WriteLine(guid.ToString());
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(keyPath, true);
            // If the Implemented Categories key does not exist, OpenSubKey returns null and no
            // category is added; otherwise the category GUID is created as a subkey, which
            // CreateSubKey also just opens if it is already there.
            if (regKey != null)
                regKey.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
        }

        // unregister the control
        [ComUnregisterFunction()]
        [ComVisible(true)]
        public static void UnRegisterFunction(Type t)
        {
            // Reverses RegisterFunction by removing the same category subkey under the same path.
            Console.WriteLine("Invoked by the system since Unregistration is occuring ...");
            string keyPath = @"\CLSID\{" + t.GUID.ToString() + "}\\" + "Implemented Categories";
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(keyPath, true);
            // DeleteSubKey with one argument throws ArgumentException if the category subkey is
            // absent, so unregistering a type that was never given the category fails here.
            if (regKey != null)
                regKey.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
        }
        #endregion
    }
    // End of class AT89LP52


}
