/*
 * Declares the serial-port operations the program uses: build strings, an optional trace log file,
 * port lookup by zero-based index, baud setting, opening and closing, buffer flushes, a wait for
 * incoming bytes, and raw byte reads and writes.
 */
using System;

namespace MinoNix
{
    public interface ISerialPort
    {
        string GetPortClientBuild();
        string GetPortBuild();
        bool CreateTraceFile(string Directory);
        bool EnableTrace(bool Enable);
        uint GetNumberOfPorts();
        string GetPortName(uint PortNumber);
        bool SetBaudRate(uint BaudRate);
        uint GetBaudRate();
        bool CreatePort(uint PortNumber);
        bool OpenPort();
        bool ClosePort();
        bool IsPortOpen();
        uint GetBytesToRead();
        uint FlushPortReceive();
        uint FlushPortSend();
        uint WaitOnByteInBuffer();
        void Read(byte[] Buffer);
        void Write(byte[] buffer, int offset, int count);
    }
}
