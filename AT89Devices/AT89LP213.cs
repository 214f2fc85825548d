/*
 * Serves as the device description and command builder for a 2 KB flash part organised as 64 pages
 * of 32 bytes. Fixed layout queries are answered from constants. Memory, fuse, lock-bit, signature
 * and monitor operations become framed byte sequences: an opcode, an address high byte, an address
 * low byte and a count, followed by payload bytes for writes or a read of the requested count for
 * reads. Every framed operation first checks _DebugSessionInitialized, which EnableTargetOCD sets
 * partway through bringing up the link, so those calls return false or null before a successful
 * bring-up. The baud reload byte, reset polarity and a 16-byte SFR bitmap are per-instance state
 * shared by the setters, EnableTargetOCD and WriteSFRMapTable.
 */
#define TRACE

using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace AT89Devices
{
    /// <summary>AT89LP213 class is used to generate an AT89LP213 instance object to
    /// interface with the GUI library.</summary>
    public class AT89LP213 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
    {
        /// <summary>
        /// The matching Get methods below return these strings unchanged. EERomLabel is empty
        /// because EEROMLEN is 0 and no EEPROM region is reported.
        /// </summary>
        public const string Vendor = "Atmel";
        public const string DeviceType = "AT89LP";
        public const string DeviceName = "AT89LP213";
        public const string DeviceDescription = "This is a short description of AT89LP213";
        public const string FlashLabel = "(2k x 8 FLASH/Code)";
        public const string EERomLabel = "";

        /// <summary>
        /// Base and length pairs for each memory space. Only flash has a nonzero length, and 2048
        /// equals NUMBER_OF_CODE_PAGES (64) times PAGE_SIZE_CODE (32), so page numbers 0..63 with
        /// an index of 0..31 cover exactly the flash.
        /// </summary>
        public const UInt32 FLASHBASE = 0;
        public const UInt32 FLASHLEN = 2048;
        public const UInt32 EEROMBASE = 0;
        public const UInt32 EEROMLEN = 0;
        public const UInt32 EDATABASE = 0;
        public const UInt32 EDATALEN = 0;
        public const UInt32 XDATABASE = 0;
        public const UInt32 XDATALEN = 0;
        

        /// <summary>
        /// GetAtmelSignatureBase and GetUserSignatureBase return these values. 0x40 is 64, which is
        /// two 32-byte pages above a base of 0.
        /// </summary>
        public const UInt32 ATMEL_SIGNATURE_BASE = 0x00;
        public const UInt32 USER_SIGNATURE_BASE = 0x40;
        /// <summary>
        /// PAGE_SIZE_CODE is also the bound in every page method's guards, including the fuse,
        /// lock-bit and signature methods: PageIndex must be below 32 and NumberOfBytes at most 32.
        /// </summary>
        public const int PAGE_SIZE_CODE = 32;
        public const int NUMBER_OF_CODE_PAGES = 64;
        public const int PAGE_SIZE_DATA = 0;
        public const int NUMBER_OF_DATA_PAGES = 0;
        public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 1;
        public const int NUMBER_OF_USER_SIGNATURE_PAGES = 2;
        /// <summary>
        /// The constructor and ResetBaud both pass this value to _CalculateBaud, so both produce
        /// the same reload byte.
        /// </summary>
        public const double DEFAULT_TARGET_FREQUENCY = 8.0;

        /// <summary>
        /// BLANKVAL is reported as the erased value. The three flags say that only code memory
        /// exists, which matches the data-page methods always failing.
        /// </summary>
        public const byte BLANKVAL = 0xFF;
        public const bool CODE = true;
        public const bool DATA = false;
        public const bool EDATA = false;

        /// <summary>
        /// GetHasOCD returns this flag.
        /// </summary>
        public const bool IMPLEMENTS_OCD = true;
        private const byte OCD_WR_TYPE = (byte)0x00;

        /// <summary>
        /// DEFAULT_RESET_POLARITY refers to LO_RESET_POLARITY, which is declared below it; C#
        /// resolves constant references regardless of declaration order. Only low polarity is
        /// marked as implemented, which matches EnableTargetOCD forcing low polarity.
        /// </summary>
        private const int DEFAULT_RESET_POLARITY = LO_RESET_POLARITY;
        private const int LO_RESET_POLARITY = 0;
        private const int HI_RESET_POLARITY = 1;
        private const bool IMPLEMENTS_LO_RESET_POLARITY = true;
        private const bool IMPLEMENTS_HI_RESET_POLARITY = false;
        private const byte ISP_TYPE_RESET_ACTIVE_LO = 0x00;
        private const byte ISP_TYPE_RESET_ACTIVE_HI = 0x00;
        /// <summary>
        /// Mutable per-instance link settings. _TargetFrequency and _TargetClockDivisor change
        /// together with the baud byte, and only through the constructor, ResetBaud or a successful
        /// CreateBaud.
        /// </summary>
        private int _ResetPolarity;
        private double _TargetFrequency;
        private uint _TargetClockDivisor;

        /// <summary>
        /// GetDeviceClientBuild and GetDeviceBuild return these build strings.
        /// </summary>
        private string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";
        private string _DeviceBuild = "LP213. Blue.";

        /// <summary>
        /// A sixteen-byte bitmap in which each set bit counts as one register in
        /// _GetNumberOfSFRRegisters. WriteSFRMapTable sends each byte together with its index.
        /// GetSFRMap hands out this same array, so changes a caller makes to the returned array
        /// reach the target at the next WriteSFRMapTable.
        /// </summary>
        byte[] LP213_SFR_MAP = {0x8E,0xBF,0xBF,0x3F,0xC4,0x03,0x81,0x03,
                                 0xCC,0x00,0x01,0x00,0x01,0x07,0x01,0x00};

       /// <summary>
       /// GetDeviceSignature returns this array as-is. readonly only stops the field from being
       /// reassigned; a caller can still change the bytes inside the shared array.
       /// </summary>
       readonly byte[] LP213AtmelSignature = {0x1E, 0x27, 0xFF};
        /// <summary>
        /// Sets the same defaults that ResetBaud restores, so a new instance already holds a valid
        /// baud byte, the value traced at _CalculateBaud, before any link is opened.
        /// </summary>
        public AT89LP213(): base()
        {
            this._ResetPolarity = DEFAULT_RESET_POLARITY;
            this._TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            this._TargetClockDivisor = 1; //Does not require hardware clock divisor.
            this._BaudValue = (byte)_CalculateBaud(this._TargetFrequency, this._TargetClockDivisor);
        }

        public string GetDeviceClientBuild()
        {
            return _DeviceClientBuild;
        }

        public string GetDeviceBuild()
        {
            return _DeviceBuild;
        }

        /// GeneriC Device Interface Methods///
        public String GetDeviceVendor()
        {
            // This getter and the following ones up to GetHasEDataMemory only return constants, so
            // they work before any link exists and never touch the target.
            return AT89LP213.Vendor;
        }

        public String GetDeviceType()
        {
            return AT89LP213.DeviceType;
        }

        public String GetDeviceName()
        {
            return AT89LP213.DeviceName;
        }

        public byte[] GetDeviceSignature()
        {
            return this.LP213AtmelSignature;
        }

        public String GetDeviceDescription()
        {
            return AT89LP213.DeviceDescription;
        }

        public String GetDeviceFlashLabel()
        {
            return AT89LP213.FlashLabel;
        }

        public String GetDeviceEERomLabel()
        {
            return AT89LP213.EERomLabel;
        }

        public UInt32 GetFlashBase()
        {
            return FLASHBASE;
        }

        public UInt32 GetFlashLength()
        {
            return AT89LP213.FLASHLEN;
        }

        public UInt32 GetEERomhBase()
        {
            return AT89LP213.EEROMBASE;
        }

        public UInt32 GetEERomLength()
        {
            return AT89LP213.EEROMLEN;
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
            return AT89LP213.PAGE_SIZE_CODE;
        }

        public int GetPageSizeData()
        {
            return AT89LP213.PAGE_SIZE_DATA;
        }

        public int GetNumberOfCodePages()
        {
            return AT89LP213.NUMBER_OF_CODE_PAGES;
        }

        public int GetNumberOfDataPages()
        {
            return AT89LP213.NUMBER_OF_DATA_PAGES;
        }

        public int GetNumberOfAtmelSignaturePages()
        {
            return AT89LP213.NUMBER_OF_ATMEL_SIGNATURE_PAGES;
        }

        public int GetNumberOfUserSignaturePages()
        {
            return AT89LP213.NUMBER_OF_USER_SIGNATURE_PAGES;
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
            return AT89LP213.BLANKVAL;
        }

        public Boolean GetHasDataMemory()
        {
            return AT89LP213.DATA;
        }

        public Boolean GetHasCodeMemory()
        {
            return AT89LP213.CODE;
        }

        public Boolean GetHasEDataMemory()
        {
            return AT89LP213.EDATA;
        }

        /// AT89LP specific methods///

        public Boolean GetHasOCD()
        {
            return AT89LP213.IMPLEMENTS_OCD;
        }

        /// <summary>
        /// Counts set bits in LP213_SFR_MAP at call time, so the result follows any change made
        /// through SetSFRMap or through the array returned by GetSFRMap.
        /// </summary>
        public int GetNumberOfSFRRegisters()
        {
            return _GetNumberOfSFRRegisters();
        }
        public Byte[] GetSFRMap()
        {
            return this.LP213_SFR_MAP;
        }
        /// <summary>
        /// Copies element by element into the existing array instead of replacing it, so arrays
        /// already returned by GetSFRMap show the new values. A map of any other length is rejected
        /// with false and the current map is left unchanged. A null map throws at the length check.
        /// </summary>
        public Boolean SetSFRMap(Byte[] SFRMap)
        {
            Boolean retVal = false;
            if (SFRMap.GetLength(0) == LP213_SFR_MAP.GetLength(0))
            {
                for (int i = 0; i < LP213_SFR_MAP.GetLength(0); i++)
                {
                    LP213_SFR_MAP.SetValue(SFRMap.GetValue(i), i);
                }
                retVal = true;
            }
            return retVal;
        }
        /// <summary>
        /// Every register number is reported as implemented; the bitmap is not consulted.
        /// </summary>
        public Boolean ImplementsSFRRegister(Byte SFRRegister)
        {
            return true;
        }


        public int GetDefaultResetPolarity()
        {
            return DEFAULT_RESET_POLARITY;
        }
        public Boolean ImplementsHiResetPolarity()
        {
            return IMPLEMENTS_HI_RESET_POLARITY;
        }
        public Boolean ImplementsLoResetPolarity()
        {
            return IMPLEMENTS_LO_RESET_POLARITY;
        }
        /// <summary>
        /// Stores any value without checking it against the implemented polarities. EnableTargetOCD
        /// overwrites it with low polarity before it is sent to the link.
        /// </summary>
        public void SetResetPolarity(int ResetPolarity)
        {
            this._ResetPolarity = ResetPolarity;

        }
        public int GetResetPolarity()
        {
            return this._ResetPolarity;
        }
        public double GetTargetFrequency()
        {
            return this._TargetFrequency;
        }
        /// <summary>
        /// Returns the divisor currently stored with the baud byte. It is 1 unless CreateBaud has
        /// accepted another value.
        /// </summary>
        public UInt32 GetTargetMaxDivisor()
        {
            return this._TargetClockDivisor;
        }
        /// <summary>
        /// The stored reload byte changes only in the constructor, in ResetBaud and on a successful
        /// CreateBaud.
        /// </summary>
        public byte GetBaud()
        {
            return _BaudValue;
        }
        /// <summary>
        /// Restores the constructor's defaults. EnableTargetOCD calls this before sending the baud
        /// byte, so a value chosen earlier with CreateBaud is replaced during bring-up.
        /// </summary>
        public void ResetBaud()
        {
            this._TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            this._TargetClockDivisor = 1;
            this._BaudValue = (byte)_CalculateBaud(this._TargetFrequency, this._TargetClockDivisor);
        }

        /// <summary>
        /// Accepts a new frequency and divisor only if the derived reload byte fits; on rejection
        /// all three fields keep their previous values. Example: frequency 16 with divisor 1 gives
        /// ceil(2.76) = 3 and a byte of 253. Frequency 0.1 gives ceil(442.36) = 443 and a result of
        /// -187, which is refused.
        /// </summary>
        public Boolean CreateBaud(double Frequency, UInt32 Divisor)
        {
            Boolean retVal = false;
            // A zero frequency would mean dividing by zero in _CalculateBaud, so it is turned away
            // first. A zero divisor would give a quotient of 0 and a result of 256, which is
            // outside the byte range anyway.
            if ((Frequency == 0) || (Divisor == 0))
                return false;

            int NewBaud = _CalculateBaud(Frequency, Divisor);
            // A value outside 0..255 comes from a quotient above 256 and is refused.
            if ((NewBaud >= 0) && (NewBaud <= 255))
            {
                _BaudValue = (Byte)NewBaud;
                _TargetFrequency = Frequency;
                _TargetClockDivisor = Divisor;
                retVal = true;
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// XDATALEN is 0, so reads give 0 and writes report failure without touching the link.
        /// </summary>
        public override byte ReadXRamLocation()
        {
            return 0;
        }

        public override bool WriteXRamLocation(byte Value)
        {
            return false;
        }

        /// <summary>
        /// Sends one frame made of the opcode, a high address of 0, a low address equal to
        /// PageIndex (page 0 scaled by 32 adds nothing), a count byte and the payload. Example:
        /// PageIndex 5 with 8 bytes gives a 12-byte frame whose bytes 1..3 are 0x00, 0x05 and 0x08.
        /// Returns false without sending if the session flag is clear or a guard fails.
        /// </summary>
        public Boolean LoadPageBuffer(int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            //Struct: 51_opcode, [extNum] dataPointerHi, pageIndex, numberOfBytes, buffer[numberOfBytes]
            Boolean retVal = false;
            if (_DebugSessionInitialized)
            {
                //Parameter checks
                if (PageIndex >= PAGE_SIZE_CODE)
                    return false;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return false;
                ///////////////////

                byte AddressHigh = (byte)0x00;  //There is only one code page, so set value to 0.
                byte AddressLow = _GetAddressLo(0, PageIndex);
                byte numBytes = (byte)NumberOfBytes;
                // The frame length follows NumberOfBytes, so the count byte and payload agree.
                Byte[] SipVectorBuffer = new Byte[(4 + NumberOfBytes)];
                SipVectorBuffer[0] = AT89LPLinkOpcodes.LOAD_PAGE_BUFFER;
                SipVectorBuffer[1] = AddressHigh;
                SipVectorBuffer[2] = AddressLow;
                SipVectorBuffer[3] = numBytes;
                // Buffer must hold at least NumberOfBytes bytes, or the copy throws
                // IndexOutOfRangeException. A NumberOfBytes of 0 sends only the four header bytes.
                for (int i = 0; i < NumberOfBytes; i++)
                {
                    SipVectorBuffer[i + 4] = Buffer[i];
                }
                // The method's result is the result of this single port write.
                retVal = this._WritePortData(SipVectorBuffer, 0, SipVectorBuffer.GetLength(0));
            }

            return retVal;
        }

        /// <summary>
        /// Uses the same single-frame layout as LoadPageBuffer, but the address comes from both
        /// Page and PageIndex, giving flash address Page*32 + PageIndex. Example: page 10, index 3
        /// gives 320 + 3 = 323, sent as 0x01 and 0x43.
        /// </summary>
        public Boolean WriteCodePage(int Page, int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            //Struct: 50_opcode,(AddressHi,Address Lo),NumBytes,1...32bytes
            Boolean retVal = false;
            if (_DebugSessionInitialized)
            {
                //Parameter checks
                if (Page >= NUMBER_OF_CODE_PAGES)
                    return false;

                if (PageIndex >= PAGE_SIZE_CODE)
                    return false;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return false;
                ///////////////////

                byte AddressHigh = _GetAddressHigh(Page);
                // The OR inside _GetAddressLo acts as addition only because the guard above keeps
                // PageIndex below 32.
                byte AddressLow = _GetAddressLo(Page, PageIndex);
                byte numBytes = (byte)NumberOfBytes;
                Byte[] SipVectorBuffer = new Byte[(4 + NumberOfBytes)];
                SipVectorBuffer[0] = AT89LPLinkOpcodes.WRITE_CODE_PAGE;
                SipVectorBuffer[1] = AddressHigh;
                SipVectorBuffer[2] = AddressLow;
                SipVectorBuffer[3] = numBytes;
                for (int i = 0; i < NumberOfBytes; i++)
                {
                    SipVectorBuffer[i + 4] = Buffer[i];
                }
                retVal = this._WritePortData(SipVectorBuffer, 0, SipVectorBuffer.GetLength(0));
            }

            return retVal;
        }

        /// <summary>
        /// Differs from WriteCodePage only in the opcode. The guards, the addressing and the
        /// combined frame are identical, so a change to the frame layout has to be made in both
        /// methods.
        /// </summary>
        public Boolean EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            //Struct: 112_opcode,(AddressHi,Address Lo),NumBytes,1...32bytes
            Boolean retVal = false;
            if (_DebugSessionInitialized)
            {
                //Parameter checks
                if (Page >= NUMBER_OF_CODE_PAGES)
                    return false;

                if (PageIndex >= PAGE_SIZE_CODE)
                    return false;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return false;
                ///////////////////

                byte AddressHigh = _GetAddressHigh(Page);
                byte AddressLow = _GetAddressLo(Page, PageIndex);
                byte numBytes = (byte)NumberOfBytes;

                Byte[] SipVectorBuffer = new Byte[(4 + NumberOfBytes)];
                SipVectorBuffer[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE;
                SipVectorBuffer[1] = AddressHigh;
                SipVectorBuffer[2] = AddressLow;
                SipVectorBuffer[3] = numBytes;
                for (int i = 0; i < NumberOfBytes; i++)
                {
                    SipVectorBuffer[i + 4] = Buffer[i];
                }
                retVal = this._WritePortData(SipVectorBuffer, 0, SipVectorBuffer.GetLength(0));
            }

            return retVal;
        }

        /// <summary>
        /// null comes back only when the session flag is clear or a guard fails. Otherwise the
        /// method returns a new array of NumberOfBytes elements filled by _ReadInBuffer.
        /// </summary>
        public Byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
        {
            //Struct: 48_opcode,(AddressHi,Address Lo),NumBytes,1...32bytes
            Byte[] retVal = null;
            if (_DebugSessionInitialized)
            {
                //Parameter checks
                if (Page >= NUMBER_OF_CODE_PAGES)
                    return null;

                if (PageIndex >= PAGE_SIZE_CODE)
                    return null;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return null;
                ///////////////////

                byte AddressHigh = _GetAddressHigh(Page);
                byte AddressLow = _GetAddressLo(Page, PageIndex);
                byte numBytes = (byte)NumberOfBytes;

                Byte[] SipVectorBuffer = new Byte[4];
                SipVectorBuffer[0] = AT89LPLinkOpcodes.READ_CODE_PAGE;
                SipVectorBuffer[1] = AddressHigh;
                SipVectorBuffer[2] = AddressLow;
                SipVectorBuffer[3] = numBytes;

                // The header has to be sent before _ReadInBuffer runs, because the reply bytes are
                // read from the same link afterwards.
                this._WritePortData(SipVectorBuffer, 0, SipVectorBuffer.GetLength(0));

                retVal = new Byte[NumberOfBytes];
                this._ReadInBuffer(retVal);
            }
            return retVal;
        }

        /// <summary>
        /// Byte-level code access is not provided here; both byte methods return false or null, so
        /// callers must use the page methods.
        /// </summary>
        public Boolean WriteCodeByte(int Address, int NumberOfBytes, Byte[] Buffer)
        {
            return false;
        }

        public Byte[] ReadCodeByte(int Address, int NumberOfBytes)
        {
            return null;
        }

        /// Data Page Operations (for devices that support Data non-volitile memory) ///

        public Boolean WriteDataPage(int Page, int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            // All data-page and data-byte operations report false or null, which matches
            // PAGE_SIZE_DATA and NUMBER_OF_DATA_PAGES of 0.
            return false;
        }

        public Boolean EraseAndWriteDataPage(int Page, int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            return false;
        }

        public Byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
        {
            return null;
        }

        public Boolean WriteDataByte(int Address, int NumberOfBytes, Byte[] Buffer)
        {
            return false;
        }

        public Byte[] ReadDataByte(int Address, int NumberOfBytes)
        {
            return null;
        }

        /// <summary>
        /// Unlike the code-page writes, the header and the payload go out as two separate port
        /// writes, and only the payload write's result is returned. Both the page and the high
        /// address are fixed at 0, so the low byte is just PageIndex.
        /// </summary>
        public Boolean WriteUserFuses(int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            //Struct: 225_opcode,(AddressHi,Address Lo),NumBytes,NumBytes * NUM_RBS
            Boolean retVal = false;
            if (_DebugSessionInitialized)
            {
                //Parameter checks
                if (PageIndex >= PAGE_SIZE_CODE)
                    return false;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return false;
                ///////////////////

                byte AddressHigh = (byte)0x00;  //There is only one fuse page, so set value to 0.
                byte AddressLow = _GetAddressLo(0, PageIndex);
                byte numBytes = (byte)NumberOfBytes;

                Byte[] SipVectorBuffer = new Byte[4];
                SipVectorBuffer[0] = AT89LPLinkOpcodes.WRITE_USER_FUSES;
                SipVectorBuffer[1] = AddressHigh;
                SipVectorBuffer[2] = AddressLow;
                SipVectorBuffer[3] = numBytes;

                this._WritePortData(SipVectorBuffer, 0, SipVectorBuffer.GetLength(0));
                // Sends NumberOfBytes bytes of Buffer starting at offset 0. The count byte in the
                // header was taken from the same value.
                retVal = this._WritePortData(Buffer, 0, NumberOfBytes);
            }

            return retVal;
        }

        /// <summary>
        /// Uses the same two-write sequence as WriteUserFuses with the erase-and-write opcode.
        /// EnableTargetOCD calls this to store its edited 32-byte fuse page.
        /// </summary>
        public Boolean EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            //Struct: 241_opcode,(AddressHi,Address Lo),NumBytes,NumBytes * NUM_RBS
            Boolean retVal = false;
            if (_DebugSessionInitialized)
            {
                //Parameter checks
                if (PageIndex >= PAGE_SIZE_CODE)
                    return false;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return false;
                ///////////////////

                byte AddressHigh = (byte)0x00;  //There is only one fuse page, so set value to 0.
                byte AddressLow = _GetAddressLo(0, PageIndex);
                byte numBytes = (byte)NumberOfBytes;

                Byte[] SipVectorBuffer = new Byte[4];
                SipVectorBuffer[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES;
                SipVectorBuffer[1] = AddressHigh;
                SipVectorBuffer[2] = AddressLow;
                SipVectorBuffer[3] = numBytes;

                this._WritePortData(SipVectorBuffer, 0, SipVectorBuffer.GetLength(0));
                retVal = this._WritePortData(Buffer, 0, NumberOfBytes);
            }

            return retVal;
        }

        /// <summary>
        /// EnableTargetOCD calls this twice: once to fetch the fuse page for editing and once to
        /// read it back for checking. Each call returns a new array.
        /// </summary>
        public Byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
        {
            //Struct: 97_opcode,(AddressHi,Address Lo),NumBytes,1...32bytes
            Byte[] retVal = null;
            if (_DebugSessionInitialized)
            {
                //Parameter checks
                if (PageIndex >= PAGE_SIZE_CODE)
                    return null;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return null;
                ///////////////////

                byte AddressHigh = (byte)0x00;  //There is only one fuse page, so set value to 0.
                byte AddressLow = _GetAddressLo(0, PageIndex);
                byte numBytes = (byte)NumberOfBytes;

                Byte[] SipVectorBuffer = new Byte[4];
                SipVectorBuffer[0] = AT89LPLinkOpcodes.READ_USER_FUSES;
                SipVectorBuffer[1] = AddressHigh;
                SipVectorBuffer[2] = AddressLow;
                SipVectorBuffer[3] = numBytes;

                this._WritePortData(SipVectorBuffer, 0, SipVectorBuffer.GetLength(0));

                retVal = new Byte[NumberOfBytes];
                this._ReadInBuffer(retVal);
            }
            return retVal;
        }

        /// <summary>
        /// Hidden fuse access is not provided; all three hidden-fuse methods report false or null.
        /// </summary>
        public Boolean WriteHiddenFuses(int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            return false;
        }

        public Boolean EraseAndWriteHiddenFuses(int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            return false;
        }

        public Byte[] ReadHiddenFuses(int PageIndex, int NumberOfBytes)
        {
            return null;
        }

        /// <summary>
        /// Lock bits use the same header-then-payload pair as the fuse writes, with a high address
        /// of 0 and a low address equal to PageIndex.
        /// </summary>
        public Boolean WriteLockBits(int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            //Struct: 228_opcode,(AddressHi,Address Lo),NumBytes,NumBytes * NUM_RBS
            Boolean retVal = false;
            if (_DebugSessionInitialized)
            {
                //Parameter checks
                if (PageIndex >= PAGE_SIZE_CODE)
                    return false;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return false;
                ///////////////////

                byte AddressHigh = (byte)0x00;  //There is only one fuse page, so set value to 0.
                byte AddressLow = _GetAddressLo(0, PageIndex);
                byte numBytes = (byte)NumberOfBytes;

                Byte[] SipVectorBuffer = new Byte[4];
                SipVectorBuffer[0] = AT89LPLinkOpcodes.WRITE_LOCK_BITS;
                SipVectorBuffer[1] = AddressHigh;
                SipVectorBuffer[2] = AddressLow;
                SipVectorBuffer[3] = numBytes;

                this._WritePortData(SipVectorBuffer, 0, SipVectorBuffer.GetLength(0));
                retVal = this._WritePortData(Buffer, 0, NumberOfBytes);
            }

            return retVal;
        }
        /// <summary>
        /// Sends the four-byte header, then reads NumberOfBytes reply bytes into a new array.
        /// </summary>
        public Byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
        {
            //Struct: 100_opcode,(AddressHi,Address Lo),NumBytes,1...32bytes
            Byte[] retVal = null;
            if (_DebugSessionInitialized)
            {
                //Parameter checks
                if (PageIndex >= PAGE_SIZE_CODE)
                    return null;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return null;
                ///////////////////

                byte AddressHigh = (byte)0x00;  //There is only one fuse page, so set value to 0.
                byte AddressLow = _GetAddressLo(0, PageIndex);
                byte numBytes = (byte)NumberOfBytes;

                Byte[] SipVectorBuffer = new Byte[4];
                SipVectorBuffer[0] = AT89LPLinkOpcodes.READ_LOCK_BITS;
                SipVectorBuffer[1] = AddressHigh;
                SipVectorBuffer[2] = AddressLow;
                SipVectorBuffer[3] = numBytes;

                this._WritePortData(SipVectorBuffer, 0, SipVectorBuffer.GetLength(0));

                retVal = new Byte[NumberOfBytes];
                this._ReadInBuffer(retVal);
            }
            return retVal;
        }

        /// <summary>
        /// Single-byte lock-bit access never contacts the target: the write reports false and the
        /// read returns a fixed byte.
        /// </summary>
        public Boolean WriteLockBitsByte(Byte Value)
        {
            return false;
        }

        public byte ReadLockBitsByte()
        {
            byte retVal = 0xCC;  //Not implemented; returns a breakpoint opcode value.
            return retVal;
        }

        /// <summary>
        /// Page may be 0 or 1, because NUMBER_OF_USER_SIGNATURE_PAGES is 2. It is scaled into the
        /// low address byte while the high byte stays 0: page 1, index 4 gives 32 | 4 = 0x24. The
        /// payload goes out in a second port write, and that write's result is returned.
        /// </summary>
        public Boolean WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            Boolean retVal = false;
            if (_DebugSessionInitialized)
            {
                //Parameter checks
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                    return false;

                if (PageIndex >= PAGE_SIZE_CODE)
                    return false;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return false;
                ///////////////////

                byte AddressHigh = (byte)0x00;  //There is only one User Signature page, so set value to 0.
                byte AddressLow = _GetAddressLo(Page, PageIndex);
                byte numBytes = (byte)NumberOfBytes;

                Byte[] SipVectorBuffer = new Byte[4];
                SipVectorBuffer[0] = AT89LPLinkOpcodes.WRITE_USER_SIGNATURE;
                SipVectorBuffer[1] = AddressHigh;
                SipVectorBuffer[2] = AddressLow;
                SipVectorBuffer[3] = numBytes;

                this._WritePortData(SipVectorBuffer, 0, SipVectorBuffer.GetLength(0));
                retVal = this._WritePortData(Buffer, 0, NumberOfBytes);
            }

            return retVal;
        }

        /// <summary>
        /// Identical to WriteUserSignature except for the opcode.
        /// </summary>
        public Boolean EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            Boolean retVal = false;
            if (_DebugSessionInitialized)
            {
                //Parameter checks
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                    return false;

                if (PageIndex >= PAGE_SIZE_CODE)
                    return false;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return false;
                ///////////////////

                byte AddressHigh = (byte)0x00;  //There is only one User Signature page, so set value to 0.
                byte AddressLow = _GetAddressLo(Page, PageIndex);
                byte numBytes = (byte)NumberOfBytes;

                Byte[] SipVectorBuffer = new Byte[4];
                SipVectorBuffer[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE;
                SipVectorBuffer[1] = AddressHigh;
                SipVectorBuffer[2] = AddressLow;
                SipVectorBuffer[3] = numBytes;

                this._WritePortData(SipVectorBuffer, 0, SipVectorBuffer.GetLength(0));
                retVal = this._WritePortData(Buffer, 0, NumberOfBytes);
            }

            return retVal;
        }

        /// <summary>
        /// Uses the same addressing as the user-signature writes. It sends the header only, then
        /// reads NumberOfBytes bytes back.
        /// </summary>
        public Byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            Byte[] retVal = null;
            if (_DebugSessionInitialized)
            {
                //Parameter checks
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                    return null;

                if (PageIndex >= PAGE_SIZE_CODE)
                    return null;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return null;
                ///////////////////
                byte AddressHigh = (byte)0x00;  //There is only one User Signature page, so set value to 0.
                byte AddressLow = _GetAddressLo(Page, PageIndex);
                byte numBytes = (byte)NumberOfBytes;

                Byte[] SipVectorBuffer = new Byte[4];
                SipVectorBuffer[0] = AT89LPLinkOpcodes.READ_USER_SIGNATURE;
                SipVectorBuffer[1] = AddressHigh;
                SipVectorBuffer[2] = AddressLow;
                SipVectorBuffer[3] = numBytes;

                this._WritePortData(SipVectorBuffer, 0, SipVectorBuffer.GetLength(0));

                retVal = new Byte[NumberOfBytes];
                this._ReadInBuffer(retVal);
            }
            return retVal;
        }

        /// <summary>
        /// Byte-level access to the user signature is not provided; both methods return false or
        /// null.
        /// </summary>
        public Boolean WriteUserSignatureByte(int Address, int NumberOfBytes, Byte[] Buffer)
        {
            return false;
        }

        public Byte[] ReadUserSignatureByte(int Address, int NumberOfBytes)
        {
            return null;
        }

        /// <summary>
        /// Writing this signature space is not offered; both write forms report false.
        /// </summary>
        public Boolean WriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            return false;
        }

        public Boolean EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, Byte[] Buffer)
        {
            return false;
        }

        /// <summary>
        /// Only page 0 passes the page guard, because the page count constant is 1. The Page
        /// argument is then ignored and 0 is scaled instead, so the low byte is just PageIndex.
        /// </summary>
        public Byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            //Struct: 56_opcode,(AddressHi,Address Lo),NumBytes,1...32bytes
            Byte[] retVal = null;
            if (_DebugSessionInitialized)
            {
                //Parameter checks
                if (Page >= NUMBER_OF_ATMEL_SIGNATURE_PAGES)
                    return null;

                if (PageIndex >= PAGE_SIZE_CODE)
                    return null;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return null;
                ///////////////////

                byte AddressHigh = (byte)0x00;  //There is only one fuse page, so set value to 0.
                byte AddressLow = _GetAddressLo(0, PageIndex);
                byte numBytes = (byte)NumberOfBytes;

                Byte[] SipVectorBuffer = new Byte[4];
                SipVectorBuffer[0] = AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE;
                SipVectorBuffer[1] = AddressHigh;
                SipVectorBuffer[2] = AddressLow;
                SipVectorBuffer[3] = numBytes;

                this._WritePortData(SipVectorBuffer, 0, SipVectorBuffer.GetLength(0));

                retVal = new Byte[NumberOfBytes];
                this._ReadInBuffer(retVal);
            }
            return retVal;
        }

        public Byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
        {
            return null;
        }
        /// <summary>
        /// Unlike the page methods, the address is a raw value split straight into high and low
        /// bytes (0x0123 gives 0x01 and 0x23), with no page scaling and no range guards. Header and
        /// payload are merged into one frame before a single port write.
        /// </summary>
        public Boolean WriteMonitorRow(int Address, int NumberOfBytes, Byte[] Buffer)
        {
            Boolean retVal = false;
            if (_DebugSessionInitialized == true)
            {
                Byte SipAddressHigh;
                Byte SipAddressLo;
                Byte SipNumberOfBytes;
                // The byte casts keep the low 8 bits of each value, so only the low 16 bits of
                // Address are sent.
                SipAddressHigh = (Byte)(Address >> 8);
                SipAddressLo = (Byte)(Address);
                SipNumberOfBytes = (Byte)(NumberOfBytes);

                Byte[] SipVectorBuffer = new Byte[4];
                SipVectorBuffer[0] = AT89LPLinkOpcodes.WRITE_MROW;
                SipVectorBuffer[1] = SipAddressHigh;
                SipVectorBuffer[2] = SipAddressLo;
                SipVectorBuffer[3] = SipNumberOfBytes;

                Byte[] ScratchVectorBuffer = new Byte[SipVectorBuffer.GetLength(0) + NumberOfBytes];

                // Copies the four header bytes first and then Buffer from its index 0. A Buffer
                // shorter than NumberOfBytes throws IndexOutOfRangeException.
                for (int i = 0; i < ScratchVectorBuffer.GetLength(0); i++)
                {
                    if (i < SipVectorBuffer.GetLength(0))
                        ScratchVectorBuffer[i] = SipVectorBuffer[i];
                    else
                        ScratchVectorBuffer[i] = Buffer[i - SipVectorBuffer.GetLength(0)];
                }
                retVal = _WritePortData(ScratchVectorBuffer, 0, ScratchVectorBuffer.GetLength(0));
            }

            return retVal;
        }
        /// <summary>
        /// Builds the same merged frame as WriteMonitorRow, with the erase-and-write opcode.
        /// </summary>
        public Boolean EraseAndWriteMonitorRow(int Address, int NumberOfBytes, Byte[] Buffer)
        {
            Boolean retVal = false;
            if (_DebugSessionInitialized == true)
            {
                Byte SipAddressHigh;
                Byte SipAddressLo;
                Byte SipNumberOfBytes;
                SipAddressHigh = (Byte)(Address >> 8);
                SipAddressLo = (Byte)(Address);
                SipNumberOfBytes = (Byte)(NumberOfBytes);

                Byte[] SipVectorBuffer = new Byte[4];
                SipVectorBuffer[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_MROW;
                SipVectorBuffer[1] = SipAddressHigh;
                SipVectorBuffer[2] = SipAddressLo;
                SipVectorBuffer[3] = SipNumberOfBytes;

                Byte[] ScratchVectorBuffer = new Byte[SipVectorBuffer.GetLength(0) + NumberOfBytes];

                for (int i = 0; i < ScratchVectorBuffer.GetLength(0); i++)
                {
                    if (i < SipVectorBuffer.GetLength(0))
                        ScratchVectorBuffer[i] = SipVectorBuffer[i];
                    else
                        ScratchVectorBuffer[i] = Buffer[i - SipVectorBuffer.GetLength(0)];
                }
                retVal = _WritePortData(ScratchVectorBuffer, 0, ScratchVectorBuffer.GetLength(0));
            }

            return retVal;
        }
        /// <summary>
        /// Splits the address the same way as the monitor-row writes. It sends the four-byte header
        /// and then reads NumberOfBytes bytes into a new array.
        /// </summary>
        public Byte[] ReadMonitorRow(int Address, int NumberOfBytes)
        {
            Byte[] retVal = null;
            if (_DebugSessionInitialized == true)
            {
                Byte SipAddressHigh;
                Byte SipAddressLo;
                Byte SipNumberOfBytes;
                SipAddressHigh = (Byte)(Address >> 8);
                SipAddressLo = (Byte)(Address);
                SipNumberOfBytes = (Byte)(NumberOfBytes);

                Byte[] SipVectorBuffer = new Byte[4];
                SipVectorBuffer[0] = AT89LPLinkOpcodes.READ_MROW;
                SipVectorBuffer[1] = SipAddressHigh;
                SipVectorBuffer[2] = SipAddressLo;
                SipVectorBuffer[3] = SipNumberOfBytes;

                _WritePortData(SipVectorBuffer, 0, SipVectorBuffer.GetLength(0));

                retVal = new Byte[NumberOfBytes];
                _ReadInBuffer(retVal);
            }
            return retVal;
        }
        /// <summary>
        /// Each of the 16 map entries needs its own opcode on the control channel followed by a
        /// two-byte data frame of index and map byte, so the table goes out as 16 control/data
        /// pairs. The method stops at the first failed write and returns false, and the entries
        /// sent before it stay sent.
        /// </summary>
        public Boolean WriteSFRMapTable()
        {
            if (_DebugSessionInitialized == false)
                return false;

            // One single-byte buffer is reused for the control opcode on every pass.
            Byte[] SipChannelByte = new Byte[1];

            for (int i = 0; i < LP213_SFR_MAP.GetLength(0); i++)
            {
                // Write to the control channel.
                SipChannelByte[0] = AT89LPLinkOpcodes.WRITE_SFR_MAP_TABLE;

                if (_WritePortLinkControl(SipChannelByte, 0, 1) == false)
                    return false;

                Byte[] SipVectorBuffer;
                Byte MapByte;
                // GetValue returns object, hence the cast back to Byte. The index is always below
                // 16, so casting it to a byte is exact.
                MapByte = (Byte)LP213_SFR_MAP.GetValue(i);
                SipVectorBuffer = new Byte[2] { ((Byte)i), MapByte };

                if (_WritePortData(SipVectorBuffer, 0, SipVectorBuffer.GetLength(0)) == false)
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Brings the link and target up in a fixed order: link reset and handshakes, baud and
        /// reset-polarity setup, a test break, a target reset, and then a programming pass. That
        /// pass calls ChipErase and rewrites the user fuses for the chosen clock source before
        /// resuming the target. Any unexpected reply or failed write returns false at that step. If
        /// the failure comes after the test break, _DebugSessionInitialized is already true.
        /// </summary>
        public override bool EnableTargetOCD(int ClockSource, int LinkVersion)
        {
            // May ClockSource 0 = IClock;
            // May ClockSource 1 = XTAL;
            if (ClockSource == 1)
            {
                //AT89LP document 0948.  T0, T1 can be used only as internal
                //clock mode.
                return false;
            }

            //Struct: 128_opcode, 85_opcode, link version anti-code, 165_opcode, 114_opcode, baud rate, 115_opcode, Reset Polarity
            //Start the Target.
            uint bytesInBuffer;

            byte TempByte;
            byte ResetPolarity;

            byte[] SipVectorBuffer = new byte[1];

            // The reset byte and the handshake bytes after it are written straight to
            // _InterfacePortTalk rather than through the control and data helpers. The one-second
            // sleep separates the reset from the first handshake.
            SipVectorBuffer[0] = AT89LPLinkOpcodes.LINK_RESET;
            if (_InterfacePortTalk.Write(SipVectorBuffer, 0, 1) == false)
            {
                return false;
            }
            System.Threading.Thread.Sleep(1000);

            SipVectorBuffer[0] = AT89LPLinkOpcodes.LINK_HANDSHAKE;
            if (_InterfacePortTalk.Write(SipVectorBuffer, 0, 1) == false)
                return false;

            // The link must echo the handshake byte; any other value stops the bring-up.
            TempByte = _InterfacePortTalk.Read();
            if (TempByte != AT89LPLinkOpcodes.LINK_HANDSHAKE)
                return false;

            // With link version 2 a second handshake is sent. An echo of the version-2 byte itself
            // is refused, and only the plain handshake byte is accepted as the answer.
            if (LinkVersion == AT89LPLinkOpcodes.LINK_VERSION2)
            {
                SipVectorBuffer[0] = AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2;
                if (_InterfacePortTalk.Write(SipVectorBuffer, 0, 1) == false)
                    return false;

                TempByte = _InterfacePortTalk.Read();
                if (TempByte == AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2)
                    return false;

                if (TempByte != AT89LPLinkOpcodes.LINK_HANDSHAKE)
                    return false;
            }

            // No reply is read for the ISP handshake; the next byte sent is the baud-rate control
            // opcode.
            SipVectorBuffer[0] = AT89LPLinkOpcodes.LINK_HANDSHAKE_ISP;
            if (_InterfacePortTalk.Write(SipVectorBuffer, 0, 1) == false)
            {
                return false;
            }

            // The opcode goes out on the control channel and its argument on the data channel.
            // SET_TARGET_WR_TYPE below follows the same opcode-then-argument pairing.
            SipVectorBuffer[0] = AT89LPLinkOpcodes.SET_BAUD_RATE;
            if (_WritePortLinkControl(SipVectorBuffer, 0, 1) == false)
            {
                return false;
            }

            //Baud rate
            ResetBaud();
            // This baud byte comes from ResetBaud, so it is computed from the default frequency
            // with divisor 1.
            SipVectorBuffer[0] = _BaudValue;
            if (_WritePortData(SipVectorBuffer, 0, 1) == false)
            {
                return false;
            }

            // Polarity is set to low right before the test, so the byte sent after
            // SET_TARGET_WR_TYPE is 0x00, and any value set earlier through SetResetPolarity is
            // overwritten.
            SetResetPolarity(LO_RESET_POLARITY);
            ResetPolarity = (byte)0x00;
            if (_ResetPolarity == LO_RESET_POLARITY)
                ResetPolarity = (byte)0x00;
            else
            {
                return false;
            }

            SipVectorBuffer[0] = AT89LPLinkOpcodes.SET_TARGET_WR_TYPE;
            if (_WritePortLinkControl(SipVectorBuffer, 0, 1) == false)
            {
                return false;
            }

            //Reset polarity
            SipVectorBuffer[0] = ResetPolarity;
            if (_WritePortData(SipVectorBuffer, 0, 1) == false)
            {
                return false;
            }

            Trace.WriteLine("About to write AT89LPLinkOpcodes.TEST_BREAK");
            //Test break
            SipVectorBuffer[0] = AT89LPLinkOpcodes.TEST_BREAK;
            if (_WritePortData(SipVectorBuffer, 0, 1) == false)
            {
                return false;
            }

            Trace.WriteLine("About to to read after write AT89LPLinkOpcodes.TEST_BREAK");
            //Read status.
            // The test break must be answered with a status byte of 0xF0.
            TempByte = _InterfacePortTalk.Read();
            if (TempByte != AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE)
                return false;

            // The flag has to be set before the programming steps, because ReadUserFuses and
            // EraseAndWriteUserFuses return null or false while it is clear. With the flag set,
            // ReadUserFuses cannot return null here, since its guards pass for index 0 and 32
            // bytes.
            _DebugSessionInitialized = true;
            Trace.WriteLine("About to call ResetTargetAndResume()");
            if (ResetTargetAndResume() == false)
                return false;

            Trace.WriteLine("About to read after ResetTargetAndResume()");
            //Read status.
            TempByte = _InterfacePortTalk.Read();
            // After reset-and-resume, the link must answer with a status byte of 0 and leave
            // nothing else waiting in the input buffer.
            if (TempByte != 0x00)
                return false;

            Trace.WriteLine("About to check _GetBytesInBuffer() after ResetTargetAndResume()");
            if (_GetBytesInBuffer() != 0)
                return false;

            //Program instrumentation code.
            Trace.WriteLine("Calling EnterProgramming");
            // EnterProgramming, ProgrammingEnable and ChipErase must each succeed, in this order,
            // before the fuse page is touched.
            if (EnterProgramming() == false)
                return false;
            Trace.WriteLine("Calling read ProgrammingEnable()");
            if (ProgrammingEnable() == false)
                return false;

            if (ChipErase() == false)
                return false;

            Byte[] FuseBuffer;

            // The whole 32-byte fuse page is read, edited in place and written back, so bytes
            // other than 0, 1 and 6 keep the values the target reported.
            FuseBuffer = this.ReadUserFuses(0, PAGE_SIZE_CODE);
  
            // Byte 6 is always cleared. Bytes 0 and 1 follow the clock source: 0 gives 0x00/0x00,
            // 2 gives 0x00/0xFF and 3 gives 0xFF/0xFF. Any other source leaves them as read (1 was
            // refused earlier), and the final checks skip them too.
            FuseBuffer[6] = (Byte)0x00;
            if (ClockSource == 0)
            {
                FuseBuffer[0] = 0x00;
                FuseBuffer[1] = 0x00;
            }
            else if (ClockSource == 0x02)
            {
                FuseBuffer[0] = 0x00;
                FuseBuffer[1] = 0xFF;
            }
            else if (ClockSource == 0x03)
            {
                FuseBuffer[0] = 0xFF;
                FuseBuffer[1] = 0xFF;
            }
            
            

 
            Trace.WriteLine("---> Printing fuse buffer page");
            // This is trace output only. TRACE is defined at the top, so these Trace calls are
            // compiled in and reach whatever trace listeners are configured.
            for (int i = 0; i < PAGE_SIZE_CODE; i++)
            {
                Trace.WriteLine("Writing back at: 0x" + FuseBuffer[i].ToString("X2"));
            }
            Trace.WriteLine("---> Done printing fuse page buffer");
            Trace.WriteLine("Calling EraseAndWriteUserFuses");
            if (EraseAndWriteUserFuses(0, PAGE_SIZE_CODE, FuseBuffer) == false)
                return false;

            Trace.WriteLine("Calling ReadFirmwareStatus");
            // The firmware status result is not examined; the sequence continues either way.
            ReadFirmwareStatus();
            
            Trace.WriteLine("Calling ReadUserFuses so that I can verify what I just wrote");
            // Differences between the written page and the re-read page are only traced here. The
            // pass/fail decision comes later and looks only at bytes 0, 1 and 6.
            Byte[] VerifyFuseBuffer = null;
            VerifyFuseBuffer = this.ReadUserFuses(0, PAGE_SIZE_CODE);
            for (int i = 0; i < PAGE_SIZE_CODE; i++)
            {
                if (FuseBuffer[i] != VerifyFuseBuffer[i])
                {
                    Trace.WriteLine("Error in verify fuse write @ index: " + i.ToString() + " . I wrote: 0x" +
                        FuseBuffer[i].ToString("X2") + " I read: 0x" + VerifyFuseBuffer[i].ToString("X2") + ".");
                }
            }
            Trace.WriteLine("Done testing the fuses that I wrote");
            Trace.WriteLine("Calling ExitProgrammingAndResume");
            // Leaves programming mode and resumes the target. Success is judged from the reply
            // bytes read next, not from a return value.
            ExitProgrammingAndResume();

            int i2;
            // Exactly one byte must be waiting, it must be status 0x00, and the port buffer must
            // then be empty.
            i2 = _WaitOnByteInBuffer();
            if (i2 != 1)
            return false;

            TempByte = _GetStatusByteInBuffer();
            if (TempByte != 0x00)
            return false;

            bytesInBuffer = 0;
            bytesInBuffer = _InterfacePortTalk.GetBytesInBuffer();
            if (bytesInBuffer != 0)
            return false;


            //Check that the user fuses were written.
            
            if (VerifyFuseBuffer[6] != (Byte)0x00)
                return false;

            // These checks use the page read back before programming mode was left, not a new
            // read.
            if (ClockSource == 0)
            {
                // The check fails when either byte differs from the expected values.
                if (VerifyFuseBuffer[0] != 0x00 || VerifyFuseBuffer[1] != 0x00)
                    return false;
            }
            else if (ClockSource == 0x02)
            {
                if (VerifyFuseBuffer[0] != 0x00 || VerifyFuseBuffer[1] != 0xFF)
                    return false;
            }
            else if (ClockSource == 0x03)
            {
                if (VerifyFuseBuffer[0] != 0xFF || VerifyFuseBuffer[1] != 0xFF)
                    return false;
            }

            // By this point bytesInBuffer is 0, because any other count returned false above.
            Trace.WriteLine("Successfully returning from EnableTargetOcd(). There are: " +
                bytesInBuffer.ToString() + " on the serial port.");

            return true;
        }

        /// <summary>
        /// Chooses the reset-polarity byte passed to ResetLinkCore. Every branch chooses 0x00, so
        /// the byte sent is the same whatever ClientType or _ResetPolarity hold.
        /// </summary>
        public byte ResetLink(byte ClientType, int LinkVersion)
        {
            byte TargetResetPolarity;
            if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
                TargetResetPolarity = 0x00;
            else if (_ResetPolarity == LO_RESET_POLARITY)
                TargetResetPolarity = 0x00;
            else
                TargetResetPolarity = 0x00;



            return ResetLinkCore(ClientType, LinkVersion, TargetResetPolarity);
        }
        /// mini-methods///
        // Helper function to get high address byte from page 
        private static byte _GetAddressHigh(int Page)
        {
            // Page is shifted left by 5 (multiplied by the 32-byte page size) and bits 8..15 are
            // kept. Page 10 gives 320 = 0x140, so the high byte is 0x01; page 63 gives 0x7E0 and
            // 0x07. Pages 0..7 all give 0.
            byte retVal = (byte)0x00;
            UInt32 PageScaled = (UInt32)((UInt32)Page << 5);
            UInt32 PageHigh = (UInt32)(PageScaled & (UInt32)0x0000FF00);

            retVal = (byte)(PageHigh >> 8);

            return retVal;
        }

        // Helper function to get low address byte from page and page index number 
        private static byte _GetAddressLo(int Page, int PageIndex)
        {
            // Keeps bits 0..7 of Page*32 and ORs in PageIndex: page 10, index 3 gives 0x40 | 0x03
            // = 0x43. Page*32 has its low 5 bits clear, so the OR equals addition for PageIndex
            // 0..31.
            byte retVal = (byte)0x00;
            UInt32 PageScaled = (UInt32)((UInt32)Page << 5);
            UInt32 PageLo = (UInt32)(PageScaled & (UInt32)0x000000FF);

            retVal = (byte)((byte)PageLo | ((byte)PageIndex));

            return retVal;
        }

        private int _GetNumberOfSFRRegisters()
        {
            // Counts set bits across the 16 map bytes by shifting each byte right 0..7 times and
            // testing bit 0; a byte of 0x05 adds 2. The fixed 16 matches the map's length, which
            // SetSFRMap preserves.
            int nSfrs = 0;
            for (int i = 0; i < 16; i++)
            {
                UInt32 bitmaptemp = LP213_SFR_MAP[i];
                for (int j = 0; j < 8; j++)
                {
                    UInt32 bitmaptemp2 = bitmaptemp >> j;
                    if ((bitmaptemp2 & 0x01) == 0x01)
                        nSfrs++;
                }
            }
            return nSfrs;
        }

        private byte _GetTargetISPType()
        {
            // Returns 0x00, the same value as both ISP type constants.
            byte retVal = (byte)0x00;

            return retVal;
        }

        /// <summary>
        /// Returns int rather than byte so that out-of-range results reach CreateBaud's test. The
        /// constructor and ResetBaud cast straight to byte, which is exact for the default inputs.
        /// </summary>
        private int _CalculateBaud(double TargetFrequency, UInt32 TargetDivisor)
        {
            int retVal = 0x00;
            double Quotient;
            Int32 UQuotient;
            // Baud reload value is 256 minus ceil(44.236 * divisor / frequency). Example: 8.0 at
            // divisor 1 gives ceil(5.5295) = 6, so the byte is 250. A quotient above 256 gives
            // a negative value, which fails the 0..255 test in CreateBaud.
            Quotient = Math.Ceiling((double)((double)44.236 * (TargetDivisor)) / (double)TargetFrequency);
            UQuotient = (Int32)Quotient;
            // The subtraction is done in 32-bit arithmetic, so a quotient of 256 yields 0 and
            // 257 yields -1.
            retVal = 256 - UQuotient;
            return retVal;
        }
        /// <summary>
        /// Called during COM registration of this type. It opens HKEY_CLASSES_ROOT
        /// CLSID\{guid}\Implemented Categories for writing and, if that key exists, adds a subkey
        /// named by a fixed category GUID. OpenSubKey returns null when the key is missing, and
        /// then nothing is written.
        /// </summary>
        [ComRegisterFunction()]
        [ComVisible(true)]
        public static void RegisterFunction(Type t)
        {
            Console.WriteLine("Invoked by the system since Registration is occuring ...");
            String catEntry;
            System.Guid ClassGuid = t.GUID;
            Console.WriteLine(ClassGuid.ToString());

            catEntry = "\\CLSID\\{" + t.GUID.ToString() +
                "}\\Implemented Categories";
            Microsoft.Win32.RegistryKey regKey =
                Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(catEntry, true);
            if (regKey != null)
                regKey.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
        }

        /// <summary>
        /// Reverses RegisterFunction by removing the same category subkey when the parent key
        /// exists. RegistryKey.DeleteSubKey throws if that subkey is not present.
        /// </summary>
        [ComUnregisterFunction()]
        [ComVisible(true)]
        public static void UnRegisterFunction(Type t)
        {
            Console.WriteLine("Invoked by the system since Unregistration is occuring ...");
            String catEntry;
            catEntry = "\\CLSID\\{" + t.GUID.ToString() +
                "}\\Implemented Categories";
            Microsoft.Win32.RegistryKey regKey =
                Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(catEntry, true);
            if (regKey != null)
                regKey.DeleteSubKey
                ("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
        }
    }
}
