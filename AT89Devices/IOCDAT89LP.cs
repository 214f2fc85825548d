/*
 * Declares the operations on a connected target: stopping and resuming execution, single steps,
 * reads and writes of registers, RAM, SFR, XRAM and code locations, a programming mode with erase
 * and transfers for each memory region, fuses, lock bits and signatures, tables for breakpoints
 * and the SFR map, and setting up the link over an IPortTalk. Writes report success as a bool.
 * Reads return a byte or a byte array.
 */
using System;
using IxbeTo;

namespace AT89Devices
{
    public interface IOCDAT89LP
    {
        /// <summary>
        /// TestBreak and ForceBreak return a byte, while the resume calls return a bool.
        /// </summary>
        byte TestBreak();
        bool ResetTargetAndResume();
        byte ForceBreak();
        bool ResumeExecution();
        bool ResumeAndExecuteSingleStep();
        bool ResumeAndRunBySteps();
        byte RdR0();
        bool WrR0(byte Value);
        byte ReadRamLocation(byte Location);
        bool WriteRamLocation(byte Location, byte Value);
        byte RdACC();
        byte ReadSFRLocation(byte Location);
        bool WriteSFRLocation(byte Location, byte Value);
        /// <summary>
        /// The XRAM accessors take no address, unlike the RAM and SFR accessors.
        /// </summary>
        byte ReadXRamLocation();
        bool WriteXRamLocation(byte Value);
        byte ReadCodeLocation(byte Offset);
        bool AndSFRLocation(byte Location, byte Mask);
        bool OrSFRLocation(byte Location, byte Mask);
        bool WriteCodeFdataLocation(byte Value);
        /// <summary>
        /// EnterProgramming is paired with ExitProgrammingAndResume.
        /// </summary>
        bool EnterProgramming();
        bool ExitProgrammingAndResume();
        bool TestOn();
        bool ProgrammingEnable();
        byte ReadStatus();
        bool ChipErase();
        /// <summary>
        /// Page transfers name a page, a start index within it, a byte count and a buffer. Each
        /// EraseAndWrite variant has the same signature as its plain write.
        /// </summary>
        bool WriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer);
        bool EraseAndWriteCodePage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer);
        byte[] ReadCodePage(int Page, int PageIndex, int NumberOfBytes);
        /// <summary>
        /// The byte forms take one absolute Address in place of a Page and a PageIndex.
        /// </summary>
        bool WriteCodeByte(int Address, int NumberOfBytes, byte[] Buffer);
        byte[] ReadCodeByte(int Address, int NumberOfBytes);
        bool WriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer);
        bool EraseAndWriteDataPage(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer);
        byte[] ReadDataPage(int Page, int PageIndex, int NumberOfBytes);
        bool WriteDataByte(int Address, int NumberOfBytes, byte[] Buffer);
        byte[] ReadDataByte(int Address, int NumberOfBytes);
        /// <summary>
        /// Fuse transfers take a PageIndex but no Page number.
        /// </summary>
        bool WriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer);
        bool EraseAndWriteUserFuses(int PageIndex, int NumberOfBytes, byte[] Buffer);
        byte[] ReadUserFuses(int PageIndex, int NumberOfBytes);
        bool WriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer);
        bool EraseAndWriteHiddenFuses(int PageIndex, int NumberOfBytes, byte[] Buffer);
        byte[] ReadHiddenFuses(int PageIndex, int NumberOfBytes);
        bool WriteLockBits(int PageIndex, int NumberOfBytes, byte[] Buffer);
        byte[] ReadLockBits(int PageIndex, int NumberOfBytes);
        bool WriteLockBitsByte(byte Value);
        byte ReadLockBitsByte();
        bool WriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer);
        bool EraseAndWriteUserSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer);
        byte[] ReadUserSignature(int Page, int PageIndex, int NumberOfBytes);
        bool WriteUserSignatureByte(int Address, int NumberOfBytes, byte[] Buffer);
        byte[] ReadUserSignatureByte(int Address, int NumberOfBytes);
        /// <summary>
        /// This signature region has page reads and writes, but only a byte read and no byte write.
        /// </summary>
        bool WriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer);
        bool EraseAndWriteAtmelSignature(int Page, int PageIndex, int NumberOfBytes, byte[] Buffer);
        byte[] ReadAtmelSignature(int Page, int PageIndex, int NumberOfBytes);
        byte[] ReadAtmelSignatureByte(int Address, int NumberOfBytes);
        /// <summary>
        /// Monitor rows are addressed by Address rather than by page.
        /// </summary>
        bool WriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer);
        bool EraseAndWriteMonitorRow(int Address, int NumberOfBytes, byte[] Buffer);
        byte[] ReadMonitorRow(int Address, int NumberOfBytes);
        bool WriteSFRMapTable();
        bool WriteLinkBreakPoint(int BreakNumber, int PCAddress);
        /// <summary>
        /// The SFR burst takes only a count, while the RAM burst also takes a starting location.
        /// </summary>
        byte[] SFRBurstRead(int NumberOfBytes);
        byte[] RAMBurstRead(byte Location, int NumberOfBytes);
        byte ReadFirmwareVersion();
        byte ReadFirmwareStatus();
        bool ClearSFRMapTable();
        int ExecuteTargetOscCounterApp();
        int ExecuteTargetOscCalibrationApp(int Data);
        bool ClearAllLinkBreakPoints();
        /// <summary>
        /// Binds the link to the given IPortTalk.
        /// </summary>
        bool Initialize(IPortTalk InterfacePortTalk);
        bool EnableTargetOCD(int ClockSource, int LinkVersion);
        /// <summary>
        /// Returns a byte; IsLinkReset and ClearLinkReset query and clear a reset flag.
        /// </summary>
        byte ResetLink(byte ClientType, int LinkVersion);
        bool IsLinkReset();
        void ClearLinkReset();
        int _WaitOnByteInBuffer();
        int _GetBytesInBuffer();
        byte _GetStatusByteInBuffer();
    }
}
