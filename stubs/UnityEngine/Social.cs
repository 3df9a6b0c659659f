// Stand-in for the Unity engine: Social with a local platform whose user is not signed in, and the
// Android Java bridge, which does nothing on this machine.
using System;

namespace UnityEngine.SocialPlatforms
{
	public enum UserScope { Global = 0, FriendsOnly = 1 }

	public enum TimeScope { Today = 0, Week = 1 }

	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
	}

	public interface IScore
	{
		long value { get; set; }
		string userID { get; }
	}

	public interface ILeaderboard
	{
		void LoadScores(Action<bool> callback);
		string id { get; set; }
		UserScope userScope { get; set; }
		IScore[] scores { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback);
		void LoadScores(string leaderboardID, Action<IScore[]> callback);
		ILeaderboard CreateLeaderboard();
	}

	/// <summary>The local platform: the user is not signed in, boards load no scores, users load empty.</summary>
	public class Local : ISocialPlatform
	{
		private class LocalUser : ILocalUser
		{
			public string userName { get { return "Lerpz"; } }
			public string id { get { return "0"; } }
			public Texture2D image { get { return null; } }
			/// <summary>
			/// This user is never authenticated here; Unity's local platform marks its user as
			/// authenticated once Authenticate is called.
			/// </summary>
			public bool authenticated { get { return false; } }
		}

		private class Leaderboard : ILeaderboard
		{
			public void LoadScores(Action<bool> callback) { if (callback != null) callback(false); }
			public string id { get; set; } = "";
			public UserScope userScope { get; set; }
			public IScore[] scores { get { return new IScore[0]; } }
		}

		private readonly ILocalUser m_User = new LocalUser();

		public ILocalUser localUser { get { return m_User; } }
		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) { if (callback != null) callback(new IUserProfile[0]); }
		public void LoadScores(string leaderboardID, Action<IScore[]> callback) { if (callback != null) callback(new IScore[0]); }
		public ILeaderboard CreateLeaderboard() { return new Leaderboard(); }
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		private static ISocialPlatform s_Active;

		public static ISocialPlatform Active { get { return s_Active ?? (s_Active = new Local()); } set { s_Active = value; } }
		public static ILocalUser localUser { get { return Active.localUser; } }
		public static void LoadScores(string leaderboardID, Action<IScore[]> callback) { Active.LoadScores(leaderboardID, callback); }
	}

	/// <summary>Android Java objects: there is no Java here, so calls do nothing and return default values.</summary>
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }
		public void Call(string methodName, params object[] args) { }
		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }
		public void CallStatic(string methodName, params object[] args) { }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
