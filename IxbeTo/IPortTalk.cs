/*
 * Declares the contract PortTalk implements for choosing a host port, creating and opening it,
 * tracing, and moving bytes. PortTalk needs SelectPort to succeed before CreatePort, and a created
 * port before open, close, wait, count and flush calls do anything.
 */
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace IxbeTo
{
    #region Intefaces
    ///<summary>
    ///IPortTalk describes the port talk interface
    ///</summary>
    public interface IPortTalk
    {
        string GetPortTalkClientBuild();
        string GetPortTalkBuild();
        string GetPortClientBuild();
        string GetPortBuild();

        bool CreateTraceFile(string Directory);
        bool EnableTrace(bool Enable);
       
        /// <summary>
        /// PortTalk numbers port types serial 0, parallel 1, USB 2; parallel always fails or
        /// reports zero.
        /// </summary>
        uint GetPortTypeSelected();
        uint GetNumberOfPorts(uint PortType);
        bool IsPortSelected();
        uint GetPortNumberSelected();
        string GetPortName(uint PortType, uint PortNumber);
        uint GetBaudRate(uint PortType);

        bool SelectPort(uint PortType, uint PortNumber);
        bool SetBaudRate(uint PortType, uint BaudRate);
        bool CreatePort();
        bool IsPortCreated();
        bool OpenPort();
        bool ClosePort();
        bool IsPortOpen();
        void SetPortFreshSelect(bool FreshSelect);
        bool IsPortFreshSelect();


        uint WaitOnByteInBuffer();
        byte Read();
        void Read(byte[] Buffer);
        bool Write(byte[] buffer, int offset, int count);
        uint GetBytesInBuffer();
        /// <summary>
        /// PortTalk returns 0 while no port is created.
        /// </summary>
        uint FlushPortReceive();
        uint FlushPortSend();
    }
    #endregion
}
