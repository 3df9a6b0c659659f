using Xunit;

public class BootTest
{
	[Fact]
	public void BootsToTheMainMenu()
	{
		using (Session session = new Session())
		{
			session.Commands.Execute("frames 300");
			string shown = session.Commands.Execute("show");
			Assert.True(session.Exceptions.Count == 0, string.Join("\n", session.Exceptions));
			Assert.StartsWith("screen: MainMenu\n", shown);
			Assert.Contains("Play", shown);
		}
	}
}
