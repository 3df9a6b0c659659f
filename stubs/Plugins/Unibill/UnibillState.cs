// Stand-in for Unibill's UnibillState: how initialisation went.
namespace Unibill
{
	public enum UnibillState
	{
		SUCCESS,
		SUCCESS_WITH_ERRORS,
	}
}
