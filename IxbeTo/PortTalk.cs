using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Diagnostics;

namespace IxbeTo
{
    public class PortTalk : IPortTalk
    {
        #region DeclareVariables
        private string _PortTalkClientBuild;    //PortTalk Client build version
        private string _PortTalkBuild;          //IxbeTo build version
        private uint _PortType;                 //Stores Host Port Type (see: private enum EHostPorts)
        private uint _PortNumber;               //Stores Host Port Number

        private bool _ISPortSelected;           //Flags if a port is selected
        private bool _IsPortCreated;            //Flags if a port is created
        private bool _IsPortFreshSelect;        //Flags if a port is new selected or not

        #region Port objects
        private MinoNix.SerialIO _Serial;
        private AlnoNix.UsbIO _Usb;
        #endregion
        #region Avoid Port Garbage
        private const byte GarbageBreakValue = 0xCC; // Used to Avoid making garbage in read buffer (0xCC = 204)
        #endregion
        #endregion

        //--------------------------------- Constructor & Destrcutor -----------------------------------------

        #region PortTalk
        ///<summary>
        ///Constructor of PortTalk
        ///</summary>
        public PortTalk()
        {
            _PortTalkClientBuild = IxbeToBuildConfiguration.PortTalkClientBuild;
            _PortTalkBuild = IxbeToBuildConfiguration.PortTalkBuild;
            // Serial (0) is the default type, but no port counts as selected or created until
            // SelectPort and CreatePort succeed.
            _PortType = (uint)EHostPorts.eSerial;
            _PortNumber = 0;
            _ISPortSelected = false;
            _IsPortCreated = false;
            _IsPortFreshSelect = true;

            // Both port objects exist for the lifetime of this instance, so dispatch methods never
            // need a null check.
            _Serial = new MinoNix.SerialIO(); //_Serial is created in the constructor
            _Usb = new AlnoNix.UsbIO();
        }
        #endregion

        //---------------------------------- Build number ----------------------------------------------------

        #region GetPortTalkClientBuild
        ///<summary>
        ///Returns build number of the PortTalk Client
        ///</summary>
        public string GetPortTalkClientBuild()
        {
            return _PortTalkClientBuild;
        }
        #endregion
        #region GetPortTalkBuild
        ///<summary>
        ///Returns build number of the PortTalk
        ///</summary>
        public string GetPortTalkBuild()
        {
            return _PortTalkBuild;
        }
        #endregion
        #region GetPortClientBuild
        ///<summary>
        ///Returns build number of the Port Client
        ///</summary>
        public string GetPortClientBuild()
        {
            // Build strings come from the serial layer only, whatever port type is selected.
            return _Serial.GetPortClientBuild();

        }
        #endregion
        #region GetPortBuild
        ///<summary>
        ///Returns build number of the Port
        ///</summary>
        public string GetPortBuild()
        {
            return _Serial.GetPortBuild();
        }
        #endregion

        //---------------------------------- Trace ----------------------------------------------------

        #region CreateTraceFile
        ///<summary>
        ///Create a trace of all data written and read by the port, saved to the file Directory
        ///</summary>
        public bool CreateTraceFile(string Directory)
        {
            // Tracing is delegated to the serial layer only, so USB traffic is not covered by this
            // call.
            if (_Serial.CreateTraceFile(Directory) == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
        #region EnableTrace
        ///<summary>
        ///Enable/disable the port trace
        ///</summary>
        public bool EnableTrace(bool Enable)
        {
            // Like CreateTraceFile, this only affects the serial layer.
            if (_Serial.EnableTrace(Enable) == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        //---------------------------------- Port Generall ----------------------------------------------------

        #region GetPortTypeSelected
        ///<summary>
        ///Returns the currently port type selected
        ///</summary>
        public uint GetPortTypeSelected()
        {
            return _PortType;
        }
        #endregion
        #region GetNumberOfPorts
        ///<summary>
        ///Returns the number of existing ports of PortType
        ///</summary>
        public uint GetNumberOfPorts(uint PortType)
        {
            uint Ports = 0;

            // Unsupported and unknown types report 0 ports, so SelectPort's range check rejects
            // every number for them.
            if (PortType == (uint)EHostPorts.eSerial)
            {
                Ports = _Serial.GetNumberOfPorts();
            }
            else if (PortType == (uint)EHostPorts.eParallell)
            {
                Ports = 0;                                  //Parallel Port not supported
            }
            else if (PortType == (uint)EHostPorts.eUSB)
            {
                Ports = _Usb.GetNumberOfPorts();
            }
            else
            {
                Ports = 0;
            }
            return Ports;
        }
        #endregion
        #region IsPortSelected
        ///<summary>
        ///Returns if a Port type is selected
        ///</summary>
        public bool IsPortSelected()
        {
            return _ISPortSelected;
        }
        #endregion
        #region GetPortNumberSelected
        ///<summary>
        ///Returns the currently port number selected
        ///</summary>
        public uint GetPortNumberSelected()
        {
            return _PortNumber;
        }
        #endregion
        #region GetPortName
        ///<summary>
        ///Returns the name of the port selected by PortNumber and PortType
        ///</summary>
        public string GetPortName(uint PortType, uint PortNumber)
        {
            string PortName;

            if (PortType == (uint)EHostPorts.eSerial)
            {
                PortName = _Serial.GetPortName(PortNumber);
            }
            else if (PortType == (uint)EHostPorts.eParallell)
            {
                // "Error" is returned as a name, not thrown, for unsupported or unknown types.
                PortName = "Error";                         //Parallel Port not supported
            }
            else if (PortType == (uint)EHostPorts.eUSB)
            {
                PortName = _Usb.GetPortName(PortNumber);
            }
            else
            {
                PortName = "Error";
            }
            return PortName;
        }
        #endregion
        #region GetBaudRate
        ///<summary>
        ///Returns the current Baud Rate
        ///</summary>
        public uint GetBaudRate(uint PortType)
        {
            // 0 is returned for the parallel type and unknown types, since no branch assigns a
            // rate for them.
            uint BaudRate = 0;

            if (PortType == (uint)EHostPorts.eSerial)
            {
                BaudRate = _Serial.GetBaudRate();                                   
            }
            else if (PortType == (uint)EHostPorts.eParallell)
            {
                //Parallel Port not supported - leave current baudrate unchanged
            }
            else if (PortType == (uint)EHostPorts.eUSB)
            {
                BaudRate = _Usb.GetBaudRate();                                      
            }
            return BaudRate;
        }
        #endregion

        #region SelectPort
        ///<summary>
        ///Returns true if the port is sucessfully selected, otherwise false
        ///</summary>
        public bool SelectPort(uint PortType, uint PortNumber)
        {
            bool PortSucessfullySelected = false;

            // A port number is valid when it is below the count the layer reports now. A port that
            // disappears later is not rechecked here.
            if (PortType == (uint)EHostPorts.eSerial)
            {
                if ((PortNumber >= 0) && (PortNumber < _Serial.GetNumberOfPorts()))     //Verify that the com port is valid to select
                {
                    PortSucessfullySelected = true;
                }
            }
            else if (PortType == (uint)EHostPorts.eParallell)
            {
                PortSucessfullySelected = false;                                        //Not avaliable
            }
            else if (PortType == (uint)EHostPorts.eUSB)
            {
                if ((PortNumber >= 0) && (PortNumber < _Usb.GetNumberOfPorts()))     //Verify that the com port is valid to select
                {
                    PortSucessfullySelected = true;
                }
            }
            else
            {
                PortSucessfullySelected = false;                                        //Unknown PortType
            }
            // Type and number are stored even when selection fails. The next CreatePort is still
            // refused because _ISPortSelected is false, but GetPortTypeSelected and
            // GetPortNumberSelected will report the rejected values. A port created before counts
            // as created only while it stays the one selected.
            if ((PortSucessfullySelected == false) || (PortType != _PortType) || (PortNumber != _PortNumber))
            {
                _IsPortCreated = false;
            }
            _ISPortSelected = PortSucessfullySelected;
            _PortType = PortType;
            _PortNumber = PortNumber;
            return PortSucessfullySelected;
        }
        #endregion
        #region SetBaudRate
        ///<summary>
        ///Returns true if the baudrate is sucessfully set, otherwise false
        ///</summary>
        public bool SetBaudRate(uint PortType, uint BaudRate)
        {
            bool SucessfullySetBaudRate = false;

            if (PortType == (uint)EHostPorts.eSerial)
            {
                SucessfullySetBaudRate = _Serial.SetBaudRate(BaudRate);
            }
            else if (PortType == (uint)EHostPorts.eParallell)
            {
                SucessfullySetBaudRate = false;                                         //Parallel does not support this
            }
            else if (PortType == (uint)EHostPorts.eUSB) 
            {
                SucessfullySetBaudRate = _Usb.SetBaudRate(BaudRate);
            }
            // Unknown types fall through with false.
            return SucessfullySetBaudRate;
        }
        #endregion
        #region CreatePort
        ///<summary>
        ///Returns true if the port was successfully created, otherwise false
        ///</summary>
        public bool CreatePort()
        {
            bool PortCreated = false;

            // A port has to be selected first; otherwise false is returned and nothing is created.
            if (_ISPortSelected == true)    //Only do if the port has been selected
            {
                if (_PortType == (uint)EHostPorts.eSerial)
                {
                    PortCreated = _Serial.CreatePort(_PortNumber);
                }
                else if (_PortType == (uint)EHostPorts.eParallell)
                {
                    PortCreated = false;                                                //Since the parallell port is not supported
                }
                else if (_PortType == (uint)EHostPorts.eUSB)
                {
                    PortCreated = _Usb.CreatePort(_PortNumber);
                }
                else
                {
                    PortCreated = false;
                }
                // The flag is only updated inside the selected branch. Calling CreatePort with no
                // selection leaves any earlier _IsPortCreated value in place.
                _IsPortCreated = PortCreated;
            }
            return PortCreated;
        }
        #endregion
        #region IsPortCreated
        ///<summary>
        ///Returns true if the port is created, otherwise false
        ///</summary>
        public bool IsPortCreated()
        {
            if (_PortType == (uint)EHostPorts.eSerial)
            {
                return _IsPortCreated;
            }
            else if (_PortType == (uint)EHostPorts.eParallell)
            {
                return _IsPortCreated;
            }
            else if (_PortType == (uint)EHostPorts.eUSB)
            {
                // For USB, "created" also requires that the USB layer reports this port number as
                // open. A created but closed USB port returns false here, while serial returns the
                // stored flag alone.
                if ((_IsPortCreated == true) && (_Usb.IsOpenPortOfPortNumber(_PortNumber) == true))
                {
                    return true;                                                    //We have created the port and the port is also open.
                }
                else
                {
                    return false;                                                    
                }
             }
            return false;
        }
        #endregion
        #region OpenPort
        ///<summary>
        ///Returns true If the port was successfully opened, otherwise false
        ///</summary>
        public bool OpenPort()
        {
            bool OpenPortSuccessfully = false;

            // Opening requires a successful CreatePort first; otherwise false is returned without
            // touching either layer.
            if (_IsPortCreated == true)   //Only try to opena port if it is created
            {
                if (_PortType == (uint)EHostPorts.eSerial)
                {
                    Trace.WriteLine("Trying to call _Serial.OpenPort(); in porttalk");
                    OpenPortSuccessfully = _Serial.OpenPort();
                }
                else if (_PortType == (uint)EHostPorts.eParallell)
                {
                    Trace.WriteLine("Error: No Parallell driver in porttalk");
                    OpenPortSuccessfully = false;                                               //No Parllell drivers supported
                }
                else if (_PortType == (uint)EHostPorts.eUSB)
                {
                    Trace.WriteLine("Trying to call _Usb.OpenPort(); in porttalk");
                    OpenPortSuccessfully = _Usb.OpenPort();

                }
                else
                {
                    OpenPortSuccessfully = false;
                }
            }
            return OpenPortSuccessfully;
        }
        #endregion
        #region ClosePort
        ///<summary>
        ///Returns true If the port was successfully closen, otherwise false
        ///</summary>
        public bool ClosePort()
        {
            bool ClosePortSuccessfully = false;

            // Closing does not clear _IsPortCreated, so after a successful close the port can be
            // opened again without calling CreatePort.
            if (_IsPortCreated == true)   //Only try to close a port if it is created
            {
                if (_PortType == (uint)EHostPorts.eSerial)
                {
                    ClosePortSuccessfully = _Serial.ClosePort();
                }
                else if (_PortType == (uint)EHostPorts.eParallell)
                {
                    ClosePortSuccessfully = false;
                }
                else if (_PortType == (uint)EHostPorts.eUSB)
                {
                    ClosePortSuccessfully = _Usb.ClosePort();
                }
                else
                {
                    ClosePortSuccessfully = false;
                }
            }
            return ClosePortSuccessfully;
        }
        #endregion
        #region IsPortOpen
        ///<summary>
        ///Returns true If the port is opened, otherwise false
        ///</summary>
        public bool IsPortOpen()
        {
            bool IsPortOpen = false;

            // With no created port this reports closed without asking the lower layer.
            if (_IsPortCreated == true)  //Only check if the port is open if it is created
            {
                if (_PortType == (uint)EHostPorts.eSerial)
                {
                    IsPortOpen = _Serial.IsPortOpen();
                }
                else if (_PortType == (uint)EHostPorts.eParallell)
                {
                    IsPortOpen = false;                                            //No Parallell driver 
                }
                else if (_PortType == (uint)EHostPorts.eUSB)
                {
                    IsPortOpen = _Usb.IsPortOpen();
                }
                else
                {
                    IsPortOpen = false;
                }
            }
            return IsPortOpen;
        }
        #endregion
        #region SetPortFreshSelect
        ///<summary>
        ///sets true or false if the port fresj select
        ///</summary>
        public void SetPortFreshSelect(bool FreshSelect)
        {
            // This flag is only stored and returned here. Nothing in this class reads it or
            // changes it after construction.
            _IsPortFreshSelect = FreshSelect;
        }
        #endregion
        #region IsPortFreshSelect
        ///<summary>
        ///Returns true if the port is new selected, otherwise false
        ///</summary>
        public bool IsPortFreshSelect()
        {
            return _IsPortFreshSelect;
        }
        #endregion
        #region WaitOnByteInBuffer
        ///<summary>
        ///Waits for a byte to arrive in the receive buffer
        ///</summary>
        public uint WaitOnByteInBuffer()
        {
            // 0 is returned when no port is created or the type is unsupported, the same value the
            // layer may return.
            uint Retval = 0;

            if (_IsPortCreated == true)  //only do if the port is created
            {
                if (_PortType == (uint)EHostPorts.eSerial)
                {
                    Retval = _Serial.WaitOnByteInBuffer();
                }
                else if (_PortType == (uint)EHostPorts.eParallell)
                {
                    Retval = 0;             //No Parallell support
                }
                else if (_PortType == (uint)EHostPorts.eUSB)
                {
                    Retval = _Usb.WaitOnByteInBuffer();
                }
            }
            return Retval;
        }
        #endregion
        #region Read
        ///<summary>
        ///Reads a byte
        ///</summary>
        public byte Read()
        {
            byte[] buffer = new byte[1];
            // The byte is preset to 0xCC (204) because _ReadFromLink leaves the buffer untouched
            // for the parallel type or an unknown type. In those cases the caller gets 0xCC back
            // rather than a default 0.
            buffer[0] = GarbageBreakValue;            //Avoid Garbage in read buffer

            _ReadFromLink(buffer);
            return buffer[0];
        }
        #endregion
        #region Read
        ///<summary>
        ///Reads the Buffer array
        ///</summary>
        public void Read(byte[] Buffer)
        {
            _ReadFromLink(Buffer);
        }
        #endregion
        #region Write
        ///<summary>
        ///Returns true if the buffer is written to the port, otherwise false
        ///</summary>
        public bool Write(byte[] buffer, int offset, int count)
        {
            return _WriteToLink(buffer, offset, count);
        }
        #endregion
        #region GetBytesInBuffer
        ///<summary>
        ///returns the number of bytes in the buffer
        ///</summary>
        public uint GetBytesInBuffer()
        {
            // 0 is returned when no port is created, which cannot be told apart from an empty
            // buffer.
            uint BytesToRead = 0;

             if (_IsPortCreated == true)  //only do if the port is created
            {

                if (_PortType == (uint)EHostPorts.eSerial)
                {
                    BytesToRead = _Serial.GetBytesToRead();
                }
                else if (_PortType == (uint)EHostPorts.eParallell)
                {
                    BytesToRead = 0;        //No Parallel support
                }
                else if (_PortType == (uint)EHostPorts.eUSB)
                {
                    BytesToRead = _Usb.GetBytesToRead();
                }
            }
            return BytesToRead;
        }
        #endregion
        #region FlushPortReceive
        ///<summary>
        ///Flushes the comport in receive direction
        ///</summary>
        public uint FlushPortReceive()
        {
            // 0 means failure. Any other value comes unchanged from the serial or USB layer.
            uint PurgeSucceeded = 0;        //Failed

            if (_IsPortCreated == true)  //only do if the port is created
            {

                if (_PortType == (uint)EHostPorts.eSerial)
                {
                    PurgeSucceeded = _Serial.FlushPortReceive();
                }
                else if (_PortType == (uint)EHostPorts.eParallell)
                {
                    PurgeSucceeded = 0;     //Failed
                }
                else if (_PortType == (uint)EHostPorts.eUSB)
                {
                    PurgeSucceeded = _Usb.FlushPortReceive();
                }
            }
            return PurgeSucceeded;
        }
        #endregion
        #region FlushPortSend
        ///<summary>
        ///Flushes the comport in transmit direction
        ///</summary>
        public uint FlushPortSend()
        {
            // Same convention as FlushPortReceive: 0 means failure, other values come from the
            // layer.
            uint PurgeSucceeded = 0;        //Failed

            if (_IsPortCreated == true)  //only do if the port is created
            {
                if (_PortType == (uint)EHostPorts.eSerial)
                {
                    PurgeSucceeded = _Serial.FlushPortSend();
                }
                else if (_PortType == (uint)EHostPorts.eParallell)
                {
                    PurgeSucceeded = 0;     //Failed
                }
                else if (_PortType == (uint)EHostPorts.eUSB)
                {
                    PurgeSucceeded = _Usb.FlushPortSend();
                }
            }
            return PurgeSucceeded;
        }
        #endregion

        //---------------------------------- Port Functions----------------------------------------------------

        #region _WriteToLink
        ///<summary>
        ///Writes the contents of the buffer to the correct port
        ///</summary>
        private bool _WriteToLink(byte[] buffer, int offset, int count)
        {
            bool WriteSuccessful = false;

            // Write does not check _IsPortCreated, unlike the flush, count and wait methods. For
            // serial and USB it returns true once the call returns, whatever the lower layer did
            // with the data.
            if (_PortType == (uint)EHostPorts.eSerial)
            {
                _Serial.Write(buffer, offset, count);
                WriteSuccessful = true;
            }
            else if (_PortType == (uint)EHostPorts.eParallell)
            {
                WriteSuccessful = false;    //Failed
            }
            else if (_PortType == (uint)EHostPorts.eUSB)
            {
                _Usb.Write(buffer, offset, count);
                WriteSuccessful = true;
            }
            else
            {
                WriteSuccessful = false;    //Failed
            }
            return WriteSuccessful;
        }
        #endregion
        #region _ReadFromLink
        ///<summary>
        ///Sets the buffer with data read from the correct port
        ///</summary>
        private void _ReadFromLink(byte[] buffer)
        {
            // Read does not check _IsPortCreated either. The buffer is only filled by the serial
            // or USB layer, so the caller must preset it if an unfilled buffer has to be
            // recognisable.
            if (_PortType == (uint)EHostPorts.eParallell)
            {
                //No Parallel support
            }
            else if (_PortType == (uint)EHostPorts.eSerial)
            {
                _Serial.Read(buffer);
            }
            else if (_PortType == (uint)EHostPorts.eUSB)
            {
                _Usb.Read(buffer);
            }
        }
        #endregion

        //---------------------------------- EHost Ports ----------------------------------------------------
        #region EHostPorts
        ///<summary>
        ///Defines the different existing Host port interfaces
        ///</summary>
        enum EHostPorts
        {
            eSerial,
            eParallell,
            eUSB,
        };
        #endregion
    }
}
