/*
 * Contract for two string settings calls: adding a test device id and setting a URL prefix.
 */
namespace AudienceNetwork
{
    internal interface IAdSettingsBridge
    {
        void addTestDevice(string deviceID);
        void setUrlPrefix(string urlPrefix);
    }
}
