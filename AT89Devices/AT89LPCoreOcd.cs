/*
 * Drives an AT89LP on-chip debug link over an IPortTalk byte transport: each debugger action
 * becomes a short command written to the link, and reads take one or more reply bytes back.
 * Initialize stores the transport, and ResetLinkCore must then run its reset and handshake
 * sequence and return 0. Until then, and after ClearLinkReset, each method guarded by
 * _DebugSessionInitialized returns its default (false, 0, null or GARBAGE_BREAK_VALUE) without
 * touching the port. Apart from the raw handshake bytes in ResetLinkCore, every byte goes out as
 * two nibble-carrying bytes, marked as data by _WritePortData or as link control by
 * _WritePortLinkControl. Replies are read from the one shared transport in order, and
 * ResetLinkCore ends by checking that no unread bytes remain.
 */
using System;
using System.Diagnostics;
using System.Threading;
using IxbeTo;

namespace AT89Devices
{
    public class AT89LPCoreOcd
    {
        /// <summary>
        /// Byte transport for all link traffic. The constructor leaves it null and only Initialize
        /// sets it, so ResetLinkCore and the public buffer wrappers need Initialize first.
        /// </summary>
        protected IPortTalk _InterfacePortTalk;
        /// <summary>
        /// Session gate checked by the command methods. ResetLinkCore clears it first and sets it
        /// only after a fully successful sequence, so a failed reset leaves every guarded command
        /// disabled.
        /// </summary>
        protected bool _DebugSessionInitialized;
        /// <summary>
        /// Sent as the data byte that follows SET_BAUD_RATE during ResetLinkCore. This class never
        /// assigns it, so here it keeps its field default of 0.
        /// </summary>
        protected byte _BaudValue;

        public AT89LPCoreOcd()
        { 
            _InterfacePortTalk = null;
            _DebugSessionInitialized = false;
        }

        /// <summary>
        /// The base version only traces and reports failure. It sends nothing to the link and
        /// ignores both arguments.
        /// </summary>
        public virtual bool EnableTargetOCD(int ClockSource, int LinkVersion)
        {
            Trace.WriteLine("In bool AT89LPCoreOcd::EnableTargetOCD(int ClockSource)");
            return false;
        }

        /// <summary>
        /// Returns GARBAGE_BREAK_VALUE when no session is set up, and also when the write reports
        /// failure. Otherwise it returns the byte the link sends back after TEST_BREAK.
        /// </summary>
        public byte TestBreak()
        {
            bool retVal;
            byte returnStatus = AT89LPBreakPointSources.GARBAGE_BREAK_VALUE;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[1];
                // The opcode goes through the data encoding, so this single byte becomes two bytes
                // on the wire.
                Buffer[0] = AT89LPLinkOpcodes.TEST_BREAK;
                retVal = _WritePortData(Buffer, 0, 1);

                if (retVal == true)
                {
                    returnStatus = _InterfacePortTalk.Read();
                }
            }
            return returnStatus;
        }

        /// <summary>
        /// No reply is read here. ResetLinkCore does read a byte after this same opcode, so a reply
        /// the link sends stays in the transport for the caller, for example via
        /// _GetStatusByteInBuffer.
        /// </summary>
        public bool ResetTargetAndResume()
        {
            bool returnStatus = false;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[1];
                Buffer[0] = AT89LPLinkOpcodes.RESET_TARGET_AND_RESUME;

                returnStatus = _WritePortData(Buffer, 0, 1);
            }
            return returnStatus;
        }

        /// <summary>
        /// Same pattern as TestBreak. The reply to FORCE_BREAK is read and returned, and
        /// GARBAGE_BREAK_VALUE is returned when nothing was sent.
        /// </summary>
        public virtual byte ForceBreak()
        {
            bool retVal;
            byte returnStatus = AT89LPBreakPointSources.GARBAGE_BREAK_VALUE;
            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[1];
                Buffer[0] = AT89LPLinkOpcodes.FORCE_BREAK;
                
                retVal = _WritePortData(Buffer, 0, 1);

                if (retVal == true)
                {
                    returnStatus = _InterfacePortTalk.Read();
                }
            }
            return returnStatus;
        }

        /// <summary>
        /// True means only that the encoded opcode was written. Nothing is read back.
        /// </summary>
        public bool ResumeExecution()
        {
            bool returnStatus = false;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[1];
                Buffer[0] = AT89LPLinkOpcodes.RESUME_EXECUTION;

                returnStatus = _WritePortData(Buffer, 0, 1);
            }
            return returnStatus;
        }

        /// <summary>
        /// One data-encoded opcode with no reply read, like ResumeExecution.
        /// </summary>
        public virtual bool ResumeAndExecuteSingleStep()
        {
            bool returnStatus = false;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[1];
                Buffer[0] = AT89LPLinkOpcodes.RESUME_AND_EXECUTE_SINGLE_STEP;

                returnStatus = _WritePortData(Buffer, 0, 1);
            }
            return returnStatus;
        }

        /// <summary>
        /// Same write-only pattern as ResumeAndExecuteSingleStep, with its own opcode.
        /// </summary>
        public virtual bool ResumeAndRunBySteps()
        {
            bool returnStatus = false;
            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[1];
                Buffer[0] = AT89LPLinkOpcodes.RESUME_AND_RUN_BY_STEPS;

                returnStatus = _WritePortData(Buffer, 0, 1);
            }
            return returnStatus;
        }

        /// <summary>
        /// Returns GARBAGE_BREAK_VALUE without touching the port when the session is not set up.
        /// </summary>
        public virtual Byte RdR0()
        {
            bool retVal;
            byte returnStatus = AT89LPBreakPointSources.GARBAGE_BREAK_VALUE;
            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[1];
                Buffer[0] = AT89LPLinkOpcodes.READ_RAM_LOCATION_0;

                retVal = _WritePortData(Buffer, 0, 1);

                if (retVal == true)
                {
                    returnStatus = _InterfacePortTalk.Read();
                }
            }
            return returnStatus;
        }

        /// <summary>
        /// Opcode and value become four bytes on the wire. For example, value 0x5A is sent as 0x05
        /// and 0x1A after the opcode's own pair.
        /// </summary>
        public virtual bool WrR0(Byte Value)
        {
            bool returnStatus = false;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[2]
                {
                    AT89LPLinkOpcodes.WRITE_RAM_LOCATION_0,
                    Value,
                };

                returnStatus = _WritePortData(Buffer, 0, Buffer.GetLength(0));
            }
            return returnStatus;
        }

        /// <summary>
        /// Returns 0, not GARBAGE_BREAK_VALUE, when there is no session.
        /// </summary>
        public virtual byte ReadRamLocation(byte Location)
        {
            byte returnStatus = 0;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[2]
                {
                    AT89LPLinkOpcodes.READ_RAM_LOCATION,
                    Location, 
                };

                // The write result is discarded, so the reply byte below is read even if the write
                // failed.
                _WritePortData(Buffer, 0, Buffer.GetLength(0));
                returnStatus = _InterfacePortTalk.Read();
            }
            return returnStatus;
        }

        /// <summary>
        /// Opcode, address and value go out as three data bytes in one write. No acknowledgement is
        /// read, so true reflects only the write.
        /// </summary>
        public virtual bool WriteRamLocation(Byte Location, Byte Value)
        {
            bool returnStatus = false;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[3]
                {
                    AT89LPLinkOpcodes.WRITE_RAM_LOCATION, //Immediate RW from Link
                    Location,
                    Value,
                };
                returnStatus = _WritePortData(Buffer, 0, Buffer.GetLength(0));
            }
            return returnStatus;
        }

        /// <summary>
        /// Same guard, write and conditional read as RdR0: the accumulator byte is read only after
        /// a successful write.
        /// </summary>
        public virtual byte RdACC()
        {
            byte returnStatus = AT89LPBreakPointSources.GARBAGE_BREAK_VALUE;
            bool retVal;

            if (_DebugSessionInitialized == true)
            {               
                Byte[] Buffer = new Byte[1]
                {
                    AT89LPLinkOpcodes.READ_ACCUMULATOR,
                };


                retVal = _WritePortData(Buffer, 0, 1);

                if (retVal == true)
                {
                    returnStatus = _InterfacePortTalk.Read();
                }
            }
            return returnStatus;
        }

        /// <summary>
        /// Works like ReadRamLocation with the SFR opcode. It returns 0 without a session, and the
        /// reply is read whether or not the write succeeded.
        /// </summary>
        public virtual byte ReadSFRLocation(byte Location) // Location is desired register
        {
            byte returnStatus = 0;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[2]
                {
                    AT89LPLinkOpcodes.READ_SFR_LOCATION, 
                    Location, 
                };

                _WritePortData(Buffer, 0, Buffer.GetLength(0));
                returnStatus = _InterfacePortTalk.Read();
            }
            return returnStatus;
        }

        /// <summary>
        /// Three data bytes in one write and no reply read, matching WriteRamLocation's layout.
        /// </summary>
        public virtual bool WriteSFRLocation(byte Location, byte Value)
        {
            bool returnStatus = false;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[3]
                {
                    AT89LPLinkOpcodes.WRITE_SFR_LOCATION, 
                    Location,
                    Value,
                };
                returnStatus = _WritePortData(Buffer, 0, Buffer.GetLength(0));
            }
            return returnStatus;
        }

        /// <summary>
        /// This method supplies no address of its own: the byte after the opcode is a zero
        /// placeholder. The reply byte is returned without checking the write.
        /// </summary>
        public virtual Byte ReadXRamLocation()
        {
            Byte returnStatus = 0;

            if (_DebugSessionInitialized == true)
            {
                Byte Dummy = 0; //Link firmware does not care for this.
                Byte[] Buffer = new byte[2]
                {
                    AT89LPLinkOpcodes.READ_XRAM_LOCATION,
                    Dummy,
                };

                _WritePortData(Buffer, 0, Buffer.GetLength(0));
                returnStatus = _InterfacePortTalk.Read();
            }
            return returnStatus;
        }

        /// <summary>
        /// Uses the opcode, slot, value layout of WriteRamLocation, with a zero placeholder in the
        /// address slot.
        /// </summary>
        public virtual bool WriteXRamLocation(Byte Value)
        {
            bool returnStatus = false;

            if (_DebugSessionInitialized == true)
            {
                Byte Dummy = 0; //Link firmware does not care for this.

                Byte[] Buffer = new Byte[3]
                {
                    AT89LPLinkOpcodes.WRITE_XRAM_LOCATION,
                    Dummy,
                    Value,
                };
                returnStatus = _WritePortData(Buffer, 0, Buffer.GetLength(0));
            }
            return returnStatus;
        }

        /// <summary>
        /// Offset is a single byte, so only values 0 to 255 can be named here. The reply is read
        /// without checking the write.
        /// </summary>
        public virtual Byte ReadCodeLocation(Byte Offset)
        {
            Byte returnStatus = 0;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[2]
                {
                    AT89LPLinkOpcodes.READ_CODE_LOCATION,
                    Offset,
                };

                _WritePortData(Buffer, 0, Buffer.GetLength(0));
                
                returnStatus = _InterfacePortTalk.Read();
            }
            return returnStatus;
        }

        /// <summary>
        /// Sends AND_SFR_LOCATION, Location and Mask as three data bytes. No reply is read, so the
        /// register's resulting value can only be seen with ReadSFRLocation.
        /// </summary>
        public virtual bool AndSFRLocation(byte Location, byte Mask)
        {
            bool returnStatus = false;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[3]
                {
                    AT89LPLinkOpcodes.AND_SFR_LOCATION, 
                    Location,
                    Mask,
                };
                returnStatus = _WritePortData(Buffer, 0, Buffer.GetLength(0));
            }
            return returnStatus;
        }

        /// <summary>
        /// Same three-byte, write-only frame as AndSFRLocation, with the OR opcode.
        /// </summary>
        public virtual bool OrSFRLocation(byte Location, byte Mask)
        {
            bool returnStatus = false;
            
            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[3]
                {
                    AT89LPLinkOpcodes.OR_SFR_LOCATION, 
                    Location,
                    Mask,
                };
                returnStatus = _WritePortData(Buffer, 0, Buffer.GetLength(0));
            }
            return returnStatus;
        }

        /// <summary>
        /// Uses the zero-placeholder layout of WriteXRamLocation with the code FDATA opcode.
        /// </summary>
        public virtual bool WriteCodeFdataLocation(Byte Value)
        {
            bool returnStatus = false;

            if (_DebugSessionInitialized == true)
            {
                Byte Dummy = 0; //Link firmware does not care for this.

                Byte[] Buffer = new Byte[3]
                {
                    AT89LPLinkOpcodes.WRITE_CODE_FDATA_LOCATION,
                    Dummy,
                    Value,
                };
                returnStatus = _WritePortData(Buffer, 0, Buffer.GetLength(0));
            }
            return returnStatus;
        }

        /// <summary>
        /// A single data-encoded opcode. The result reports the write only.
        /// </summary>
        public bool EnterProgramming()
        {
            bool returnStatus = false;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[1];
                Buffer[0] = AT89LPLinkOpcodes.ENTER_PROGRAMMING;

                returnStatus = _WritePortData(Buffer, 0, 1);
            }
            return returnStatus;
        }

        /// <summary>
        /// Sends only EXIT_PROGRAMMING as one data-encoded byte. No reply is read.
        /// </summary>
        public bool ExitProgrammingAndResume()
        {
            bool returnStatus = false;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[1];
                Buffer[0] = AT89LPLinkOpcodes.EXIT_PROGRAMMING;

                returnStatus = _WritePortData(Buffer, 0, 1);
            }
            return returnStatus;
        }

        /// <summary>
        /// A write-only single opcode, like the other one-byte commands.
        /// </summary>
        public virtual bool TestOn()
        {
            bool returnStatus = false;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[1];
                Buffer[0] = AT89LPLinkOpcodes.TEST_ON;

                returnStatus = _WritePortData(Buffer, 0, 1);
            }
            return returnStatus;
        }

        /// <summary>
        /// A write-only single opcode. Nothing is read back.
        /// </summary>
        public bool ProgrammingEnable()
        {
            bool returnStatus = false;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[1];
                Buffer[0] = AT89LPLinkOpcodes.PROGRAMMING_ENABLE;

                returnStatus = _WritePortData(Buffer, 0, 1);
            }
            return returnStatus;
        }

        /// <summary>
        /// Sends four data bytes and then reads one reply. Returns GARBAGE_BREAK_VALUE when no
        /// session is set up.
        /// </summary>
        public virtual Byte ReadStatus()
        {
            byte returnStatus = AT89LPBreakPointSources.GARBAGE_BREAK_VALUE;

            if (_DebugSessionInitialized == true)
            {
                // Four data bytes become eight on the wire.
                Byte[] Buffer = new Byte[4]
                {
                    AT89LPLinkOpcodes.READ_STATUS,
                    0,
                    0,
                    1,
                };

                // The write's result is ignored, so the read on the next line runs even after a
                // failed write.
                _WritePortData(Buffer, 0, Buffer.GetLength(0));
                returnStatus = _InterfacePortTalk.Read();
            }
            return returnStatus;
        }

        /// <summary>
        /// Only the write is confirmed here. No reply is read.
        /// </summary>
        public bool ChipErase()
        {
            bool returnStatus = false;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[1];
                Buffer[0] = AT89LPLinkOpcodes.CHIP_ERASE;

                returnStatus = _WritePortData(Buffer, 0, 1);
            }
            return returnStatus;
        }

        /// <summary>
        /// The opcode goes through the control path, but the breakpoint fields follow as data. The
        /// returned value reflects only that second, data write.
        /// </summary>
        public virtual bool WriteLinkBreakPoint(int BreakNumber, int PCAddress)
        {
            bool returnStatus = false;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer1 = new Byte[1]
                {
                    AT89LPLinkOpcodes.WRITE_LINK_BREAKPOINT,
                };
                // This write's result is discarded. A failure here still lets the data bytes below
                // be sent.
                _WritePortLinkControl(Buffer1, 0, 1);

                Byte High, Low;
                // Splits the address into two bytes, so only bits 0 to 15 reach the link. For
                // example, 0x1234 gives High 0x12 and Low 0x34.
                High = (Byte)(PCAddress >> 8);
                Low = (Byte)PCAddress; 

                // BreakNumber is cut to its low eight bits by the cast.
                Byte[] Buffer2 = new Byte[3]
                {
                    (Byte)BreakNumber,
                    High,
                    Low,
                };
                returnStatus = _WritePortData(Buffer2, 0, Buffer2.GetLength(0));
            }
            return returnStatus;
        }    

        /// <summary>
        /// Only the control opcode is sent, with no address or count. The caller's NumberOfBytes
        /// sizes the array handed to the transport. It returns null without a session, an empty
        /// array for 0, and a negative count throws OverflowException at allocation.
        /// </summary>
        public virtual Byte[] SFRBurstRead(int NumberOfBytes)
        {
            Byte[] returnBuffer = null;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer1 = new Byte[1]
                {
                    AT89LPLinkOpcodes.SFR_BURST_READ,
                };
                // The write result is discarded, so the read below happens even after a failed
                // write.
                _WritePortLinkControl(Buffer1, 0, 1);
                returnBuffer = new Byte[NumberOfBytes];
                _ReadInBuffer(returnBuffer);
      
            }
            return returnBuffer;
        }

        /// <summary>
        /// The opcode goes out on the control path, then Location and the count as data bytes, then
        /// the reply fills a buffer sized by the full int count.
        /// </summary>
        public virtual Byte[] RAMBurstRead(byte Location, int NumberOfBytes)
        {
            Byte[] returnBuffer = null;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer1 = new Byte[1]
                {
                    AT89LPLinkOpcodes.RAM_BURST_READ,
                };
                _WritePortLinkControl(Buffer1, 0, 1);

                Byte[] Buffer2 = new Byte[2]
                {
                    Location,
                    (Byte)NumberOfBytes,
                };
                _WritePortData(Buffer2, 0, 2);

                returnBuffer = new Byte[NumberOfBytes];
                _ReadInBuffer(returnBuffer);
            }
            return returnBuffer;
        }

        /// <summary>
        /// The control opcode is followed by one reply byte. GARBAGE_BREAK_VALUE is returned only
        /// when there is no session, because the write result is not checked.
        /// </summary>
        public Byte ReadFirmwareVersion()
        {
            Byte returnValue = AT89LPBreakPointSources.GARBAGE_BREAK_VALUE;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer1 = new Byte[1]
                {
                    AT89LPLinkOpcodes.READ_FIRMWARE_VERSION,
                };
                _WritePortLinkControl(Buffer1, 0, 1);
                returnValue = _InterfacePortTalk.Read();
            }

            return returnValue;
        }

        /// <summary>
        /// Same control opcode, then one-byte read pattern as ReadFirmwareVersion, with RD_FSTT.
        /// </summary>
        public Byte ReadFirmwareStatus()
        {
            Byte returnValue = AT89LPBreakPointSources.GARBAGE_BREAK_VALUE;

            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer1 = new Byte[1]
                {
                    AT89LPLinkOpcodes.RD_FSTT,
                };
                _WritePortLinkControl(Buffer1, 0, 1);
                returnValue = _InterfacePortTalk.Read();
            }

            return returnValue;

        }

        /// <summary>
        /// Unlike most writes here, the result is the control-path write's own success flag.
        /// </summary>
        public virtual bool ClearSFRMapTable()
        {
            bool returnValue = false;
            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[1]
                {
                    AT89LPLinkOpcodes.CLEAR_SFR_MAP_TABLE,
                };
                returnValue = _WritePortLinkControl(Buffer, 0, 1);
            }
            return returnValue;
        }

        /// <summary>
        /// Reads a 16-bit result sent most significant byte first. For example, 0x01 then 0x2C
        /// gives 256 + 44 = 300. Without a session it returns 0, which is the same as a genuine
        /// count of 0.
        /// </summary>
        public virtual int ExecuteTargetOscCounterApp() 
        {
            int returnValue = 0;
            if (_DebugSessionInitialized == true)
            {
                Byte msb;
                Byte lsb;

                Byte[] Buffer = new Byte[1]
                {
                    AT89LPLinkOpcodes.EXECUTE_TARGET_OSC_COUNTER_APPLICATION,
                };
                _WritePortLinkControl(Buffer, 0, 1);
                
                msb = _InterfacePortTalk.Read();
                returnValue = msb << 8;
                
                lsb = _InterfacePortTalk.Read();
                returnValue |= lsb;
            }
            return returnValue;
        }

        /// <summary>
        /// Data is split into two big-endian data bytes after the control opcode, and the 16-bit
        /// reply is assembled the same way as in ExecuteTargetOscCounterApp. Neither write result
        /// is checked before the reads.
        /// </summary>
        public virtual int ExecuteTargetOscCalibrationApp(int Data)
        {
            int returnValue = 0;
            if (_DebugSessionInitialized == true)
            {
                Byte msb;
                Byte lsb;
                Byte msbRet;
                Byte lsbRet;

                Byte[] Buffer1 = new Byte[1]
                {
                    AT89LPLinkOpcodes.EXECUTE_TARGET_OSC_CALIBRATION_APPLICATION,
                };
                _WritePortLinkControl(Buffer1, 0, 1);

                // Bits above 15 are dropped. For example, 1000 (0x03E8) is sent as 0x03, 0xE8.
                msb = (Byte)(Data >> 8);
                lsb = (Byte)Data;

                Byte[] Buffer2 = new Byte[2];
                Buffer2[0] = msb;
                Buffer2[1] = lsb;
                _WritePortData(Buffer2, 0, 2);

                msbRet = _InterfacePortTalk.Read();
                returnValue = msbRet << 8;

                lsbRet = _InterfacePortTalk.Read();
                returnValue |= lsbRet;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the control-path write result. No reply is read.
        /// </summary>
        public virtual bool ClearAllLinkBreakPoints()
        {
            bool returnValue = false;
            if (_DebugSessionInitialized == true)
            {
                Byte[] Buffer = new Byte[1]
                {
                    AT89LPLinkOpcodes.CLEAR_ALL_LINK_BREAKPOINTS,
                };
                returnValue = _WritePortLinkControl(Buffer, 0, 1);
            }
            return returnValue;
        }

        /// <summary>
        /// Only stores the transport, even a null one, and always returns true. It neither talks to
        /// the link nor opens a session, so ResetLinkCore must follow.
        /// </summary>
        public bool Initialize(IPortTalk InterfacePortTalk)
        {
            _InterfacePortTalk = InterfacePortTalk;
            return true;
        }

        /// <summary>
        /// True only after ResetLinkCore returned 0 and before ClearLinkReset is called.
        /// </summary>
        public bool IsLinkReset()
        {
            return _DebugSessionInitialized;
        }
        
        /// <summary>
        /// Changes only the local flag. Nothing is sent, so the link is not told that the session
        /// ended.
        /// </summary>
        public void ClearLinkReset()
        {
            _DebugSessionInitialized = false;
        }

        /// <summary>
        /// Runs the link start-up sequence. It returns 0 on success or a code from 1 to 18 that
        /// names the first failing step. The flag is cleared here and set only at the very end, so
        /// every non-zero return leaves the guarded commands disabled.
        /// </summary>
        public Byte ResetLinkCore(Byte ClientType, int LinkVersion, Byte WrType)
        {
            _DebugSessionInitialized = false;

            Byte retValue, returnStatus;
            Byte[] Buffer = new Byte[1]
                {
                    AT89LPLinkOpcodes.LINK_RESET,
                };
            // LINK_RESET and the handshake bytes are written raw through the transport, not
            // nibble-encoded.
            if (_InterfacePortTalk.Write(Buffer, 0, 1) == false)
            {
                return 1;
            }
            // Blocks the calling thread for one second between LINK_RESET and the handshake.
            Thread.Sleep(1000);
            if (_InterfacePortTalk.Write(new Byte[1] { AT89LPLinkOpcodes.LINK_HANDSHAKE }, 0, 1) == false)
            {
                return 2;
            }
            // The link must echo LINK_HANDSHAKE. Anything else stops the reset with 3.
            retValue = _InterfacePortTalk.Read();
            if (retValue != AT89LPLinkOpcodes.LINK_HANDSHAKE)
            {
                return 3;
            }

            // Only link version 2 or later gets this second handshake. An echo of
            // LINK_HANDSHAKE_VERSION2 ends with 5, and any reply other than LINK_HANDSHAKE ends with 6.
            if (LinkVersion >= AT89LPLinkOpcodes.LINK_VERSION2)
            {
                if (_InterfacePortTalk.Write(new Byte[1] { AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2 }, 0, 1) == false)
                {
                    return 4;
                }
                retValue = _InterfacePortTalk.Read();
                if (retValue == AT89LPLinkOpcodes.LINK_HANDSHAKE_VERSION2)
                {
                    return 5;
                }
                if (retValue != AT89LPLinkOpcodes.LINK_HANDSHAKE)
                {
                    return 6;
                }
            }

            // The client type picks the raw handshake byte. ISP write failures give 8 and OCD
            // failures give 7. Any other type stops with 9 before any encoded byte is sent.
            if (ClientType == AT89LPLinkOpcodes.CLIENT_ISP)
            {
                if (_InterfacePortTalk.Write(new Byte[1] { AT89LPLinkOpcodes.LINK_HANDSHAKE_ISP }, 0, 1) == false)
                {
                    return 8;
                }
            }
            else if (ClientType == AT89LPLinkOpcodes.CLIENT_OCD)
            {
                if (_InterfacePortTalk.Write(new Byte[1] { AT89LPLinkOpcodes.LINK_HANDSHAKE_OCD }, 0, 1) == false)
                {
                    return 7;
                }
            }
            else
            {
                //Undefined Client Type
                return 9;
            }         

	        // From here on, bytes are nibble-encoded. Each control opcode is followed by its value
	        // as a data byte: SET_BAUD_RATE is followed by _BaudValue, and SET_TARGET_WR_TYPE by WrType.
	        if(_WritePortLinkControl(new Byte[1] { AT89LPLinkOpcodes.SET_BAUD_RATE }, 0, 1) == false) 
            {
                return 10;
            }
	        if(_WritePortData(new Byte[1] { _BaudValue }, 0, 1) == false) 
            {
                return 11;
            }
	        if(_WritePortLinkControl(new Byte[1] { AT89LPLinkOpcodes.SET_TARGET_WR_TYPE }, 0, 1) == false) 
            {
                return 12;
            }
	        if(_WritePortData(new Byte[1] { WrType }, 0, 1) == false) 
            {
                return 13;
            }

            // TEST_BREAK is sent as data here, and its reply drives the final checks.
            if (_WritePortData(new Byte[1] { AT89LPLinkOpcodes.TEST_BREAK }, 0, 1) == false)
            {
                return 14;
            }

            retValue = _InterfacePortTalk.Read();
            // For client type 0 the first reply must be TARGET_IN_EXECUTION_MODE. Then
            // RESET_TARGET_AND_RESUME is sent, and the reply to that is the one checked against 0
            // below. For client type 1 the reply to TEST_BREAK is checked directly.
            if (ClientType == AT89LPLinkOpcodes.CLIENT_ISP)
            {
                if (retValue != AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE)
	            {
		            return 15;
	            }
                if (_WritePortData(new Byte[1] { AT89LPLinkOpcodes.RESET_TARGET_AND_RESUME }, 0, 1) == false)
                {
                    return 16;
                }
                retValue = _InterfacePortTalk.Read();                                
                System.Diagnostics.Trace.WriteLine("Client type is ISP. Just Issued AT89LPLinkOpcodes.RESET_TARGET_AND_RESUME");
            }
            
            // OCD reaches this point with the TEST_BREAK reply, and ISP reaches it with the reply
            // to RESET_TARGET_AND_RESUME.
            if (retValue != AT89LPBreakPointSources.RESET_OR_FORCE_BREAK)
            {
	            return 17;
            }

            // A leftover unread byte fails the reset with 18, so the session opens only with an
            // empty receive buffer.
            if (_GetBytesInBuffer() != 0)
            {
                return 18;
            }
            System.Diagnostics.Trace.WriteLine("AT89LPCoreOcd::ResetLink. Successfully initialized for Ocd");
            _DebugSessionInitialized = true;
            return 0;
        }

        /// <summary>
        /// Control encoding splits each byte in two: the high nibble goes into a byte with 0x20 set
        /// and the low nibble into a byte with 0x30 set. For example, 0xA5 becomes 0x2A, 0x35. The
        /// 0x20 bit separates these from _WritePortData's bytes, which use 0x00 and 0x10.
        /// </summary>
        protected bool _WritePortLinkControl(Byte[] Buffer, int Offset, int NumberOfBytes)
        {
            Byte High = 0;
            Byte Low = 16;
            High |= 32;
            Low |= 32;
            // Each input byte needs two output bytes, so the buffer is twice NumberOfBytes.
            Byte[] localBuffer = new Byte[NumberOfBytes * 2];   

            for (int ii = 0; ii < NumberOfBytes; ii++)
            {
                localBuffer[ii * 2] = High;
                localBuffer[(ii * 2) + 1] = Low;

                localBuffer[ii * 2] = (Byte)(localBuffer[ii * 2] | (Byte)(Buffer[ii] >> 4));
                localBuffer[(ii * 2) + 1] = (Byte)(localBuffer[(ii * 2) + 1] | (Byte)(Buffer[ii] & 0x0F));
            }
            //Offset is doubled for the Nibble2,3 pair.
            return _WritePort(localBuffer, Offset * 2, NumberOfBytes * 2);
        }

        /// <summary>
        /// Passes the transport's result through as int. It is public and not gated by the session
        /// flag.
        /// </summary>
        public int _WaitOnByteInBuffer()
        {
            return (int)_InterfacePortTalk.WaitOnByteInBuffer();
        }

        /// <summary>
        /// ResetLinkCore uses this to require an empty receive buffer before opening the session.
        /// </summary>
        public int _GetBytesInBuffer()
        {
            return (int)_InterfacePortTalk.GetBytesInBuffer();
        }

        /// <summary>
        /// Reads one pending byte without sending anything first. It is not gated by the session
        /// flag.
        /// </summary>
        public Byte _GetStatusByteInBuffer()
        {
            return _InterfacePortTalk.Read();
        }

        /// <summary>
        /// Data encoding puts the high nibble alone in the first byte (0x00 to 0x0F) and the low
        /// nibble with 0x10 in the second (0x10 to 0x1F). For example, 0xA5 becomes 0x0A, 0x15.
        /// Encoding starts at Buffer index 0.
        /// </summary>
        protected bool _WritePortData(Byte[] Buffer, int Offset, int NumberOfBytes)
        {
            Byte High = 0;
            Byte Low = 16;
            Byte[] localBuffer = new Byte[NumberOfBytes * 2];
          
            for (int ii = 0; ii < NumberOfBytes; ii++)
            {
                localBuffer[ii * 2] = High;
                localBuffer[(ii * 2) + 1] = Low;
                localBuffer[ii * 2] = (Byte)(localBuffer[ii * 2] | (Byte)(Buffer[ii] >> 4));
                localBuffer[(ii * 2) + 1] = (Byte)(localBuffer[(ii * 2) + 1] | (Byte)(Buffer[ii] & 0x0F));
            }
           
            //Offset is doubled for the Nibble2,3 pair.
            return _WritePort(localBuffer, Offset * 2, NumberOfBytes * 2);
        }

        /// <summary>
        /// The single path to the transport for both encodings. It returns the transport's success
        /// flag unchanged.
        /// </summary>
        protected bool _WritePort(byte[] buffer, int Offset, int NumberOfBytes)
        {
            return _InterfacePortTalk.Write(buffer, Offset, NumberOfBytes);
        }

        /// <summary>
        /// Hands the caller's array to the transport's Read overload. The burst reads size this
        /// array to their requested count before passing it.
        /// </summary>
        protected void _ReadInBuffer(Byte[] Buffer)
        {
            _InterfacePortTalk.Read(Buffer);
        }

        protected static void _PrintLinkInput(int PageIndex, int NumberOfBytes, Byte AddressHigh, Byte AddressLow)
        {
        }

        protected static void _PrintBufferIndex(int ArrayIndex)
        {
        }
    }
}
