/*
 * Describes one specific AT89 target device to host software: its fixed identity and memory
 * layout, a serial baud value, and a handful of byte transfers over the programming link. Most
 * members either return constants or return fixed false, null or zero results without touching the
 * port. The link transfers all send the same four-byte header (opcode, address high byte, address
 * low byte, byte count) through inherited port helpers, and they do nothing unless the inherited
 * _DebugSessionInitialized flag is already set. _BaudValue, _TargetFrequency and
 * _TargetClockDivisor change together only in the constructor, ResetBaud and a successful
 * CreateBaud; ResetLink reads _ResetPolarity. Two static hooks add and remove a COM category key
 * in the registry.
 */
using System;
using IxbeTo;
using System.Runtime.InteropServices;

namespace AT89Devices
{
    /// <summary>
    /// The class relies on inherited members that are not declared here: _WritePortData,
    /// _ReadInBuffer, _InterfacePortTalk, _DebugSessionInitialized, _BaudValue and ResetLinkCore.
    /// The override members further down satisfy the OCD contract of the base class.
    /// </summary>
    public class AT89S52 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
    {
        #region Target Specific Constants
        public const string Vendor = "Atmel";
        public const string DeviceType = "AT89";
        public const string DeviceName = "AT89S52";
        public const string DeviceDescription = "This is a short description of AT89S52";
        public const string FlashCODELabel = "(8kB x 8 FLASH/Code)";
        public const string FlashDATALabel = "";
        public const uint CODE_FLASHBASE = 0x0000;
        /// <summary>
        /// 0x2000 is 8192 bytes, which equals NUMBER_OF_CODE_PAGES times PAGE_SIZE_CODE (32 x 256),
        /// so the page and length figures agree.
        /// </summary>
        public const uint CODE_FLASHLEN = 0x2000;          //  Code Flash Len in bytes (8k internal).
        public const uint DATA_FLASHBASE = 0x0000;
        public const uint DATA_FLASHLEN = 0x0000;          //  Note: This device does not have DATA memory
        public const uint EDATABASE = 0x0000;
        public const uint EDATALEN = 0x0000;               //  Note: This device does not have EDATA memory
        public const uint XDATABASE = 0x0000;
        public const uint XDATALEN = 0x0000;               //  Note: This device does not have XDATA memory
        public const uint ATMEL_SIGNATURE_BASE = 0x0000;
        public const uint USER_SIGNATURE_BASE = 0x0000;

        public const int PAGE_SIZE_CODE = 256;
        public const int NUMBER_OF_CODE_PAGES = 32;
        public const int PAGE_SIZE_DATA = 0;               // this device does not have a data memory
        public const int NUMBER_OF_DATA_PAGES = 0;         // this device does not have a data memory
        public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 1;
        public const int NUMBER_OF_USER_SIGNATURE_PAGES = 0;
        /// <summary>
        /// This default seeds both the constructor and ResetBaud, and with divisor 1 it yields a
        /// baud value of 252.
        /// </summary>
        public const double DEFAULT_TARGET_FREQUENCY = 12.0;
        /// <summary>
        /// GetBlankValue reports this as the content of an erased byte.
        /// </summary>
        public const byte BLANKVAL = 0xFF;
        /// <summary>
        /// These three flags are returned as-is by GetHasCodeMemory, GetHasDataMemory and
        /// GetHasEDataMemory, so only code memory is reported.
        /// </summary>
        public const bool CODE = true;
        public const bool DATA = false;
        public const bool EDATA = false;

        //  OCD constants.
        public const bool IMPLEMENTS_OCD = false;
        private const byte OCD_WR_TYPE = 0x0;
        /// <summary>
        /// The value 1 equals HI_RESET_POLARITY, so a new instance takes the active-high branch in
        /// ResetLink for non-OCD clients.
        /// </summary>
        private const int DEFAULT_RESET_POLARITY = 1;
        private const int LO_RESET_POLARITY = 0;
        private const int HI_RESET_POLARITY = 1;
        private const bool IMPLEMENTS_LO_RESET_POLARITY = false;
        private const bool IMPLEMENTS_HI_RESET_POLARITY = true;
        /// <summary>
        /// These two values are the reset-type byte that ResetLink passes to ResetLinkCore: 0x00
        /// for active-low, 0x11 for active-high.
        /// </summary>
        private const byte ISP_TYPE_RESET_ACTIVE_LO = 0x00;
        private const byte ISP_TYPE_RESET_ACTIVE_HI = 0x11;
        #endregion
        #region Target Specific variables
        /// <summary>
        /// ResetLink reads this field. Only 0 selects active-low there; any other int selects
        /// active-high.
        /// </summary>
        private int _ResetPolarity;
        /// <summary>
        /// The last frequency accepted by CreateBaud or set by ResetBaud. It is kept only for
        /// GetTargetFrequency and is not used to recompute the baud.
        /// </summary>
        private double _TargetFrequency;
        /// <summary>
        /// The divisor that goes with _TargetFrequency. It is 1 after construction or ResetBaud.
        /// </summary>
        private UInt32 _TargetClockDivisor;
        private string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";
        private string _DeviceBuild = "S52. Blue.";

        #endregion
        #region Data Structures
        #endregion
        #region Constructor
        public AT89S52()
            : base()
        {
            // The baud state is set up the same way ResetBaud does it, so a fresh instance and a
            // reset one report identical frequency, divisor and baud.
            _ResetPolarity = DEFAULT_RESET_POLARITY;
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            // 256 - ceil(44.236 * 1 / 12.0) = 256 - ceil(3.686) = 256 - 4 = 252 (0xFC).
            _BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, 1);
        }
        #endregion
        #region Public Common Methods
        public string GetDeviceClientBuild()
        {
            return (this._DeviceClientBuild);
        }
        public string GetDeviceBuild()
        {
            return (this._DeviceBuild);
        }
        public string GetDeviceVendor()
        {
            return (Vendor);
        }
        public string GetDeviceType()
        {
            return (DeviceType);
        }
        public string GetDeviceName()
        {
            return (DeviceName);
        }
		/// <summary>
		/// Every call returns the same array instance, so a caller that changes its elements
		/// changes what later calls return.
		/// </summary>
		private readonly byte[] S52AtmelSignature = new byte[] { (byte)0x1E, (byte)0x52, (byte)0x06 };
		public byte[] GetDeviceSignature()
		{
			return S52AtmelSignature;
		}
        public string GetDeviceDescription()
        {
            return (DeviceDescription);
        }
        public string GetDeviceFlashLabel()
        {
            return (FlashCODELabel);
        }
        public string GetDeviceEERomLabel()
        {
            return ("");
        }
        public uint GetFlashBase()
        {
            return (CODE_FLASHBASE);
        }
        public uint GetFlashLength()
        {
            return (CODE_FLASHLEN);
        }
        public uint GetEERomhBase()
        {
            return (0);             //  Note: This device does not have EEROM memory.
        }
        public uint GetEERomLength()
        {
            return (0);             //  Note: This device does not have EEROM memory.
        }
        public uint GetEDataBase()
        {
            return (EDATABASE);
        }
        public uint GetEDataLength()
        {
            return (EDATALEN);
        }
        public uint GetXDataBase()
        {
            return (XDATABASE);
        }
        public uint GetXDataLength()
        {
            return (XDATALEN);
        }

        public int GetPageSizeCode()
        {
            return (PAGE_SIZE_CODE);
        }
        public int GetPageSizeData()
        {
            return (PAGE_SIZE_DATA);
        }
        public int GetNumberOfCodePages()
        {
            return (NUMBER_OF_CODE_PAGES);
        }
        public int GetNumberOfDataPages()
        {
            return (NUMBER_OF_DATA_PAGES);
        }
        public int GetNumberOfAtmelSignaturePages()
        {
            return (NUMBER_OF_ATMEL_SIGNATURE_PAGES);
        }
        public int GetNumberOfUserSignaturePages()
        {
            return (NUMBER_OF_USER_SIGNATURE_PAGES);
        }
        public uint GetAtmelSignatureBase()
        {
            return (ATMEL_SIGNATURE_BASE);
        }
        public uint GetUserSignatureBase()
        {
            return (USER_SIGNATURE_BASE);
        }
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
        /// <summary>
        /// Delegates to the private helper, which returns 0 for this device.
        /// </summary>
        public int GetNumberOfSFRRegisters()
        {
            return (_GetNumberOfSFRRegisters());
        }
        /// <summary>
        /// Returns null, so callers have no SFR map to index for this target.
        /// </summary>
        public byte[] GetSFRMap()
        {
            return (null);
        }
        /// <summary>
        /// The argument is ignored and false is returned; nothing is stored.
        /// </summary>
        public bool SetSFRMap(byte[] SFRMap)
        {
            bool Success = false;

            return (Success);
        }
        /*
         * Check to see if the SFR within a device exists. For example, the AT89LP2052 device
         * does not have a P0 or a P3 Port. If there is an attempt to read/write one of these ports
         * then an exception would occur. These methods can be used to ensure that a SFR register
         * does exist. The second list of methods are used to check read-only or write-only registers.
         * For example, there is a Read-Only status port, i.e SPISTA. If the read/write methods are invoked
         * on this port, the an exception will occur. Therefore, the programmer should check the port type
         * prior to invoking such method calls with this register
         */
        public bool ImplementsSFRRegister(byte SFRRegister)
        {
            // For this class every register query answers false, so a caller that checks first, as
            // described above, skips all SFR access on this target.
            bool Success = false;

            return (Success);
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
        /// <summary>
        /// No range check is made. ResetLink treats 0 as active-low and every other value as
        /// active-high.
        /// </summary>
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
        /// <summary>
        /// Returns the divisor currently in use, not a limit: 1 by default, or whatever the last
        /// successful CreateBaud stored.
        /// </summary>
        public UInt32 GetTargetMaxDivisor()
        {
            return (_TargetClockDivisor);
        }
        public byte GetBaud()
        {
            return (_BaudValue);
        }
        /// <summary>
        /// Puts frequency, divisor and baud back to the constructor's values in one step, so the
        /// three stay consistent.
        /// </summary>
        public void ResetBaud()
        {
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            _BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, 1);
        }
        /// <summary>
        /// Validates a new frequency and divisor pair and commits it only if the derived baud fits
        /// in a byte. On rejection the previous frequency, divisor and baud all stay unchanged.
        /// </summary>
        public bool CreateBaud(double Frequency, UInt32 Divisor)
        {
            bool Success = false;

            /*
             * First, make sure that we are not dividing by zero.
             */
            if (Frequency == 0.0)
            {
                return (false);
            }
            if (Divisor == 0)
            {
                return (false);
            }
            // For example, 11.0592 with divisor 1 gives ceil(4.0) = 4 and baud 252. A frequency of
            // 0.1 gives ceil(442.36) = 443 and -187, which is rejected. A negative frequency such
            // as -1 gives ceil(-44.236) = -44 and 300, which the upper bound rejects.
            int TestBaud = _CalculateBaud(Frequency, Divisor);
            // A frequency too low or a divisor too large gives a value outside 0x00..0xFF.
            if ((TestBaud >= 0x00) && (TestBaud <= 0xFF))
            {
                // All three fields are updated only here, after the range check, so GetBaud never
                // reports a value computed from inputs that were rejected.
                _BaudValue = (byte)TestBaud;
                _TargetFrequency = Frequency;
                _TargetClockDivisor = Divisor;
                Success = true;
            }
            else
                Success = false;

            return (Success);
        }
        #endregion
        #region Public OCD Methods
        /// <summary>
        /// This override and the other OCD overrides in this region send nothing over the link;
        /// each returns a fixed 0, 1 or false, since this device reports no OCD through GetHasOCD.
        /// </summary>
        public override byte ForceBreak()
        {
            return (0);
        }
        public override bool ResumeAndExecuteSingleStep()
        {
            bool Success = false;

            return (Success);
        }
        public override bool ResumeAndRunBySteps()
        {
            bool Success = false;

            return (Success);
        }
        public override byte RdR0()
        {
            return (0); 
        }
        public override bool WrR0(byte Value)
        {
            bool Success = false;

            return (Success);
        }
        public override byte ReadRamLocation(byte Location)
        {
            return (0); 
        }
        public override bool WriteRamLocation(byte Location, byte Value)
        {
            bool Success = false;

            return (Success);
        }
        public override byte RdACC()
        {
            return (0);
        }
        public override byte ReadSFRLocation(byte Location)
        {
            return (0); 
        }
        public override bool WriteSFRLocation(byte Location, byte Value)
        {
            bool Success = false;

            return (Success);
        }
        public override byte ReadXRamLocation()
        {
            return (0); 
        }
        public override bool WriteXRamLocation(byte Value)
        {
            bool Success = false;

            return (Success);
        }
        public override byte ReadCodeLocation(byte Offset)
        {
            return (0); 
        }
        public override bool AndSFRLocation(byte Location, byte Mask)
        {
            bool Success = false;
            return (Success);
        }
        public override bool OrSFRLocation(byte Location, byte Mask)
        {
            bool Success = false;
            return (Success);
        }
        public override bool WriteCodeFdataLocation(byte Value)
        {
            bool Success = false;

            return (Success);
        }

        public override bool TestOn()
        {
            bool Success = false;

            return (Success);
        }

        /// <summary>
        /// Returns the constant 1 without reading the target.
        /// </summary>
        public override byte ReadStatus()
        {
            return (1);
        }
        #endregion
        #region Code Memory Methods
        /// <summary>
        /// The page-level code methods here return false or null without port traffic. Only
        /// WriteCodeByte and ReadCodeByte below talk to the target.
        /// </summary>
        public bool WriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;

            return (Success);
        }
        public bool EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;

            return (Success);
        }
        public byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
        {
            return (null);
        }
        public bool WriteCodeByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;
            // Without an initialized session nothing is sent and false is returned.
            if (_DebugSessionInitialized)
            {
                // The address is split big-endian into two bytes, so only the low 16 bits count;
                // for example, 0x1234 becomes 0x12 and 0x34.
                byte AddressHigh = (byte)(Address >> 8);
                byte AddressLo = (byte)(Address);
                // Only the low eight bits of the count go into the header; for example, 300 is
                // sent as 44 while 300 payload bytes still follow. Keeping the count within 0..255
                // keeps the header and the payload in agreement.
                byte NumBytes = (byte)(NumberOfBytes);
                byte[] TransmitBytesPreamble = new byte[] { AT89LPLinkOpcodes.WRITE_CODE_BYTE, (byte)(AddressHigh), (byte)(AddressLo), (byte)(NumBytes) };
                // The payload length comes from NumberOfBytes, like the count in the header. A
                // null Buffer throws in the copy.
                byte[] TransmitBytes = new byte[TransmitBytesPreamble.GetLength(0) + NumberOfBytes];
                //  Copy in our Preamble bytes;
                for (int i = 0; i < TransmitBytes.GetLength(0); i++)
                {
                    // The first four positions take the header, and each later position i takes
                    // Buffer[i - 4]. A Buffer shorter than NumberOfBytes throws here, before
                    // anything is sent.
                    if (i < TransmitBytesPreamble.GetLength(0))
                    {
                        TransmitBytes[i] = TransmitBytesPreamble[i];
                    }
                    else
                    {
                        TransmitBytes[i] = Buffer[i - (TransmitBytesPreamble.GetLength(0))];
                    }
                }
                // Header and payload go out in a single write, so the method's result reflects the
                // whole frame.
                Success = _WritePortData(TransmitBytes, 0, TransmitBytes.GetLength(0));
            }
            return (Success);
        }
        /// <summary>
        /// Sends the same four-byte header with the read opcode, then reads the reply into a new
        /// array. It returns null when no session is initialized.
        /// </summary>
        public byte[] ReadCodeByte(int Address, int NumberOfBytes)
        {
            byte[] Buffer = null;
            if (_DebugSessionInitialized)
            {
                byte AddressHigh = (byte)(Address >> 8);
                byte AddressLo = (byte)(Address);
                byte NumBytes = (byte)(NumberOfBytes);
                byte[] TransmitBytes = new byte[] { AT89LPLinkOpcodes.READ_CODE_BYTE, (byte)(AddressHigh), (byte)(AddressLo), (byte)(NumBytes) };
                // The result of the write is not checked, so the read below is attempted even if
                // sending failed.
                _WritePortData(TransmitBytes, 0, TransmitBytes.GetLength(0));
                // The array is sized from the full int count, even though the header carries only
                // its low eight bits.
                Buffer = new byte[NumberOfBytes];
                _ReadInBuffer(Buffer);
            }
            return (Buffer);
        }
        #endregion
        #region Data Memory Methods
        public bool WriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;

            return (Success);
        }
        public bool EraseAndWriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;

            return (Success);
        }
        public byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
        {
            return (null);
        }
        public bool WriteDataByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;

            return (Success);
        }
        public byte[] ReadDataByte(int Address, int NumberOfBytes)
        {
            return (null);
        }
        public bool WriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;

            return (Success);
        }
        public bool EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;

            return (Success);
        }
        public byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
        {
            return (null);
        }
        public bool WriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;

            return (Success);
        }
        public bool EraseAndWriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;

            return (Success);
        }
        public byte[] ReadHiddenFuses(int PageIndex, int NumberOfBytes)
        {
            return (null);
        }
        public bool WriteLockBits(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;


            return (Success);
        }
        public byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
        {
            return (null);
        }

        /// <summary>
        /// Sends the header with address 0 and count 1, then the single value in a separate write.
        /// </summary>
        public bool WriteLockBitsByte(byte Value)
        {
            bool Success = false;

            if (_DebugSessionInitialized)
            {
                byte AddressHigh = (byte)(0);
                byte AddressLo = (byte)(0);
                byte NumBytes = (byte)(1);
                byte[] TransmitBytes = new byte[] { AT89LPLinkOpcodes.WRITE_LOCK_BITS_BYTE, (byte)(AddressHigh), (byte)(AddressLo), (byte)(NumBytes) };
                // The result of the header write is discarded. Success reflects only the write of
                // the value byte below.
                _WritePortData(TransmitBytes, 0, TransmitBytes.GetLength(0));
                byte[] SendByte = new byte[] { (byte)(Value) };
                Success = _WritePortData(SendByte, 0, SendByte.GetLength(0));
            }
            return (Success);
        }

        /// <summary>
        /// Reads one byte straight from the inherited port object after sending a one-byte read
        /// header.
        /// </summary>
        public byte ReadLockBitsByte()
        {
            // When no session is initialized, no port access happens and this initial 0xCC is what
            // the caller gets back.
            byte Success = (byte)(0xCC);

            if (_DebugSessionInitialized)
            {
                byte AddressHigh = (byte)(0);
                byte AddressLo = (byte)(0);
                byte NumBytes = (byte)(1);
                byte[] TransmitBytes = new byte[] { AT89LPLinkOpcodes.READ_LOCK_BITS_BYTE, (byte)(AddressHigh), (byte)(AddressLo), (byte)(NumBytes) };
                _WritePortData(TransmitBytes, 0, TransmitBytes.GetLength(0));
                // This read goes through _InterfacePortTalk directly instead of _ReadInBuffer,
                // because exactly one byte is expected.
                Success = _InterfacePortTalk.Read();
            }
            return (Success);
        }
        #endregion
        #region Signature Methods
        public bool WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;

            return (Success);
        }
        public bool EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;

            return (Success);
        }
        public byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            return (null);
        }
        public bool WriteUserSignatureByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;

            return (Success);
        }
        public byte[] ReadUserSignatureByte(int Address, int NumberOfBytes)
        {
            return (null);
        }
        public bool WriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;

            return (Success);
        }
        public bool EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return (false);
        }
        public byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            return (null);
        }
        /// <summary>
        /// Uses the same header-then-buffered-read sequence as ReadCodeByte, with the signature
        /// opcode, and returns null outside a session. The other signature methods in this region
        /// return false or null without port traffic.
        /// </summary>
        public byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
        {
            byte[] Buffer = null;
            if (_DebugSessionInitialized)
            {
                byte AddressHigh = (byte)(Address >> 8);
                byte AddressLo = (byte)(Address);
                byte NumBytes = (byte)(NumberOfBytes);
                byte[] TransmitBytes = new byte[] { AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE_BYTE, (byte)(AddressHigh), (byte)(AddressLo), (byte)(NumBytes) };
                _WritePortData(TransmitBytes, 0, TransmitBytes.GetLength(0));
                Buffer = new byte[NumberOfBytes];
                _ReadInBuffer(Buffer);
            }
            return (Buffer);
        }
        #endregion
        #region Monitor Methods
        /// <summary>
        /// The monitor-row methods and WriteSFRMapTable return false or null without sending
        /// anything.
        /// </summary>
        public bool WriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;

            return (Success);
        }
        public bool EraseAndWriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool Success = false;

            return (Success);
        }
        public byte[] ReadMonitorRow(int Address, int NumberOfBytes)
        {
            return (null);
        }
        public bool WriteSFRMapTable()
        {
            bool Success = false;

            return (Success);
        }
        #endregion
        /// <summary>
        /// The breakpoint, burst-read, SFR-table and oscillator overrides below return false, null
        /// or 0 and never use the link.
        /// </summary>
        public override bool WriteLinkBreakPoint(int BreakNumber, int PCAddress)
        {
            return (false);
        }

        public override byte[] SFRBurstRead(int NumberOfBytes)
        {
            return (null);
        }
        public override byte[] RAMBurstRead(byte Location, int NumberOfBytes)
        {
            return (null);
        }
        public override bool ClearSFRMapTable()
        {
            return (false);
        }
        public override int ExecuteTargetOscCounterApp()
        {
            return (0);
        }
        public override int ExecuteTargetOscCalibrationApp(int Data)
        {
            return (0);
        }

        public override bool ClearAllLinkBreakPoints()
        {
            return (false);
        }
        #region Local Methods
        /// <summary>
        /// Chooses the reset-type byte for the link reset and hands the rest of the work to the
        /// inherited ResetLinkCore.
        /// </summary>
        public byte ResetLink(byte ClientType, int LinkVersion)
        {
            byte ActiveHi = 0;

            // OCD clients always get the active-low type, whatever _ResetPolarity holds.
            if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
            {
                ActiveHi = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else
            {
                // For other clients the stored polarity decides: 0 gives 0x00, and the default 1
                // or any other value gives 0x11.
                if (_ResetPolarity == LO_RESET_POLARITY)
                    ActiveHi = ISP_TYPE_RESET_ACTIVE_LO;
                else
                    ActiveHi = ISP_TYPE_RESET_ACTIVE_HI;
            }
            return (ResetLinkCore(ClientType, LinkVersion, ActiveHi));
        }
        #endregion

        #region Private Methods
        /*
         * shift the page left by 7, this will lock the area on 128 byte page boundaries.
         * Next Mask off the upper 8 bits of the shifted page value. 
         * Finally, shift the result by 8 bits to isolate the High byte of the target page.
         */
        private static byte _GetAddressHigh(int Page)
        {
            byte High = 0;
            // Page 3 becomes 3 << 7 = 0x180, which masks to 0x100, so the high byte is 0x01. Bits
            // above 15 are dropped, so page 512 (0x10000) gives 0.
            UInt32 Temp = (UInt32)Page << 7;
            UInt32 Temp1 = Temp & 0xFF00;
            High = (byte)(Temp1 >> 8);
            return (High);
        }
        /*
        * shift the page left by 7, this will lock the area on 128 byte page boundaries.
        * Next Mask off the lower 8 bits of the shifted page value. 
        * Next, or in the Page Index.
        * Return result.
        */
        private static byte _GetAddressLo(int Page, int PageIndex)
        {
            byte Lo = 0;
            UInt32 Temp = (UInt32)Page << 7;
            UInt32 Temp1 = Temp & 0x00FF;
            // For page 3 with index 5: 0x180 & 0xFF = 0x80, and 0x80 | 5 = 0x85, so together with
            // the high byte the address is 0x185 = 3 * 128 + 5. An index above 0x7F overlaps bit
            // 7, which also carries the page's lowest bit.
            Lo = (byte)(Temp1 | (byte)PageIndex);
            return (Lo);
        }
        private int _GetNumberOfSFRRegisters()
        {
            return (0);
        }
        /// <summary>
        /// The first assignment is overwritten immediately, so the result is always 0x11, the same
        /// value as ISP_TYPE_RESET_ACTIVE_HI.
        /// </summary>
        private byte _GetTargetISPType()
        {
            byte ISPType = 0x01;
            ISPType = 0x11;
            return (ISPType);
        }
        /// <summary>
        /// Callers must pass a nonzero frequency; CreateBaud checks this before calling.
        /// </summary>
        private int _CalculateBaud(double TargetFrequency, UInt32 TargetDivisor)
        {
            int Baud = 0;
            // Math.Ceiling rounds the quotient up before subtracting it from 256. A larger divisor
            // or a lower frequency gives a smaller result, which can drop below zero; for example,
            // frequency 12 with divisor 100 gives 256 - 369 = -113.
            Baud = 256 - (Int32)System.Math.Ceiling((44.236 * TargetDivisor) / TargetFrequency);
            return (Baud);
        }
        [ComVisible(true), ComRegisterFunction]
        public static void RegisterFunction(System.Type t)
        {
            // Runs when the assembly is registered for COM; the type's GUID is printed to the
            // console before the registry change.
            System.Console.WriteLine("Invoked by the system since Registration is occuring ...");
            System.Guid CallbackGuid = t.GUID;
            System.Console.WriteLine(CallbackGuid.ToString());
            String SubKey;
            // To work in Code Access Security mode, the caller must have FullTrust permission to
            // create subkeys under the HKLM or HKCU key.
            SubKey = "\\CLSID\\{" + t.GUID.ToString() + "}\\Implemented Categories";
            // The key is opened for writing. If the CLSID entry or its Implemented Categories key
            // does not exist, OpenSubKey returns null and nothing is created.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(SubKey, true);
            if (key != null)
            {
                // Marks the class as implementing the component category with this fixed GUID,
                // which UnRegisterFunction removes again.
                key.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }
        }
        [ComUnregisterFunction, ComVisible(true)]
        public static void UnRegisterFunction(System.Type t)
        {
            // The mirror of RegisterFunction: it opens the same key path and removes the same
            // category subkey.
            System.Console.WriteLine("Invoked by the system since Unregistration is occuring ...");
            String SubKey;
            SubKey = "\\CLSID\\{" + t.GUID.ToString() + "}\\Implemented Categories";

            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(SubKey, true);
            if (key != null)
            {
                // RegistryKey.DeleteSubKey(string) throws if the named subkey is absent, so this
                // relies on registration having created it.
                key.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }
        }

        #endregion
    }
}
