/*
 * Wraps one System.IO.Ports.SerialPort behind ISerialPort and turns most library exceptions into a
 * false, zero, "Error" or silent return. A session runs SetBaudRate, then CreatePort, which picks
 * a port by its index in SerialPort.GetPortNames and sets 8-N-1 framing, then OpenPort, then Write
 * and Read, and finally ClosePort. Read and WaitOnByteInBuffer poll BytesToRead in 2 ms steps
 * rather than blocking on the port. Tracing has its own order, CreateTraceFile then EnableTrace,
 * and hooks a file listener into the process-wide Trace.Listeners. Most per-byte and error logging
 * is gated by _IsTraceEnabled, which also depends on the build constant SetAsPublicBuild.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.Diagnostics;

namespace MinoNix
{
    public class SerialIO : ISerialPort
    {

        /// <summary>
        /// _PortClientBuild and _PortBuild take the constants from MinoNixBuildConfiguration in the
        /// constructor and are returned unchanged by the two Get...Build methods.
        /// </summary>
        private string _PortClientBuild = "";
        private string _PortBuild = "";
        /// <summary>
        /// Full path of the trace file, filled in only by CreateTraceFile; EnableTrace(true) opens
        /// whatever file this names.
        /// </summary>
        private string _TraceFilePath = "";   // These are instance variables
        private const string _TraceFileName = "Trace.txt";
        private const string _TraceFileSubDirectory = "trace";
        /// <summary>
        /// Set by EnableTrace; on its own it does not turn on the guarded logging, see
        /// _IsTraceEnabled.
        /// </summary>
        private bool _TraceEnable;
        /// <summary>
        /// The single port object reused by every CreatePort call; only its name and settings
        /// change, it is never replaced.
        /// </summary>
        private SerialPort _port;
        /// <summary>
        /// Stored by SetBaudRate and applied to the port only at the next CreatePort.
        /// </summary>
        private uint _BaudRate;
        private const uint DEFAULT_BAUD_RATE = 9600;
        /// <summary>
        /// Both this and _tracefile are non-null while tracing is on: the listener writes into
        /// _tracefile, and EnableTrace(false) closes them together.
        /// </summary>
        private TextWriterTraceListener _traceListener;
        private System.IO.Stream _tracefile;
        /// <summary>
        /// With the 2 ms poll below, 500 iterations gives _WaitOnBuffer a wait of 500 x 2 = 1000 ms
        /// at least, more if Sleep overshoots.
        /// </summary>
        private const long MAX_ITERATIONS_BYTE_ON_PORT_POLL_COUNT = 500;      // (500 x     2ms  =   1 second) polling of port timeouts
        private const int MILLISECONDS_BETWEEN_BYTE_ON_PORT_POLL = 2;             // Poll the Serial Port every 2 ms

        /// <summary>
        /// The port gets no name or framing here, so CreatePort must run before OpenPort for the
        /// chosen port and 8-N-1 settings to be in place.
        /// </summary>
        public SerialIO()
        {
            
            // Declare Instance Variables
            _PortClientBuild = MinoNixBuildConfiguration.PortClientBuild;
            _PortBuild = MinoNixBuildConfiguration.PortBuild;
            _TraceFilePath = "";
            // Declare fields
            _TraceEnable = false;
            _BaudRate = DEFAULT_BAUD_RATE;
            _port = new System.IO.Ports.SerialPort();

            _traceListener = null;
            _tracefile = null;

        }
        ~SerialIO()
        {
        }

        public string GetPortClientBuild()
        {
            return _PortClientBuild;
        }

        public string GetPortBuild()
        {
            return _PortBuild;
        }

        /// <summary>
        /// Makes Trace.txt inside a "trace" subdirectory of Directory, creating that subdirectory
        /// if needed, and returns true only if the file exists at the end. Every failure writes a
        /// numbered marker to Trace and returns false. The stream is closed straight away;
        /// EnableTrace reopens the file later for appending.
        /// </summary>
        public bool CreateTraceFile(string Directory)
        {

            // A missing base directory is not created; only the trace subdirectory below it is.
            if (!System.IO.Directory.Exists(Directory))
            {
                System.Diagnostics.Trace.WriteLine("SerialIO::CreateTraceFile() 1");
                return false;
            }

            string subpath = "";   // Build the path to the trace subdirectory
            try
            {
                subpath = System.IO.Path.Combine(Directory, _TraceFileSubDirectory);
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("SerialIO::CreateTraceFile() 2");
                return false;
            }

            try
            {               // Create the trace subdirectory if it didn't already exist
                if (!System.IO.Directory.Exists(subpath))
                {
                    System.IO.Directory.CreateDirectory(subpath);
                }
            }
            catch
            {
                // If we couldn't create the subdirectory.. whoops.. something's really wrong
                System.Diagnostics.Trace.WriteLine("SerialIO::CreateTraceFile() 3");
                return false;
            }

            try
            {               // Build the complete path to the trace file
                _TraceFilePath = System.IO.Path.Combine(subpath, _TraceFileName);
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("SerialIO::CreateTraceFile() 4");
                return false;
            }

            try
            {               // Create the trace file 
                // File.Create overwrites any existing Trace.txt, so each call starts an empty log
                // and earlier content is lost.
                _tracefile = System.IO.File.Create(_TraceFilePath);
            }

            catch (System.UnauthorizedAccessException)
            {
                System.Diagnostics.Trace.WriteLine("SerialIO::CreateTraceFile() 5.0");
                return (false);
            }
            catch (System.ArgumentException)
            {
                System.Diagnostics.Trace.WriteLine("SerialIO::CreateTraceFile() 5.1");
                return (false);
            }
            catch (System.IO.PathTooLongException)
            {
                System.Diagnostics.Trace.WriteLine("SerialIO::CreateTraceFile() 5.3");
                return (false);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                System.Diagnostics.Trace.WriteLine("SerialIO::CreateTraceFile() 5.4");
                return (false);
            }
            catch (System.IO.IOException)
            {
                System.Diagnostics.Trace.WriteLine("SerialIO::CreateTraceFile() 5.5");
                return (false);
            }
            catch (System.NotSupportedException)
            {
                System.Diagnostics.Trace.WriteLine("SerialIO::CreateTraceFile() 5.6");
                return (false);
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("SerialIO::CreateTraceFile() 5.7");
                return (false);
            }

            // Closed here so that EnableTrace, which opens a new stream only when _tracefile is
            // null, can reopen the file in append mode.
            _tracefile.Close();
            _tracefile = null;

            if (!System.IO.File.Exists(_TraceFilePath))
            {
                System.Diagnostics.Trace.WriteLine("SerialIO::CreateTraceFile() 6");
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Turns the file listener on or off. Asking for the current state returns false and
        /// changes nothing. Enabling needs the file at _TraceFilePath to exist, so CreateTraceFile
        /// has to succeed first on this instance.
        /// </summary>
        public bool EnableTrace(bool Enable)
        {
            ///////////////////////////////////////
            // Disabling the trace
            if (Enable == false)
            {
                if (_TraceEnable == false)
                {
                    System.Diagnostics.Trace.WriteLine("SerialIO::EnableTrace() 1.0");
                    return (false);
                }
                // The closing message is written and flushed while the listener is still
                // registered, so it reaches the file.
                System.Diagnostics.Trace.WriteLine("SerialIO::Trace is now disabled.");
                System.Diagnostics.Trace.Flush();

                // Removed from the listener list before the writer and stream are closed, so later
                // Trace calls no longer reach the closed writer.
                Trace.Listeners.Remove(_traceListener);
                _traceListener.Close();
                _traceListener = null;
                _tracefile.Close();
                _tracefile = null;
                _TraceEnable = false;
                return (true);
            }
            ////////////////////////////////////////
            // Enabling the trace
            else
            {  // Check Trace Enable to see if we've already done this
                if (_TraceEnable == true)
                {
                    System.Diagnostics.Trace.WriteLine("SerialIO::EnableTrace() 1.0");
                    return (false);

                }
                if (!System.IO.File.Exists(_TraceFilePath))
                {
                    System.Diagnostics.Trace.WriteLine("SerialIO::EnableTrace() 2.0");
                    return (false);
                }

                // These null checks let a retry reuse a stream or listener made by an earlier call
                // that failed part way.
                if (_tracefile == null)
                {
                    try
                    {
                        // FileMode.Append goes on after the existing log. FileShare.Read lets
                        // the log be viewed while the tool is still writing to it.
                        _tracefile = System.IO.File.Open(_TraceFilePath, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.Read);
                    }
                    catch
                    {
                        System.Diagnostics.Trace.WriteLine("SerialIO::EnableTrace() 3.0");
                        return (false);
                    }
                }

                if (_traceListener == null)
                {
                    try
                    {
                        _traceListener = new TextWriterTraceListener(_tracefile);
                    }

                    catch
                    {
                        System.Diagnostics.Trace.WriteLine("SerialIO::EnableTrace() 4.0");
                        return (false);
                    }

                    // Registered with the process-wide Trace.Listeners, so every Trace.WriteLine
                    // in the program, not only in this class, goes to the file from now on.
                    Trace.Listeners.Add(_traceListener);
                }
                _TraceEnable = true;

                System.Diagnostics.Trace.WriteLine("SerialIO::Trace is now enabled");
                System.Diagnostics.Trace.Flush();
                return (true);
            }
        }

        /// <summary>
        /// Counts the names SerialPort.GetPortNames returns; valid port numbers for GetPortName and
        /// CreatePort run from 0 to this count minus 1. An exception gives 0, the same as having no
        /// ports.
        /// </summary>
        public uint GetNumberOfPorts()
        {
            uint noPorts = 0;

            try
            {
                foreach (string s in System.IO.Ports.SerialPort.GetPortNames())
                {
                    noPorts = noPorts + 1;
                }

            }
            catch
            {
                return (0);
            }

            return (noPorts);
        }

        /// <summary>
        /// Returns "Error" rather than null for an index that is out of range.
        /// </summary>
        public string GetPortName(uint PortNumber)
        {
            return (_GetPortName(PortNumber));
        }
 
        /// <summary>
        /// Accepts any value; it is checked only when CreatePort hands it to the SerialPort.
        /// </summary>
        public bool SetBaudRate(uint BaudRate)
        {
            _BaudRate = BaudRate;
            return (true);
        }

        public uint GetBaudRate()
        {
            return (_BaudRate);
        }

        /// <summary>
        /// Selects the port by zero-based index and sets the baud rate, no parity, 8 data bits and
        /// 1 stop bit, without opening it, so OpenPort must follow. An open port is closed and
        /// given 1 s before its settings change. An out-of-range index returns false with the
        /// settings unchanged. Example: with GetPortNames giving COM1 and COM4, index 1 picks COM4
        /// and index 2 returns false.
        /// </summary>
        public bool CreatePort(uint PortNumber)
        {
            bool status = false; // Leastwise it's safe to say we haven't created yet..
            string portname;

            try
            {
                if (_PortExists(PortNumber))
                {
                    if (_port.IsOpen)
                    {
                        _port.Close();
                        System.Threading.Thread.Sleep(1000);
                    }

                    portname = GetPortName(PortNumber);

                    Trace.WriteLine("In SerialIO:: CreatePort: " + PortNumber.ToString() + " " + portname + " Baud is: " + _BaudRate.ToString());
                    _port.PortName = portname;
                    // For a value above int.MaxValue the cast either wraps to a negative number or
                    // throws; either way, as with a rate of 0, the SerialPort rejects it and the
                    // catch returns false.
                    _port.BaudRate = (int)_BaudRate;
                    _port.Parity = System.IO.Ports.Parity.None;
                    _port.DataBits = 8;
                    _port.StopBits = System.IO.Ports.StopBits.One;
                    status = true;
                }
            }

            catch
            {
                return (false);
            }

            return (status);
        }

        /// <summary>
        /// Opens the port with the settings from CreatePort and returns its IsOpen state
        /// afterwards. Any exception, such as the port being in use or already open, gives false.
        /// </summary>
        public bool OpenPort()
        {
            bool status = false;
            try
            {
                _port.Open();
            }
            catch
            {
                // The numbered markers go to Trace in every build; the detailed lines are written
                // only when _IsTraceEnabled allows.
                Trace.WriteLine("SerialIO OpenPort - 1");
                if (_IsTraceEnabled())
                {
                    Trace.WriteLine("SerialIO OpenPort - 2");
                    Trace.WriteLine("SerialIO::OpenPort -> Exception in port.Open");
                    Trace.Flush();
                }
                return false;        
            }
            try
            {
                status = _port.IsOpen;
            }
            catch
            {
                Trace.WriteLine("SerialIO OpenPort - 3");
                if (_IsTraceEnabled())
                {
                    Trace.WriteLine("SerialIO OpenPort - 4");
                    Trace.WriteLine("SerialIO::OpenPort -> Exception in port.IsOpen");
                    Trace.Flush();
                }
                return false;
            }
            Trace.WriteLine("SerialIO OpenPort - 5");
            return (status);
        }

        /// <summary>
        /// Returns false both when the port was already closed and when closing fails, so false
        /// alone does not mean an error. A successful close waits 1 s and then returns true only if
        /// IsOpen is false.
        /// </summary>
        public bool ClosePort()
        {
            // Now close the port

            try
            {
                if (!_port.IsOpen) // If it's already closed, systems presume, no need to continue
                {
                    return (false);
                }
            }
            catch
            {
                if (_IsTraceEnabled())
                {
                    Trace.WriteLine("SerialIO::ClosePort -> Exception in first check on port.IsOpen");
                    Trace.Flush();
                }
                return (false);
            }

            try
            {
                _port.Close();
            }
            catch
            {
                if (_IsTraceEnabled())
                {
                    Trace.WriteLine("SerialIO::ClosePort -> Exception in port.Close");
                    Trace.Flush();
                }
                return (false);
            }

            try
            {
                System.Threading.Thread.Sleep(1000);
            }

            catch
            {
                if (_IsTraceEnabled())
                {
                    Trace.WriteLine("SerialIO::ClosePort -> Exception in port.Close");
                    Trace.Flush();
                }
                return (false);
            }
            try
            {
                if (_port.IsOpen)   // Check to see if the close worked by checking to see if it's open.. it shoudln't by now
                {
                    return (false);
                }
            }
            catch
            {
                if (_IsTraceEnabled())
                {
                    Trace.WriteLine("SerialIO::ClosePort -> Exception in second check on port.IsOpen");
                    Trace.Flush();
                }
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Gives false both for a closed port and when reading IsOpen throws.
        /// </summary>
        public bool IsPortOpen()
        {
            bool status = false;

            try
            {
                status = _port.IsOpen;
            }
            catch
            {
                if (_IsTraceEnabled())
                {
                    Trace.WriteLine("SerialIO::IsPortOpen _> Exception in checking port.IsOpen");
                    Trace.Flush();
                }
                return (false);
            }

            return (status);
        }

        /// <summary>
        /// BytesToRead throws when the port is not open, and that case comes back as 0, so 0 can
        /// mean closed as well as empty.
        /// </summary>
        public uint GetBytesToRead()
        {
            uint bytes = 0;

            try
            {
                bytes = (uint)_port.BytesToRead;
            }
            catch
            {
                if (_IsTraceEnabled())
                {
                    Trace.WriteLine("SerialIO::GetBytesToRead -> Exception in checking GetBytesToRead()");
                    Trace.Flush();
                }
                return (0);
            }

            return (bytes);
        }

        /// <summary>
        /// Returns how many received bytes were waiting and then discards the receive buffer. The
        /// count is taken before the discard, so bytes arriving in between are thrown away but not
        /// counted. Any exception gives 0.
        /// </summary>
        public uint FlushPortReceive()
        {
            uint bytesreceived = 0;

            // First, let's return is what's in the port's receive register

            try
            {
                bytesreceived = (uint)_port.BytesToRead;
            }
            catch
            {
                if (_IsTraceEnabled())
                {
                    Trace.WriteLine("SerialIO::FlushPort -> Exception in _Port.BytesToRead");
                    Trace.Flush();
                }
                return (0);
            }

            // Then discard the receive bugger in the register
            try
            {
                _port.DiscardInBuffer();
            }
            catch
            {
                if (_IsTraceEnabled())
                {
                    Trace.WriteLine("SerialIO::FlushPortReceive -> Exception in _port.DiscardInBuffer()");
                    Trace.Flush();
                }
                return (0);
            }

            return (bytesreceived);
        }

        /// <summary>
        /// Works like FlushPortReceive on the send side: returns the number of bytes still queued
        /// and then drops them, so they are never transmitted.
        /// </summary>
        public uint FlushPortSend()
        {
            uint bytestosend = 0;

            // First, fetch out what's in the Send Buffer in the port
            try
            {
                bytestosend = (uint)_port.BytesToWrite;
            }
            catch
            {
                if (_IsTraceEnabled())
                {
                    Trace.WriteLine("SerialIO::FlushPort -> Exception in _Port.BytesToRead");
                    Trace.Flush();
                }
                return (0);
            }

            // Then, clean the output buffer
            try
            {
                _port.DiscardOutBuffer();
            }
            catch
            {
                if (_IsTraceEnabled())
                {
                    Trace.WriteLine("SerialIO::FlushPortSend -> Exception in _port.DiscardOutBuffer()");
                    Trace.Flush();
                }
                return (0);
            }

            return (bytestosend);
        }

        /// <summary>
        /// Fills Buffer only when Buffer.Length bytes or more are waiting, after polling for up to
        /// about one second. Otherwise it returns without reading and leaves the received bytes in
        /// the port. A null Buffer or a closed port also returns at once.
        /// </summary>
        public void Read(byte[] Buffer)
        {
            bool status = false;
            int bytestoread = 0;
            try
            {
                status = _port.IsOpen;
            }
            catch
            {
                if (_IsTraceEnabled())
                {
                    Trace.WriteLine("SerialIO::Read -> Exception in port.IsOpen");
                    Trace.Flush();
                }
                return;
            }

            if (status)
            {
                try
                {
                    // A null Buffer throws here and ends the call; a zero-length Buffer passes the
                    // wait check at once and reads nothing.
                    bytestoread = Buffer.GetLength(0);
                }
                catch
                {
                    return;
                }

                // Example: a 4-byte Buffer with 2 bytes waiting polls until 4 arrive or about 1 s
                // passes. If only 3 have arrived, the check below returns with Buffer untouched
                // and the 3 bytes left in the port. A 0 from an exception in the wait also aborts
                // the read.
                int bytesavailable = _WaitOnBuffer(bytestoread);

                // Having fewer bytes than expected aborts the read; with more, Buffer's length is
                // read first.
                if (bytesavailable < bytestoread)
                {
                    if (_IsTraceEnabled())
                    {
                        Trace.WriteLine("Error. Unexpected bytes on Rx port. Expected to read: " + bytestoread.ToString() + " byte(s). I received: " + bytesavailable.ToString() + " byte(s)");
                    }

                    return;
                }

                try
                {
                    _port.Read(Buffer, 0, bytestoread);
                }
                catch (TimeoutException)
                {
                    if (_IsTraceEnabled())
                    {
                        Trace.WriteLine("SerialIO::Read -> Timeout Exception in port.ReadBytes");
                        Trace.Flush();
                    }
                    return;
                }
                catch
                {
                    if (_IsTraceEnabled())
                    {
                        Trace.WriteLine("SerialIO::Read -> Exception in port.ReadBytes");
                        Trace.Flush();
                    }
                    return;
                }

                // Write out to the log what was read from the port
                if (_IsTraceEnabled() == true)
                {
                    for (int i = 0; i < bytestoread; i++)
                    {
                        // Each of the bytestoread bytes just read is logged on its own line as two
                        // hex digits.
                        Trace.WriteLine("Read byte from serial port: 0x" + Buffer[i].ToString("X2"));
                    }
                    Trace.Flush();

                    // Now, if there was more left on the port, since we're in debug mode, flush out those
                    // extra bytes to show that there are be some extra traffic on the port.
                    if (bytesavailable > bytestoread)
                    {
                        // This path reads the surplus bytes out of the port, so in trace mode they
                        // are consumed and a later Read will not see them. Example: with 6 waiting
                        // and a 4-byte Buffer, 4 go into Buffer and the other 2 are logged here;
                        // without tracing those 2 stay for the next Read.
                        byte[] unexpectedbuffer = new byte[_port.BytesToRead];
                        _port.Read(unexpectedbuffer, 0, _port.BytesToRead);
                        Trace.Write("Here are the unexpected bytes on the Rx port:");
                        for (int i = 0; i < unexpectedbuffer.GetLength(0); i++)
                        {
                            Trace.Write(" 0x" + unexpectedbuffer[i].ToString("X2"));
                        }
                        Trace.WriteLine("");

                    }
                }

            }
        }

        /// <summary>
        /// Sends count bytes of buffer starting at offset when the port is open; a closed port
        /// makes it a no-op. Exceptions from port.Write, such as an offset and count that run past
        /// the end of buffer, are swallowed, so the caller gets no signal.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {

            bool status = false;

            try
            {
                status = _port.IsOpen;
            }
            catch
            {
                if (_IsTraceEnabled())
                {
                    Trace.WriteLine("\nSerialIO::Write -> Exception in port.IsOpen");
                    Trace.Flush();
                }
                return;
            }

            if (status)
            {
                try
                {
                    _port.Write(buffer, offset, count);
                }
                catch
                {
                    if (_IsTraceEnabled())
                    {
                        Trace.WriteLine("\nSerialIO::Write -> Exception in port.Write");
                        Trace.Flush();
                    }
                    return;
                }

                // Write out to the log what was written to the port
                if (_IsTraceEnabled() == true)
                {
                    // Logging happens only after the write returns and covers buffer[offset]
                    // through buffer[offset + count - 1].
                    for (int i = 0; i < count; i++)
                    {
                        Trace.WriteLine("Wrote byte to serial port: 0x" + buffer[offset + i].ToString("X2"));
                    }
                    Trace.Flush();
                }
            }
        }

        /// <summary>
        /// PortNumber is a zero-based index into the GetPortNames list, so it exists when it is
        /// less than the list's length. A failure to enumerate counts as not existing.
        /// </summary>
        private bool _PortExists(uint PortNumber)
        {
            bool bReturnStatus = false;

            // Check to see if the portnumber requested exists on this system

            uint noPorts = 0;
            try
            {
                foreach (string s in System.IO.Ports.SerialPort.GetPortNames())
                {
                    noPorts = noPorts + 1;
                }
            }
            catch { return (false); }

            if (PortNumber < noPorts)
            {
                bReturnStatus = true;
            }
            else
            {
                bReturnStatus = false;
            }

            return (bReturnStatus);
        }

        /// <summary>
        /// _PortExists and this loop each call GetPortNames. A port added or removed between the
        /// two calls can change which name the index maps to, or let the loop end without a match
        /// and return "Error".
        /// </summary>
        public string _GetPortName(uint PortNumber)
        {
            string strPortName = "Error";

            // Check to see if the portnumber requested exists on this system
            try
            {
                if (_PortExists(PortNumber))
                {
                    uint counter = 0;
                    foreach (string s in System.IO.Ports.SerialPort.GetPortNames())
                    {
                        if (PortNumber == counter)
                        {
                            return (s);
                        }

                        counter = counter + 1;
                    }
                }
            }

            catch { return (strPortName); }

            return (strPortName);
        }

        /// <summary>
        /// Returns the count at once if any byte is already waiting. Otherwise it polls every 2 ms,
        /// up to 250 times (about 500 ms), and returns the first nonzero count, or 0 on timeout or
        /// exception. It waits for any one byte, not for a set number like _WaitOnBuffer does.
        /// </summary>
        public uint WaitOnByteInBuffer()
        {
            uint count = 0;

            try
            {
                count = (uint)_port.BytesToRead;

                if (count == 0)
                {
                    // This limit of 250 is separate from MAX_ITERATIONS_BYTE_ON_PORT_POLL_COUNT,
                    // so this wait is about half as long as the one in _WaitOnBuffer.
                    for (int i = 0; i < 250; i++)
                    {
                        System.Threading.Thread.Sleep(MILLISECONDS_BETWEEN_BYTE_ON_PORT_POLL);

                        count = (uint)_port.BytesToRead;

                        if (count > 0)
                        {
                            break;
                        }
                    }
                }
            }

            catch
            {
                return (0); 
            }
                return (count);
        }

         /// <summary>
         /// Polls until at least Count bytes are waiting or 500 polls of 2 ms have passed, and
         /// returns the last count seen. After a timeout that count can be below Count, and it can
         /// be above Count when extra bytes arrived. An exception, such as the port being closed,
         /// returns 0; Read compares the result with the length it wants.
         /// </summary>
         public int _WaitOnBuffer(int Count)
        {
            int count = 0;

            try
            {
                count = _port.BytesToRead;

                if (count < Count)
                {
                    for (int i = 0; i < MAX_ITERATIONS_BYTE_ON_PORT_POLL_COUNT; i++)
                    {
                        System.Threading.Thread.Sleep(MILLISECONDS_BETWEEN_BYTE_ON_PORT_POLL);

                        count = _port.BytesToRead;

                        if (count >= Count)
                        {
                            break;
                        }
                    }
                }
            }

            catch
            {
                return (0);
            }
            return (count);
        }

         /// <summary>
         /// The build constant and the runtime flag must both allow it. With SetAsPublicBuild set
         /// to true, as MinoNixBuildConfiguration sets it, this returns false even after
         /// EnableTrace(true), so only the unguarded Trace.WriteLine calls reach the log.
         /// </summary>
         private bool _IsTraceEnabled()
         {
             if (MinoNixBuildConfiguration.SetAsPublicBuild == false && _TraceEnable == true)
             {
                 return true;
             }
             else
             {
                 return false;
             }
         }
    }
}
