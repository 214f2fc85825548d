/*
 * Declares the description of a target device: name, vendor, type and signature bytes; a base and
 * length pair for each memory region; page sizes and page counts; capability flags; an SFR map
 * with a setter and a per-register query; reset polarity selection; and target frequency and baud
 * settings.
 */
namespace AT89Devices
{
    public interface ILPCommon
    {
        string GetDeviceVendor();
        string GetDeviceType();
        string GetDeviceName();
        byte[] GetDeviceSignature();
        string GetDeviceDescription();
        string GetDeviceFlashLabel();
        string GetDeviceEERomLabel();
        /// <summary>
        /// Each memory region is given by a uint base and a uint length, so a region's address
        /// range is the base plus the length.
        /// </summary>
        uint GetFlashBase();
        uint GetFlashLength();
        uint GetEERomhBase();
        uint GetEERomLength();
        uint GetEDataBase();
        uint GetEDataLength();
        uint GetXDataBase();
        uint GetXDataLength();
        int GetPageSizeCode();
        int GetPageSizeData();
        int GetNumberOfCodePages();
        int GetNumberOfDataPages();
        int GetNumberOfAtmelSignaturePages();
        int GetNumberOfUserSignaturePages();
        uint GetAtmelSignatureBase();
        uint GetUserSignatureBase();
        byte GetBlankValue();
        bool GetHasDataMemory();
        bool GetHasCodeMemory();
        bool GetHasEDataMemory();
        bool GetHasOCD();
        int GetNumberOfSFRRegisters();
        byte[] GetSFRMap();
        /// <summary>
        /// Replaces the whole map in one call and reports success as a bool.
        /// </summary>
        bool SetSFRMap(byte[] SFRMap);
        bool ImplementsSFRRegister(byte SFRRegister);
        int GetDefaultResetPolarity();
        bool ImplementsHiResetPolarity();
        bool ImplementsLoResetPolarity();
        /// <summary>
        /// The polarity is an int; the two Implements queries tell which values a device accepts.
        /// </summary>
        void SetResetPolarity(int ResetPolarity);
        int GetResetPolarity();
        double GetTargetFrequency();
        uint GetTargetMaxDivisor();
        byte GetBaud();
        void ResetBaud();
        /// <summary>
        /// Builds the baud value from a frequency and a divisor and reports success as a bool,
        /// while GetBaud returns that value as one byte.
        /// </summary>
        bool CreateBaud(double Frequency, uint Divisor);
    }
}
