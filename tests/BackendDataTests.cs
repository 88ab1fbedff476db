/*
 * Builds the backend's data objects by hand and checks how their copy methods merge one object
 * into another, how setMode picks the id and mode, and when console prints. The constructor resets
 * the Host scene and clears the static login id and mode. Dispose clears them again and turns
 * every debug channel off, so no test's state reaches the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The player data the backend's replies fill, copied and keyed by the current login.
public class BackendDataTests : IDisposable
{
	public BackendDataTests()
	{
		Host.Reset();
		PlayblazerManager.USER_LOGIN_ID = null;
		PlayblazerManager.USER_LOGIN_MODE = null;
	}

	public void Dispose()
	{
		PlayblazerManager.USER_LOGIN_ID = null;
		PlayblazerManager.USER_LOGIN_MODE = null;
		Welderix.Util.Debug.ActiveChannels = 0;
	}

	[Fact]
	public void AProfileCopyMergesAndCopiesItsSessions()
	{
		PB_RoundScore round = new PB_RoundScore { score = 40 };
		PB_User player = new PB_User { userId = "a", session_score = 10, roundScore = round };
		PB_Session session = new PB_Session { user_1 = player, sess_id = "s1", timeStamp = 99 };
		PB_Profile source = new PB_Profile { userId = "u1", icon_url = "http://host/i.png", level = 3, picture = new Texture2D(64, 64) };
		source.extras = new Hashtable { { "coins", 5 } };
		source.active_sessions = new List<PB_Session> { session };
		PB_Profile profile = new PB_Profile { first_name = "Ann", level = 9, xp = 5 };

		profile.copyProfile(source);

		Assert.Equal("u1", profile.userId);
		Assert.Equal("Ann", profile.first_name);
		Assert.Equal("http://host/i.png", profile.icon_url);
		Assert.Same(source.picture, profile.picture);
		Assert.Equal(3, profile.level);
		// The source never set xp, yet the target's 5 is replaced with -1, while its first_name
		// "Ann" survives the source's null.
		Assert.Equal(-1, profile.xp);
		// The int 5 in extras comes back as the string "5".
		Assert.Equal("5", profile.extras["coins"]);
		PB_Session copied = Assert.Single(profile.active_sessions);
		Assert.NotSame(session, copied);
		Assert.NotSame(player, copied.user_1);
		Assert.Equal("s1", copied.sess_id);
		Assert.Equal(99, copied.timeStamp);
		Assert.Equal("a", copied.user_1.userId);
		Assert.Equal(10, copied.user_1.session_score);
		// The sessions and their users are new objects, but the nested roundScore is the very same
		// instance.
		Assert.Same(round, copied.user_1.roundScore);
	}

	[Theory]
	[InlineData(29, 64, false)]
	[InlineData(64, 29, false)]
	[InlineData(30, 30, true)]
	public void APictureUnder30PixelsIsIgnored(int width, int height, bool taken)
	{
		Texture2D old = new Texture2D(64, 64);
		PB_Profile profile = new PB_Profile { picture = old };
		PB_Profile source = new PB_Profile { picture = new Texture2D(width, height) };

		profile.copyProfile(source);

		// Both sides must be at least 30 pixels: 29x64 and 64x29 keep the old 64x64 picture, and
		// 30x30 replaces it.
		Assert.Same(taken ? source.picture : old, profile.picture);
	}

	[Fact]
	public void AUserCopyKeepsUnsetScoresAndOverwritesTheRest()
	{
		PB_User user = new PB_User { userId = "keep", session_score = 8, level = 4, round_score = 3, xp = 2, played = 6, bet_amount = 10 };
		PB_User source = new PB_User { round_score = -5, extras = new Hashtable { { "n", 1.5f } } };

		user.copyUser(source);

		// copyUser keeps userId, session_score and level when the source leaves them unset, and
		// takes round_score even though it is negative. It resets xp, played and bet_amount to -1.
		Assert.Equal("keep", user.userId);
		Assert.Equal(8, user.session_score);
		Assert.Equal(4, user.level);
		Assert.Equal(-5, user.round_score);
		Assert.Equal(-1, user.xp);
		Assert.Equal(-1, user.played);
		Assert.Equal(-1, user.bet_amount);
		Assert.Equal("1.5", user.extras["n"]);
	}

	[Theory]
	[InlineData(12.9f, 12)]
	[InlineData(-1f, 8)]
	public void ASessionScoreSetsTheSessionScore(float score, int expected)
	{
		PB_User user = new PB_User { session_score = 8 };

		user.copyUser(new PB_SessionScore { score = score });

		// 12.9 is cut to 12, not rounded; a score of -1 counts as unset and leaves the 8.
		Assert.Equal(expected, user.session_score);
	}

	[Theory]
	[InlineData(25f, 25f)]
	[InlineData(-1f, 3f)]
	public void ARoundScoreIsClonedIntoTheUser(float score, float roundScore)
	{
		PB_User user = new PB_User { round_score = 3, xp = 9, hp = 9, bet_amount = 9 };
		PB_RoundScore source = new PB_RoundScore { score = score, xp = 7, bet_amount = 20 };

		user.copyUser(source);

		Assert.NotSame(source, user.roundScore);
		Assert.Equal(score, user.roundScore.score);
		Assert.Equal(7, user.roundScore.xp);
		// A round score of -1 keeps the user's round_score of 3, and any other score replaces it.
		// xp and bet_amount follow the round score, and hp, which the round score does not set,
		// drops to -1.
		Assert.Equal(roundScore, user.round_score);
		Assert.Equal(7, user.xp);
		Assert.Equal(-1, user.hp);
		Assert.Equal(20, user.bet_amount);
	}

	[Fact]
	public void ASessionCopyUpdatesItsUsersInPlace()
	{
		PB_User mine = new PB_User { userId = "me" };
		PB_Session session = new PB_Session { user_1 = mine, sess_id = "s1", timeStamp = 5 };

		session.copySession(new PB_Session { user_1 = new PB_User { first_name = "Bo" }, user_2 = new PB_User { userId = "them" } });

		// copySession merges into the existing user_1 rather than replacing it, so userId "me"
		// stays and first_name "Bo" is added. user_2, absent before, is filled, and sess_id and
		// timeStamp survive a source without them.
		Assert.Same(mine, session.user_1);
		Assert.Equal("me", session.user_1.userId);
		Assert.Equal("Bo", session.user_1.first_name);
		Assert.Equal("them", session.user_2.userId);
		Assert.Equal("s1", session.sess_id);
		Assert.Equal(5, session.timeStamp);
	}

	// The same rule in the three classes: the id of the current login and mode first, then fbId,
	// then deviceId; nothing changes with neither.
	[Theory]
	[InlineData("d1", "guest", "d1", "f1", "d1", "guest")]
	[InlineData("f1", "fb", "d1", "f1", "f1", "fb")]
	[InlineData("d1", "fb", "d1", "f1", "f1", "fb")]
	[InlineData(null, null, "d1", null, "d1", "guest")]
	[InlineData(null, null, null, null, "old", "old")]
	public void SetModeFollowsTheCurrentLogin(string loginId, string loginMode, string deviceId, string fbId, string userId, string mode)
	{
		PlayblazerManager.USER_LOGIN_ID = loginId;
		PlayblazerManager.USER_LOGIN_MODE = loginMode;
		PB_Profile profile = new PB_Profile { deviceId = deviceId, fbId = fbId, userId = "old", mode = "old" };
		PB_User user = new PB_User { deviceId = deviceId, fbId = fbId, userId = "old", mode = "old" };
		PB_SessionScore score = new PB_SessionScore { deviceId = deviceId, fbId = fbId, userId = "old", mode = "old" };

		// The third row shows the login id is not copied as is: with mode "fb" and login id "d1",
		// all three objects end with the fbId "f1".
		profile.setMode();
		user.setMode();
		score.setMode();

		Assert.Equal(new[] { userId, mode }, new[] { profile.userId, profile.mode });
		Assert.Equal(new[] { userId, mode }, new[] { user.userId, user.mode });
		Assert.Equal(new[] { userId, mode }, new[] { score.userId, score.mode });
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ConsolePrintsOnTheServerChannelOnly(bool on)
	{
		if (on)
			Welderix.Util.Debug.EnableChannel(Welderix.Util.Debug.Channel.Server);
		else
			Welderix.Util.Debug.EnableChannel(Welderix.Util.Debug.Channel.All & ~Welderix.Util.Debug.Channel.Server);
		PB_User user = new PB_User { userId = "u7", roundScore = new PB_RoundScore { bet_amount = 15 }, extras = new Hashtable { { "k", "v" } } };
		// Console output is captured and put back in finally, so a throw from console cannot leave
		// later tests writing into this StringWriter.
		TextWriter stdout = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try
		{
			user.console();
		}
		finally
		{
			Console.SetOut(stdout);
		}

		Assert.Equal(on, output.ToString().Contains("userId       := u7"));
		Assert.Equal(on, output.ToString().Contains("k := v"));
		// The user's own bet_amount is unset; the 15 is only in the nested roundScore, so console
		// prints that object's fields as well.
		Assert.Equal(on, output.ToString().Contains("bet_amount   := 15"));
	}
}
