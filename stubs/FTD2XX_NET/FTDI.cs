// Stand-in for FTDI's .NET wrapper of its D2XX USB driver (namespace FTD2XX_NET, class FTDI).
// It holds only the members that AlnoNix.UsbIO calls. One device is attached: the link
// stand-in (stubs/Link), found at index 0 and at its USB location. What is written goes to the
// link, and its replies wait in the receive queue until they are read or purged.
using System;
using LinkStandIn;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR
        }

        public enum FT_DATA_BITS : byte { FT_BITS_7 = 7, FT_BITS_8 = 8 }
        public enum FT_STOP_BITS : byte { FT_STOP_BITS_1 = 0, FT_STOP_BITS_2 = 2 }
        public enum FT_PARITY : byte { FT_PARITY_NONE = 0, FT_PARITY_ODD, FT_PARITY_EVEN }
        public enum FT_FLOW_CONTROL : ushort { FT_FLOW_NONE = 0x0000, FT_FLOW_RTS_CTS = 0x0100 }
        public enum FT_PURGE : uint { FT_PURGE_RX = 1, FT_PURGE_TX = 2 }

        public class FT_DEVICE_INFO_NODE
        {
            public string Description;
            public uint LocId;
        }

        public const string LinkDescription = "AT89 USB Link";
        public const uint LinkLocation = 0x2131;

        static FTDI _owner;                     // the handle that has the link open, if any

        public bool IsOpen
        {
            get { return _owner == this; }
        }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = 1;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            if (devicelist.Length < 1)
                return FT_STATUS.FT_INVALID_HANDLE;
            devicelist[0] = new FT_DEVICE_INFO_NODE { Description = LinkDescription, LocId = LinkLocation };
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenByIndex(uint index)
        {
            return index == 0 ? Open() : FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS OpenByLocation(uint location)
        {
            return location == LinkLocation ? Open() : FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS Close()
        {
            if (!IsOpen)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            _owner = null;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetLatency(byte latency)
        {
            return Opened();
        }

        public FT_STATUS SetBaudRate(uint baudRate)
        {
            return Opened();
        }

        public FT_STATUS SetDataCharacteristics(FT_DATA_BITS dataBits, FT_STOP_BITS stopBits, FT_PARITY parity)
        {
            return Opened();
        }

        public FT_STATUS SetFlowControl(FT_FLOW_CONTROL flowControl, byte xon, byte xoff)
        {
            return Opened();
        }

        public FT_STATUS GetRxBytesAvailable(ref uint rxQueue)
        {
            rxQueue = IsOpen ? (uint)Link.Attached.Available : 0;
            return Opened();
        }

        public FT_STATUS Purge(FT_PURGE purgemask)
        {
            // Nothing waits to be sent: the link takes each write at once.
            if (IsOpen && (purgemask & FT_PURGE.FT_PURGE_RX) != 0)
                Link.Attached.DropReplies();
            return Opened();
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            if (!IsOpen)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            Link.Attached.Receive(dataBuffer, 0, numBytesToWrite);
            numBytesWritten = (uint)numBytesToWrite;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = IsOpen ? (uint)Link.Attached.Take(dataBuffer, (int)numBytesToRead) : 0;
            return Opened();
        }

        FT_STATUS Open()
        {
            if (_owner != null && _owner != this)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            _owner = this;
            return FT_STATUS.FT_OK;
        }

        FT_STATUS Opened()
        {
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }
    }
}
