// Stand-in for Facebook Audience Network's AdUtilityBridgeAndroid: without an Android runtime to ask, it
// gives the base bridge's fixed device metrics.
namespace AudienceNetwork
{
	internal class AdUtilityBridgeAndroid : AdUtilityBridge
	{
	}
}
