/*
 * Holds one player as seen in a session, with identity strings, stats at -1 until set, extras and
 * an optional PB_RoundScore. The three copyUser overloads merge data into it from another PB_User,
 * a PB_SessionScore or a PB_RoundScore, mostly only where the source has a value.
 * PB_Session.copySession uses the first overload for its two users. setMode follows the same rule
 * as the other setMode methods, and console logs everything, including the round score.
 */
using UnityEngine;
using System.Collections;

public class PB_User
{
	public string userId;
	public string first_name;
	public string last_name;
	public string deviceId;
	public string fbId;
	public string mode;
	public string email;
	public string state;
	public string icon_url;
	public string district;
	
	public Hashtable extras;
	
	public int level = -1;
	public int session_score = -1;
	public float round_score = -1;
	public float xp = -1;
	public float hp = -1;
	public float rp = -1;
	public int yourSessScore = -1;
	public int played = -1;
	public int wins = -1;
	public int losses = -1;
	public int bet_amount = -1;
	public PB_RoundScore roundScore;
	
	public PB_User()
	{
		userId = null;
		first_name = null;
		last_name = null;
		deviceId = null;
		fbId = null;
		mode = null;
		email = null;
		district = null;
		state = null;
		icon_url = null;
		level = -1;
		session_score = -1;
		round_score = -1;
		xp = -1;
		hp = -1;
		rp = -1;
		yourSessScore = -1;
		played = -1;
		wins = -1;
		losses = -1;
		bet_amount = -1;
		extras = null;
		roundScore = null;
	}

	/// <summary>
	/// Strings are copied only when non-null. session_score, yourSessScore and level are copied
	/// only when 0 or more, and round_score whenever it is not exactly -1, so -2.5 is copied. xp,
	/// hp, rp, played, wins, losses and bet_amount are always copied, so a source still at -1
	/// resets them.
	/// </summary>
	public void copyUser(PB_User user)
	{
		
		if(user == null)
		{
			return;
		}
		
		if(user.userId != null)
		{
			userId = string.Empty + user.userId;
		}

		if(user.first_name != null)
		{
			first_name = string.Empty + user.first_name;
		}


		if(user.last_name != null)
		{
			last_name = string.Empty + user.last_name;
		}


		if(user.deviceId != null)
		{
			deviceId = string.Empty + user.deviceId;
		}

		if(user.fbId != null)
		{
			fbId = string.Empty + user.fbId;
		}

		if(user.mode != null)
		{
			mode = string.Empty + user.mode;
		}

		if(user.email != null)
		{
			email = string.Empty + user.email;
		}

		if(user.district != null)
		{
			district = string.Empty + user.district;
		}

		if(user.state != null)
		{
			state = string.Empty + user.state;
		}

		if(user.icon_url != null)
		{
			icon_url = string.Empty + user.icon_url;
		}

		if(user.session_score >= 0) 
		{
			session_score = user.session_score;
		}
		
		if(user.yourSessScore >= 0) 
		{
			yourSessScore = user.yourSessScore;
		}
		
		if(user.round_score != -1) 
		{
			round_score = user.round_score;
		}
		
		if(user.level >= 0) 
		{
			level = user.level;
		}

		xp = user.xp;
		hp = user.hp;
		rp = user.rp;

		played = user.played;
		wins = user.wins;
		losses = user.losses;
		bet_amount = user.bet_amount;
	
		if(user.extras != null)
		{
			if(extras != null)
			{
				extras.Clear();
				extras = null;
			}
			
			extras = new Hashtable();
			// Keys must be strings and values non-null, and each value is stored as its ToString
			// text.
			foreach(string key in user.extras.Keys)
			{
				extras.Add(key, user.extras[key].ToString());
			}
		}
		
		// Shares the source's PB_RoundScore object instead of filling its own, unlike the
		// PB_RoundScore overload, so both users then point at one instance.
		if(user.roundScore != null)
		{
			roundScore = user.roundScore;
		}
	}
	
	/// <summary>
	/// Takes only the score, and only when it is 0 or more, truncated to int. 12.9 gives
	/// session_score 12, and -1 leaves session_score unchanged.
	/// </summary>
	public void copyUser(PB_SessionScore sessionScore)
	{	
		if(sessionScore == null)
		{
			return;
		}
		
		if(sessionScore.score >= 0)
		{
			session_score = (int) sessionScore.score;
		}
	}
	
	/// <summary>
	/// Fills this user's own PB_RoundScore, created on first use, through copy instead of sharing
	/// the source object. round_score takes the score unless it is exactly -1, while xp, hp and
	/// bet_amount are taken as they are.
	/// </summary>
	public void copyUser(PB_RoundScore _roundScore)
	{	
		if(_roundScore == null)
		{
			return;
		}
		
		if(roundScore == null)
		{
			roundScore = new PB_RoundScore();
		}
		
		roundScore.copy(_roundScore);
		
		if(_roundScore.score != -1)
		{
			round_score = _roundScore.score;
		}
		
		xp = _roundScore.xp;
		hp = _roundScore.hp;
		bet_amount = _roundScore.bet_amount;
	}
	

	/// <summary>
	/// Same priority as the other setMode methods. With fbId "f" set and a login matching neither
	/// id, userId becomes "f" with mode "fb".
	/// </summary>
	public void setMode()
	{
		if( deviceId != null && PlayblazerManager.USER_LOGIN_ID == deviceId && PlayblazerManager.USER_LOGIN_MODE == "guest")
		{
			userId = deviceId;
			mode = "guest";
		}
		else if( fbId != null && PlayblazerManager.USER_LOGIN_ID == fbId && PlayblazerManager.USER_LOGIN_MODE == "fb")
		{
			userId = fbId;
			mode = "fb";
		}
		else if(fbId != null)
		{
			userId = fbId;
			mode = "fb";
		}
		else if(deviceId != null)
		{
			userId = deviceId;
			mode = "guest";
		}
	}
	
	// -------------------------
	
	private void release()
	{
		// Runs from the finalizer and returns every field to null or -1.
		userId = null;
		first_name = null;
		last_name = null;
		deviceId = null;
		fbId = null;
		mode = null;
		email = null;
		state = null;
		icon_url = null;
		district = null;
		
		level = -1;
		session_score = -1;
		round_score = -1;
		xp = -1;
		hp = -1;
		rp = -1;
		yourSessScore = -1;
		played = -1;
		wins = -1;
		losses = -1;
		bet_amount = -1;

		extras = null;
		roundScore = null;
	}
	
	public void console()
	{
		PlayblazerManager.PB_DebugLog( "class        := " + this.GetType().ToString() );
		PlayblazerManager.PB_DebugLog( "userId       := " + userId );
		PlayblazerManager.PB_DebugLog( "first_name   := " + first_name );
		PlayblazerManager.PB_DebugLog( "last_name    := " + last_name );
		PlayblazerManager.PB_DebugLog( "deviceId     := " + deviceId );
		PlayblazerManager.PB_DebugLog( "fbId         := " + fbId );
		PlayblazerManager.PB_DebugLog( "mode         := " + mode );
		PlayblazerManager.PB_DebugLog( "email        := " + email );
		PlayblazerManager.PB_DebugLog( "district     := " + district );
		PlayblazerManager.PB_DebugLog( "state        := " + state );
		PlayblazerManager.PB_DebugLog( "icon_url     := " + icon_url );
		PlayblazerManager.PB_DebugLog( "xp           := " + xp );
		PlayblazerManager.PB_DebugLog( "hp           := " + hp );
		PlayblazerManager.PB_DebugLog( "rp           := " + rp );
		PlayblazerManager.PB_DebugLog( "level        := " + level );
		PlayblazerManager.PB_DebugLog( "sess_score   := " + session_score );
		PlayblazerManager.PB_DebugLog( "round_score  := " + round_score );
		PlayblazerManager.PB_DebugLog( "yourSessScore   := " + yourSessScore );
		PlayblazerManager.PB_DebugLog( "played       := " + played );
		PlayblazerManager.PB_DebugLog( "wins         := " + wins );
		PlayblazerManager.PB_DebugLog( "losses       := " + losses );
		PlayblazerManager.PB_DebugLog( "bet_amount   := " + bet_amount );
		
		if(extras != null)
		{
			PlayblazerManager.PB_DebugLog( "---------- extras ----------" );
			PlayblazerManager.PB_DebugLog( extras );
			PlayblazerManager.PB_DebugLog( "----------------------------");
		}
		
		if(roundScore != null)
		{
			roundScore.console();
		}
	}

	~PB_User()
	{
		release();
	}
}
