using System;
using Microsoft.Win32;

namespace AT89Devices
{
    //
    // Prototype for AT89LP2052 on the basis of the following:
    // The AT89LP2052:
    // 8-Bit Flash-based microcontrollers with Embedded Debug System
    // Datasheet revision: 26648B-OCD-12/04.

    public class AT89LP2052 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
    {
        // public methods ad properties (inherited, not inherited)

        // constructor
        public AT89LP2052()
        {
            // set the default to zero .. device is packaged with LO reset polarity
            _ResetPolarity = DEFAULT_RESET_POLARITY;

            // These three steps repeat ResetBaud, so a new object starts with the 8 MHz, divisor 1
            // link value (0xFA).
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            _BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, 1);
        }

        // GetDeviceClientBuild
        //
        // return the client build of the device
        public string GetDeviceClientBuild()
        {
            return (_DeviceClientBuild);
        }

        // GetDeviceBuild
        //
        // return the build of the device
        public string GetDeviceBuild()
        {
            return (_DeviceBuild);
        }

        // GetDeviceVendor
        //
        // return the vendor of the device
        public string GetDeviceVendor()
        {
            return (Vendor);
        }

        // GetDeviceType
        //
        // returns the type of the device, voltage and frequency
        // dependence.
        public string GetDeviceType()
        {
            return (DeviceType);
        }

        // GetDeviceName
        //
        // returns the name of the device.
        public string GetDeviceName()
        {
            return (DeviceName);
        }

        // GetDeviceSignature
        //
        // returns the signature of the device
        public byte[] GetDeviceSignature()
        {
            return (LP2052AtmelSignature);
        }

        // GetDeviceDescription
        //
        // returns the description
        public string GetDeviceDescription()
        {
            return (DeviceDescription);
        }

        // GetDeviceFlashLabel
        //
        // returns the machine code size stored in the device
        public string GetDeviceFlashLabel()
        {
            return (FlashCODELabel);
        }

        // GetDeviceEERomLabel
        //
        // returns the data memory size
        public string GetDeviceEERomLabel()
        {
            return (FlashDATALabel);
        }

        // GetFlashBase
        //
        // returns the base of the device machine code
        public uint GetFlashBase()
        {
            return (CODE_FLASHBASE);
        }

        // GetFlashLength
        //
        // returns the size of the machine code
        public uint GetFlashLength()
        {
            return (CODE_FLASHLEN);
        }

        // GetEERomhBase
        //
        // returns the base of the device data memory
        public uint GetEERomhBase()
        {
            return (DATA_FLASHBASE);
        }

        // GetEERomLength
        //
        // returns the size of the data memory (eeprom)
        public uint GetEERomLength()
        {
            return (DATA_FLASHLEN);
        }

        // GetEDataBase
        //
        // returns the base of the EDATA
        public uint GetEDataBase()
        {
            return (EDATABASE);
        }

        // GetEDataLength
        //
        // returns the size of the EDATA
        public uint GetEDataLength()
        {
            return (EDATALEN);
        }

        // GetXDataBase
        //
        // returns the base of the XDATA
        public uint GetXDataBase()
        {
            return (XDATABASE);
        }

        // GetXDataLength
        //
        // returns the size of the XDATA
        public uint GetXDataLength()
        {
            return (XDATALEN);
        }

        // GetPageSizeCode
        //
        // returns the page size in bytes of the FLASH CODE Memory
        public int GetPageSizeCode()
        {
            return (PAGE_SIZE_CODE);
        }

        // GetPageSizeData
        //
        // returns the page size in bytes of the FLASH DATA Memory
        public int GetPageSizeData()
        {
            return (PAGE_SIZE_DATA);
        }

        // GetNumberOfCodePages
        //
        // returns the number of memory pages of FLASH CODE Memory
        public int GetNumberOfCodePages()
        {
            return (NUMBER_OF_CODE_PAGES);
        }

        // GetNumberOfDataPages
        //
        // returns the number of memory pages of FLASH DATA Memory
        public int GetNumberOfDataPages()
        {
            // This returns PAGE_SIZE_DATA rather than NUMBER_OF_DATA_PAGES. Both are 0 for this
            // device.
            return (PAGE_SIZE_DATA);
        }

        // GetNumberOfAtmelSignaturePages
        //
        // returns the number of pages of the ATMEL SIGNATURE
        public int GetNumberOfAtmelSignaturePages()
        {
            return (NUMBER_OF_ATMEL_SIGNATURE_PAGES);
        }

        // GetNumberOfUserSignaturePages
        //
        // returns the number of pages of the USER SIGNATURE
        public int GetNumberOfUserSignaturePages()
        {
            return (NUMBER_OF_USER_SIGNATURE_PAGES);
        }

        // GetAtmelSignatureBase
        //
        // returns the address of the first Atmel Signature byte .. 
        // used in an Auto formatting algorithm
        public uint GetAtmelSignatureBase()
        {
            return (ATMEL_SIGNATURE_BASE);
        }

        // GetUserSignatureBase
        //
        // returns the address of the first User Signature byte .. 
        // used in an Auto formatting algorithm
        public uint GetUserSignatureBase()
        {
            return (USER_SIGNATURE_BASE);
        }

        // GetBlankValue
        //
        // returns the blank value .. the machine code value of an erased
        // byte
        public byte GetBlankValue()
        {
            return (BLANKVAL);
        }

        public bool GetHasDataMemory()
        {
            return (DATA);
        }

        public bool GetHasCodeMemory()
        {
            return (CODE);
        }

        public bool GetHasEDataMemory()
        {
            return (EDATA);
        }

        public bool GetHasOCD()
        {
            return (IMPLEMENTS_OCD);
        }

        public int GetNumberOfSFRRegisters()
        {
            return _GetNumberOfSFRRegisters();
        }

        public byte[] GetSFRMap()
        {
            // does not implement
            return (null);
        }

        public bool SetSFRMap(byte[] SFRMap)
        {
            // does not implement
            return (false);
        }

        public bool ImplementsSFRRegister(byte SFRRegister)
        {
            // does not implement
            return (false);
        }

        public int GetDefaultResetPolarity()
        {
            return (DEFAULT_RESET_POLARITY);
        }

        public bool ImplementsHiResetPolarity()
        {
            return (IMPLEMENTS_HI_RESET_POLARITY);
        }

        public bool ImplementsLoResetPolarity()
        {
            return (IMPLEMENTS_LO_RESET_POLARITY);
        }

        public void SetResetPolarity(int ResetPolarity)
        {
            // The value is stored without checking it against IMPLEMENTS_HI_RESET_POLARITY.
            // ResetLink uses the active-low ISP type only when this equals LO_RESET_POLARITY.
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

        public uint GetTargetMaxDivisor()
        {
            return (_TargetClockDivisor);
        }

        /// <summary>
        /// A value 0-255 that is put on the wire for
        /// baud rate configuration
        /// </summary>
        /// <returns>value byte for setting baud</returns>
        public byte GetBaud()
        {
            return (_BaudValue);
        }

        /// <summary>
        /// Sets the Resets the baud rate cached within the DeviceClient .. this is
        /// normally the first thing that happens
        /// </summary>
        public void ResetBaud()
        {
            // The frequency, the divisor and the cached baud byte are restored together, so
            // GetBaud stays consistent with GetTargetFrequency and GetTargetMaxDivisor.
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            _BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, 1);
        }

        /// <summary>
        /// Sets the baud rate and sets the frequency and divisor
        /// </summary>
        /// <param name="Frequency">in MHz</param>
        /// <param name="Divisor">the clock divisor of the device 1,2,... 128</param>
        /// <returns>true if the frequency and clock diviser agree, false otherwise</returns>
        public bool CreateBaud(double Frequency, uint Divisor)
        {
            bool returnVal = false;

            // parameters should not be zero 
            if ((Frequency == 0.0) || (Divisor == 0))
            {
                return (false);
            }

            // The baud value is computed before any field changes, so that frequency, divisor and
            // baud are stored together as one consistent set.
            int newBaud = _CalculateBaud(Frequency, Divisor);

            // A quotient in _CalculateBaud above 256, or a negative frequency, gives a value out
            // of 0x00..0xFF, which is refused.
            if (newBaud >= (byte)(0x00) && newBaud <= (byte)(0xff))
            {
                _BaudValue = (byte)newBaud;
                _TargetFrequency = Frequency;
                _TargetClockDivisor = Divisor;
                returnVal = true;
            }
            else
            {
                returnVal = false;
            }

            return (returnVal);
        }

        public override byte ForceBreak()
        {
            byte returnValue = 0x00;
            return (returnValue);
        }

        public override bool ResumeAndExecuteSingleStep()
        {
            // not implemented
            return (false);
        }

        public override bool ResumeAndRunBySteps()
        {
            // not implemented
            return (false);
        }

        public override byte RdR0()
        {
            byte returnValue = 0x00;
            return (returnValue);
        }

        public override bool WrR0(byte Value)
        {
            return (false);
        }

        public override byte ReadRamLocation(byte Location)
        {
            byte returnVal = 0x00;
            return (returnVal);
        }

        public override bool WriteRamLocation(byte Location, byte Value)
        {
            return (false);
        }

        public override byte RdACC()
        {
            byte returnValue = 0x00;
            return (returnValue);
        }

        public override byte ReadSFRLocation(byte Location)
        {
            byte returnValue = 0x00;
            return (returnValue);
        }

        public override bool WriteSFRLocation(byte Location, byte Value)
        {
            return (false);
        }

        public override byte ReadXRamLocation()
        {
            byte returnValue = 0x00;
            return (returnValue);
        }

        public override bool WriteXRamLocation(byte Value)
        {
            return (false);
        }

        public override byte ReadCodeLocation(byte Offset)
        {
            byte returnValue = 0x00;
            return (returnValue);
        }

        public override bool AndSFRLocation(byte Location, byte Mask)
        {
            return (false);
        }

        public override bool OrSFRLocation(byte Location, byte Mask)
        {
            return (false);
        }

        public override bool WriteCodeFdataLocation(byte Value)
        {
            return (false);
        }

        // LoadPageBuffer
        //
        // loads page buffer in the device
        public bool LoadPageBuffer(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool returnValue = false;

            if (_DebugSessionInitialized)
            {
                //  PageIndex is the BYTE offset within a page
                //  NumberOfBytes is the Number of bytes to be loaded into the Page Buffer
                if (PageIndex >= PAGE_SIZE_CODE) return (false);
                if (NumberOfBytes > PAGE_SIZE_CODE) return (false);

                byte AddressHigh = 0x00;
                // Page 0 is used because this addresses the page buffer, not a flash page, so only
                // the byte offset matters. AddressHigh stays zero.
                byte AddressLo = _GetAddressLo(0x00, PageIndex);
                // A full page of 32 bytes fits in the count byte. The > checks above still let a
                // count of exactly PAGE_SIZE_CODE through.
                byte CountByte = (byte)(NumberOfBytes);

                // The frame is sized from NumberOfBytes, like the count byte, so only the first
                // NumberOfBytes bytes of Buffer are sent.
                byte[] SendBuffer = new byte[(4) + NumberOfBytes];
                SendBuffer[0] = AT89LPLinkOpcodes.LOAD_PAGE_BUFFER;
                SendBuffer[1] = AddressHigh;
                SendBuffer[2] = AddressLo;
                SendBuffer[3] = CountByte;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    SendBuffer[i + 4] = (byte)(Buffer[i]);
                }

                returnValue = _WritePortData(SendBuffer, 0, SendBuffer.GetLength(0));
            }

            return (returnValue);
        }

        // WriteCodePage
        //
        // only writes the code page ..
        public bool WriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool returnValue = false;

            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_CODE_PAGES) return (false);
                if (PageIndex >= PAGE_SIZE_CODE) return (false);
                if (NumberOfBytes > PAGE_SIZE_CODE) return (false);

                // The page number and the in-page offset are combined into a 16-bit code address
                // split over two bytes. Page 63, offset 0 gives 0x07E0, the last page of the 2 kB
                // code space.
                byte AddressHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte CountByte = (byte)(NumberOfBytes);

                // As in LoadPageBuffer, the payload length and the count byte come from
                // NumberOfBytes.
                byte[] SendBuffer = new byte[(4) + NumberOfBytes];
                SendBuffer[0] = AT89LPLinkOpcodes.WRITE_CODE_PAGE;
                SendBuffer[1] = AddressHigh;
                SendBuffer[2] = AddressLo;
                SendBuffer[3] = CountByte;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    SendBuffer[i + 4] = (byte)(Buffer[i]);
                }

                returnValue = _WritePortData(SendBuffer, 0, SendBuffer.GetLength(0));
            }

            return (returnValue);
        }

        // EraseAndWriteCodePage
        //
        // erase & write the code page
        public bool EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            // not implemented .. done on hi level
            return (false);
        }

        // ReadCodePage
        //
        // reads the code page ..
        public byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] returnValue = null;

            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_CODE_PAGES) return (null);
                if (PageIndex >= PAGE_SIZE_CODE) return (null);
                if (NumberOfBytes > PAGE_SIZE_CODE) return (null);

                byte AddressHigh = _GetAddressHigh(Page);
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte CountByte = (byte)(NumberOfBytes);

                byte[] SendBuffer = { AT89LPLinkOpcodes.READ_CODE_PAGE, AddressHigh, AddressLo, CountByte };

                // The command's success is not checked, so the read below always waits for
                // NumberOfBytes bytes.
                _WritePortData(SendBuffer, 0, SendBuffer.GetLength(0));

                // in this mode no fake bytes are expected to arrive
                returnValue = new byte[NumberOfBytes];
                _ReadInBuffer(returnValue);
            }

            return (returnValue);
        }

        public bool WriteCodeByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return (false);
        }

        public byte[] ReadCodeByte(int Address, int NumberOfBytes)
        {
            return (null);
        }

        // WriteDataPage
        //
        // writes the data page ..
        public bool WriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return (false);
        }

        // EraseAndWriteDataPage
        //
        // erase and write the data page
        public bool EraseAndWriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return (false);
        }

        // ReadDataPage
        //
        // reads the data page ..
        public byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
        {
            return (null);
        }

        public bool WriteDataByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return (false);
        }

        public byte[] ReadDataByte(int Address, int NumberOfBytes)
        {
            return (null);
        }

        public bool WriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            if (!_DebugSessionInitialized) return (false);

            // NumberOfBytes is 8, all user fuses can be written at once. All bytes
            // are filled in independently of PageIndex.
            // LP Fuse Byte Layout:
            // Byte7   Byte6    Byte5    Byte4   Byte3   Byte2   Byte1  Byte0
            // WPB1    WPB0    CVLD     CKOUT    EECD   WDTEN    BOD    BODEN
            //  1       1      1        1        1       1      1      1
            if (NumberOfBytes != Buffer.GetLength(0)) return (false);
            if (NumberOfBytes != 8) return (false);

            // the fuse bits are packed into one byte
            byte[] ShortFuses = new byte[1];

            // The loop packs Buffer[i] into bit i, so Buffer[0] becomes bit 0 (BODEN) and
            // Buffer[7] becomes bit 7 (WPB1), following the layout above. Eight entries of 0xFF
            // give 0xFF.
            byte BitMask = 0x01;
            for (int i = 0; i < 8; i++)
            {
                ShortFuses[0] = _MakeShortFuseRepresentation(ShortFuses[0], Buffer[i], BitMask);
                BitMask = (byte)(BitMask << 1);
            }

            // first strobe the burst user fuse mode
            byte AddressHigh = 0x00;
            byte AddressLo = 0x00;
            byte CountByte = 0x01;    // just one byte as burst

            byte[] SendBuffer1 = { AT89LPLinkOpcodes.WRITE_USER_FUSES, AddressHigh, AddressLo, CountByte };
            // The four-byte command frame must go out and succeed before the single packed fuse
            // byte is sent. If the frame fails, the method stops so that no fuse data is sent
            // without its command.
            if (!_WritePortData(SendBuffer1, 0, SendBuffer1.GetLength(0))) return (false);

            // Write User Fuses
            if (!_WritePortData(ShortFuses, 0, ShortFuses.GetLength(0))) return (false);

            return (true);
        }

        // EraseAndWriteUserFuses
        //
        // erase and Write User Fuses .. NumberOfBytes must be set accordig to _NumberOfUserFuses
        // NOT IMPLEMENTED FOR AT89LP2052
        public bool EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return (false);
        }

        // ReadUserFuses
        //
        // Read User Fuses
        // LP Fuse Byte Layout:
        // Byte7   Byte6    Byte5    Byte4   Byte3   Byte2   Byte1  Byte0
        // WPB1    WPB0    CVLD     CKOUT    EECD   WDTEN    BOD    BODEN
        //  1       1      1        1        1       1      1      1
        public byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
        {

            if (!_DebugSessionInitialized) return (null);
            if (NumberOfBytes != 8) return (null);

            // NumberOfBytes is 8, all user fuses can be read at once. All bytes
            // are filled in independently of PageIndex.

            // first strobe the burst user fuse mode
            byte AddressHigh = 0x00;
            byte AddressLo = 0x00;
            byte CountByte = 0x01; // not the number of fuses - just the BURST mode call

            byte[] SendBuffer = { AT89LPLinkOpcodes.READ_USER_FUSES, AddressHigh, AddressLo, CountByte };
            // This write's result is not checked, so a failed command still leads to a read of one
            // byte.
            _WritePortData(SendBuffer, 0, SendBuffer.GetLength(0));

            // this only returns one short fuse byte, expanded here
            // into a final response with 8 bytes.
            byte[] ShortFuses = new byte[1];
            _ReadInBuffer(ShortFuses);

            byte[] LongFuses = new byte[NumberOfBytes];
            byte ReadBitMask = 0x01;
            // Bit i of the returned byte becomes LongFuses[i], each entry being 0xFF or 0x00. This
            // is the inverse of the packing in WriteUserFuses.
            for (int i = 0; i < 8; i++)
            {
                LongFuses[i] = _MakeLongFuseRepresentation(ShortFuses[0], ReadBitMask);
                ReadBitMask = (byte)(ReadBitMask << 1);
            }
            return (LongFuses);
        }

        // WriteHiddenFuses
        //
        // write hidden fuses .. not implemented .. no hidden fuses for AT89LP2052
        public bool WriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            // for AT89LP2052 there are no Hidden Fuses
            return (false);
        }

        // EraseAndWriteHiddenFuses
        //
        // erase and write hidden fuses .. not implemented .. no hidden fuses for AT89LP2052
        public bool EraseAndWriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            // for AT89LP2052 there are no Hidden Fuses
            return (false);
        }

        // ReadHiddenFuses
        //
        // read hidden fuses .. not implemented .. no hidden fuses for AT89LP2052
        public byte[] ReadHiddenFuses(int PageIndex, int NumberOfBytes)
        {
            // for AT89LP2052 there are no Hidden Fuses
            return (null);
        }

        // WriteLockBits
        //
        // write lock bits .. NumberOfBytes must be 8
        public bool WriteLockBits(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            if (!_DebugSessionInitialized) return (false);

            // NumberOfBytes is 8, all lock bits can be written at once. All bytes
            // are filled in independently of PageIndex.
            if (NumberOfBytes != Buffer.GetLength(0)) return (false);
            if (NumberOfBytes != 8) return (false);

            // the lock bits are packed into one byte
            byte[] ShortFuses = new byte[1];

            // The lock bits use the same packing as the user fuses: entry i maps to bit i, and
            // only 0xFF sets a bit.
            byte BitMask = 0x01;
            for (int i = 0; i < 8; i++)
            {
                ShortFuses[0] = _MakeShortFuseRepresentation(ShortFuses[0], Buffer[i], BitMask);
                BitMask = (byte)(BitMask << 1);
            }

            // first strobe the burst lock bits mode
            byte AddressHigh = 0x00;
            byte AddressLo = 0x00;
            byte CountByte = 0x01;    // just one byte as burst

            byte[] SendBuffer1 = { AT89LPLinkOpcodes.WRITE_LOCK_BITS, AddressHigh, AddressLo, CountByte };
            // The lock-bit command frame is sent first, and the packed byte follows only if the
            // frame was written.
            if (!_WritePortData(SendBuffer1, 0, SendBuffer1.GetLength(0))) return (false);

            // Write Lock Bits
            if (!_WritePortData(ShortFuses, 0, ShortFuses.GetLength(0))) return (false);

            return (true);
        }

        // ReadLockBits
        //
        // read lock bits .. 
        public byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
        {
            byte[] returnValue = null;

            if (!_DebugSessionInitialized) return (null);
            if (NumberOfBytes != 8) return (null);

            // NumberOfBytes is 8, all lock bits can be read at once. All bytes
            // are filled in independently of PageIndex.
            // first strobe the burst lock bits mode
            byte AddressHigh = 0x00;
            byte AddressLo = 0x00;
            byte CountByte = 0x01; // not the number of lock bits - just the BURST mode call

            byte[] SendBuffer = { AT89LPLinkOpcodes.READ_LOCK_BITS, AddressHigh, AddressLo, CountByte };
            // The result of this write is not checked before the one-byte read.
            _WritePortData(SendBuffer, 0, SendBuffer.GetLength(0));

            // this only returns one short byte, expanded here
            // into a final response with 8 bytes.
            byte[] ShortFuses = new byte[1];
            _ReadInBuffer(ShortFuses);

            returnValue = new byte[8];
            byte ReadBitMask = 0x01;
            for (int i = 0; i < 8; i++)
            {
                returnValue[i] = _MakeLongFuseRepresentation(ShortFuses[0], ReadBitMask);
                ReadBitMask = (byte)(ReadBitMask << 1);
            }
            return (returnValue);
        }

        // WriteLockBitsByte
        //
        // not implemented
        public bool WriteLockBitsByte(byte Value)
        {
            return (false);
        }

        // ReadLockBitsByte
        //
        // returns always 0xCC
        public byte ReadLockBitsByte()
        {
            // This is a fixed value; the device is never queried.
            byte returnValue = (byte)(0xCC);
            return (returnValue);
        }

        public bool WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool returnValue = false;

            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES) return (false);
                if (PageIndex >= PAGE_SIZE_CODE) return (false);
                if (NumberOfBytes > PAGE_SIZE_CODE) return (false);

                byte AddressHigh = 0x00;
                // The user signature is addressed only by the low byte, so Page and PageIndex must
                // together stay under 256. Page 1 gives offset 0x20.
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte CountByte = (byte)(NumberOfBytes);

                byte[] SendBuffer = { AT89LPLinkOpcodes.WRITE_USER_SIGNATURE, AddressHigh, AddressLo, CountByte };
                // The header's result is ignored. The method's result reflects only the data
                // write.
                _WritePortData(SendBuffer, 0, SendBuffer.GetLength(0));

                // now write bytes into the page
                returnValue = _WritePortData(Buffer, 0, NumberOfBytes);
            }

            return (returnValue);
        }

        // EraseAndWriteUserSignature
        //
        // erase first then write the user signature block
        public bool EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            // not implemented
            return (false);
        }

        // ReadUserSignature
        //
        // reads the user signature space ..
        public byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] returnValue = null;

            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES) return (null);
                if (PageIndex >= PAGE_SIZE_CODE) return (null);
                if (NumberOfBytes > PAGE_SIZE_CODE) return (null);

                byte AddressHigh = 0x00;
                // The same low-byte-only addressing as WriteUserSignature applies; the high byte
                // is always zero.
                byte AddressLo = _GetAddressLo(Page, PageIndex);
                byte CountByte = (byte)(NumberOfBytes);

                byte[] SendBuffer = { AT89LPLinkOpcodes.READ_USER_SIGNATURE, AddressHigh, AddressLo, CountByte };
                _WritePortData(SendBuffer, 0, SendBuffer.GetLength(0));

                // in this mode no fake bytes are expected to arrive
                returnValue = new byte[NumberOfBytes];
                _ReadInBuffer(returnValue);
            }

            return (returnValue);
        }

        public bool WriteUserSignatureByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return (false);
        }

        public byte[] ReadUserSignatureByte(int Address, int NumberOfBytes)
        {
            return (null);
        }

        public bool WriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return (false);
        }

        public bool EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return (false);
        }

        // ReadAtmelSignature
        //
        // reads the global boot row in the Atmel Signature space ..
        public byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] returnValue = null;

            if (_DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_ATMEL_SIGNATURE_PAGES) return (null);
                if (PageIndex >= PAGE_SIZE_CODE) return (null);
                if (NumberOfBytes > PAGE_SIZE_CODE) return (null);

                byte AddressHigh = 0x00;
                // The Page argument is only range-checked and is never put on the wire. Reads
                // always start in row 0 at PageIndex.
                byte AddressLo = _GetAddressLo(0, PageIndex);
                byte CountByte = (byte)(NumberOfBytes);

                byte[] SendBuffer = { AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE, AddressHigh, AddressLo, CountByte };
                _WritePortData(SendBuffer, 0, SendBuffer.GetLength(0));

                // in this mode no fake bytes are expected to arrive
                returnValue = new byte[NumberOfBytes];
                _ReadInBuffer(returnValue);
            }

            return (returnValue);
        }

        public byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
        {
            return (null);
        }

        public bool WriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            // should be called by the MonitorDevice class .. not here
            return (false);
        }

        public bool EraseAndWriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            // should be called by the MonitorDevice class .. not here
            return (false);
        }

        public byte[] ReadMonitorRow(int Address, int NumberOfBytes)
        {
            // should be called by the MonitorDevice class .. not here
            return (null);
        }

        public bool WriteSFRMapTable()
        {
            // does not implement
            return (false);
        }

        public override bool WriteLinkBreakPoint(int BreakNumber, int PCAddress)
        {
            // does not implement
            return (false);
        }

        public override byte[] SFRBurstRead(int NumberOfBytes)
        {
            // does not implement
            return (null);
        }

        public override byte[] RAMBurstRead(byte Location, int NumberOfBytes)
        {
            // does not implement
            return (null);
        }

        public override bool ClearSFRMapTable()
        {
            // does not implement
            return (false);
        }

        public override int ExecuteTargetOscCounterApp()
        {
            // does not implement
            return (0);
        }

        public override int ExecuteTargetOscCalibrationApp(int Data)
        {
            // does not implement
            return (0);
        }

        public override bool ClearAllLinkBreakPoints()
        {
            // does not implement
            return (false);
        }

        public byte ResetLink(byte ClientType, int LinkVersion)
        {
            byte TargetISPType = 0x00;

            // An OCD client always gets ISP type 0x00. For other clients, only the low reset
            // polarity selects the active-low ISP type, and any other polarity value falls back to
            // 0x00.
            if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
            {
                TargetISPType = 0x00;
            }
            else if (_ResetPolarity == LO_RESET_POLARITY)
            {
                TargetISPType = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else
            {
                TargetISPType = 0x00;
            }

            return (ResetLinkCore(ClientType, LinkVersion, TargetISPType));
        }

        #region Private Methods

        /////////////////////////////////////////////////////////////////////////
        //                        PRIVATE AREA                                 //
        /////////////////////////////////////////////////////////////////////////

        // _GetAddressHigh
        //
        // get the high byte of the program memory space address referring
        // to the Page .. PAGE_SIZE 32 bytes (FLASH CODE)
        private static byte _GetAddressHigh(int Page)
        {
            byte returnValue = 0x00;
            // The page number shifted left by 5 is the byte address of the page's first byte,
            // since code pages are 32 bytes; for example page 40 gives 40 << 5 = 1280 = 0x0500, so
            // the high byte is 0x05.
            uint Temp = (uint)(Page << 5);
            uint Mask = 0x0000FF00;
            Temp &= Mask;
            returnValue = (byte)(Temp >> 8);
            return (returnValue);
        }

        // _GetAddressLo
        //
        // get the low byte of the program memory space address referring
        // to the Page and Byte within the Page .. PAGE_SIZE 32 bytes (FLASH CODE)
        private static byte _GetAddressLo(int Page, int PageIndex)
        {
            byte returnValue = 0x00;
            // Only the low 8 bits of page << 5 are kept here; with 32-byte pages the low 5 bits of
            // that product are always zero, so PageIndex can be ORed in below. Page 40, index 3
            // gives (0x0500 & 0xFF) | 3 = 0x03.
            uint Temp = (uint)(Page << 5);
            uint Mask = 0x000000FF;
            Temp &= Mask;
            // PageIndex is cast to byte and ORed without masking, so an index of 32 or more sets
            // bits that belong to the page number. The callers reject indexes from PAGE_SIZE_CODE
            // up.
            returnValue = (byte)(Temp | (byte)PageIndex);
            return (returnValue);
        }

        // _GetNumberOfSFRRegisters
        //
        // returns the number of SFRs ..
        private int _GetNumberOfSFRRegisters()
        {
            return (0);
        }

        // _GetTargetISPType
        //
        // must be executed before ResetLink
        private byte _GetTargetISPType()
        {
            byte Type = ISP_TYPE_RESET_ACTIVE_LO;
            return (Type);
        }

        // _CalculateBaud
        //
        // calculate at the beginning to save time
        private int _CalculateBaud(double TargetFrequency, uint TargetDivisor)
        {
            int result = 0x00;
            // by calculations ..
            result = 0x100 - (int)(Math.Ceiling((44.236 * TargetDivisor) / TargetFrequency));
            return (result);
        }

        // _MakeShortFuseRepresentation
        //
        // bit mask for setting .. update the short by long according
        // to the mask
        private byte _MakeShortFuseRepresentation(byte ShortDst, byte LongSrc, byte SetAtPos)
        {
            // returns the short information according to the Long
            byte value = ShortDst;
            byte Mask = (byte)~(SetAtPos);

            // Only 0xFF in the expanded form sets the bit. Every other value, not just 0x00,
            // clears it.
            if (LongSrc == (byte)(0xff))
            {
                value |= SetAtPos;
            }
            else
            {
                value &= Mask;
            }
            return (value);
        }

        // _MakeLongFuseRepresentation
        //
        // extracts the long value of the bit at the mask position
        private byte _MakeLongFuseRepresentation(byte ShortSrc, byte SetAtPos)
        {
            byte returnValue = (byte)(0x00);

            // Each bit is expanded to a whole byte, 0xFF for set and 0x00 for clear. This is the
            // inverse of _MakeShortFuseRepresentation for inputs of 0x00 and 0xFF.
            if ((ShortSrc & SetAtPos) == SetAtPos)
            {
                returnValue = (byte)(0xff);
            }
            else
            {
                returnValue = (byte)(0x00);
            }
            return (returnValue);
        }

        #endregion Private Methods

        #region Class Private Data

        // these two methods are matter of specific rare COM+ rgistrations .. not typical
        [System.Runtime.InteropServices.ComVisible(true)]
        [System.Runtime.InteropServices.ComRegisterFunction()]
        public static void RegisterFunction(Type t)
        {
            // Invoked by the system as a consequence of the Registration activities 
            Console.WriteLine("Invoked by the system since Registration is occuring ...");

            // needed for subsequent activities
            String Path;
            RegistryKey Rk;

            Guid g = t.GUID;
            Console.WriteLine(g.ToString());

            // The key path is built from the registered type's GUID. If the key is missing,
            // registration leaves the category unset without raising an error.
            Path = @"\CLSID\{" + t.GUID.ToString() + @"}\Implemented Categories";
            Rk = Registry.ClassesRoot.OpenSubKey(Path, true);

            if (Rk != null)
            {
                // This marks the class as implementing the component category with this GUID, and
                // UnRegisterFunction removes the same subkey.
                Rk.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }
        }

        [System.Runtime.InteropServices.ComVisible(true)]
        [System.Runtime.InteropServices.ComUnregisterFunction()]
        public static void UnRegisterFunction(Type t)
        {
            // Invoked by the system as a consequence of the Unregistration activities 
            Console.WriteLine("Invoked by the system since Unregistration is occuring ...");

            String Path = @"\CLSID\{" + t.GUID.ToString() + @"}\Implemented Categories";
            RegistryKey Rk = Registry.ClassesRoot.OpenSubKey(Path, true);

            if (Rk != null)
            {
                // DeleteSubKey throws if the subkey is absent, for example if registration ran
                // while the key was missing.
                Rk.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }
        }

        // device specific constants
        public const string Vendor = "Atmel";
        public const string DeviceType = "AT89LP";
        public const string DeviceName = "AT89LP2052";
        public const string DeviceDescription = "This is a short description of AT89LP2052";

        public const string FlashCODELabel = "(2kB x 8 FLASH/Code)";
        public const string FlashDATALabel = "";

        public const uint CODE_FLASHBASE = 0x00000000;
        /// <summary>
        /// 0x800 bytes is 2 kB, which equals NUMBER_OF_CODE_PAGES * PAGE_SIZE_CODE = 64 * 32. These
        /// constants must change together.
        /// </summary>
        public const uint CODE_FLASHLEN = 0x00000800;
        public const uint DATA_FLASHBASE = 0x00000000;
        public const uint DATA_FLASHLEN = 0x00000000;
        public const uint EDATABASE = 0x00000000;
        public const uint EDATALEN = 0x00000000;
        public const uint XDATABASE = 0x00000000;
        public const uint XDATALEN = 0x00000000;

        public const uint ATMEL_SIGNATURE_BASE = 0x00000000;
        /// <summary>
        /// 0x40 is 64 bytes past the Atmel signature base, which is two 32-byte pages.
        /// </summary>
        public const uint USER_SIGNATURE_BASE = 0x00000040;

        public const int PAGE_SIZE_CODE = 32;
        public const int NUMBER_OF_CODE_PAGES = 64;

        public const int PAGE_SIZE_DATA = 0;
        public const int NUMBER_OF_DATA_PAGES = 0;

        /// <summary>
        /// This is in MHz, matching the frequency units used by _CalculateBaud.
        /// </summary>
        public const double DEFAULT_TARGET_FREQUENCY = 8.0;
        public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 1; // only one GLOBAL Boot Row supported
        public const int NUMBER_OF_USER_SIGNATURE_PAGES = 1;


        public const byte BLANKVAL = (byte)(0xff);
        public const bool CODE = true;
        public const bool DATA = false;
        public const bool EDATA = false;
        public const bool IMPLEMENTS_OCD = false;

        private const byte OCD_WR_TYPE = 0x00;

        private const int DEFAULT_RESET_POLARITY = 0;
        private const int LO_RESET_POLARITY = 0;
        private const int HI_RESET_POLARITY = 1;
        private const bool IMPLEMENTS_LO_RESET_POLARITY = true;
        private const bool IMPLEMENTS_HI_RESET_POLARITY = false;

        // ISP TYPE CONTROLS
        private const byte ISP_TYPE_RESET_ACTIVE_LO = (byte)(0x12);
        private const byte ISP_TYPE_RESET_ACTIVE_HI = (byte)(0x00);

        private int _ResetPolarity;
        private double _TargetFrequency;
        private uint _TargetClockDivisor;

        // this could be passed to the device cleint in the production environment
        private string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";

        // DEVICE BUILD
        private string _DeviceBuild = "LP2052. Blue.";

        /// <summary>
        /// The signature is returned by reference, so a caller that changes the array changes this
        /// instance's copy.
        /// </summary>
        private readonly byte[] LP2052AtmelSignature = new byte[] { 0x1e, 0x25, 0xff };

        #endregion Class Private Data
    }
}
