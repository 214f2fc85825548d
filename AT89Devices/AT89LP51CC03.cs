#region Using directives

using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using IxbeTo;
using Microsoft.Win32;

#endregion

namespace AT89Devices
{
    /// <summary>
    /// This class will be the actual device implementation. Remember that this class usually represents
    /// a family of devices. 
    /// A conveinient way to think about this class is that in main() the class properties will be read
    /// to gather the devices attributes. This class will also implement all IDeviceX interfaces necessary
    /// to activate various debug and programming features on the actual device. 
    /// </summary>
    public class AT89LP51CC03 : AT89LPCoreOcd, ILPStatus, ILPCommon, IOCDAT89LP
    {
        #region Device Properties

        //-----------------------------------------------

        public const string Vendor = "Atmel";
        public const string DeviceType = "AT89LP";
        public const string DeviceName = "AT89LP51CC03";
        public const string DeviceDescription = "This is a short description of AT89LP51CC03";
        public const string FlashLabel = "(64k x 8 FLASH/Code)";
        public const string EERomLabel = "(6k x 8EEPROM/Data)";

		/// <summary>
		/// The code and data bases and lengths here are the values the getters below return.
		/// EEROMBASE places data memory at 0x10000, above the code space.
		/// </summary>
		public const uint FLASHBASE = 0x0000;
        public const uint FLASHLEN = 0x10000;
        public const uint EEROMBASE = 0x10000;
        public const uint EEROMLEN = 0x1800;
        public const uint EDATABASE = 0x0000;
        public const uint EDATALEN = 0x0800;
        public const uint XDATABASE = 0x0000;
        public const uint XDATALEN = 0x10000;
        public const uint ATMEL_SIGNATURE_BASE = 0x200;
        public const uint USER_SIGNATURE_BASE = 0x0000;
        public const int PAGE_SIZE_CODE = 128;
        public const int NUMBER_OF_CODE_PAGES = 512;
        public const int PAGE_SIZE_DATA = 128;
        public const int NUMBER_OF_DATA_PAGES = 48;
        public const int NUMBER_OF_ATMEL_SIGNATURE_PAGES = 1;
        public const int NUMBER_OF_USER_SIGNATURE_PAGES = 4;

        public const double DEFAULT_TARGET_FREQUENCY = 8; // Mhz
        public const byte BLANKVAL = 0xFF;

        public const bool CODE = true;
        public const bool DATA = true;
        public const bool EDATA = true;

        public const bool IMPLEMENTS_OCD = true;


        private const byte OCD_WR_TYPE = 0x11;

        private const int DEFAULT_RESET_POLARITY = LO_RESET_POLARITY; // default is Active Low
        private const int LO_RESET_POLARITY = 0x00;
        private const int HI_RESET_POLARITY = 0x01;
        private const bool IMPLEMENTS_LO_RESET_POLARITY = true;
        private const bool IMPLEMENTS_HI_RESET_POLARITY = true;
        private const byte ISP_TYPE_RESET_ACTIVE_LO = 0x00;
        private const byte ISP_TYPE_RESET_ACTIVE_HI = 0x10;

        //-----------------------------------------------

        #endregion

        #region Device Fields
        
        private int _ResetPolarity;
        private double _TargetFrequency;
        private uint _TargetClockDivisor;

        private string _DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";
        private string _DeviceBuild = "LP51CC03. Blue.";

        /// <summary>
        /// These are 16 bytes of SFR enable masks, one bit per register. Their length fixes the
        /// size that SetSFRMap accepts, and their bit count sets GetNumberOfSFRRegisters.
        /// </summary>
        byte[] LP51CC03_SFR_MAP = { 0xFF, 0xFF, 0xFF, 0xFF, 
                                    0xFF, 0xFF, 0xFF, 0xFF, 
                                    0xFF, 0xFF, 0x7F, 0x7F, 
                                    0x3F, 0xFF, 0xFF, 0xFF };


        readonly byte[] LP51CC03AtmelSignature = { 0x1E, 0x63, 0x33 };
        #endregion
        
        #region Public Class Methods
        /// <summary>
        /// Constructor for the AT89LP51CC03 class. Initializes the reset polarity,
        /// the target frequency and divisor, and the baud value.
        /// </summary>
        public AT89LP51CC03()
        {
            _ResetPolarity = DEFAULT_RESET_POLARITY;
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            // The divisor starts at 1 so that the initial baud value matches the default 8 MHz
            // target.
            _TargetClockDivisor = 1;

            // Calculate the Baud value for default values.
            _BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, 1);
        }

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
            return(LP51CC03AtmelSignature);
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
        
        #endregion

        #region Public Methods and Properties
        //-----------------------------------------------

        public int GetNumberOfSFRRegisters()
        {
            return _GetNumberOfSFRRegisters();
        }

        public byte[] GetSFRMap()
        {
            return (LP51CC03_SFR_MAP);
        }

        public bool SetSFRMap(byte[] SFRMap)
        {
            bool ret = false;
            // The map is copied only when the new array has exactly the same length, 16 bytes. On
            // a length mismatch it returns false and leaves the current map unchanged.
            if (SFRMap.GetLength(0) == LP51CC03_SFR_MAP.GetLength(0))
            {
                for (int i = 0; i < LP51CC03_SFR_MAP.GetLength(0); i++)
                {
                    LP51CC03_SFR_MAP.SetValue(SFRMap.GetValue(i), i);
                }
                ret = true;
            }
            return ret;
        }

        public bool ImplementsSFRRegister(byte SFRRegister)
        {
            return true;
        }

        //-----------------------------------------------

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

        //-----------------------------------------------
        
        public double GetTargetFrequency()
        {
            return _TargetFrequency;
        }
        
        public uint GetTargetMaxDivisor()
        {
            return _TargetClockDivisor;
        }
        
        public byte GetBaud()
        {
            return _BaudValue;
        }
        
        public void ResetBaud()
        {
            _TargetFrequency = DEFAULT_TARGET_FREQUENCY;
            _TargetClockDivisor = 1;
            _BaudValue = (byte)_CalculateBaud(DEFAULT_TARGET_FREQUENCY, 1);                    
        }
        
        public bool CreateBaud(double Frequency, uint Divisor)
        {
            bool ret = false;

            // Divide by zero check .
            if ((Frequency == 0) || (Divisor == 0))
                return (false);
            
            // Calculate BaudValue.
            int temp = _CalculateBaud(Frequency, Divisor);
            
            // If the calculated baudvalue is within range set the appropriate fields.
            if ((temp >= 0x00) && (temp <= 0xFF))
            {
                _BaudValue = (byte)temp;
                _TargetFrequency = Frequency;
                _TargetClockDivisor = Divisor;
                ret = true;
            }
            else
                ret = false;
            return ret;
        }
        //-----------------------------------------------
        
        //-----------------------------------------------

        // 128 bytes per page.... we check for two error conditions:
        // page high and page low
        public bool WriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer )
        {
            bool ret = false;

             if (_DebugSessionInitialized)
             {
                 // Check for error conditions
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

                 // Page is as many as 12 bits
                 byte addresshigh = _GetAddressHigh(Page);

                 byte addresslo = _GetAddressLo(Page, PageIndex);
                 byte numbytes = (byte)NumberOfBytes;
                 
                 // The frame is the opcode, the high address, the low address, the count, and then
                 // NumberOfBytes bytes of Buffer.
                 byte[] outbuf = new byte[4 + NumberOfBytes];

                 outbuf[0] = AT89LPLinkOpcodes.WRITE_CODE_PAGE;
                 outbuf[1] = addresshigh;
                 outbuf[2] = addresslo;
                 outbuf[3] = numbytes;

                 for (int i = 0; i < NumberOfBytes; i++)
                 {
                     outbuf[i + 4] = Buffer[i];
                 }
                 // WRITE_CODE_PAGE 
                 ret = _WritePortData(outbuf, 0, outbuf.GetLength(0));
                 
            }
             return ret;
        }

        // 128 bytes per page.... we check for two error conditions:
        // page high and page low
        /// <summary>
        /// Erase and write a full page of user code memory. NumberOfBytes should be set to
        /// PAGE_SIZE_CODE
        /// The programming must begin from the first address of the page. The memory content (before
        /// programming) in the page will be erased to “FF” before the data are programmed.
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="PageIndex"></param>
        /// <param name="NumberOfBytes"></param>
        /// <param name="Buffer"></param>
        /// <returns></returns>
        public bool EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer )
        {
            bool ret = false;

            if (_DebugSessionInitialized)
            {
                // Check for error conditions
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

                // Page is as many as 12 bits
                byte addresshigh = _GetAddressHigh(Page);

                byte addresslo = _GetAddressLo(Page, PageIndex);
                byte numbytes = (byte)NumberOfBytes;
                
                byte[] outbuf = new byte[4 + NumberOfBytes];

                outbuf[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_CODE_PAGE;
                outbuf[1] = addresshigh;
                outbuf[2] = addresslo;
                outbuf[3] = numbytes;

                for (int i = 0; i < NumberOfBytes; i++)
                {
                    outbuf[i + 4] = Buffer[i];
                }
                // ERASE_AND_WRITE_CODE_PAGE 
                ret = _WritePortData(outbuf, 0, outbuf.GetLength(0));
                 
            }
            return ret;
        }
        
        // Because this is code we even need a page index. If the page index and page are specified
        // AND the number of bytes we are sent, then we must obey.
        // 128 bytes per page.... we check for two error conditions:
        // page high and page low
        public byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] ret = null;
            
            if (_DebugSessionInitialized)
            {
                // Check for error conditions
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

                // Page is as many as 12 bits. 
                byte addresshigh = _GetAddressHigh(Page);

                byte addresslo = _GetAddressLo(Page, PageIndex);

                byte numbytes = (byte)NumberOfBytes;

                byte[] outbuf = { 
                                    AT89LPLinkOpcodes.READ_CODE_PAGE, // Command
                                    addresshigh, // high determines the page
                                    addresslo, // low determines the pageindex
                                    numbytes // number of bytes
                                };          
                // The write result is ignored. The read that follows blocks until NumberOfBytes
                // bytes arrive, so every request here must produce a reply.
                _WritePortData(outbuf, 0, outbuf.GetLength(0));
                
                ret = new byte[NumberOfBytes];
                
                // Blocking readback from the device. 
                // Warning: never call this without expecting a response or it will block the calling thread.
                _ReadInBuffer(ret);
                
            }
            return ret;
        }

        // NYI
        public bool WriteCodeByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return (false);
        }

        // NYI
        public byte[] ReadCodeByte(int Address, int NumberOfBytes)
        {
            return(null);
        }

        // 128 bytes per page.... we check for two error conditions:
        // page high and page low
        public bool WriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            if (_DebugSessionInitialized)
            {
                // Check for error conditions
                if (Page >= NUMBER_OF_DATA_PAGES)
                {
                    return false;
                }
                if (PageIndex >= 128)
                {
                    return false;
                }
                if (NumberOfBytes > 128)
                {
                    return false;
                }

                // Page is as many as 12 bits
                byte addresshigh = _GetAddressHigh(Page);

                byte addresslo = _GetAddressLo(Page, PageIndex);
                byte numbytes = (byte)NumberOfBytes;
             
                byte[] outbuf = new byte[4 + NumberOfBytes];

                outbuf[0] = AT89LPLinkOpcodes.WRITE_DATA_PAGE;
                outbuf[1] = addresshigh;
                outbuf[2] = addresslo;
                outbuf[3] = numbytes;
                
                for (int i = 0; i < NumberOfBytes; i++)
                {
                    outbuf[i + 4] = Buffer[i];
                }
                // WRITE_CAN_PAGE
                ret = _WritePortData(outbuf, 0, outbuf.GetLength(0));
                
            }
            return ret;
        }

        // 128 bytes per page.... we check for two error conditions:
        // page high and page low
        public bool EraseAndWriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            if (_DebugSessionInitialized)
            {
                // Check for error conditions
                if (Page >= NUMBER_OF_DATA_PAGES)
                {
                    return false;
                }
                if (PageIndex >= 128)
                {
                    return false;
                }
                if (NumberOfBytes > 128)
                {
                    return false;
                }

                // Page is as many as 12 bits
                byte addresshigh = _GetAddressHigh(Page);

                byte addresslo = _GetAddressLo(Page, PageIndex);
                byte numbytes = (byte)NumberOfBytes;

                byte[] outbuf = new byte[4 + NumberOfBytes];

                outbuf[0] = AT89LPLinkOpcodes.ERASE_AND_WRITE_DATA_PAGE;
                outbuf[1] = addresshigh;
                outbuf[2] = addresslo;
                outbuf[3] = numbytes;
                
                for (int i = 0; i < NumberOfBytes; i++)
                {
                    outbuf[i + 4] = Buffer[i];
                }
                // ERASE_AND_WRITE_CAN_PAGE
                ret = _WritePortData(outbuf, 0, outbuf.GetLength(0));
            }
            return ret;
        }

        // We want to be able to pass in a page index value which will allow us to read
        // a specific number of bytes.
        // 128 bytes per page.... we check for two error conditions:
        // page high and page low
        public byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] ret = null;
            
            if (_DebugSessionInitialized)
            {
                // Check for error conditions
                if (Page >= NUMBER_OF_DATA_PAGES)
                {
                    return (null);
                }
                if (PageIndex >= 128)
                {
                    return (null);
                }
                if (NumberOfBytes > 128)
                {
                    return (null);
                }

                // Page is as many as 12 bits. 
                byte addresshigh = _GetAddressHigh(Page);

                byte addresslo = _GetAddressLo(Page, PageIndex);

                byte numbytes = (byte)NumberOfBytes;
                
                byte[] outbuf = { 
                                  AT89LPLinkOpcodes.READ_DATA_PAGE, addresshigh, 
                                  addresslo, numbytes
                              };
                _WritePortData(outbuf, 0, outbuf.GetLength(0));
                
                ret = new byte[NumberOfBytes];
                
                // Blocking Read Call
                _ReadInBuffer(ret);
            }

            // returns NumberOfBytes
            return ret;
        }

        // NYI
        public bool WriteDataByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return(false);
        }

        // NYI
        public byte[] ReadDataByte(int Address, int NumberOfBytes)
        {
            return(null);
        }

        // PageIndex and NumberOfBytes refer to Fuse Bit array index. The number of bytes
        // that the user wants to write should not exceed the number of fusebits ( or the implementation fields)
        // and the byte[] should be the fuse bits in ordinal. (0, 1), (2, 3).. etc.
        // 128 bytes per page.... we check for two error conditions:
        // page high and page low
        public bool WriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            if (_DebugSessionInitialized)
            {
                // Check for error conditions
                if (PageIndex >= 128)
                {
                    return false;
                }
                if (NumberOfBytes > 128)
                {
                    return false;
                }

                // Fuse and lock-bit accesses always use high byte 0. PageIndex alone selects the
                // offset within the single row.
                byte addresshigh = 0; // fuses is zero
                byte addresslo = _GetAddressLo(0, PageIndex);
                byte numbytes = (byte)NumberOfBytes;
                
                byte[] outbuf = { AT89LPLinkOpcodes.WRITE_USER_FUSES, 
                                  addresshigh, addresslo, numbytes
                              };
                 // WRITE_FUSES
                _WritePortData(outbuf, 0, outbuf.GetLength(0));
                ret = _WritePortData(Buffer, 0, NumberOfBytes);
                
            }
            return ret;

        }

        // 128 bytes per page.... we check for two error conditions:
        // page high and page low
        public bool EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            if (_DebugSessionInitialized)
            {
                // Check for error conditions
                if (PageIndex >= 128)
                {
                    return false;
                }
                if (NumberOfBytes > 128)
                {
                    return false;
                }

                byte addresshigh = 0; // fuses is zero
                byte addresslo = _GetAddressLo(0, PageIndex);
                byte numbytes = (byte)NumberOfBytes;
              
                byte[] outbuf = { AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_FUSES, 
                                  addresshigh, addresslo, numbytes
                              };
                // ERASE_AND_WRITE_FUSES
                _WritePortData(outbuf, 0, outbuf.GetLength(0));
                ret = _WritePortData(Buffer, 0, NumberOfBytes);
                
            }
            return ret;
        }

        // Indeterminant case here where high is with address lo and that must be zero for user fuses
        // 128 bytes per page.... we check for two error conditions:
        // page high and page low
        public byte[] ReadUserFuses(int PageIndex, int NumberOfBytes)
        {
            byte[] ret = null;

            if (_DebugSessionInitialized)
            {
                // Check for error conditions
                if (PageIndex >= 128)
                {
                    return (null);
                }
                if (NumberOfBytes > 128)
                {
                    return (null);
                }
     
                byte addresshigh = 0; // fuses is zero
                byte addresslo = _GetAddressLo(0, PageIndex);
                byte numbytes = (byte)NumberOfBytes;
                
                byte[] outbuf = { AT89LPLinkOpcodes.READ_USER_FUSES, addresshigh, addresslo, numbytes };

                _WritePortData(outbuf, 0, outbuf.GetLength(0));
                
                ret = new byte[NumberOfBytes];
                _ReadInBuffer(ret);
            }

            // returns NumberOfBytes.
            return ret;
        }

        // NYI
        public bool WriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return(false);
        }

        // NYI
        public bool EraseAndWriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            return(false);
        }

        // NYI
        public byte[] ReadHiddenFuses(int PageIndex, int NumberOfBytes)
        {
            return(null);
        }

        // Lock Bits is separate from fuses.
        // 128 bytes per page.... we check for two error conditions:
        // page high and page low
        public bool WriteLockBits(int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;
            if (_DebugSessionInitialized)
            {
                // Check for error conditions
                if (PageIndex >= 128)
                {
                    return false;
                }
                if (NumberOfBytes > 128)
                {
                    return false;
                }

                byte addresshigh = 0; // fuses is zero
                byte addresslo = _GetAddressLo(0, PageIndex);
                byte numbytes = (byte)NumberOfBytes;
                
                byte[] outbuf = { AT89LPLinkOpcodes.WRITE_LOCK_BITS, 
                                  addresshigh, addresslo, numbytes
                              };
                 // WRITE_LOCKBITS
                _WritePortData(outbuf, 0, outbuf.GetLength(0));
                ret = _WritePortData(Buffer, 0, NumberOfBytes);
            }
            return ret;
        }

        // 128 bytes per page.... we check for two error conditions:
        // page high and page low
        public byte[] ReadLockBits(int PageIndex, int NumberOfBytes)
        {
            byte[] ret = null;

            if (_DebugSessionInitialized)
            {
                // Check for error conditions
                if (PageIndex >= 128)
                {
                    return (null);
                }
                if (NumberOfBytes > 128)
                {
                    return (null);
                }
                
                byte addresshigh = 0; // fuses is zero
                byte addresslo = _GetAddressLo(0, PageIndex);
                byte numbytes = (byte)NumberOfBytes;
                
                byte[] outbuf = { AT89LPLinkOpcodes.READ_LOCK_BITS, addresshigh,
                                  addresslo, numbytes
                              };
                 // READ_LOCKBITS
                _WritePortData(outbuf, 0, outbuf.GetLength(0));
                ret = new byte[NumberOfBytes];
                // Blocking readback from the device.
                _ReadInBuffer(ret);
            }
            return ret;
        }

        public bool WriteLockBitsByte(byte Value)
        {
                return(false);
        }

        public byte ReadLockBitsByte()
        {
            // This makes no device access and always returns the LOCK_BITS_PGM_MODE code.
            byte ret = AT89LPBreakPointSources.GARBAGE_BREAK_VALUE;
            return ret;
        }

        // The user signature array is the size of PAGE_SIZE_CODE. We just send in as many bytes as we want.
        // 128 bytes per page.... we check for two error conditions:
        // page high and page low
        public bool WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            if (_DebugSessionInitialized)
            {
                // Check for error conditions
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                {
                    return false;
                }
                if (PageIndex >= 128)
                {
                    return false;
                }
                if (NumberOfBytes > 128)
                {
                    return false;
                }

                byte addresshigh = _GetAddressHigh(Page);
                byte addresslo = _GetAddressLo(Page, PageIndex);
                byte numbytes = (byte)NumberOfBytes;
                
                byte[] outbuf = { AT89LPLinkOpcodes.WRITE_USER_SIGNATURE, 
                                  addresshigh, addresslo, numbytes
                              };
                // WRITE_SIGROW
                _WritePortData(outbuf, 0, outbuf.GetLength(0));
                ret = _WritePortData(Buffer, 0, NumberOfBytes);

            }
            return ret;
        }

        // 128 bytes per page.... we check for two error conditions:
        // page high and page low
        public bool EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;

            if (_DebugSessionInitialized)
            {
                // Check for error conditions
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                {
                    return false;
                }
                if (PageIndex >= 128)
                {
                    return false;
                }
                if (NumberOfBytes > 128)
                {
                    return false;
                }
                byte addresshigh = _GetAddressHigh(Page);
                byte addresslo = _GetAddressLo(Page, PageIndex);
                byte numbytes = (byte)NumberOfBytes;
             
                byte[] outbuf = { AT89LPLinkOpcodes.ERASE_AND_WRITE_USER_SIGNATURE, 
                                  addresshigh, addresslo, numbytes
                              };
                // ERASE_AND_WRITE_SIGROW
                _WritePortData(outbuf, 0, outbuf.GetLength(0));
                ret = _WritePortData(Buffer, 0, NumberOfBytes);
                
            }
            return ret;
        }

        // 128 bytes per page.... we check for two error conditions:
        // page high and page low
        public byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] ret = null;

            if (_DebugSessionInitialized)
            {
                // Check for error conditions
                if (Page >= NUMBER_OF_USER_SIGNATURE_PAGES)
                {
                    return (null);
                }
                if (PageIndex >= 128)
                {
                    return (null);
                }
                if (NumberOfBytes > 128)
                {
                    return (null);
                }
               
                byte addresshigh = _GetAddressHigh(Page);
                byte addresslo = _GetAddressLo(Page, PageIndex);
                byte numbytes = (byte)NumberOfBytes;
                
                byte[] outbuf = { AT89LPLinkOpcodes.READ_USER_SIGNATURE, addresshigh, addresslo, numbytes };

                _WritePortData(outbuf, 0, outbuf.GetLength(0));
                ret = new byte[NumberOfBytes];

                // Blocking read from device.
                _ReadInBuffer(ret);
            }
            return ret;
        }

        // NYI
        public bool WriteUserSignatureByte(int Address, int NumberOfBytes, byte[] Buffer)
        {
            return(false);
        }

        // NYI
        public byte[] ReadUserSignatureByte(int Address, int NumberOfBytes)
        {
            return(null);
        }

        public bool WriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            // NOTE: This is a read-only segregate of memory and therefore should not be implemented.
            return(false);
        }

        public bool EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer)
        {
            // NOTE: This is a read-only segregate of memory and therefore should not be implemented.
            return(false);
        }
        
        // 128 bytes per page.... we check for two error conditions:
        // page high and page low
        public byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes)
        {
            byte[] ret = null;
            
            if (_DebugSessionInitialized)
            {
                // Check for error conditions
                if (Page >= NUMBER_OF_ATMEL_SIGNATURE_PAGES)
                {
                    return (null);
                }
                if (PageIndex >= 128)
                {
                    return (null);
                }
                if (NumberOfBytes > 128)
                {
                    return (null);
                }
      
                byte addresshigh = _GetAddressHigh(Page);
                // The low address byte is built from page 0 rather than from Page, so only the
                // high byte reflects the page.
                byte addresslo = _GetAddressLo(0, PageIndex);
                byte numbytes = (byte)NumberOfBytes;
                
                byte[] outbuf = { AT89LPLinkOpcodes.READ_ATMEL_SIGNATURE,
                                  addresshigh, addresslo, numbytes
                              };

                _WritePortData(outbuf, 0, outbuf.GetLength(0));
                ret = new byte[NumberOfBytes];
                // Blocking read from device
                _ReadInBuffer(ret);
            }
            return ret;
        }

        // NYI
        public byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes)
        {
            return(null);
        }
        
        // Test Break Instruction will be monitor row with for AT89C51CC03
        public bool WriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;
            byte addresshigh;
            byte addresslo;
            byte numbytes;
            
            if (_DebugSessionInitialized)
            {
                // Address is split into a high byte and a low byte. Only its low 16 bits are sent,
                // and the byte count is truncated to 8 bits.
                addresshigh = (byte)(Address >> 8);
                addresslo = (byte)Address;
                numbytes = (byte)NumberOfBytes;

                byte[] outbuf = {
                                    AT89LPLinkOpcodes.WRITE_MROW,
                                    addresshigh, addresslo, numbytes
                                };

                // The 4-byte header and the payload are joined into one buffer and sent in a
                // single write. Elsewhere the header and data are sent as two separate writes.
                byte[] newbuf = new byte[outbuf.GetLength(0) + NumberOfBytes];

                for (int i = 0; i < newbuf.GetLength(0); i++)
                {
                    if (i < outbuf.GetLength(0))
                    {
                        newbuf[i] = outbuf[i];
                    }
                    else
                    {
                        newbuf[i] = Buffer[i - outbuf.GetLength(0)];
                    }
                }

                ret = _WritePortData(newbuf, 0, newbuf.GetLength(0));
            }
            return ret;
        }

        // Test Break Instruction will be erase and monitor row with for AT89C51CC03
        public bool EraseAndWriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer)
        {
            bool ret = false;
            byte addresshigh;
            byte addresslo;
            byte numbytes;
            
            if (_DebugSessionInitialized)
            {
                addresshigh = (byte)(Address >> 8);
                addresslo = (byte)Address;
                numbytes = (byte)NumberOfBytes;

                byte[] outbuf = {
                                    AT89LPLinkOpcodes.ERASE_AND_WRITE_MROW,
                                    addresshigh, addresslo, numbytes
                                };

                byte[] newbuf = new byte[outbuf.GetLength(0) + NumberOfBytes];

                for (int i = 0; i < newbuf.GetLength(0); i++)
                {
                    if (i < outbuf.GetLength(0))
                    {
                        newbuf[i] = outbuf[i];
                    }
                    else
                    {
                        newbuf[i] = Buffer[i - outbuf.GetLength(0)];
                    }
                }

                ret = _WritePortData(newbuf, 0, newbuf.GetLength(0));
            }
            return ret;
        }

        // Test Break Instruction will be read monitor row with for AT89C51CC03
        public byte[] ReadMonitorRow(int Address, int NumberOfBytes)
        {
            byte[] ret = null;

            if (_DebugSessionInitialized)
            {
                byte addresshigh;
                byte addresslo;
                byte numbytes = (byte)NumberOfBytes;

                addresshigh = (byte)(Address >> 8);
                addresslo = (byte)Address;
                numbytes = (byte)NumberOfBytes;

                byte[] outbuf = {
                                    AT89LPLinkOpcodes.READ_MROW,
                                    addresshigh, addresslo, numbytes
                                };

                _WritePortData(outbuf, 0, outbuf.GetLength(0));
                ret = new byte[NumberOfBytes];
                // Blocking read from device.
                _ReadInBuffer(ret);
            }
            return ret;
        }

        //-----------------------------------------------

        // Not a standard part of IDevice
        // Sends every entry of the SFR map to the target link, one command per entry.
        public bool WriteSFRMapTable()
        {
            if (!_DebugSessionInitialized)
            {
                return (false);
            }
            for (int i = 0; i < LP51CC03_SFR_MAP.GetLength(0); i++)
            {
                byte setbyte;
                // First send the cmd byte
                byte[] outbuf = { AT89LPLinkOpcodes.WRITE_SFR_MAP_TABLE };
                // SET CAN ENABLES
                if (!(_WritePortLinkControl(outbuf, 0, 1)))
                    return (false);

                // Then setup the actual command.
                setbyte = (byte)(LP51CC03_SFR_MAP.GetValue(i));

                // Each entry is sent as its index followed by its mask byte, after a separate
                // link-control command byte. The first failed write stops the loop and leaves the
                // rest of the table unsent.
                byte[] outbuf2 = { (byte)i, setbyte };

                // SET_CAN_ENABLES
                if (!(_WritePortData(outbuf2, 0,  outbuf2.GetLength(0))))
                    return false;

            }
            return (true);
        }
        
        /// <summary>
        /// Synchronizes with the target link, tunes the target, tests the break instruction,
        /// sets up the user fuses for the selected clock source and starts the debug session.
        /// </summary>
        /// <returns></returns>
        public override bool EnableTargetOCD(int ClockSource, int LinkVersion)
        {
            // This sequence is order-dependent. It runs polling, SYNC (plus a second 0xAA byte on
            // link version 2), programming enable, target reset, baud, reset polarity, and the
            // break test, in that order. The debug-session flag is set only after the break test
            // succeeds, because ResetTargetAndResume, the fuse reads and the fuse writes below all
            // depend on it.

            byte tmp;
            byte isp_type;
            byte[] memarray;
            byte[] signarray;
            int i;
            byte[] data;
            byte[] data1;
            int k;
            int j;
            

            //-----------------------------------------------
            // First make sure we can talk to the device!
            //-----------------------------------------------
            byte[] cmd1 = { AT89LPLinkOpcodes.LINK_RESET };
            if (!_InterfacePortTalk.Write(cmd1, 0, 1))
                return (false);
            
            // Sleep is really just a convenience here if application conticnues on before the device is ready.
            System.Threading.Thread.Sleep(1000);

            //-----------------------------------------------
            // Send out the handy SYNC and BackSync byties.
            //-----------------------------------------------
            byte[] cmd2 = { AT89LPLinkOpcodes.LINK_HANDSHAKE };
            // SYNC
            if (!(_InterfacePortTalk.Write(cmd2, 0, 1))) 
                return (false);

            //-----------------------------------------------
            // Check the ResyncReadBack.
            //-----------------------------------------------
            tmp = _InterfacePortTalk.Read();
            if (tmp != AT89LPLinkOpcodes.LINK_HANDSHAKE) // SYNC_BACK
            {
                // fail. protocol error or serial port communication mishap.
                return (false);
            }

            // Checking for version 2.0 protocol just requires an extra
            // send for frequency tuning.
            if (LinkVersion == AT89LPLinkOpcodes.LINK_VERSION2)
            {
                // Link version 2 needs this extra 0xAA byte for frequency tuning. An echo of 0xAA
                // means the link did not acknowledge, and any value other than BACKSYNC is also
                // treated as a failure.
                byte[] cmd3 = { AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2 };
                // second sync byte
                if (!(_InterfacePortTalk.Write(cmd3, 0, 1)))
                    return (false);

                // New with version 2.0 protocol is that if you mess up the precision of the
                // target link module you will lock up.
                tmp = _InterfacePortTalk.Read();
                if (tmp == AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2)
                {
                    // fail; something is wrong
                    // target link under link mode 2 did not acknowledge.
                    return (false);
                }
                else if (tmp != AT89LPLinkOpcodes.LINK_HANDSHAKE) // SYNC_BACK
                {
                    // Fail
                    return (false);
                }
            }


            // this is key
            byte[] cmd4 = { AT89LPLinkOpcodes.LINK_HANDSHAKE_ISP };
            // ENABLE_PROG
            if (!(_InterfacePortTalk.Write(cmd4, 0, 1))) 
                return (false);

            // tell the link that the baud value follows...this does not require reply packet.
            byte[] cmd5 = { AT89LPLinkOpcodes.SET_BAUD_RATE };
            // SET_BAUD_RATE
            if (!(_WritePortLinkControl(cmd5, 0, 1))) // SET_BAUD_RATE
                return (false);


            //-----------------------------------------------
            // Tune the target.
            //-----------------------------------------------
            ResetBaud();
            
            // ResetBaud has just restored 8 MHz with divisor 1, so this byte is always the default
            // baud value, whatever value CreateBaud set earlier.
            byte[] bauddat = { (byte)_BaudValue };
            // SET_BAUD
            if (!(_WritePortData(bauddat, 0, 1)))
                return (false);

            //-----------------------------------------------
            // Select Reset Polarity
            //-----------------------------------------------
            SetResetPolarity((int)LO_RESET_POLARITY);
            isp_type = 0x00;
            if (_ResetPolarity == (int)LO_RESET_POLARITY)
            {
                isp_type = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else if (_ResetPolarity == (int)HI_RESET_POLARITY)
            {
                isp_type = ISP_TYPE_RESET_ACTIVE_HI;
            }
            else
            {
                return (false);
            }
            byte[] cmd7 = { AT89LPLinkOpcodes.SET_TARGET_WR_TYPE };
            // SET ISP MODE  0x00 is LO RESET ACTIVE with ISP TYPE
            if (!(_WritePortLinkControl(cmd7, 0, 1)))
                return (false);
            byte[] setisp = { (byte)isp_type };

            if (!(_WritePortData(setisp, 0, 1)))
                return (false);

            //-----------------------------------------------
            // Test for the break instruction.
            //-----------------------------------------------
            System.Diagnostics.Trace.WriteLine("About to write AT89LPLinkOpcodes.TEST_BREAK");
            byte[] cmd8 = { AT89LPLinkOpcodes.TEST_BREAK };
            // TEST_BREAK
            if (!(_WritePortData(cmd8, 0, 1)))
                return (false);
            // at this point the target should be halted.
            System.Diagnostics.Trace.WriteLine("About to to read after write AT89LPLinkOpcodes.TEST_BREAK");
            // The target counts as halted only if it replies with TARGET_IN_EXECUTION_MODE.
            tmp = _InterfacePortTalk.Read();
            if (tmp != AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE) // 0xF0 target breaked
            {
                // error target link cannot test BREAK; bad tune? selected wrong chip?
                          return false;
            }

            // Set OCD enabled
            _DebugSessionInitialized = true;


            //-----------------------------------------------
            // Restart the target
            //-----------------------------------------------
            System.Diagnostics.Trace.WriteLine("About to call ResetTargetAndResume()");
            if (!(ResetTargetAndResume()))
            {
                // error target link was unable to restart target after programming operations
                return (false);
            }
            System.Diagnostics.Trace.WriteLine("About to read after ResetTargetAndResume()");
            tmp = _InterfacePortTalk.Read();
            if (tmp != 0x00)  // success restarting target
            {
                // Fail here
                // target link was unable to restart target; no reason given? wrong chip?
                return false;
            }
            
            //-----------------------------------------------
            // Handle Status Packet & Assumers of Target State
            //-----------------------------------------------
            System.Diagnostics.Trace.WriteLine("About to check _GetBytesInBuffer() after ResetTargetAndResume()");
            // Any byte still queued after the restart status means the commands and replies have
            // fallen out of step, so the session is rejected.
            if (_GetBytesInBuffer() != 0)
            {
                // Fail - extra data sent in buffer
                // in between commands there were extra bytes returned; bad tune? wrong chip?
                return false;
            }


            //-----------------------------------------------
            // Start Programming Sessions here to clean
            // up any refuisvited bits in the user fuses
            //-----------------------------------------------
            System.Diagnostics.Trace.WriteLine("Calling EnterProgramming");
            if (!(EnterProgramming()))
            {
                // Fail - could not enter programming.
                // error target link could not enter programming mode; bad tune? bad chip?
    
                return (false);
            }

            System.Diagnostics.Trace.WriteLine("Calling read ProgrammingEnable()");
            if (!ProgrammingEnable())
            {
                return (false);
            }
            

            //-----------------------------------------------
            // Erase the Chip
            //-----------------------------------------------
            if (!(ChipErase()))
            { return false; }
            

            //-----------------------------------------------
            // Read back and setup the user fuse area.
            //-----------------------------------------------
            memarray = ReadUserFuses(0, AT89LP51CC03.PAGE_SIZE_CODE/2);


            signarray = ReadUserFuses(64, AT89LP51CC03.PAGE_SIZE_CODE / 2);

            // Byte 4 is forced to 0xFF and byte 9 to 0x00 before the write-back. Byte 9 is checked
            // again after the write, and the session fails if it did not stay 0x00.
            memarray[4] = 0xFF; // hardware flash security nibble
            memarray[9] = 0x00;


            // Setup the clock source.
            if (ClockSource == (int)(AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_00))
            {
                memarray[0] = 0x00;
                memarray[1] = 0x00;
            }
            else if (ClockSource == (int)(AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_00))
            {
                memarray[0] = 0xFF;
                memarray[1] = 0x00;
            }
            else if (ClockSource == (int)(AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_FF))
            {
                memarray[0] = 0x00;
                memarray[1] = 0xFF;
            }
            else if (ClockSource == (int)(AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_FF))
            {
                memarray[0] = 0xFF;
                memarray[1] = 0xFF;
            }

            System.Diagnostics.Trace.WriteLine("---> Printing first half page of fuse buffer");
            for (i = 0; i < (PAGE_SIZE_CODE/2); i++)
            {
                System.Diagnostics.Trace.WriteLine("Writing back at: 0x" + memarray[i].ToString("X2"));
            }
            System.Diagnostics.Trace.WriteLine("---> Done printing first half page of fuse buffer");

            System.Diagnostics.Trace.WriteLine("Calling EraseAndWriteUserFuses");

            // Fail - if fuses not successful
            if (!(EraseAndWriteUserFuses(0, AT89LP51CC03.PAGE_SIZE_CODE / 2, memarray)))
            {
                return (false);
            }

            
            System.Diagnostics.Trace.WriteLine("Calling ReadFirmwareStatus");
            ReadFirmwareStatus();

            System.Diagnostics.Trace.WriteLine("Calling WriteUserFuses");
            if (!(WriteUserFuses(64, AT89LP51CC03.PAGE_SIZE_CODE/2, signarray)))
            {
                return (false);
            }

            System.Diagnostics.Trace.WriteLine("Calling ReadFirmwareStatus");
            ReadFirmwareStatus();


            System.Diagnostics.Trace.WriteLine("Calling ReadUserFuses so that I can verify what I just wrote");
            // These reads verify what was written. A mismatch is only traced here; byte 9 and the
            // clock bytes are checked again after programming mode exits.
            data = ReadUserFuses(0, AT89LP51CC03.PAGE_SIZE_CODE/2);
            data1 = ReadUserFuses(64, AT89LP51CC03.PAGE_SIZE_CODE / 2);
            

            for (k = 0; k < (PAGE_SIZE_CODE/2); k++)
            {
                if (memarray[k] != data[k])
                {
                    // error
                    System.Diagnostics.Trace.WriteLine("Error in verify fuse write @ index: " + k + " . I wrote: 0x" + memarray[k].ToString("X2") + " I read: 0x" + data[k].ToString("X2") + ".");
                }
            }

            for (j = 0; j < (PAGE_SIZE_CODE/2); j++)
            {
                if (signarray[j] != data1[j])
                {
                    // error
                    System.Diagnostics.Trace.WriteLine("Error in verify fuse write @ index: " + (j + (PAGE_SIZE_CODE/2)) + " . I wrote: 0x" + signarray[j].ToString("X2") + " I read: 0x" + data1[j].ToString("X2") + ".");
                }
            }
            System.Diagnostics.Trace.WriteLine("Done testing the fuses that I wrote");
            //-----------------------------------------------
            // Exit programming mode now that we have things correct
            // On the command line system the user must exit programming mode explicitly to
            // cause the new user fuse bits to be relaoded. In OCD... it implicitly exits and resets
            // the target. 
            //-----------------------------------------------
            System.Diagnostics.Trace.WriteLine("Calling ExitProgrammingAndResume");
            // Exiting programming mode reloads the fuses and resets the target. Exactly one status
            // byte of 0x00 is expected back, followed by an empty receive buffer.
            ExitProgrammingAndResume();
            
            //-----------------------------------------------
            int bytesInBuf;
            bytesInBuf = _WaitOnByteInBuffer();
            if (bytesInBuf != 1)
            {
                // Fail here
                return false;
            }

            tmp = _GetStatusByteInBuffer();
            if (tmp != 0x00)  // success exiting programming mode and restart target
            {
                // Fail here
                // target link was unable to restart target; wrong chip? bad tune; bad oscillator?

                return false;
            }

            //-----------------------------------------------
            uint bytesInBuffer;
     

            // One last test to make sure that there are zero bytes left on the line
            bytesInBuffer = 0;
            bytesInBuffer = _InterfacePortTalk.GetBytesInBuffer();
            if (bytesInBuffer != 0)
            {
  
                return (false);
            }

            // Only byte 9 and the two clock-source bytes decide success. Mismatches elsewhere in
            // the fuse row were only traced above.
            if (data[9] != 0x00)
            {
     
                return (false);
            }

            // Test the clock source           
            if (ClockSource == (int)(AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_00))
            {
                if ((data[0] != 0x00) || (data[1] != 0x00))
                {

                    return (false);
                }
            }
            else if (ClockSource == (int)(AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_00))
            {
                if ((data[0] != 0xFF) || (data[1] != 0x00))
                {

                    return (false);
                }
            }
            else if (ClockSource == (int)(AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_00_FF))
            {
                if ((data[0] != 0x00) || (data[1] != 0xFF))
                {

                    return (false);
                }
            }
            else if (ClockSource == (int)(AT89LPLinkOpcodes.CLOCK_SOURCE_FUSES_FF_FF))
            {
                if ((data[0] != 0xFF) || (data[1] != 0xFF))
                {

                    return (false);
                }
            }

            System.Diagnostics.Trace.WriteLine("Successfully returning from EnableTargetOcd(). There are: " + bytesInBuffer.ToString() + " on the serial port.");
            return (true);
        }

        public byte ResetLink(byte ClientType, int LinkVersion)
        {
            byte ISPType = 0x00;

            // client type is found in the .Net application (i.e. called from the UI).
            if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
            {
                // An AT89ISP client always gets OCD_WR_TYPE, whatever the reset polarity. Other
                // clients get a type chosen by polarity, where any value other than active-low
                // counts as active-high.
                ISPType = OCD_WR_TYPE;
            }
            else
            {
                if (_ResetPolarity == (int)LO_RESET_POLARITY)
                {
                    ISPType = 0x00;
                }
                else
                {
                    ISPType = ISP_TYPE_RESET_ACTIVE_HI;
                }
            }

            return ResetLinkCore(ClientType, LinkVersion, ISPType);
        }
        
        #endregion
        
        #region Private Methods and Properties
        //-----------------------------------------------


        private static byte _GetAddressHigh(int Page)
        {
            byte addresshigh = 0x00;
            // Page is shifted left by 7 because a page holds 128 bytes, and the high byte is bits
            // 8..15 of that byte address. Example: page 3 gives 3 << 7 = 0x180, so the high byte
            // is 0x01. Bits above 15 are masked off, so a page of 512 or more wraps back into the
            // low pages.
            uint temp = (uint)(Page << 7);
            uint temp2 = temp & 65280;
            addresshigh = (byte)(temp2 >> 8);
            
            return addresshigh;
        }

        private static byte _GetAddressLo(int Page, int PageIndex)
        {
            byte addresslo = 0x00;
            // This uses the same byte address (Page << 7) as _GetAddressHigh, but keeps only its
            // low 8 bits. Bit 7 here is the odd-page bit, and PageIndex is ORed into bits 0..6.
            // Example: page 3 with index 5 gives (0x180 & 0xFF) | 5 = 0x85. A PageIndex of 128
            // sets bit 7 and so lands in the next page.
            uint temp = (uint)(Page << 7); ;
            uint temp2 = temp & 0x000000FF; ;
            addresslo = (byte)((byte)(temp2) | (byte)(PageIndex));
 
            return addresslo;
        }

        private int _GetNumberOfSFRRegisters()
        {
            int ret = 0;

            // This counts the set bits over all 16 mask bytes, one bit per register. With the
            // default map, 13 bytes of 0xFF, two of 0x7F and one of 0x3F give 104 + 14 + 6 = 124.
            for (int i = 0; i < 16; i++)
            {
                uint mapByte = LP51CC03_SFR_MAP[i];
                for (int j = 0; j < 8; j++)
                {
                    uint shifted = (uint)(mapByte >> j);
                    if ((shifted & 0x01) == 0x01)
                        ret++;
                }
            }

            return (ret);
        }

        private byte _GetTargetISPType()
        {
            byte isp_type = 0x00;

            if (_ResetPolarity == (int)LO_RESET_POLARITY)
            {
                isp_type = ISP_TYPE_RESET_ACTIVE_LO;
            }
            else
            {
                isp_type = ISP_TYPE_RESET_ACTIVE_HI;
            }

            return isp_type;
        }


        private int _CalculateBaud(double TargetFrequency, uint TargetDivisor)
        {
            int baudvalue = 0;
            
            // The baud byte is 256 - ceil(44.236 * Divisor / Frequency), with Frequency in MHz.
            // Example: the default 8 MHz with divisor 1 gives ceil(5.5295) = 6, so the byte is
            // 250. A quotient above 256 gives a negative value, which the range check in
            // CreateBaud rejects.
            baudvalue = 256 - (int)Math.Ceiling(((44.236 * (double)TargetDivisor) / TargetFrequency));
         
            return baudvalue;
        }

        //-----------------------------------------------
        #endregion
        #region COM Registration Functions
        //-----------------------------------------------

        [
            ComVisible(true),
            ComRegisterFunction
        ]

        public static void RegisterFunction(Type t)
        {
            Console.WriteLine("Invoked by the system since Registration is occuring ...");

            string strGuid;
            RegistryKey key;
            Guid checkguid;
        
            // The registration path is built from the type's GUID under HKEY_CLASSES_ROOT. The
            // category subkey is created only if the Implemented Categories key already exists.
            checkguid = t.GUID;
            Console.WriteLine(checkguid.ToString());
            // ID -> CLSID
            strGuid= @"\CLSID\{" + t.GUID.ToString() + @"}\Implemented Categories";
         
            key = Registry.ClassesRoot.OpenSubKey(strGuid, true);
        
            if (key != null)
            {
                //CATID_PersistsToFile passed as a string
                key.CreateSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");
            }

        }

        [
            ComVisible(true),
            ComUnregisterFunction
        ]

        public static void UnRegisterFunction(Type t)
        {
            Console.WriteLine("Invoked by the system since Unregistration is occuring ...");
                
            string strGuid= @"\CLSID\{" + t.GUID.ToString() + @"}\Implemented Categories";
            
            // This removes the same category subkey that RegisterFunction adds. If the Implemented
            // Categories key is missing, nothing is done.
            RegistryKey key = Registry.ClassesRoot.OpenSubKey(strGuid, true);
                
            if( key!= null )
            {
                //CATID_PersistsToFile passed as a string
                key.DeleteSubKey("{E5F973DB-5692-4ef1-B2EF-09E5A6400AD4}");     
            }
        }
        //-----------------------------------------------
        #endregion
    }
}
