/*
 * Starts a fresh session, runs 300 frames and checks that the printed screen is the main menu,
 * offering Play.
 */
using Xunit;

public class BootTest
{
	[Fact]
	public void BootsToTheMainMenu()
	{
		using (Session session = new Session())
		{
			string shown = session.Run("frames 300", "show");
			session.NoExceptions();
			Assert.StartsWith("screen: MainMenu\n", shown);
			Assert.Contains("Play", shown);
		}
	}
}
