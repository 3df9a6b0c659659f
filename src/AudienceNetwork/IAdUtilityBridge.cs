/*
 * Contract returning device and plain width and height as doubles, a size conversion, and a
 * prepare step.
 */
namespace AudienceNetwork
{
	internal interface IAdUtilityBridge
	{
		double deviceWidth();

		double deviceHeight();

		double width();

		double height();

		double convert(double deviceSize);

		void prepare();
	}
}
