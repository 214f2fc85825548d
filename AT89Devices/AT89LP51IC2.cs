namespace AT89Devices
{
    using System;
    using IxbeTo;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;
    using System.Threading;
    /// <summary>
    /// Device descriptor and link driver for this one part. The memory-layout getters return
    /// constants. Every transfer method needs EnableTargetOCD to have completed its handshake
    /// first; until then reads return null and writes return false.
    /// </summary>
    public class AT89LP51IC2 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
    {
        public const string Vendor = "Atmel";
        public const string DeviceType = "AT89LP";
        public const string DeviceName = "AT89LP51IC2";
        public const string DeviceDescription = "This is a short description of AT89LP51IC2";
        public const string FlashLabel = "(32k x 8 FLASH/Code)";
        public const string EERomLabel = "";
        public const uint FLASHBASE = 0x00000000;
        public const uint FLASHLEN = 0x00008000;
        public const uint EEROMBASE = 0x00000000;
        public const uint EEROMLEN = 0X00000000;
        public const uint EDATABASE = 0x00000000;
        public const uint EDATALEN = 0x00000400;
        public const uint XDATABASE = 0x00000000;
        public const uint XDATALEN = 0X00010000;
        public const uint ATMEL_SIGNATURE_BASE = 0x00000200;
        public const uint USER_SIGNATURE_BASE = 0x00000000;
        public const int PAGE_SIZE_CODE = 128;
        public const int NUMBER_OF_CODE_PAGES = 256;
        public const int PAGE_SIZE_DATA = 0;
        public const int NUMBER_OF_DATA_PAGES = 0;
        public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 1;
        public const int NUMBER_OF_USER_SIGNATURE_PAGES = 4;
        public const double DEFAULT_TARGET_FREQUENCY = 8;
        public const byte BLANKVAL = 0xFF;
        public const bool CODE = true;
        public const bool DATA = false;
        public const bool EDATA = true;
        public const bool IMPLEMENTS_OCD = true;
        private const byte OCD_WR_TYPE = 0x01;
        private const int DEFAULT_RESET_POLARITY = LO_RESET_POLARITY;
        private const int LO_RESET_POLARITY = 0;
        private const int HI_RESET_POLARITY = 1;
        private const bool IMPLEMENTS_LO_RESET_POLARITY = true;
        private const bool IMPLEMENTS_HI_RESET_POLARITY = true;
        private const byte ISP_TYPE_RESET_ACTIVE_LO = 0x00;
        private const byte ISP_TYPE_RESET_ACTIVE_HI = 0x10;
        private const byte LINK_WAKE = 0x80;
        private const byte LINK_SYNC = 0x55;
        private const byte LINK_VERSION_PROBE = 0xAA;
        private const byte LINK_CONNECT = 0xA5;
        private const byte LINK_WRITE_SFR_MAP = 0x70;
        private const byte LINK_SET_BAUD = 0x72;
        private const byte LINK_SET_ISP_TYPE = 0x73;
        private const byte TEST_BREAK_ACK = 0xF0;
        // These are things like reset polarity and target frequency, that a client could set or 
        // read from the core object
        private int _ResetPolarity;
        private double _TargetFrequency;
        private uint _TargetClockDivisor;
        private string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";
        private string _DeviceBuild = "LP51IC2. Blue.";
        /// <summary>
        /// One byte per SFR row. A set bit marks an implemented register, and the map can be
        /// changed at runtime through SetSFRMap.
        /// </summary>
        private byte[] LP51IC2_SFR_MAP = {
            // Notice that SFRs are numbered starting at 0x80
            0xEF,//0x80
			0xFF,
			0xFF,
			0xFF,
			0xFF,
			0xFB,
			0x8F,
			0xE3,
			0xF9,
			0xFF,
			0xF7,
			0x7F,
			0xFF,
			0xFE,
            0xFD,
			0x7E
		};
        private readonly byte[] LP51IC2AtmelSignature = { 0x1E, 0x63, 0x69 };
        #region Construction
        public AT89LP51IC2()
            : base()
        {
            _ResetPolarity = AT89LP51IC2.DEFAULT_RESET_POLARITY;
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            // The constructor seeds the baud from the same default frequency and divisor that
            // ResetBaud uses, so both paths produce the same byte.
            _BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, 1);
        }
        #endregion

        #region AT89LP_Interfaces
        #region ILPCommon_Methods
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
            return LP51IC2AtmelSignature;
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
            return _GetNumberOfSFRRegisters();
        }

        /// <summary>
        /// Every bit in a byte corresponds to an SFR register.
        /// There are sixteen total sfr rows {80, 88, 90, 98, ....}
        /// </summary>
        /// <returns></returns>
        public byte[] GetSFRMap()
        {
            return LP51IC2_SFR_MAP;
        }
        public bool SetSFRMap(byte[] SFRMap)
        {
            bool retval = false;
            // A replacement map is accepted only when it has exactly the same number of rows. Its
            // bytes are copied into the existing array rather than swapping the reference, so
            // callers still holding the array from GetSFRMap see the new values.
            if (SFRMap.GetLength(0) == LP51IC2_SFR_MAP.GetLength(0))
            {
                for (int i = 0; i < LP51IC2_SFR_MAP.GetLength(0); i++)
                {
                    LP51IC2_SFR_MAP.SetValue(SFRMap.GetValue(i), i);
                }
                retval = true;
            }
            return retval;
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

        public void SetResetPolarity(int ResetPolarity)
        {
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
            return _TargetClockDivisor;
        }
        #region BaudMethods

        public byte GetBaud()
        {
            return _BaudValue;
        }
        public void ResetBaud()
        {
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            _BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, _TargetClockDivisor);
        }
        public bool CreateBaud(double Frequency, uint Divisor)
        {
            bool retval = false;
            // A zero frequency would divide by zero inside _CalculateBaud, so zero frequency or
            // divisor is rejected and the stored baud, frequency and divisor are left unchanged.
            if ((Frequency == 0) || (Divisor == 0)) return false;
            int possibleBaudValue = _CalculateBaud(Frequency, Divisor);
            // A value outside 0x00..0xFF comes from a frequency too low or a divisor too large.
            if ((possibleBaudValue >= 0x00) && (possibleBaudValue <= 0xff))
            {
                _BaudValue = (byte)possibleBaudValue;
                _TargetFrequency = Frequency;
                _TargetClockDivisor = Divisor;
                retval = true;
            }
            else { return false; }
            return retval;
        }
        #endregion //BaudMethods
        #endregion //ILPCommon_Methods
        #region ILPDataMemory_Methods

        /// <summary>
        /// If NumberOfBytes is less than the actual page size, then only the first
        /// NumberOfBytes are written without disturbing the rest of the page.  
        /// The PageIndex is immaterial.  Writes to the entire page always begin at 
        /// an offset a multiple of blocksize.
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        /// <returns></returns>
        public bool WriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool retval = false;
            if (this._DebugSessionInitialized)
            {
                // Negative values are not checked.
                if (Page >= NUMBER_OF_CODE_PAGES) { return false; }
                if (PageIndex >= PAGE_SIZE_CODE) { return false; }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return false; }
                byte addressHigh = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte addressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                // The count is sent as one byte, so a full page of 128 fits. The frame carries that
                // many bytes of Buffer.
                byte num = (byte)(NumberOfBytes);
                byte[] buf = new byte[4 + NumberOfBytes];
                // Remember, opcode buffer FIRST
                buf[0] = AT89LPLinkOpcodes.WRITE_CODE_PAGE;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    buf[i + 4] = Buffer[i];
                }
                retval = _WritePortData(buf, 0, buf.GetLength(0));
            }
            return retval;
        }
        public bool EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool retval = false;
            if (this._DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_CODE_PAGES) { return false; }
                if (PageIndex >= PAGE_SIZE_CODE) { return false; }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return false; }
                byte addressHigh = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte addressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte num = (byte)(NumberOfBytes);
                byte[] buf = new byte[4 + NumberOfBytes];
                // Remember, opcode buffer FIRST
                buf[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    buf[i + 4] = Buffer[i];
                }
                retval = _WritePortData(buf, 0, buf.GetLength(0));
            }
            return retval;
        }
        /// <summary>
        /// Returns the first NumberOfPages. Not necessary the entire page.
        /// PageIndex is immaterial.  The return buffer is of length NumberOfBytes.
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <returns></returns>
        public byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] retval = null;
            if (this._DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_CODE_PAGES) { return null; }
                if (PageIndex >= PAGE_SIZE_CODE) { return null; }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return null; }

                byte addressHigh = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte addressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte num = (byte)NumberOfBytes;

                byte[] buf;
                buf = new byte[4];
                buf[0] = AT89LPLinkOpcodes.READ_CODE_PAGE;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;
                // The request's write result is ignored, and the reply is read straight into a
                // buffer of NumberOfBytes.
                _WritePortData(buf, 0, buf.GetLength(0));

                retval = new byte[NumberOfBytes];
                _ReadInBuffer(retval);
            }
            return retval;
        }
        /// <summary>
        /// This function returns false since it does not implement byte-wise
        /// core programming.
        /// </summary>
        /// <param name="Address"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        public bool WriteCodeByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }
        /// <summary>
        /// Not Implemented.  This function returns null;
        /// </summary>
        /// <param name="Address"></param>
        /// <param name="NumberOfBytes"></param>
        /// <returns></returns>
        public byte[] ReadCodeByte(int Address, int NumberOfBytes)
        {
            return null;
        }
        public bool WriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool retval = false;
            if (this._DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_DATA_PAGES) { return false; }
                if (PageIndex >= PAGE_SIZE_DATA) { return false; }
                if (NumberOfBytes > PAGE_SIZE_DATA) { return false; }
                byte addressHigh = _GetAddressHigh(Page, PAGE_SIZE_DATA);
                byte addressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_DATA);
                byte num = (byte)(NumberOfBytes);
                byte[] buf = new byte[4 + NumberOfBytes];
                // Remember, opcode buffer FIRST
                buf[0] = AT89LPLinkOpcodes.WRITE_DATA_PAGE;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    buf[i + 4] = Buffer[i];
                }
                retval = _WritePortData(buf, 0, buf.GetLength(0));
            }
            return retval;
        }

        /// <summary>
        /// If NumberOfBytes is less than the actual page size, then only the first
        /// NumberOfBytes are written without disturbing the rest of the page.
        /// All other bytes are written with the blank value 0xFF.  The PageIndex is
        /// immaterial.  Writes to the entire page always begin at an offset a multiple of 
        /// blocksize.
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        public bool EraseAndWriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool retval = false;
            if (this._DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_DATA_PAGES) { return false; }
                if (PageIndex >= PAGE_SIZE_DATA) { return false; }
                if (NumberOfBytes > PAGE_SIZE_DATA) { return false; }
                byte addressHigh = _GetAddressHigh(Page, PAGE_SIZE_DATA);
                byte addressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_DATA);
                byte num = (byte)(NumberOfBytes);

                byte[] buf = new byte[4 + NumberOfBytes];
                // Remember, opcode buffer FIRST
                buf[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_DATA_PAGE;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    buf[i + 4] = Buffer[i];
                }
                retval = _WritePortData(buf, 0, buf.GetLength(0));
            }
            return retval;
        }
        /// <summary>
        /// Returns the first NumberOfPages, not necessarily the whole page.
        /// PageIndex is immaterial.  The buffer has length NumberOfBytes.
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        public byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] retval = null;
            if (this._DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_DATA_PAGES) { return null; }
                if (PageIndex >= PAGE_SIZE_DATA) { return null; }
                if (NumberOfBytes > PAGE_SIZE_DATA) { return null; }

                byte addressHigh = _GetAddressHigh(Page, PAGE_SIZE_DATA);
                byte addressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_DATA);
                byte num = (byte)NumberOfBytes;


                byte[] buf;
                buf = new byte[4];
                buf[0] = AT89LPLinkOpcodes.READ_DATA_PAGE;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;
                _WritePortData(buf, 0, buf.GetLength(0));

                retval = new byte[NumberOfBytes];
                _ReadInBuffer(retval);
            }
            return retval;
        }
        /// <summary>
        /// This function returns false since it does not implement byte-wise
        /// core programming.
        /// </summary>
        /// <param name="Address"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        public bool WriteDataByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }
        /// <summary>
        /// Not Implemented.  This function returns null.
        /// </summary>
        /// <param name="Address"></param>
        /// <param name="NumberOfBytes"></param>
        /// <returns></returns>
        public byte[] ReadDataByte(int Address, int NumberOfBytes)
        {
            return null;
        }
        #endregion //ILPDataMemory
        #region ILPFuses_Methods
        /// <summary>
        /// Writes the user fuse page.  The page index has length NumberOfBytes.
        /// </summary>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        public bool WriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool retval = false;
            if (this._DebugSessionInitialized)
            {
                if (PageIndex >= PAGE_SIZE_CODE) { return false; }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return false; }
                byte addressHigh = 0x00;
                byte addressLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte num = (byte)(NumberOfBytes);
                byte[] buf;
                buf = new byte[4];
                buf[0] = AT89LPLinkOpcodes.WRITE_USER_FUSES;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;
                _WritePortData(buf, 0, buf.GetLength(0));
                // The header and the payload are sent as two separate port writes. Only the result
                // of the second one is returned, so a failed header write is not reported.
                retval = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return retval;
        }
        /// <summary>
        /// Writes the user fuse page.  The PageIndex has length NumberOfBytes
        /// and the rest of the page is written with blank values of 0xFF.
        /// The PageIndex is immaterial.  The entire page is always written.
        /// </summary>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        public bool EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool retval = false;
            if (this._DebugSessionInitialized)
            {
                if (PageIndex >= PAGE_SIZE_CODE) { return false; }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return false; }
                byte addressHigh = 0x00;
                byte addressLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte num = (byte)(NumberOfBytes);
                byte[] buf;
                buf = new byte[4];
                buf[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;
                _WritePortData(buf, 0, buf.GetLength(0));
                retval = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return retval;
        }
        /// <summary>
        /// Returns the user fuse page.  The return buffer has length NumberOfBytes.  The
        /// PageIndex is immaterial.
        /// </summary>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <returns></returns>
        public byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
        {
            byte[] retval = null; ;
            if (this._DebugSessionInitialized)
            {
                if (PageIndex >= PAGE_SIZE_CODE) { return null; }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return null; }

                byte addressHigh = 0x00;
                byte addressLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte num = (byte)NumberOfBytes;

                byte[] buf;
                buf = new byte[4];
                buf[0] = AT89LPLinkOpcodes.READ_USER_FUSES;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;
                _WritePortData(buf, 0, buf.GetLength(0));

                retval = new byte[NumberOfBytes];
                _ReadInBuffer(retval);
            }
            return retval;
        }
        /// <summary>
        /// This method does not implement hidden fuses and returns false.
        /// </summary>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        public bool WriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }
        /// <summary>
        /// This method does not implement hidden fuses and returns false.
        /// </summary>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        public bool EraseAndWriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }
        /// <summary>
        /// This method does not implement hidden fuses and returns null.
        /// </summary>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <returns></returns>
        public byte[] ReadHiddenFuses(int PageIndex, int NumberOfBytes)
        {
            return null;
        }
        /// <summary>
        /// Writes NumberOfBytes into the lock bits register.  Writes are always done one byte
        /// at a time.
        /// </summary>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        public bool WriteLockBits(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool retval = false;
            if (this._DebugSessionInitialized)
            {
                if (PageIndex >= PAGE_SIZE_CODE) { return false; }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return false; }
                byte addressHigh = 0x00;
                byte addressLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte num = (byte)(NumberOfBytes);
                byte[] buf;
                buf = new byte[4];
                buf[0] = AT89LPLinkOpcodes.WRITE_LOCK_BITS;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;
                _WritePortData(buf, 0, buf.GetLength(0));
                retval = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return retval;
        }
        /// <summary>
        /// Reads NumberOfBytes from the lock bits register.  Reads are always done one byte
        /// at a time.
        /// </summary>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <returns></returns>
        public byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
        {
            byte[] retval = null; ;
            if (this._DebugSessionInitialized)
            {
                if (PageIndex >= PAGE_SIZE_CODE) { return null; }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return null; }

                byte addressHigh = 0x00;
                byte addressLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte num = (byte)NumberOfBytes;

                byte[] buf;
                buf = new byte[4];
                buf[0] = AT89LPLinkOpcodes.READ_LOCK_BITS;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;
                _WritePortData(buf, 0, buf.GetLength(0));

                retval = new byte[NumberOfBytes];
                _ReadInBuffer(retval);
            }
            return retval;
        }
        /// <summary>
        /// This method does not implement byte-wise writing to the lock bits register and
        /// returns false.
        /// </summary>
        /// <param name="Value"></param>
        public bool WriteLockBitsByte(byte Value)
        {
            return false;
        }
        /// <summary>
        /// This method does not implement byte-wise reading of the lock bits register and returns
        /// a byte whose value is (vbyte)0xCC
        /// </summary>
        /// <returns></returns>
        public byte ReadLockBitsByte()
        {
            // The constant 0xCC is returned without any link traffic, so callers cannot tell this
            // value apart from a real lock byte.
            byte retval = (byte)0xCC;
            return retval;
        }
        /// <summary>
        /// Writes the user signatures at the given page.  The PageIndex has length NumberOfBytes.
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        public bool WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool retval = false;
            if (this._DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES) { return false; }
                if (PageIndex >= PAGE_SIZE_CODE) { return false; }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return false; }
                byte addressHigh = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte addressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte num = (byte)(NumberOfBytes);
                byte[] buf;
                buf = new byte[4];
                buf[0] = AT89LPLinkOpcodes.WRITE_USER_SIGNATURE;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;
                _WritePortData(buf, 0, buf.GetLength(0));
                retval = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return retval;
        }
        /// <summary>
        /// Writes the user signatures.  The PageIndex has length NumberOfBytes, while the rest
        /// of the page is written with blank values.
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        public bool EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool retval = false;
            if (this._DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES) { return false; }
                if (PageIndex >= PAGE_SIZE_CODE) { return false; }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return false; }
                byte addressHigh = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte addressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte num = (byte)(NumberOfBytes);

                byte[] buf;
                buf = new byte[4];
                buf[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;
                _WritePortData(buf, 0, buf.GetLength(0));
                retval = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return retval;
        }
        /// <summary>
        /// Reads NumberOfBytes from the page (Page).  The PageIndex is the offset into the 
        /// page from which you start reading.
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <returns></returns>
        public byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] retval = null; ;
            if (this._DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES) { return null; }
                if (PageIndex >= PAGE_SIZE_CODE) { return null; }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return null; }

                byte addressHigh = _GetAddressHigh(Page, PAGE_SIZE_CODE);
                byte addressLo = _GetAddressLo(Page, PageIndex, PAGE_SIZE_CODE);
                byte num = (byte)NumberOfBytes;

                byte[] buf;
                buf = new byte[4];
                buf[0] = AT89LPLinkOpcodes.READ_USER_SIGNATURE;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;
                _WritePortData(buf, 0, buf.GetLength(0));

                retval = new byte[NumberOfBytes];
                _ReadInBuffer(retval);
            }
            return retval;

        }
        /// <summary>
        /// This method does not implement byte-wise Writing of the user signatures index
        /// and returns false.
        /// </summary>
        /// <param name="Address"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        public bool WriteUserSignatureByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }
        /// <summary>
        /// This method does not implement byte-wise Reading of the user signatures index
        /// and returns null.
        /// </summary>
        /// <param name="Address"></param>
        /// <param name="NumberOfBytes"></param>
        public byte[] ReadUserSignatureByte(int Address, int NumberOfBytes)
        {
            return null;
        }
        /// <summary>
        /// This method does not implement Writing of the Atmel signatures index and returns false.
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        public bool WriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }
        /// <summary>
        /// This method does not implement Writing of the Atmel signatures index and returns false.
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        public bool EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return false;
        }
        /// <summary>
        /// Reads the Atmel signature.  The buffer has length NumberOfBytes.  The PageIndex is
        /// the offset into the signature page where reading should begin.
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <returns></returns>
        public byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] retval = null; ;
            if (this._DebugSessionInitialized)
            {
                if (Page >= NUMBER_OF_ATMEL_SIGNATURE_PAGES) { return null; }
                if (PageIndex >= PAGE_SIZE_CODE) { return null; }
                if (NumberOfBytes > PAGE_SIZE_CODE) { return null; }

                // The signature row is always addressed from offset 0 of page 0. Page is only
                // bounds-checked and does not affect the address.
                byte addressHigh = 0x00;
                byte addressLo = _GetAddressLo(0, PageIndex, PAGE_SIZE_CODE);
                byte num = (byte)NumberOfBytes;

                byte[] buf;
                buf = new byte[4];
                buf[0] = AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;
                _WritePortData(buf, 0, buf.GetLength(0));

                retval = new byte[NumberOfBytes];
                _ReadInBuffer(retval);
            }
            return retval;
        }
        /// <summary>
        /// Does not implement byte-wise Reading of the Atmel signature and returns null.
        /// </summary>
        /// <param name="Address"></param>
        /// <param name="NumberOfBytes"></param>
        /// <returns></returns>
        public byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
        {
            return null;
        }

        /// <summary>
        /// Writes NumberOfBytes to the MonitorRow.  The low eight bits of Address are the offset
        /// into the monitor row at which bytes are written.
        /// </summary>
        /// <param name="Address"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        public bool WriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool retval = false;
            if (this._DebugSessionInitialized)
            {
                // The monitor row methods do no range checks. Address is split into high and low
                // bytes, and the count is cut to its low eight bits.
                byte addressHigh = (byte)(Address >> 8);
                byte addressLo = (byte)(Address);
                byte num = (byte)(NumberOfBytes);
                byte[] buf, buf2;
                int i;
                buf = new byte[4];
                buf[0] = AT89LPLinkOpcodes.WRITE_MROW;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;
                buf2 = new byte[buf.GetLength(0) + NumberOfBytes];
                for (i = 0; i < buf2.GetLength(0); i++)
                {
                    if (i < buf.GetLength(0))
                        buf2[i] = buf[i];
                    else
                        buf2[i] = Buffer[i - buf.GetLength(0)];
                }
                retval = _WritePortData(buf2, 0, buf2.GetLength(0));
            }
            return retval;
        }

        /// <summary>
        /// Erases and writes NumberOfBytes to the MonitorRow.  The low eight bits of Address are
        /// the offset into the monitor row at which bytes are written.
        /// </summary>
        /// <param name="Address"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        public bool EraseAndWriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool retval = false;
            if (this._DebugSessionInitialized)
            {
                byte addressHigh = (byte)(Address >> 8);
                byte addressLo = (byte)(Address);
                byte num = (byte)(NumberOfBytes);
                byte[] buf, buf2;
                int i;
                buf = new byte[4];
                buf[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_MROW;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;
                buf2 = new byte[buf.GetLength(0) + NumberOfBytes];
                for (i = 0; i < buf2.GetLength(0); i++)
                {
                    if (i < buf.GetLength(0))
                        buf2[i] = buf[i];
                    else
                        buf2[i] = Buffer[i - buf.GetLength(0)];
                }
                retval = _WritePortData(buf2, 0, buf2.GetLength(0));
            }
            return retval;
        }

        /// <summary>
        /// Reads NumberOfBytes from the MonitorRow.  The low eight bits of Address are the offset
        /// into the monitor row from which bytes are read.
        /// </summary>
        /// <param name="Address"></param>
        /// <param name="NumberOfBytes"></param>
        /// <returns></returns>
        public byte[] ReadMonitorRow(int Address, int NumberOfBytes)
        {
            byte[] retval = null;
            if (this._DebugSessionInitialized)
            {
                byte addressHigh = (byte)(Address >> 8);
                byte addressLo = (byte)(Address);
                byte num = (byte)NumberOfBytes;

                byte[] buf = new byte[4];
                buf[0] = AT89LPLinkOpcodes.READ_MROW;
                buf[1] = addressHigh;
                buf[2] = addressLo;
                buf[3] = num;
                _WritePortData(buf, 0, buf.GetLength(0));

                retval = new byte[NumberOfBytes];
                _ReadInBuffer(retval);
            }
            return retval;
        }
        #endregion //ILPFuses_Methods
        #endregion // AT89LP_Interfaces
        #region OCDMethods
        /// <summary>
        /// Sends every row of the SFR map to the link, one (row, bits) pair at a time.
        /// </summary>
        /// <returns></returns>
        public bool WriteSFRMapTable()
        {
            if (!this._DebugSessionInitialized) { return false; }
            for (int i = 0; i < LP51IC2_SFR_MAP.GetLength(0); i++)
            {
                // Each row goes out as a link control byte followed by a data pair of (row number,
                // row bits). Any failed write stops the loop, which can leave the map only partly
                // sent.
                if (!_WritePortLinkControl(new byte[] { LINK_WRITE_SFR_MAP }, 0, 1)) { return false; }
                byte sfrBits = LP51IC2_SFR_MAP[i];
                byte[] buf = new byte[2];
                buf[0] = (byte)i;
                buf[1] = sfrBits;
                if (!_WritePortData(buf, 0, buf.GetLength(0))) { return false; }
            }
            return true;
        }

        public override bool EnableTargetOCD(int ClockSource, int LinkVersion)
        {
            byte reply, ispType, status;
            byte[] fuseLo, fuseHi, verifyLo, verifyHi;
            uint bytesOnPort;

            // The wake byte and a one second pause come before the sync byte; the sync only counts
            // once the link echoes it back.
            if (!_InterfacePortTalk.Write(new byte[] { LINK_WAKE }, 0, 1)) { return false; }
            Thread.Sleep(1000);
            if (!_InterfacePortTalk.Write(new byte[] { LINK_SYNC }, 0, 1)) { return false; }
            reply = _InterfacePortTalk.Read();
            if (reply != LINK_SYNC) { return false; }
            // With link version 2 the probe byte must be answered by the sync byte. An echo of the
            // probe itself is treated as a failure.
            if (LinkVersion == AT89LPLinkOpcodes.LINK_VERSION2)
            {
                if (!_InterfacePortTalk.Write(new byte[] { LINK_VERSION_PROBE }, 0, 1)) { return false; }
                reply = _InterfacePortTalk.Read();
                if (reply == LINK_VERSION_PROBE) { return false; }
                if (reply != LINK_SYNC) { return false; }
            }
            if (!_InterfacePortTalk.Write(new byte[] { LINK_CONNECT }, 0, 1)) { return false; }

            if (!_WritePortLinkControl(new byte[] { LINK_SET_BAUD }, 0, 1)) { return false; }
            // Baud is forced back to the default frequency with divisor 1 before it is sent, so a
            // baud set earlier through CreateBaud is discarded here.
            ResetBaud();
            if (!_WritePortData(new byte[] { _BaudValue }, 0, 1)) { return false; }

            // Reset polarity is forced to the default, so a polarity chosen through
            // SetResetPolarity has no effect on this sequence; the error branch below can only be
            // reached if the default changes.
            SetResetPolarity(DEFAULT_RESET_POLARITY);
            if (_ResetPolarity == LO_RESET_POLARITY)
            {
                ispType = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else if (_ResetPolarity == HI_RESET_POLARITY)
            {
                ispType = ISP_TYPE_RESET_ACTIVE_HI;
            }
            else
            {
                return false;
            }
            if (!_WritePortLinkControl(new byte[] { LINK_SET_ISP_TYPE }, 0, 1)) { return false; }
            if (!_WritePortData(new byte[] { ispType }, 0, 1)) { return false; }

            Trace.WriteLine("About to write AT89LPLinkOpcodes.TEST_BREAK");
            if (!_WritePortData(new byte[] { AT89LPLinkOpcodes.TEST_BREAK }, 0, 1)) { return false; }
            Trace.WriteLine("About to to read after write AT89LPLinkOpcodes.TEST_BREAK");
            status = _InterfacePortTalk.Read();
            if (status != TEST_BREAK_ACK) { return false; }
            // The session flag is set before the reset and fuse steps because every page and fuse
            // method below refuses to run while it is false. Once set, it stays true even if a
            // later step fails.
            _DebugSessionInitialized = true;

            Trace.WriteLine("About to call ResetTargetAndResume()");
            if (!ResetTargetAndResume()) { return false; }
            Trace.WriteLine("About to read after ResetTargetAndResume()");
            status = _InterfacePortTalk.Read();
            if (status != 0x00) { return false; }
            Trace.WriteLine("About to check _GetBytesInBuffer() after ResetTargetAndResume()");
            // After the reset status byte has been read, the port must be empty. Leftover bytes
            // would shift every later reply.
            if (_GetBytesInBuffer() != 0) { return false; }

            Trace.WriteLine("Calling EnterProgramming");
            if (!EnterProgramming()) { return false; }
            Trace.WriteLine("Calling read ProgrammingEnable()");
            if (!ProgrammingEnable()) { return false; }
            // The chip is erased before the fuses are read, so the code memory contents are lost
            // every time OCD is enabled.
            if (!ChipErase()) { return false; }

            // The 128-byte fuse page is handled as two 64-byte halves. Only the low half is
            // changed; the high half is read back so it can be rewritten unchanged.
            fuseLo = ReadUserFuses(0, 64);
            fuseHi = ReadUserFuses(64, 64);
            // Fuse byte 4 is set to 0xFF and byte 9 to 0x00. Byte 9 is checked again after the
            // read-back further down.
            fuseLo[4] = 0xFF;
            fuseLo[9] = 0x00;
            // ClockSource 0 to 3 picks the fuse 0 and fuse 1 pair of 00/00, FF/00, 00/FF or FF/FF.
            // Any other value leaves both bytes as read, and the check at the end then skips them.
            if (ClockSource == 0)
            {
                fuseLo[0] = 0x00;
                fuseLo[1] = 0x00;
            }
            else if (ClockSource == 1)
            {
                fuseLo[0] = 0xFF;
                fuseLo[1] = 0x00;
            }
            else if (ClockSource == 2)
            {
                fuseLo[0] = 0x00;
                fuseLo[1] = 0xFF;
            }
            else if (ClockSource == 3)
            {
                fuseLo[0] = 0xFF;
                fuseLo[1] = 0xFF;
            }

            Trace.WriteLine("---> Printing first half page of fuse buffer");
            for (int i = 0; i < 64; i++)
            {
                Trace.WriteLine("Writing back at: 0x" + fuseLo[i].ToString("X2"));
            }
            Trace.WriteLine("---> Done printing first half page of fuse buffer");

            Trace.WriteLine("Calling EraseAndWriteUserFuses");
            // The low half goes out with erase-and-write and the high half with plain write, in
            // that order. Per the summaries, erase-and-write blanks the rest of the page, so
            // writing the high half first would be wiped by the erase.
            if (!EraseAndWriteUserFuses(0, 64, fuseLo)) { return false; }
            Trace.WriteLine("Calling ReadFirmwareStatus");
            ReadFirmwareStatus();
            Trace.WriteLine("Calling WriteUserFuses");
            if (!WriteUserFuses(64, 64, fuseHi)) { return false; }
            Trace.WriteLine("Calling ReadFirmwareStatus");
            ReadFirmwareStatus();

            Trace.WriteLine("Calling ReadUserFuses so that I can verify what I just wrote");
            verifyLo = ReadUserFuses(0, 64);
            verifyHi = ReadUserFuses(64, 64);
            // A mismatch here is only traced. Only bytes 0, 1 and 9 are able to fail the call, in
            // the checks after the exit from programming.
            for (int i = 0; i < 64; i++)
            {
                if (fuseLo[i] != verifyLo[i])
                {
                    Trace.WriteLine("Error in verify fuse write @ index: " + i.ToString() +
                        " . I wrote: 0x" + fuseLo[i].ToString("X2") +
                        " I read: 0x" + verifyLo[i].ToString("X2") + ".");
                }
            }
            for (int i = 0; i < 64; i++)
            {
                if (fuseHi[i] != verifyHi[i])
                {
                    Trace.WriteLine("Error in verify fuse write @ index: " + (i + 64).ToString() +
                        " . I wrote: 0x" + fuseHi[i].ToString("X2") +
                        " I read: 0x" + verifyHi[i].ToString("X2") + ".");
                }
            }
            Trace.WriteLine("Done testing the fuses that I wrote");

            Trace.WriteLine("Calling ExitProgrammingAndResume");
            ExitProgrammingAndResume();
            // After leaving programming, exactly one status byte of 0x00 must arrive and nothing
            // else may be left on the port.
            if (_WaitOnByteInBuffer() != 1) { return false; }
            status = _GetStatusByteInBuffer();
            if (status != 0x00) { return false; }
            bytesOnPort = _InterfacePortTalk.GetBytesInBuffer();
            if (bytesOnPort != 0) { return false; }

            if (verifyLo[9] != 0x00) { return false; }
            if (ClockSource == 0)
            {
                if (verifyLo[0] != 0x00 || verifyLo[1] != 0x00) { return false; }
            }
            else if (ClockSource == 1)
            {
                if (verifyLo[0] != 0xFF || verifyLo[1] != 0x00) { return false; }
            }
            else if (ClockSource == 2)
            {
                if (verifyLo[0] != 0x00 || verifyLo[1] != 0xFF) { return false; }
            }
            else if (ClockSource == 3)
            {
                if (verifyLo[0] != 0xFF || verifyLo[1] != 0xFF) { return false; }
            }
            Trace.WriteLine("Successfully returning from EnableTargetOcd(). There are: " + bytesOnPort.ToString() + " on the serial port.");
            return true;
        }

        public byte ResetLink(byte ClientType, int LinkVersion)
        {
            byte ispType = 0x00;
            // OCD_WR_TYPE is passed straight through as the ISP type. Any other client type uses
            // the current reset polarity, and any value other than low counts as high.
            if (ClientType == OCD_WR_TYPE)
            {
                ispType = OCD_WR_TYPE;
            }
            else if (_ResetPolarity == LO_RESET_POLARITY)
            {
                ispType = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else
            {
                ispType = ISP_TYPE_RESET_ACTIVE_HI;
            }
            return ResetLinkCore(ClientType, LinkVersion, ispType);
        }
        #endregion //OCDMethods
        #region CoreMethods
        private static byte _GetAddressHigh(int Page, int PageSize)
        {
            byte retval = 0;
            uint address = 0;
            if (PageSize == PAGE_SIZE_CODE)
            {
                // The shift by 7 matches PAGE_SIZE_CODE of 128. Example: page 3 gives address
                // 0x180, so the high byte is 0x01.
                address = (uint)(Page << 7);
            }
            else if (PageSize == PAGE_SIZE_DATA)
            {
                // Because PAGE_SIZE_DATA and PAGE_SIZE_CODE differ, this branch runs only when the
                // data page size is passed in. With PAGE_SIZE_DATA at 0, the shift by 5 never
                // matches the page size itself.
                address = (uint)(Page << 5);
            }
            uint high = address & 0xFF00;
            retval = (byte)(high >> 8);
            return retval;
        }
        private static byte _GetAddressLo(int Page, int PageIndex, int PageSize)
        {
            byte retval = 0;
            uint address = 0;
            if (PageSize == PAGE_SIZE_CODE)
            {
                // The low byte of page << 7 is 0x00 for even pages and 0x80 for odd pages, so only
                // offsets 0 to 127 stay inside the page.
                address = (uint)(Page << 7);
            }
            else if (PageSize == PAGE_SIZE_DATA)
            {
                address = (uint)(Page << 5);
            }
            uint low = address & 0x00FF;
            // PageIndex is ORed into the low byte rather than added. Example: page 3 with index 5
            // gives 0x80 | 0x05 = 0x85. An index of 128 or more overlaps the page bit and returns
            // a different address.
            retval = (byte)(low | (byte)PageIndex);
            return retval;
        }
        private int _GetNumberOfSFRRegisters()
        {
            int i = 0;
            // Sixteen rows cover SFR addresses 0x80 to 0xFF, eight registers per row, with bit n
            // of a row standing for address row base + n. The loop reads the map directly, so it
            // reflects any table installed through SetSFRMap.
            for (int j = 0; j < 0x10; j++)
            {
                uint all = LP51IC2_SFR_MAP[j];
                // if the bit is set then there is a reg there
                for (int bit = 0; bit < 8; bit++)
                {
                    uint bit2 = all >> bit;
                    if ((bit2 & 0x01) == 0x01)
                        i++;
                }
            }
            return i;
        }
        private byte _GetTargetISPType()
        {
            byte ispVal = 0x00;
            // default to low
            if (_ResetPolarity == LO_RESET_POLARITY)
            {
                ispVal = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else
            {
                ispVal = ISP_TYPE_RESET_ACTIVE_HI;
            }
            return ispVal;
        }
        private int _CalculateBaud(double TargetFrequency, uint TargetDivisor)
        {
            int retval = 0;
            // Example: at the default 8 (frequency) with divisor 1, 44.236/8 = 5.53, ceiling 6, so
            // the baud byte is 256 - 6 = 250. When the ceiling exceeds 256 the value is below
            // zero, which CreateBaud refuses; a frequency of zero is turned away by CreateBaud
            // before reaching here.
            retval = 256 - (int)Math.Ceiling(((44.23600) * (TargetDivisor)) / (TargetFrequency));
            return retval;
        }
        #endregion
        #region COM_INTERFACE_REGISTRATION
        [ComVisibleAttribute(true)]
        [ComRegisterFunction()]
        public static void RegisterFunction(Type t)
        {

            System.Console.WriteLine("Invoked by the system since Registration is occuring ...");

            String strKey;

            // Get the guid for the CLSID
            System.Guid guid = t.GUID;

            // Display the CLSID attached to it.
            System.Console.WriteLine(guid.ToString());

            strKey = "\\CLSID\\{" + t.GUID.ToString() + "}\\Implemented Categories";

            RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey(strKey, true);

            if (registryKey != null)
            {
                // This adds the component category under the class's Implemented Categories key,
                // and only if that key already exists.
                registryKey.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }
        }


        [ComUnregisterFunction()]
        [ComVisible(true)]
        public static void UnRegisterFunction(Type t)
        {

            System.Console.WriteLine("Invoked by the system since Unregistration is occuring ...");

            String strKey = "\\CLSID\\{" + t.GUID.ToString() + "}\\Implemented Categories";

            RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey(strKey, true);

            if (registryKey != null)
            {
                // DeleteSubKey throws if the category subkey is not there, so running
                // unregistration twice fails on the second run.
                registryKey.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}" );
            }

        }
        #endregion
    }//END CLASS AT89LP51IC2
}//END NAMESPACE AT89Devices
