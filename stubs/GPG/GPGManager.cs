// Stand-in for the Google Play Games plugin's sign-in service (its GPGManager events and its
// authenticate and showAchievements calls). There is no sign-in service here: every sign-in the
// game asks for is refused and raises authenticationFailedEvent, and no achievements screen
// shows. Only a test's own call (TestSignIn) raises authenticationSucceededEvent; no game code
// calls it.
using System;

public static class GPGManager
{
	public static event Action<string> authenticationSucceededEvent;
	public static event Action<string> authenticationFailedEvent;
	public static event Action userSignedOutEvent;

	/// <summary>The game's sign-in request: always refused.</summary>
	public static void authenticate()
	{
		Console.WriteLine("GPGManager: no sign-in service here; sign-in refused");
		if (authenticationFailedEvent != null)
			authenticationFailedEvent("no sign-in service");
	}

	/// <summary>The sign-in service's achievements screen: there is none here.</summary>
	public static void showAchievements()
	{
		Console.WriteLine("GPGManager: no sign-in service here; no achievements screen shown");
	}

	/// <summary>For tests only: a sign-in that succeeds as the given user.</summary>
	public static void TestSignIn(string userId)
	{
		if (authenticationSucceededEvent != null)
			authenticationSucceededEvent(userId);
	}

	/// <summary>For tests only: the user signs out.</summary>
	public static void TestSignOut()
	{
		if (userSignedOutEvent != null)
			userSignedOutEvent();
	}
}
