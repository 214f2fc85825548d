using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;


using FTD2XX_NET;


namespace AlnoNix
{
   /*
   ==============================================================
   Summary of Driver
   ==============================================================
   Create a driver for reading and writing to a USB port on the development tool.
   ==============================================================
   */

   /// <summary>
   /// Summary description for Driver.
   /// Summary description for UsbIO.
   /// </summary>
   public class UsbIO : IUsbPort
   {
      /*
      8 bits per byte. On port: 1 bit start bit + 8 bits data + 1 bit parity + 1 stop bits = 11 bits
      128 * (11/8) = 175.

      Out of all possibilities, it will take this much time to send this many bytes to the client:
      175 * 2 msec = 350 msec
      */
      private const int MILLISECONDS_BETWEEN_BYTE_ON_PORT_POLL = 2;

     
      /*
      8 bits per byte. On port: 1 bit start bit + 8 bits data + 1 bit parity + 1 stop bits = 11 bits
      500 * (11/8) = 687.
      */
      private const Int64 MAX_ITERATIONS_BYTE_ON_PORT_POLL_COUNT = 500;


      private const string _TraceFileName = "Trace.txt";
      private const string _TraceFileSubDirectory = "trace";

      /// <summary>
      /// ------------------------------------------------------------------------
      ///Constructor: UsbIO
      /// ------------------------------------------------------------------------
      /// </summary>
      public UsbIO()
      {
         _PortClientBuild = AlnoNixBuildConfiguration.PortClientBuild;
         _PortBuild = AlnoNixBuildConfiguration.PortBuild;
         _TraceFilePath = "";
         

         _TraceEnable = false;
         _BaudRate = DEFAULT_BAUD_RATE;
         // UInt32.MaxValue marks that no port has been created yet. CreatePort sets the real
         // location.
         _PortLocId = UInt32.MaxValue;


         // When FTD2XX.DLL cannot be loaded, _myFtdiDevice stays null. Every port method then
         // returns false, 0, "Error" or nothing without touching a device.
         if (_IsDriverInstalled() == true)
         {
            _myFtdiDevice = new FTDI();
         }
         else
         {
            _myFtdiDevice = null;
         }

         _traceListener = null;
         _tracefile = null;
      }

      /// <summary>
      /// ------------------------------------------------------------------------
      ///Destructor: UsbIO
      /// ------------------------------------------------------------------------
      /// </summary>
      ~UsbIO()
      {
      }

      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: GetPortClientBuild
      ///Returns: Build String
      /// ------------------------------------------------------------------------
      /// </summary>
      public string GetPortClientBuild()
      {
         return _PortClientBuild;
      }


      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: GetPortBuild
      ///Returns: Build String
      /// ------------------------------------------------------------------------
      /// </summary>
      public string GetPortBuild()
      {
         return _PortBuild;
      }


      public bool CreateTraceFile(String Directory)
      {
         // The given directory must already exist. Only the trace subdirectory below it is
         // created, giving Directory\trace\Trace.txt.
         if (System.IO.Directory.Exists(Directory) == false)
         {
            Trace.WriteLine("UsbIO::CreateTraceFile() 1");
            return false;
         }
         String TraceDirectory="";
         
         try
         {
             TraceDirectory = Path.Combine(Directory,_TraceFileSubDirectory);
         }
         catch (Exception)
         {
            Trace.WriteLine("UsbIO::CreateTraceFile() 2");
            return false;
         }

         try
         {

            if (System.IO.Directory.Exists(TraceDirectory) == false)  // Does the file path exist?
            {
               System.IO.Directory.CreateDirectory(TraceDirectory);
            }
         }
         catch (Exception)
         {
            Trace.WriteLine("UsbIO::CreateTraceFile() 3");
            return false;
         }

         try
         {
            _TraceFilePath = Path.Combine(TraceDirectory, _TraceFileName);
         }
         
         catch (Exception)
         {
            Trace.WriteLine("UsbIO::CreateTraceFile() 4");
            return false;
         }


         try
         {
            // File.Create makes an empty file or truncates an existing one. It is closed at once
            // and reopened by EnableTrace.
            _tracefile = File.Create(_TraceFilePath);
         }
         catch (UnauthorizedAccessException)
         {
            
            Trace.WriteLine("UsbIO::CreateTraceFile() 5.0");
            return false;
         }
         catch (ArgumentException)
         {
            
            Trace.WriteLine("UsbIO::CreateTraceFile() 5.1");
            return false;
         }
         catch (PathTooLongException)
         {
            
            Trace.WriteLine("UsbIO::CreateTraceFile() 5.3");
            return false;
         }
         catch (DirectoryNotFoundException)
         {
            
            Trace.WriteLine("UsbIO::CreateTraceFile() 5.4");
            return false;
         }
         catch (IOException)
         {
            
            Trace.WriteLine("UsbIO::CreateTraceFile() 5.5");
            return false;
         }
         catch (NotSupportedException)
         {
            
            Trace.WriteLine("UsbIO::CreateTraceFile() 5.6");
            return false;
         }
         catch (Exception)
         {
            
            Trace.WriteLine("UsbIO::CreateTraceFile() 5");
            return false;
         }

         _tracefile.Close();
         _tracefile = null;

         if (File.Exists(_TraceFilePath) == false)
         {
            Trace.WriteLine("UsbIO::CreateTraceFile() 6");
            return false;
         }

         return true;
      }

      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: EnableTrace
      ///Returns: True if tracing was enabled or disabled as requested
      /// ------------------------------------------------------------------------
      /// </summary>
      public bool EnableTrace(bool Enable)
      {



         if (Enable == false)
         {
            if (_TraceEnable == false)
            {
               
               Trace.WriteLine("UsbIO::EnableTrace() 1.0");
               // Disabling when tracing is not enabled returns false and changes nothing.
               return false;
            }

            // The closing message is written and flushed while the listener is still attached, so
            // it is the last line to reach the file.
            Trace.WriteLine("Trace is now disabled.");
            Trace.Flush();
            Trace.Listeners.Remove(_traceListener);
            _traceListener.Close();
            _traceListener = null;

            // The stream is dropped after the listener is closed, so a later enable opens the file
            // again.
            _tracefile.Close();
            _tracefile = null;

            _TraceEnable = false;

            return true;
         }
         else
         {
            if (_TraceEnable == true)
            {
              
               Trace.WriteLine("UsbIO::EnableTrace() 1.0");
               return false;
            }

            // CreateTraceFile must have succeeded first. Without a file at _TraceFilePath, tracing
            // cannot be enabled.
            if (File.Exists(_TraceFilePath) == false)
            {
               Trace.WriteLine("UsbIO::EnableTrace() 2.0");
               return false;
            }

            // A stream already held is reused rather than opened a second time.
            if (_tracefile == null)
            {
               try
               {
                  // FileMode.Truncate empties the existing file, so no text from a longer earlier
                  // run remains after the new lines. FileShare.Read lets other programs read the
                  // trace while it is being written.
                  _tracefile = File.Open(_TraceFilePath, FileMode.Truncate /*For console app, we overright whatever was in Trace.txt. Trust that this is ok*/, FileAccess.Write, FileShare.Read);
               }
               catch (Exception)
               {
                
                  Trace.WriteLine("UsbIO::EnableTrace() 3.0");
                  return false;
               }
            }

            if (_traceListener == null)
            {
               try
               {
                  _traceListener = new TextWriterTraceListener(_tracefile);
               }
               catch (Exception)
               {
                  
                  Trace.WriteLine("UsbIO::EnableTrace() 4.0");
                  return false;
               }

               // Trace.Listeners is process-wide. From here on, every Trace.WriteLine in the
               // process, not only those in this class, goes to the file.
               Trace.Listeners.Add(_traceListener);
            }
  

            _TraceEnable = true;


            Trace.WriteLine("UsbIO:: Trace is now enabled");
            Trace.Flush();
            return true;

         }


      }

      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: GetNumberOfPorts
      ///Returns: The number of ports
      /// ------------------------------------------------------------------------
      /// </summary>
      public UInt32 GetNumberOfPorts()
      {
         return _GetNumberOfDevices();
      }


      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: GetPortName
      ///Returns: Get port name
      /// ------------------------------------------------------------------------
      /// </summary>
      public String GetPortName(UInt32 PortNumber)
      {
         return _GetPortName(PortNumber);
      }

      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: SetBaudRate
      /// ------------------------------------------------------------------------
      /// </summary>
      public bool SetBaudRate(UInt32 BaudRate)
      {
         // Only stored, with no range check. It has no effect on the device until the next
         // CreatePort. Always returns true.
         _BaudRate = BaudRate;
         
         return true;
      }

      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: GetBaudRate
      /// ------------------------------------------------------------------------
      /// </summary>
      public UInt32 GetBaudRate()
      {
         // Returns the stored value, not a rate read back from the adapter.
         return _BaudRate;
      }


      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: CreatePort
      /// ------------------------------------------------------------------------
      /// </summary>
      public bool CreatePort(UInt32 PortNumber)
      {
         if (_myFtdiDevice == null)
         {
            return false;
         }

         bool Status = false;

         // Cleared before any check so that every failing path below leaves no location from an
         // earlier call. OpenPort is then given UInt32.MaxValue.
         _PortLocId = UInt32.MaxValue;

         UInt32 NumberOfExistingSerialCommNodes = _GetNumberOfDevices();

         // PortNumber is a zero-based index into the devices counted just above. An index at or
         // past the count returns false.
         if (PortNumber < NumberOfExistingSerialCommNodes)
         {


            if (_IsPortOpen() == true)
            {
               if (_ClosePort() == false)
               {
                  return false;
               }
               else
               {
                  Thread.Sleep(1000);
               }
            }

            // Create a new port then immediately close the port.
            FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK; //assume we make it through ok

            // The device is opened by index only to configure it and read its location, then
            // closed again at the end of this method.
            ftStatus = _myFtdiDevice.OpenByIndex(PortNumber);
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
               if (_IsTraceEnabled() == true)
               {
                  Trace.WriteLine("UsbIO::CreatePort -> ftStatus != FTDI.FT_STATUS.FT_OK in _myFtdiDevice.OpenByIndex(PortNumber);");
                  Trace.Flush();
               }
               return false;
            }

            // Latency timer of 1 ms, so short replies are passed to the host without waiting out a
            // longer timer. The returned status is not checked.
            _myFtdiDevice.SetLatency(1);

            // The rate comes from SetBaudRate, or 9600 if SetBaudRate was never called. It is
            // applied only here, so a new rate needs another CreatePort.
            ftStatus = _myFtdiDevice.SetBaudRate(_BaudRate);
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
               if (_IsTraceEnabled() == true)
               {
                  Trace.WriteLine("UsbIO::CreatePort -> ftStatus != FTDI.FT_STATUS.FT_OK in _myFtdiDevice.SetBaudRate(_BaudRate);");
                  Trace.Flush();
               }
               return false;
            }

            // 8 data bits, no parity, 1 stop bit: 10 bits per byte on the wire. At 115200 baud
            // that is at most 11520 bytes per second.
            ftStatus = _myFtdiDevice.SetDataCharacteristics(FTDI.FT_DATA_BITS.FT_BITS_8, FTDI.FT_STOP_BITS.FT_STOP_BITS_1, FTDI.FT_PARITY.FT_PARITY_NONE);
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
               if (_IsTraceEnabled() == true)
               {
                  Trace.WriteLine("UsbIO::CreatePort -> ftStatus != FTDI.FT_STATUS.FT_OK in _myFtdiDevice.SetDataCharacteristics(FTDI.FT_DATA_BITS.FT_BITS_8, FTDI.FT_STOP_BITS.FT_STOP_BITS_1, FTDI.FT_PARITY.FT_PARITY_NONE);");
                  Trace.Flush();
               }
               return false;
            }

            // Turn on flow control. Just in case...
            _myFtdiDevice.SetFlowControl(FTDI.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS, 0x11, 0x13);



            // Sized from the count taken before the port was opened. The catch below covers
            // GetDeviceList failing by exception rather than by status.
            FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[NumberOfExistingSerialCommNodes];
             
             try
             {
                ftStatus = _myFtdiDevice.GetDeviceList(ftdiDeviceList);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                   if (_IsTraceEnabled() == true)
                   {
                      Trace.WriteLine("UsbIO::CreatePort -> ftStatus != FTDI.FT_STATUS.FT_OK in _myFtdiDevice.GetDeviceList(ftdiDeviceList)");
                      Trace.Flush();

                   }
                   return false;
                }
            }
            catch
            {
               if (_IsTraceEnabled() == true)
               {
                  Trace.WriteLine("UsbIO::CreatePort -> Exception in _myFtdiDevice.GetDeviceList(ftdiDeviceList)");
                  Trace.Flush();
               }
               return false;

            }

            // Close the port.
            if (_ClosePort() == true)
            {
               // The adapter is remembered by its USB location ID rather than by its index, and
               // OpenPort reopens it with OpenByLocation. The ID is stored only when the closing
               // call succeeds, so a failed close leaves _PortLocId at UInt32.MaxValue.
               _PortLocId = ftdiDeviceList[PortNumber].LocId;
               Status = true;
            }

         }
         else
         {
            if (_IsTraceEnabled() == true)
            {
               Trace.WriteLine("UsbIO::CreatePort -> PortNumber >= _GetNumberOfDevices()");
               Trace.Flush();
            }

         }


         return Status;
      }


      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: OpenPort
      /// ------------------------------------------------------------------------
      /// </summary>
      public bool OpenPort()
      {
         if (_myFtdiDevice == null)
         {
            return false;
         }

         // An already open port returns false, the same result as a failed open.
         if (_IsPortOpen() == true)
         {
            return false;
         }


         // Now, open port.
         FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK;
         // Nothing is configured here. OpenPort relies on CreatePort having recorded the wanted
         // adapter's location.
         ftStatus = _myFtdiDevice.OpenByLocation(_PortLocId);
         if (ftStatus != FTDI.FT_STATUS.FT_OK)
         {
            if (_IsTraceEnabled() == true)
            {
               Trace.WriteLine("UsbIO::OpenPort -> ftStatus != FTDI.FT_STATUS.FT_OK");
               Trace.Flush();
            }
            return false;
         }

         return _IsPortOpen();
      }


      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: ClosePort
      /// ------------------------------------------------------------------------
      /// </summary>
      public bool ClosePort()
      {
         return _ClosePort();
      }

      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: IsPortOpen
      /// ------------------------------------------------------------------------
      /// </summary>
      public bool IsPortOpen()
      {
         return _IsPortOpen();
      }


      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: IsOpenPortOfPortNumber
      /// ------------------------------------------------------------------------
      /// </summary>
      public bool IsOpenPortOfPortNumber(UInt32 PortNumber)
      {
         bool Status = false;


         // Without the driver the count is 0, so the list is never read and false is returned.
         UInt32 NumberOfExistingSerialCommNodes = _GetNumberOfDevices();
         if (PortNumber < NumberOfExistingSerialCommNodes)
         {
            Trace.WriteLine("In IsOpenPortOfPortNumber(UInt32 PortNumber)");
            Trace.WriteLine("PortNumber is: " + PortNumber.ToString());
            Trace.WriteLine("_PortLocId is: " + _PortLocId.ToString());

            FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[NumberOfExistingSerialCommNodes];
            FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK; //assume we make it through ok
            ftStatus = _myFtdiDevice.GetDeviceList(ftdiDeviceList);

            Trace.WriteLine("ftdiDeviceList[PortNumber].LocId is: " + ftdiDeviceList[PortNumber].LocId.ToString());

            // True for the index CreatePort last recorded, while that port is open.
            if (_PortLocId == ftdiDeviceList[PortNumber].LocId && _IsPortOpen() == true)
            {
               Status = true;
            }
         }

         return Status;
      }


      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: GetBytesToRead
      ///Returns: How many bytes have been received the host controllers COMM port?
      /// ------------------------------------------------------------------------
      /// </summary>
      public UInt32 GetBytesToRead()
      {
         if (_myFtdiDevice == null)
         {
            return 0;
         }

         UInt32 BytesToRead = 0;
         // A closed port and a failed query both return 0, the same as an empty receive queue.
         if (_IsPortOpen() == true)
         {
            FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK; //assume we make it through ok
            ftStatus = _myFtdiDevice.GetRxBytesAvailable(ref BytesToRead);
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
               if (_IsTraceEnabled() == true)
               {
                  Trace.WriteLine("UsbIO::GetBytesToRead -> ftStatus != FTDI.FT_STATUS.FT_OK");
                  Trace.Flush();
               }
               return 0;
            }
         }

         return BytesToRead;
      }


      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: FlushPortReceive
      /// ------------------------------------------------------------------------
      /// </summary>
      public UInt32 FlushPortReceive()
      {
         if (_myFtdiDevice == null)
         {
            return 0;
         }

         FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK; //assume we make it through ok

         if (_IsPortOpen() == true)
         {
            ftStatus = _myFtdiDevice.Purge(FTDI.FT_PURGE.FT_PURGE_RX);
            if (ftStatus != FTDI.FT_STATUS.FT_OK && _IsTraceEnabled() == true)
            {
               Trace.WriteLine("UsbIO::FlushPortReceive -> ftStatus != FTDI.FT_STATUS.FT_OK");
               Trace.Flush();
            }
         }
         // Always 0, whether or not the purge succeeded.
         return 0;
      }


      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: FlushPortSend
      /// ------------------------------------------------------------------------
      /// </summary>
      public UInt32 FlushPortSend()
      {
         if (_myFtdiDevice == null)
         {
            return 0;
         }

         FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK; //assume we make it through ok

         if (_IsPortOpen() == true)
         {
            ftStatus = _myFtdiDevice.Purge(FTDI.FT_PURGE.FT_PURGE_TX);
            if (ftStatus != FTDI.FT_STATUS.FT_OK && _IsTraceEnabled() == true)
            {
               Trace.WriteLine("UsbIO::FlushPortSend -> ftStatus != FTDI.FT_STATUS.FT_OK");
               Trace.Flush();
            }
         }
         // Always 0, whether or not the purge succeeded.
         return 0;
      }


      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: Read
      ///Returns: nothing
      /// ------------------------------------------------------------------------
      /// </summary>
      public void Read(byte[] Buffer)
      {
         if (_myFtdiDevice == null)
         {
            return;
         }

         if (_IsPortOpen() == true)
         {

            int SizeOfAllocation = 0;

            try
            {
               // A null Buffer throws here, and the method returns without reading.
               SizeOfAllocation = Buffer.GetLength(0);
            }
            catch
            {
               if (_IsTraceEnabled() == true)
               {
                  Trace.WriteLine("UsbIO::Read -> Exception in Buffer.GetLength(0)");
                  Trace.Flush();
               }
               return;
            }



            // A driver error or an interrupted wait gives 0 here, which is handled like any other
            // short count.
            int BytesReceived = _WaitOnBuffer(SizeOfAllocation);

            // Only a full count goes on to the read. On a short count nothing is read and the
            // bytes stay in the receive queue. The method returns no status, so Buffer is left as
            // the caller passed it.
            if (BytesReceived < SizeOfAllocation)
            {
               if (_IsTraceEnabled() == true)
               {
                  Trace.WriteLine("Error. Unexpected bytes on Rx port. Expected to read: " + SizeOfAllocation.ToString() + " bytes. I received: " + BytesReceived.ToString() + " byte(s)");
               }
               return;
            }

            UInt32 NumberOfBytesRead = 0;
            FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK; //assume we make it through ok
            // Reads exactly the length of Buffer, which the check above found waiting.
            ftStatus = _myFtdiDevice.Read(Buffer, (UInt32)SizeOfAllocation, ref NumberOfBytesRead);
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
               if (_IsTraceEnabled() == true)
               {
                  Trace.WriteLine("UsbIO::Read -> ftStatus != FTDI.FT_STATUS.FT_OK");
                  Trace.Flush();
               }
               return;
            }

            if (_IsTraceEnabled() == true)
            {
               for (Int32 i = 0; i < NumberOfBytesRead; i++)
               {
                  Trace.WriteLine("Read byte from serial port: 0x" + Buffer[i].ToString("X2"));
               }
               Trace.Flush();


               // If we don't receive the bytes that are on the Rx port, these sideband bytes
               // will be on the Rx port for the next time we request data.
               if (BytesReceived > SizeOfAllocation)
               {
                  Byte[] ExtraBytes = new Byte[BytesReceived - SizeOfAllocation];
                  ftStatus = _myFtdiDevice.Read(ExtraBytes, (UInt32)(BytesReceived - SizeOfAllocation), ref NumberOfBytesRead);
                  if (ftStatus != FTDI.FT_STATUS.FT_OK)
                  {
                     if (_IsTraceEnabled() == true)
                     {
                        Trace.WriteLine("UsbIO::Read -> ftStatus != FTDI.FT_STATUS.FT_OK");
                        Trace.Flush();
                     }
                     return;
                  }


                  // Dump the extra bytes
                  Trace.Write("Here are the unexpected bytes on the Rx port:");
                  for (Int32 i = 0; i < ExtraBytes.GetLength(0); i++)
                  {
                     Trace.Write(" 0x" + ExtraBytes[i].ToString("X2"));
                  }
                  Trace.WriteLine("");
               }
            }

         }

         return;

      }


      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: Write
      /// ------------------------------------------------------------------------
      /// </summary>
      public void Write(byte[] buffer, int offset, int count)
      {
         if (_myFtdiDevice == null)
         {
            return;
         }

         if (_IsPortOpen() == true)
         {

            // For FTDI Dlls>= 2.08.01

            FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK; //assume we make it through ok
            UInt32 numBytesWritten = 0;

            // NOTE -- there is a BIG assumption here, and it is this: Write(...) returns before the
            // clien receives the last byte.
            byte[] ToSend = new byte[count];
            Array.Copy(buffer, offset, ToSend, 0, count);
            ftStatus = _myFtdiDevice.Write(ToSend, count, ref numBytesWritten);
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
               if (_IsTraceEnabled() == true)
               {
                  Trace.WriteLine("UsbIO::Write -> ftStatus != FTDI.FT_STATUS.FT_OK");
                  Trace.Flush();
               }
               return;
            }




            // A short write is not retried and, with tracing off, not reported.
            if (numBytesWritten != count && _IsTraceEnabled() == true)
            {
               Trace.WriteLine("UsbIO::Write -> numBytesWritten != count");
               Trace.WriteLine("Attmepted to write " + count.ToString() + " byte(s)");
               Trace.WriteLine("I wrote " + numBytesWritten.ToString() + " byte(s)");
               Trace.Flush();
            }
         }

         return;

      }


      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: WaitOnByteInBuffer
      /// ------------------------------------------------------------------------
      /// </summary>
      public UInt32 WaitOnByteInBuffer()
      {
         if (_myFtdiDevice == null)
         {
            return 0;
         }

         if (_IsPortOpen() == false)
         {
            Trace.WriteLine("In WaitOnByteInBuffer(). Return 0 because port is not open");
            return 0;
         }

         UInt32 BytesReceived = 0;

         FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK; //assume we make it through ok
         ftStatus = _myFtdiDevice.GetRxBytesAvailable(ref BytesReceived);
         if (ftStatus != FTDI.FT_STATUS.FT_OK)
         {
            if (_IsTraceEnabled() == true)
            {
               Trace.WriteLine("UsbIO::WaitOnByteInBuffer -> ftStatus != FTDI.FT_STATUS.FT_OK");
               Trace.Flush();
            }
            return 0;
         }


         if (BytesReceived == 0)
         {
            // We are being too eager here to UPLOAD, so give the port a little
            // time to get some new data in the Rx buffer
            for (Int32 i = 0; i < MAX_ITERATIONS_BYTE_ON_PORT_POLL_COUNT / 2; i++)
            {
               Thread.Sleep(MILLISECONDS_BETWEEN_BYTE_ON_PORT_POLL);

               ftStatus = _myFtdiDevice.GetRxBytesAvailable(ref BytesReceived);
               if (ftStatus != FTDI.FT_STATUS.FT_OK)
               {
                  if (_IsTraceEnabled() == true)
                  {
                     Trace.WriteLine("UsbIO::_WaitOnBuffer -> ftStatus != FTDI.FT_STATUS.FT_OK");
                     Trace.Flush();
                  }
                  return 0;
               }

               if (BytesReceived > 0)
               {
                  break;
               }
            }

         }


         return BytesReceived;
      }


      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: _WaitOnBuffer
      /// ------------------------------------------------------------------------
      /// </summary>
      public Int32 _WaitOnBuffer(Int32 count)
      {
         UInt32 BytesReceived = 0;


         if (_myFtdiDevice == null)
         {
            return 0;
         }

         if (_IsPortOpen() == false)
         {
            return 0;
         }

         

         FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK; //assume we make it through ok
         ftStatus = _myFtdiDevice.GetRxBytesAvailable(ref BytesReceived);
         if (ftStatus != FTDI.FT_STATUS.FT_OK)
         {
            if (_IsTraceEnabled() == true)
            {
               Trace.WriteLine("UsbIO::_WaitOnBuffer -> ftStatus != FTDI.FT_STATUS.FT_OK");
               Trace.Flush();
            }
            return 0;
         }

        

         if (BytesReceived < count)
         {
            // We are being too eager here to UPLOAD, so give the port a little
            // time to get some new data in the Rx buffer
            for (Int32 i = 0; i < MAX_ITERATIONS_BYTE_ON_PORT_POLL_COUNT; i++)
            {
               try
               {
                  // If the thread is interrupted during the sleep, the wait ends and reports 0
                  // bytes.
                  Thread.Sleep(MILLISECONDS_BETWEEN_BYTE_ON_PORT_POLL);
               }
               catch
               {
                  return 0;
               }


               ftStatus = _myFtdiDevice.GetRxBytesAvailable(ref BytesReceived);
               if (ftStatus != FTDI.FT_STATUS.FT_OK)
               {
                  if (_IsTraceEnabled() == true)
                  {
                     Trace.WriteLine("UsbIO::_WaitOnBuffer -> ftStatus != FTDI.FT_STATUS.FT_OK");
                     Trace.Flush();
                  }
                  return 0;
               }

               if (BytesReceived >= count)
               {
                  break;
               }
            }

         }

         return (Int32)BytesReceived;
      }


      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: _GetPortName
      ///Returns: The port name
      /// ------------------------------------------------------------------------
      /// </summary>
      public String _GetPortName(UInt32 PortNumber)
      {
         // Returned when FTD2XX.DLL could not be loaded, when PortNumber is not below the device
         // count, or when the device list cannot be read.
         String myStringToReturn = "Error";

         if (_myFtdiDevice != null)
         {

            UInt32 myNumberOfPorts = _GetNumberOfDevices();
            if (PortNumber < myNumberOfPorts)
            {
               FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[myNumberOfPorts];

               FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK;
               ftStatus = _myFtdiDevice.GetDeviceList(ftdiDeviceList);
               if (ftStatus == FTDI.FT_STATUS.FT_OK)
               {
                  Trace.WriteLine("Port number is: " + PortNumber.ToString());
                  Trace.WriteLine("Just created ftdiDeviceList with: " + myNumberOfPorts.ToString() + " ports");
                  Int32 sizeOfFTDI = ftdiDeviceList.GetLength(0);

                  Trace.WriteLine("ftdiDeviceList.GetLength(0) is: " + sizeOfFTDI.ToString());

                  String sDescription = ftdiDeviceList[PortNumber].Description.ToString();
                  Trace.WriteLine("Just created sDescription. Description is: " + sDescription);

                  // The description of the port asked for is kept as the label.
                  if (_ftdiPortLabel != sDescription)
                  {
                     _ftdiPortLabel = sDescription;
                     Trace.WriteLine("Assigning _ftdiPortLabel with: " + sDescription);
                  }

                  sDescription = _ftdiPortLabel;


                  myStringToReturn = sDescription;

                  Trace.WriteLine("Queried Usb port: " + PortNumber.ToString() + " with name: " + myStringToReturn);

               }
            }

         }

         return myStringToReturn;
      }

      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: _GetNumberOfDevices
      ///Returns: How many FTDI devices exist?
      /// ------------------------------------------------------------------------
      /// </summary>
      private UInt32 _GetNumberOfDevices()
      {
         if (_myFtdiDevice == null)
         {
            return 0;
         }

         UInt32 numDevs = 0;
         FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK; //assume we make it through ok


         ftStatus = _myFtdiDevice.GetNumberOfDevices(ref numDevs);
         if (ftStatus != FTDI.FT_STATUS.FT_OK)
         {
            if (_IsTraceEnabled() == true)
            {
               Trace.WriteLine("UsbIO::_GetNumberOfDevices -> ftStatus != FTDI.FT_STATUS.FT_OK");
               Trace.Flush();
            }
            return 0;

         }
         return numDevs;
      }


      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: _IsPortOpen
      /// ------------------------------------------------------------------------
      /// </summary>
      private bool _IsPortOpen()
      {
         if (_myFtdiDevice == null)
         {
            return false;
         }

         return _myFtdiDevice.IsOpen;
      }


      /// <summary>
      /// ------------------------------------------------------------------------
      /// Method: _ClosePort
      ///Params: None
      ///Returns: True if port closed
      /// ------------------------------------------------------------------------
      /// </summary>
      private bool _ClosePort()
      {
         if (_myFtdiDevice == null)
         {
            return false;
         }

         // Returns false when nothing is open, so callers see "already closed" the same as a
         // failed close.
         if (IsPortOpen() == false)
         {
            return false;
         }

         // Close port
         FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK; //assume we make it through ok

         ftStatus = _myFtdiDevice.Close();
         if (ftStatus != FTDI.FT_STATUS.FT_OK)
         {
            if (_IsTraceEnabled() == true)
            {
               Trace.WriteLine("UsbIO::_ClosePort -> ftStatus != FTDI.FT_STATUS.FT_OK");
               Trace.Flush();
            }
            return false;
         }

         return true;
      }


      /// <summary>
      /// ------------------------------------------------------------------------
      ///Method: _IsTraceEnabled
      /// ------------------------------------------------------------------------
      /// </summary>
      private bool _IsTraceEnabled()
      {
         // A constant false, so every block guarded by this call is skipped, whatever EnableTrace
         // has set. Trace calls without this guard still reach any attached listener.
         return false;      // Shared DLL flag to enable Trace variable for COM port driver
      }


      /// <summary>
      /// =============================================================================
      /// Name: 	_IsDriverInstalled
      /// Parameters :None
      ///Description: Check to see if the FTDI driver is installed
      /// =============================================================================
      /// </summary>
      private bool _IsDriverInstalled()
      {
         bool IsMyDllInstalled = false;

         IntPtr myDLLHandle;

         // Get and load the Dll file
         myDLLHandle = LoadLibrary("FTD2XX.DLL");
         // Loading and then freeing the library only probes whether FTD2XX.DLL can be found. The
         // FTDI wrapper is constructed only when it can.
         if (myDLLHandle != System.IntPtr.Zero)
         {
            IsMyDllInstalled = true;
         }
         FreeLibrary(myDLLHandle);


         return IsMyDllInstalled;

      }

      #region "Properties"

      [DllImport("kernel32.dll")]
      private static extern IntPtr LoadLibrary(string dllToLoad);

      [DllImport("kernel32.dll")]
      private static extern bool FreeLibrary(IntPtr hModule);


      private String _PortClientBuild = "";
      private String _PortBuild = "";
      private String _TraceFilePath = "";

      /// <summary>
      /// Null when FTD2XX.DLL could not be loaded at construction. It is never created later.
      /// </summary>
      private FTDI _myFtdiDevice = null;

      /// <summary>
      /// Filled by the first successful _GetPortName and never cleared.
      /// </summary>
      private String _ftdiPortLabel = "";

      private const UInt32 DEFAULT_BAUD_RATE = 9600;
      /// <summary>
      /// UInt32.MaxValue until CreatePort succeeds. It is read by OpenPort and
      /// IsOpenPortOfPortNumber.
      /// </summary>
      private UInt32 _PortLocId;
      private UInt32 _BaudRate;

      private TextWriterTraceListener _traceListener = null;
      private Stream _tracefile = null;




      /// <summary>
      /// Set only by EnableTrace, and used only there to refuse a repeated enable or disable.
      /// </summary>
      private bool _TraceEnable;



      #endregion
   }

   /// <summary>
   /// Build strings copied by the UsbIO constructor and returned by GetPortClientBuild and
   /// GetPortBuild.
   /// </summary>
   internal class AlnoNixBuildConfiguration
   {
      public const String _DRIVER_BUILD_USER_MESSAGE_IXBETO_PUBLIC_ = "AlnoNix. Blue.";
      public const String _DRIVER_BUILD_USER_MESSAGE_IXBETO_PRIVATE_ = "AlnoNix. Red.";

      public const bool SetAsPublicBuild = true;  // Blue driver or Red driver?


      public const String PortClientBuild = "AlnoNix: AT89LP Developer Studio. Blue.";
      public const String PortBuild = "AlnoNix. Blue.";
   }

   /// <summary>
   /// Contract for the port driver. UsbIO implements it over the FTDI D2XX wrapper.
   /// </summary>
   public interface IUsbPort
   {

      string GetPortClientBuild();
      /*
            Summary: This method returns a text string that identifies the build for this driver. This value is automatically generated by the build system.
            Parameters: None
            Returns on Success: A text string that identifies the build version for this driver.
           */

      string GetPortBuild(); 
      /*
            Summary: This method returns a text string that identifies the build for this driver. This value is automatically generated by the build system.
            Parameters: None
            Returns on Success: A text string that identifies the build version for this driver.
           */

      bool CreateTraceFile(String Directory);
      /*
            Summary: This method creates a trace file for this driver.
            Parameters: The directory to create the Trace.txt file.
            Returns on Success: True if the Trace.txt file is created. Otherwise, false is returned.
           */

      bool EnableTrace(bool Enable);
      /*
            Summary: This method enables or disables a trace file for this driver.
            Parameters: True to enable tracing. Otherwise, false.
            Returns on Success: True if the Trace.txt file is enabled or disabled appropriately. Otherwise, false is returned.

            NOTE: The first call to this method is expected to have Enable set to true.
           */

      UInt32 GetNumberOfPorts();
      /*
            Summary: This method returns the number of serial ports that can be detected by this driver.
            Parameters: None.
            Returns on Success: The number of serial ports that can be detected by this driver.
           */
      String GetPortName(UInt32 PortNumber);
      /*
            Summary: This method returns the name of the nth (PortNumber) serial port that can be detected by this driver.
            Parameters: The index into the list of serial ports that this driver can detect.
            Returns on Success: A text string signifying the name of the serial port.
           */

      bool SetBaudRate(UInt32 BaudRate);
      /*
            Summary: This method sets the baud rate at which this driver can communicate with a serial port.
            Parameters: The baud rate. Set this value to 115200 for communication with the AT89LP cortina tool(s).
            Returns on Success: True. Otherwise, false.
           */

      UInt32 GetBaudRate();
      /*
            Summary: This method gets the baud rate at which this driver is set to communicate with the processor
            Parameters: None.
            Returns on Success: The baud rate.
           */
      bool CreatePort(UInt32 PortNumber);
      /*
            Summary: This method creates a handle to the serial port on the host computer.
            Parameters: The nth (PortNumber) serial port that can be detected by this port.
            Returns on Success: True. Otherwise, false.
           */
      bool OpenPort();
      /*
            Summary: This method opens the serial port that had previously been created by this driver.
            Parameters: None.
            Returns on Success: True if the port was successfully opened. Otherwise, false.
           */

      bool ClosePort();
      /*
            Summary: This method closes the serial port that had previously been opened by this driver.
            Parameters: None.
            Returns on Success: True if the port was successfully closed. Otherwise, false.
           */

      bool IsPortOpen();
      /*
            Summary: This method tells the caller if a serial port is opened by this driver.
            Parameters: None.
            Returns on Success: True if a serial port is opened by this driver. Otherwise, false.
           */

      bool IsOpenPortOfPortNumber(UInt32 PortNumber);
      /*
            Summary: This method tells the caller if the indicated serial port is opened by this driver.
            Parameters: The nth (PortNumber) serial port that can be detected by this port.
            Returns on Success: True if the indicated serial port is opened by this driver. Otherwise, false.
           */
      UInt32 GetBytesToRead();
      /*
            Summary: This method asks the driver how many bytes have actually been received on the serial port.
            Parameters: None.
            Returns on Success: The number of bytes that have been received on the serial port.
           */

      UInt32 FlushPortReceive();

      /*
            Summary: This method removes all bytes from the receive input buffer of the currently open port.
            Parameters: None.
            Returns on Success: 0. Otherwise, 0.
           */
      UInt32 FlushPortSend();
      /*
            Summary: This method removes all bytes from the send output buffer of the currently open port.
            Parameters: None.
            Returns on Success: 0. Otherwise, 0.
           */

      UInt32 WaitOnByteInBuffer();
      /*
            Summary: This method waits a short while on the serial port until it receives a byte.
            Parameters: None.
            Returns on Success: The number of bytes received by the serial port.
           */
      void Read(byte[] Buffer);
      /*
            Summary: This method reads bytes received on the serial port into the given buffer.
            Parameters: The buffer to fill; its length is the number of bytes to read.
            Returns on Success: Nothing.
           */
      void Write(byte[] buffer, int offset, int count);
      /*
            Summary: This method sends bytes to the currently opened serial port.
            Parameters: An array of bytes representing the contents of the buffer to send, the index about which to start sending, the number of bytes to send.
            Returns on Success: Nothing. Note that the driver developer is expected to put each byte in the buffer on the port, or set an error saying otherwise.
           */






   }
}
