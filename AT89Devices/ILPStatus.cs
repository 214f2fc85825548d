/*
 * Declares two string getters for the client build and the device build.
 */
namespace AT89Devices
{
    public interface ILPStatus
    {
        string GetDeviceClientBuild();
        string GetDeviceBuild();
    }
}
