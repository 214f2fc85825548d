// Stand-in for FTDI's .NET wrapper of its D2XX USB driver (namespace FTD2XX_NET, class FTDI).
// It holds only the members that AlnoNix.UsbIO calls. No device is attached: the device count
// is 0, so every open fails.
using System;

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

        public bool IsOpen { get; private set; }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = 0;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            return devicelist.Length == 0 ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS OpenByIndex(uint index)
        {
            return FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS OpenByLocation(uint location)
        {
            return FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS Close()
        {
            if (!IsOpen)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            IsOpen = false;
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
            rxQueue = 0;
            return Opened();
        }

        public FT_STATUS Purge(FT_PURGE purgemask)
        {
            return Opened();
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            return Opened();
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            return Opened();
        }

        private FT_STATUS Opened()
        {
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }
    }
}
