/*
 * Describes one 4 kB flash microcontroller target and drives its memory operations over the link
 * port inherited from AT89LPCoreOcd. Constants fix the memory layout and the getters report it to
 * callers. Code-page, signature, fuse and lock-bit methods build a four-byte command frame
 * (opcode, address high, address low, count), send it with _WritePortData and, for reads, collect
 * the reply with _ReadInBuffer; all of them return false or null until the inherited
 * _DebugSessionInitialized flag is set. The constructor, ResetBaud and CreateBaud keep the
 * frequency, divisor and inherited _BaudValue in step. _ResetPolarity chooses the ISP type that
 * ResetLink passes on to ResetLinkCore. The two static COM functions add and remove a category
 * subkey in the registry.
 */
using System;
using System.Linq;

using Microsoft.Win32;


namespace AT89Devices
{
    //
    //
    //
    public class AT89LP4052 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
    {
        // Vendor and device name
        public const string Vendor = "Teltarex";
        public const string DeviceType = "AT89LP";
        public const string DeviceName = "AT89LP4052";
        public const string DeviceDescription = "This is a short description of AT89LP4052";
        public const string FlashCODELabel = "(4kB x 8 FLASH/Code)";
        public const string FlashDATALabel = "";
        // Memory 
        public const UInt32 CODE_FLASHBASE = 0x00000000;// Base address for Code Memory Space
        /// <summary>
        /// Page geometry has to agree with this length: PAGE_SIZE_CODE 0x20 times
        /// NUMBER_OF_CODE_PAGES 0x80 is 32 × 128 = 4096 = 0x1000. The address helpers also assume
        /// the 32-byte page, because they shift Page left by five.
        /// </summary>
        public const UInt32 CODE_FLASHLEN = 0x00001000; // Len address for Code Memory Space
        public const UInt32 DATA_FLASHBASE = 0x00000000;// Base address for Data Memory Space
        /// <summary>
        /// The zero data, EData and XData lengths match DATA and EDATA being false and the matching
        /// getters returning zero.
        /// </summary>
        public const UInt32 DATA_FLASHLEN = 0x00000000; // Len address for Data Memory Space
        public const UInt32 EDATABASE = 0x00000000; // EData base address 
        public const UInt32 EDATALEN = 0x00000000; // EData Len 
        public const UInt32 XDATABASE = 0x00000000; // XData base address 
        public const UInt32 XDATALEN = 0x00000000; // XData Len 
        // Teltarex Signature Bytes are here. Format is XYZ where X is the code for Vendor Name, Y is for
        // Family Code and Z is for Device Code
        
        public const UInt32 TELTAREX_SIGNATURE_BASE = 0x00000000; // Base Address for Teltarex Signature Block
        /// <summary>
        /// GetUserSignatureBase is the only method that reads this value. The signature read and
        /// write frames build their address from Page and PageIndex alone.
        /// </summary>
        public const UInt32 USER_SIGNATURE_BASE = 0x00000040; // Base Address for User Signature Block
        public const int PAGE_SIZE_CODE = 0x00000020;    // Real Page Size
        public const int NUMBER_OF_CODE_PAGES = 0x00000080; 
        public const int PAGE_SIZE_DATA = 0x00000000; 
        public const int NUMBER_OF_DATA_PAGES = 0x00000000; 
        public const double DEFAULT_TARGET_FREQUENCY = 8.0; 
        public const int NUMBER_OF_TELTAREX_SIGNATURE_PAGES = 1;
        public const int NUMBER_OF_USER_SIGNATURE_PAGES = 1;
        /// <summary>
        /// The value that GetBlankValue reports. It is also the only byte value that
        /// _MakeShortFuseRepresentation treats as a set bit.
        /// </summary>
        public const Byte BLANKVAL = 0xFF;
        public const bool CODE = true;
        public const bool DATA = false;
        public const bool EDATA = false;
        /// <summary>
        /// Matches the inherited debug operations below, which answer with fixed zero or false
        /// values.
        /// </summary>
        public const bool IMPLEMENTS_OCD = false;
        // Const for ResetLink
        private const Byte OCD_WR_TYPE = 0x00;   
        private const int DEFAULT_RESET_POLARITY = 0x00; 
        private const int LO_RESET_POLARITY = 0; 
        private const int HI_RESET_POLARITY = 1; 
        /// <summary>
        /// Only the low polarity is marked as implemented. DEFAULT_RESET_POLARITY equals
        /// LO_RESET_POLARITY (both 0), so a new instance selects ISP_TYPE_RESET_ACTIVE_LO in
        /// ResetLink.
        /// </summary>
        private const bool IMPLEMENTS_LO_RESET_POLARITY = true;
        private const bool IMPLEMENTS_HI_RESET_POLARITY = false;
        /// <summary>
        /// ResetLink passes one of these ISP types as the last argument of ResetLinkCore: 18 for
        /// low polarity, and 0 for high polarity, which is also the value sent for the OCD client.
        /// </summary>
        private const Byte ISP_TYPE_RESET_ACTIVE_LO = 18;
        private const Byte ISP_TYPE_RESET_ACTIVE_HI = 0;

        /// <summary>
        /// SetResetPolarity stores any int here without a check. ResetLink compares it only with
        /// LO_RESET_POLARITY, so every other value behaves as high polarity.
        /// </summary>
        private int _ResetPolarity;
        // Class Variables
        private string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";
        private string _DeviceBuild = "LP4052. Blue.";
        /// <summary>
        /// Together with _TargetClockDivisor this holds the inputs that produced the inherited
        /// _BaudValue. All three are only assigned together, so they stay consistent.
        /// </summary>
        private Double _TargetFrequency;
        private UInt32 _TargetClockDivisor;

        // Teltarex's Manufacturer Signature
        readonly private Byte[] LP4052TeltarexSignature = { 0x1E, 0x45, 0xFF };
        //
        public AT89LP4052()
        {
            // Sets the same baud state that ResetBaud restores later: frequency 8.0, divisor 1,
            // and the baud byte computed from them.
            _ResetPolarity = DEFAULT_RESET_POLARITY;
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            _BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, _TargetClockDivisor);
        }
        //
        public string GetDeviceClientBuild()
        {
            return _DeviceClientBuild;
        }
        //
        public string GetDeviceBuild()
        {
            return _DeviceBuild;
        }
        //
        public string GetDeviceVendor()
        {
            return Vendor;
        }
        //
        public string GetDeviceType()
        {
            return DeviceType;
        }
        //
        public string GetDeviceName()
        {
            return DeviceName;
        }
        //
        public Byte[]  GetDeviceSignature()
        {
            // Returns the array field itself, not a copy. A caller that changes its elements
            // changes what later calls return.
            return LP4052TeltarexSignature;
        }
         //
        public string GetDeviceDescription()
        {
            return DeviceDescription;
        }
        //
        public string GetDeviceFlashLabel()
        {
            return FlashCODELabel;
        }
        //
        public string GetDeviceEERomLabel()
        {
            return "";// Nothing For Now
        }
        //
        public UInt32 GetFlashBase()
        {
            return (CODE_FLASHBASE);
        }
        //
        public UInt32 GetFlashLength()
        {
            return (CODE_FLASHLEN);
        }
        //
        public UInt32 GetEERomhBase()
        {
            // The EERom, EData and XData getters return literal zeros, in agreement with the
            // zero-length constants above.
            return 0;
        }
        //
        public UInt32 GetEERomLength()
        {
            return 0;
        }
        //
        public UInt32 GetEDataBase()
        {
            return 0;
        }
        //
        public UInt32 GetEDataLength()
        {
            return 0;
        }
        //
        public UInt32 GetXDataBase()
        {
            return 0;
        }
        //
        public UInt32 GetXDataLength()
        {
            return 0x0;
        }
        //
        public int GetPageSizeCode()
        {
            return PAGE_SIZE_CODE;
        }
        //
        public int GetPageSizeData()
        {
            return PAGE_SIZE_DATA;
        }
        //
        public int GetNumberOfCodePages()
        {
            return NUMBER_OF_CODE_PAGES;
        }
        //
        public int GetNumberOfDataPages()
        {
            return NUMBER_OF_DATA_PAGES;
        }
        //
        public int GetNumberOfAtmelSignaturePages()
        {
            // Reports the signature page count of one. The signature read method below checks Page
            // against the same constant.
            return NUMBER_OF_TELTAREX_SIGNATURE_PAGES;
        }
        //
        public int GetNumberOfUserSignaturePages()
        {
            return NUMBER_OF_USER_SIGNATURE_PAGES;
        }
        //
        public UInt32 GetAtmelSignatureBase()
        {
            return TELTAREX_SIGNATURE_BASE;
        }
        //
        public UInt32 GetUserSignatureBase()
        {
            return USER_SIGNATURE_BASE;
        }
        public System.Byte GetBlankValue()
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
            // The private helper returns 0, so callers see no managed SFR registers. This agrees
            // with GetSFRMap having no map to return.
            return (_GetNumberOfSFRRegisters());
        }
        public byte[] GetSFRMap()
        {
            // Returns null, not an empty array, so callers must check for null before indexing the
            // map.
            return (null);
        }
        public bool SetSFRMap(Byte[] SFRMap)
        {
            bool Retval = false;
            return (Retval); // Always false for this device
        }
        public bool ImplementsSFRRegister(byte SFRRegister)
        {
            bool Retval = false;
            return (Retval); // Always false for this device
        }
        public int GetDefaultResetPolarity()
        {
            // Reports the constant default, not the current setting. GetResetPolarity returns the
            // value last passed to SetResetPolarity.
            return (DEFAULT_RESET_POLARITY);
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
            return (_ResetPolarity);
        }
        public double GetTargetFrequency()
        {
            return (_TargetFrequency);
        }
        public UInt32 GetTargetMaxDivisor()
        {
            // Returns the divisor last accepted by CreateBaud. After construction or ResetBaud it
            // is 1.
            return (_TargetClockDivisor); // Always one for this target
        }
        public Byte GetBaud()
        {
           // The inherited field holds the byte that _CalculateBaud computed from the stored
           // frequency and divisor.
           return (_BaudValue);
        }
        //
        public void ResetBaud()
        {
            // Restores the constructor's baud state and leaves the reset polarity unchanged.
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            _BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, _TargetClockDivisor);
        }
        //
        public bool CreateBaud(Double Frequency, UInt32 Divisor)
        {
            bool Retval = false;

            // A zero frequency would divide by zero in _CalculateBaud. A zero divisor would give a
            // quotient of 0 and a baud value of 256.
            if ((Frequency == 0) || (Divisor == 0))
            {
                return (false);
            }
            // When a value is refused, none of the three fields change, so the previous setting
            // stays in force. Example: 16.0 with divisor 1 gives 44.236 / 16 = 2.76, ceiling 3,
            // baud 253, which is accepted. A frequency of -8.0 gives a ceiling of -5 and a baud of
            // 261, which is refused.
            Int32 Baud = _CalculateBaud(Frequency, Divisor);

            // An out of range frequency gives a value outside 0..255 and is refused here.
            if ((Baud >= 0) && (Baud <= 255))
            {
                _BaudValue = (Byte)Baud;
                _TargetFrequency = Frequency;
                _TargetClockDivisor = Divisor;
                Retval = true;
            }
            else
                Retval = false;
            return (Retval);
        }
        //
        public override Byte ForceBreak()
        {
            // Each debug override from here to WriteCodeFdataLocation returns 0 for reads and
            // false for writes, and none of them touches the port.
            return (0);
        }
        //
        public override bool ResumeAndExecuteSingleStep()
        {
            return (false);
        }
        //
        public override bool ResumeAndRunBySteps()
        {
            return (false);
        }
        //
        public override Byte RdR0()
        {
            return (0);
        }
        //
         public override bool WrR0(Byte Value)
        {
            return (false);
        }      
        //
        public override Byte ReadRamLocation(Byte Location)
        {
            return (0);
        }
        //
        public override bool WriteRamLocation(Byte Location, Byte Value)
        {
            return (false);
        }
        //
        public override Byte RdACC()
        {
            return (0);
        }
        //
        public override Byte ReadSFRLocation(Byte Location)
        {
            return (0);
        }
        //
        public override bool WriteSFRLocation(Byte Location, Byte Value)
        {
            return (false);
        }      
        //
        public override Byte ReadXRamLocation()
        {
            return (0);
        }
        //
        public override bool WriteXRamLocation(Byte Value)
        {
            return (false);
        }
        //
        public override Byte ReadCodeLocation(Byte Offset)
        {
            return (0);
        }
          //
        public override bool AndSFRLocation(Byte Location, Byte Mask)
        {
            return (false);
        }
        //
         public override bool OrSFRLocation(Byte Location, Byte Mask)
        {
            return (false);
        }
        //
        public override bool WriteCodeFdataLocation(Byte Value)
        {
            return (false);
        }
        //
        public bool WriteCodePage(Int32 Page, Int32 PageIndex, Int32 NumberOfBytes, Byte[] Buffer)
        {
            // Until the session flag is set this returns false and sends nothing. After that, the
            // result is what _WritePortData reports for the whole frame.
            bool Retval = false;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_CODE_PAGES)
                    return false;

                if (PageIndex >= PAGE_SIZE_CODE)
                    return false;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return false;

                // Example: Page 127 and PageIndex 5 give 127 << 5 = 0x0FE0. So AddressHi is 0x0F
                // and AddressLo is 0xE0 | 0x05 = 0xE5, which is byte address 4069.
                Byte AddressHi = _GetAddressHigh(Page);
                Byte AddressLo = _GetAddressLo(Page, PageIndex);
                // The frame carries the NumberOfBytes argument, and that many bytes of Buffer.
                Byte size = (Byte) NumberOfBytes;

                // 1.  Write
                Byte[] TempBuffer = new Byte[4 + NumberOfBytes];
                // The frame is four header bytes followed by the data, so 16 bytes make a 20-byte
                // frame. Buffer must hold at least NumberOfBytes elements, or the copy loop throws
                // IndexOutOfRangeException.
                TempBuffer[0] = AT89LPLinkOpcodes.WRITE_CODE_PAGE; // Page write
                TempBuffer[1] = AddressHi;
                TempBuffer[2] = AddressLo;
                TempBuffer[3] = size;
                for (Int32 c1 = 0; c1 < NumberOfBytes; c1++)
                    TempBuffer[c1 + 4] = Buffer[c1];

                Retval = _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
            }
            return (Retval);
        }
        //
        public bool EraseAndWriteCodePage(Int32 Page, Int32 PageIndex, Int32 NumberOfBytes, Byte[] Buffer)
        {
            // The erase-and-write variants and the byte-level code methods below return false or
            // null without contacting the target. WriteCodePage and ReadCodePage are the only ones
            // that reach the port.
            bool Retval = false;
            return Retval;
        }
        //
        public Byte[] ReadCodePage(Int32 Page, Int32 PageIndex, Int32 NumberOfBytes)
        {
            // Uses the same limits and address encoding as WriteCodePage, but returns null instead
            // of false when a check fails or the session is not initialized.
            Byte[] Retval = null;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_CODE_PAGES)
                    return null;

                if (PageIndex >= PAGE_SIZE_CODE)
                    return null;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return null;

                Byte AddressHi = _GetAddressHigh(Page);
                Byte AddressLo = _GetAddressLo(Page, PageIndex);
                Byte size = (Byte)NumberOfBytes;
                // Write the command first
                Byte[] TempBuffer = { AT89LPLinkOpcodes.READ_CODE_PAGE, AddressHi, AddressLo, size }; // Page verify
                // The command frame has to go out before _ReadInBuffer, which collects the
                // target's answer into an array of exactly NumberOfBytes bytes.
                _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));

                // Prepare to Read the Data from target
                Retval = new Byte[NumberOfBytes];
                _ReadInBuffer(Retval);
            }
            return (Retval);
        }
        //
        public bool WriteCodeByte(Int32 Address, Int32 NumberOfBytes, Byte[] Buffer)
        {
            bool Retval = false;
            return Retval;
        }
        //
        public Byte[] ReadCodeByte(Int32 Address, Int32 NumberOfBytes)
        {
            Byte[] Retval = null;
            return Retval;
        }
        //
        public bool WriteDataPage(Int32 Page, Int32 PageIndex, Int32 NumberOfBytes, Byte[] Buffer)
        {
            // Like GetHasDataMemory returning false, the data-memory page and byte methods return
            // false or null and send nothing.
            bool Retval = false;
            return Retval;
        }
        //
        public bool EraseAndWriteDataPage(Int32 Page, Int32 PageIndex, Int32 NumberOfBytes, Byte[] Buffer)
        {
            bool Retval = false;
            return Retval;
        }
        //
        public Byte[] ReadDataPage(Int32 Page, Int32 PageIndex, Int32 NumberOfBytes)
        {
            Byte[] Retval = null;
            return Retval;
        }
        //
        public bool WriteDataByte(Int32 Address, Int32 NumberOfBytes, Byte[] Buffer)
        {
            bool Retval = false;
            return Retval;
        }
        //
        public Byte[] ReadDataByte(Int32 Address, Int32 NumberOfBytes)
        {
            Byte[] Retval = null;
            return Retval;
        }
        //
        public bool WriteUserFuses(Int32 PageIndex, Int32 NumberOfBytes, Byte[] Buffer)
        {
            // Packs eight one-per-bit bytes into one byte and writes it with a single-byte
            // command. PageIndex does not affect the frame.
            if (!_DebugSessionInitialized) // The Session is initailzed
                return (false);

            // Buffer.GetLength(0) throws NullReferenceException for a null Buffer, so callers must
            // pass an array.
            if (NumberOfBytes != Buffer.GetLength(0)) // The NumberOfBytes must be equal to the number of bytes in Buffer
                return (false);

            if (NumberOfBytes != (Byte) 8) // Number of bytes must be 8, force it
                return (false);

            Byte[] ShortBuffer = new Byte[1];
            Byte SetAtPos = 0x01;
            // Bit i of the packed byte comes from Buffer[i]. For example,
            // {0xFF,0x00,0xFF,0xFF,0,0,0,0} packs to 0x0D. Each of the eight bits is written
            // explicitly, so the zero start value of the new array leaves nothing behind.
            for (int i = 0; i < 8; i++)
            {
                ShortBuffer[0] = _MakeShortFuseRepresentation(ShortBuffer[0], Buffer[i], SetAtPos);
                SetAtPos <<= 1;
            }
            // At this point ShortVersion contains the short format representation of the 8 Bytes buffer
            // Now use OCD Write (not page write)
            Byte AddressHi = 0x00;
            Byte AddressLo = 0x00;
            Byte NBytes = 0x01;
            //  Create the OCD Write Buffer
            Byte[] OCDWriteFusesBuffer = { AT89LPLinkOpcodes.WRITE_USER_FUSES, AddressHi, AddressLo, NBytes };
            // The header with count 1 and the packed byte are two separate writes. If the header
            // fails, the data byte is never sent and the method returns false.
            if (!_WritePortData(OCDWriteFusesBuffer, 0, OCDWriteFusesBuffer.GetLength(0)))
                return false;

            if (!_WritePortData(ShortBuffer, 0, ShortBuffer.GetLength(0)))
                return false;
            return true;
        }
        //
        public bool EraseAndWriteUserFuses(Int32 PageIndex, Int32 NumberOfBytes, Byte[] Buffer)
        {
            bool Retval = false;
            return Retval;
        }
         //
        public Byte[] ReadUserFuses(Int32 PageIndex, Int32 NumberOfBytes)
        {
            // Reads one packed byte and expands it to eight bytes, so the caller always gets 8
            // bytes, each 0x00 or 0xFF.
            if (!_DebugSessionInitialized) // The Session is initailzed
                return null;

            // The number of bytes must be 8
            if (NumberOfBytes != 8)
                return null;
                
            Byte AddressHi = 0x00; 
            Byte AddressLo = 0x00;
            Byte NBytes = (Byte)0x01;

            // Create the OCD ReadBuffer 
            Byte[] OCDReadFusesBuffer = { AT89LPLinkOpcodes.READ_USER_FUSES, AddressHi, AddressLo, NBytes };
            // Write the Command
            _WritePortData(OCDReadFusesBuffer, 0, OCDReadFusesBuffer.GetLength(0));
            // Prepare for read
            Byte[] ShortBuffer = new Byte[1];
            _ReadInBuffer(ShortBuffer);
            // At this point we have 1 read byte, which must be converted into a Long Representation of 8 bytes
            Byte[] ReadBuffer = new Byte[NumberOfBytes];
            Byte SetAtPos = 0x01;
            // Byte i is 0xFF when bit i is set. For example, a packed 0x0D expands to
            // {0xFF,0x00,0xFF,0xFF,0,0,0,0}, the reverse of the packing in WriteUserFuses.
            for (int i = 0; i < 8; i++)
            {
                ReadBuffer[i] = _MakeLongFuseRepresentation(ShortBuffer[0], SetAtPos);
                SetAtPos <<= 1;
            }
            return ReadBuffer;
        }
        //
        public bool WriteHiddenFuses(Int32 PageIndex, Int32 NumberOfBytes, Byte[] Buffer)
        {
            bool Retval = false;
            return Retval;
        }
        //
        public bool EraseAndWriteHiddenFuses(Int32 PageIndex, Int32 NumberOfBytes, Byte[] Buffer)
        {
            bool Retval = false;
            return Retval;
        }
        //
        public Byte[] ReadHiddenFuses(Int32 PageIndex, Int32 NumberOfBytes)
        {
            Byte[] Retval = null;
            return Retval;
        }
        //
        public bool WriteLockBits(Int32 PageIndex, Int32 NumberOfBytes, Byte[] Buffer)
        {
            // Same packing and two-write sequence as WriteUserFuses; only the opcode differs.
            if (!_DebugSessionInitialized) // The Session is initailzed
                return (false);

            if (NumberOfBytes != Buffer.GetLength(0)) // The NumberOfBytes must be equal to the number of bytes in Buffer
                return (false);

            if (NumberOfBytes != (Byte)8) // Number of bytes must be 8, force it
                return (false);

            Byte[] ShortBuffer = new Byte[1];
            Byte SetAtPos = 0x01;
            for (int i = 0; i < 8; i++)
            {
                ShortBuffer[0] = _MakeShortFuseRepresentation(ShortBuffer[0], Buffer[i], SetAtPos);
                SetAtPos <<= 1;
            }
            // At this point ShortVersion contains the short format representation of the 8 Bytes buffer
            // Now use OCD Write (not page write)
            Byte AddressHi = 0x00;
            Byte AddressLo = 0x00;
            Byte NBytes = 0x01;
            //  Create the OCD Write Buffer
            Byte[] OCDWriteFusesBuffer = { AT89LPLinkOpcodes.WRITE_LOCK_BITS, AddressHi, AddressLo, NBytes };
            if (!_WritePortData(OCDWriteFusesBuffer, 0, OCDWriteFusesBuffer.GetLength(0)))
                return false;

            if (!_WritePortData(ShortBuffer, 0, ShortBuffer.GetLength(0)))
                return false;
            return true;

        }
        //
        public Byte[] ReadLockBits(Int32 PageIndex, Int32 NumberOfBytes)
        {
            // Mirrors ReadUserFuses with the lock-bit opcode. The result is always exactly 8 bytes
            // of 0x00 or 0xFF.
            Byte[] Retval = null;
            if (!_DebugSessionInitialized) // The Session is initailzed
                return null;

            // The number of bytes must be 8
            if (NumberOfBytes != (Byte) 8)
                return null;

            Byte AddressHi = 0x00;
            Byte AddressLo = 0x00;
            Byte NBytes = (Byte)0x01;

            // Create the OCD ReadBuffer 
            Byte[] OCDReadLockBitsBuffer = { AT89LPLinkOpcodes.READ_LOCK_BITS, AddressHi, AddressLo, NBytes };
            // Write the Command
            _WritePortData(OCDReadLockBitsBuffer, 0, OCDReadLockBitsBuffer.GetLength(0));
            // Prepare for read
            Byte[] ShortBuffer = new Byte[1];
            _ReadInBuffer(ShortBuffer);
            // At this point we have 1 read byte, which must be converted into a Long Representation of 8 bytes
            Retval = new Byte[8];
            Byte SetAtPos = 0x01;
            for (int i = 0; i < 8; i++)
            {
                Retval[i] = _MakeLongFuseRepresentation(ShortBuffer[0], SetAtPos);
                SetAtPos <<= 1;
            }
            return (Retval);
        }
        //
        public bool WriteLockBitsByte(Byte Value)
        {
            bool Retval = false;
            return Retval;
        }
        //
        public Byte ReadLockBitsByte()
        {
            Byte Retval = 0xCC;
            return Retval;
        }
        //
        public bool WriteUserSignature(Int32 Page, Int32 PageIndex, Int32 NumberOfBytes, Byte[] Buffer)
        {
            // Page must be 0, because only one user signature page exists. AddressHi is fixed at
            // 0, so AddressLo works out to PageIndex.
            bool Retval = false;
            if (_DebugSessionInitialized)
            {
                // Check Indices
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                    return false;

                if (PageIndex >= PAGE_SIZE_CODE)
                    return false;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return false;
                 
                Byte AddressHi = 0x00;
                Byte AddressLo = _GetAddressLo(Page, PageIndex);
                Byte size = (Byte)NumberOfBytes;
                // Write the command first
                Byte[] TempBuffer = { AT89LPLinkOpcodes.WRITE_USER_SIGNATURE, AddressHi, AddressLo, size }; // Page write signatures
               _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));
               // The data goes out as a second write, taking the first NumberOfBytes bytes of the
               // caller's Buffer directly.
               Retval = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return (Retval);
        }
        //
        public bool EraseAndWriteUserSignature(Int32 Page, Int32 PageIndex, Int32 NumberOfBytes, Byte[] Buffer)
        {
            bool Retval = false;
            return Retval;
        }
         //
        public Byte[] ReadUserSignature(Int32 Page, Int32 PageIndex, Int32 NumberOfBytes)
        {
            // Uses the same page and index limits as WriteUserSignature and the same address. The
            // reply array is sized NumberOfBytes.
            Byte[] Retval = null;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                    return null;

                if (PageIndex >= PAGE_SIZE_CODE)
                    return null;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return null;

                Byte AddressHi = 0x00;
                Byte AddressLo = _GetAddressLo(Page, PageIndex);
                Byte size = (Byte)NumberOfBytes;
                // Write the command first
                Byte[] TempBuffer = { AT89LPLinkOpcodes.READ_USER_SIGNATURE, AddressHi, AddressLo, size }; // Page verify user signature
                _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));

                // Prepare to Read the Data from target
                Retval = new Byte[NumberOfBytes];
                _ReadInBuffer(Retval);
            }
            return (Retval);
        }
        //
        public bool WriteUserSignatureByte(Int32 Address, Int32 NumberOfBytes, Byte[] Buffer)
        {
            bool Retval = false;
            return Retval;
        }
        //
        public Byte[] ReadUserSignatureByte(Int32 Address, Int32 NumberOfBytes)
        {
            Byte[] Retval = null;
            return Retval;
        }
        //
        public bool WriteAtmelSignature(Int32 Page, Int32 PageIndex, Int32 NumberOfBytes, Byte[] Buffer)
        {
            bool Retval = false;
            return Retval;
        }
        //
        public bool EraseAndWriteAtmelSignature(Int32 Page, Int32 PageIndex, Int32 NumberOfBytes, Byte[] Buffer)
        {
            bool Retval = false;
            return Retval;
        }
        //
        public Byte[] ReadAtmelSignature(Int32 Page, Int32 PageIndex, Int32 NumberOfBytes)
        {
            // Page is only range-checked. The address is always built from page 0, so AddressLo is
            // PageIndex and AddressHi is 0.
            Byte[] Retval = null;
            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_TELTAREX_SIGNATURE_PAGES)
                    return null;

                if (PageIndex >= PAGE_SIZE_CODE)
                    return null;

                if (NumberOfBytes > PAGE_SIZE_CODE)
                    return null;

                Byte AddressHi = 0x00;
                Byte AddressLo = _GetAddressLo(0, PageIndex);
                Byte size = (Byte)NumberOfBytes;
                // Write the command first
                Byte[] TempBuffer = { AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE, AddressHi, AddressLo, size }; // Page verify Teltarex signature
                _WritePortData(TempBuffer, 0, TempBuffer.GetLength(0));

                // Prepare to Read the Data from target
                Retval = new Byte[NumberOfBytes];
                _ReadInBuffer(Retval);
            }
            return (Retval);
        }
        //
        public Byte[] ReadAtmelSignatureByte(Int32 Address, Int32 NumberOfBytes)
        {
            Byte[] Retval = null;
            return Retval;
        }
        //
        public bool WriteMonitorRow(Int32 Address, Int32 NumberOfBytes, Byte[] Buffer)
        {
            // The monitor-row and SFR map table methods return false or null and send nothing.
            bool Retval = false;
            return Retval;
        }
        //
        public bool EraseAndWriteMonitorRow(Int32 Address, Int32 NumberOfBytes, Byte[] Buffer)
        {
            bool Retval = false;
            return Retval;
        }
        //
        public Byte[] ReadMonitorRow(Int32 Address, Int32 NumberOfBytes)
        {
            Byte[] Retval = null;
            return Retval;
        }
        //
        public bool WriteSFRMapTable()
        {
            bool Retval = false;
            return Retval;
        }
        //
        public override bool WriteLinkBreakPoint(Int32 BreakNumber, Int32 PCAddress)
        {
            // The breakpoint, burst-read and oscillator overrides return false, null or 0 without
            // port traffic, matching IMPLEMENTS_OCD being false.
            bool Retval = false;
            return Retval;
        }
        //
        public override Byte[] SFRBurstRead(int NumberOfBytes)
        {
            Byte[] Retval = null;
            return Retval;
        }
        //
        public override Byte[] RAMBurstRead(Byte Location, int NumberOfBytes)
        {
            Byte[] Retval = null;
            return Retval;
        }
        //
        public override bool ClearSFRMapTable()
        {
            bool Retval = false;
            return Retval;
        }
        //
        public override Int32 ExecuteTargetOscCounterApp()
        {
            return (0);
        }
        //
        public override Int32 ExecuteTargetOscCalibrationApp(Int32 Data)
        {
            return (0);
        }
        //
        public override bool  ClearAllLinkBreakPoints()
        {
            return (false); // Not Implemented
        }
        //
        public Byte ResetLink(Byte ClientType, Int32 LinkVersion)
        {
            Byte Retval = 0;

            // Cases: the OCD client always gets 0. Any other client gets 18 when _ResetPolarity is
            // 0 (the default) and 0 for every other polarity value.
            if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD) // For Client this type should be 0x00
                Retval = 0;
            else
                if (_ResetPolarity == LO_RESET_POLARITY)
                    Retval = ISP_TYPE_RESET_ACTIVE_LO;
                else
                    Retval = ISP_TYPE_RESET_ACTIVE_HI;

            // Call the Core ResetLink Here
            return (ResetLinkCore(ClientType, LinkVersion, Retval));
        }
        //
        private static Byte _GetAddressHigh(int Page)
        {
            // Shifting left by five multiplies by the 32-byte page size, and the mask keeps bits
            // 8–15. For example, Page 3 gives 96, high byte 0x00; Page 8 gives 256, high byte
            // 0x01.
            Byte temp = 0;
            UInt32 pg = (UInt32)(Page << 5);
            UInt32 pgHigh = pg & 0xFF00;
            temp = (Byte)(pgHigh >> 8);
            return (temp);
        }
        //
        private static Byte _GetAddressLo(int Page, int PageIndex)
        {
            // The page base always has its low five bits clear, so ORing in a PageIndex below 32
            // acts as addition. For example, Page 9 and PageIndex 31 give 288 = 0x120, low byte
            // 0x20 | 0x1F = 0x3F.
            Byte temp = 0;
            UInt32 pg = (UInt32)(Page << 5);
            UInt32 pgLow = pg & 0x00FF;
            temp = (Byte)(pgLow | ((Byte)PageIndex));
            return temp;
        }
        // LP4052 has no SFR Registers Managed by client
        private int _GetNumberOfSFRRegisters()
        {
            return 0;
        }
        //
        private Byte _GetTargetISPType()
        {
            // Returns the active-low ISP type regardless of _ResetPolarity. ResetLink makes its
            // own polarity choice.
            Byte Retval = ISP_TYPE_RESET_ACTIVE_LO;
            return Retval;
        }
        //
        private Int32 _CalculateBaud(Double TargetFrequency, UInt32 TargetDivisor)
        {
            Int32 Retval = 0;
            // Example: at 8.0 with divisor 1, 44.236 / 8.0 = 5.5295, which rounds up to 6, so the
            // baud byte is 256 - 6 = 250. A quotient above 256 gives a negative value, which
            // CreateBaud refuses.
            Retval = 256 - (int)Math.Ceiling(44.236 * TargetDivisor / (double)TargetFrequency);
            return (Retval);
        }
        // SetAtPos is the position to set in LongSrc corresponding to ShortDst
        private Byte _MakeShortFuseRepresentation(Byte ShortDst, Byte LongSrc, Byte SetAtPos)
        {
            // Only an exact 0xFF sets the bit; any other value, even 0xFE, clears it. The other
            // bits of ShortDst pass through unchanged, so the caller can build the byte one
            // position at a time.
            Byte Retval = ShortDst;
            Byte InvPos = (Byte)(~SetAtPos);
            if (LongSrc == 0xFF)
            {
                Retval = (Byte)(ShortDst | SetAtPos);
            }
            else
            {
                Retval = (Byte)(ShortDst & InvPos);
            }
            return Retval;
        }
        // SetAtPos is the position in ShortDest to set in LongSrc 
        private Byte _MakeLongFuseRepresentation(Byte ShortSrc, Byte SetAtPos)
        {
            Byte Retval = 0;

            // SetAtPos carries a single bit, so this test is true exactly when that bit is set in
            // ShortSrc.
            if ((ShortSrc & SetAtPos) == SetAtPos)
            {
                Retval = 0xFF;
            }
            else
            {
                Retval = 0;
            }
            return Retval;
        }
        //
        [global::System.Runtime.InteropServices.ComRegisterFunction()]
        [global::System.Runtime.InteropServices.ComVisible(true)]
        public static void RegisterFunction(Type t)
        {
            // Called during COM registration. It adds the fixed category GUID as a subkey under
            // the class's Implemented Categories key in HKEY_CLASSES_ROOT, and does nothing when
            // that key cannot be opened for writing.
            Console.WriteLine("Invoked by the system since Registration is occuring ...");
            string keyName;
            Microsoft.Win32.RegistryKey regKey;
            Guid Gt = t.GUID;
            Console.WriteLine(Gt.ToString());

            keyName = @"\CLSID\{" + t.GUID.ToString() + "}" + @"\Implemented Categories";

            regKey = Registry.ClassesRoot.OpenSubKey(keyName, true);
            if (regKey != null)
                regKey.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
        }
         //
        [global::System.Runtime.InteropServices.ComVisible(true)]
        [global::System.Runtime.InteropServices.ComUnregisterFunction()]
        public static void UnRegisterFunction(Type t)
        {

            Console.WriteLine("Invoked by the system since Unregistration is occuring ...");
            string keyName = "\\CLSID\\{" + t.GUID.ToString() + "}\\Implemented Categories";

            // Reverses RegisterFunction. DeleteSubKey with one argument throws when the category
            // subkey is not present.
            Microsoft.Win32.RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(keyName, true);

            if (regKey != null)
                regKey.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
        }

    }
}
