/*
 * Holds one player's profile, with its strings null and its numeric stats -1 until they are
 * filled. copyProfile merges another profile into this one: text fields are taken only when the
 * source has them, numeric stats are taken always, and sessions and extras are rebuilt as fresh
 * copies, each session through PB_Session.copySession. setMode derives userId and mode from
 * deviceId or fbId and PlayblazerManager's login id and mode. console writes the profile and its
 * sessions through PlayblazerManager.PB_DebugLog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PB_Profile
{
	public string userId;
	public string mode;
	public string first_name;
	public string last_name;
	public string deviceId;
	public string fbId;
	public string timer_id;
	public string icon_url;
	public string login_status;
	public string district;
	
	public Texture2D picture;
	
	public int level = -1;
	public int played = -1;
	public int wins = -1;
	public int losses = -1;
	public float xp = -1;
	public float hp = -1;
	public float rp = -1;
	public float level_completion = -1;
	public float currency = -1f;
	
	public Hashtable extras;
	
	public List<PB_Session> active_sessions;
	
	public PB_Profile()
	{
		userId = null;
		mode = null;
		first_name = null;
		last_name = null;
		deviceId = null;
		fbId = null;
		timer_id = null;
		icon_url = null;
		login_status = null;
		district = null;
		picture = null;
		level = -1;
		played = -1;
		wins = -1;
		losses = -1;
		xp = -1;
		hp = -1;
		rp = -1;
		level_completion = -1;
		currency = -1f;
		active_sessions = null;
		extras = null;
	}
	
	/// <summary>
	/// Merges rather than replaces. A null profile changes nothing, and a null source string keeps
	/// the current value, so copying a source whose first_name is null over "abc" keeps "abc". The
	/// numeric stats are not checked, so a source still at -1 resets them to -1.
	/// </summary>
	public void copyProfile(PB_Profile profile)
	{
		if(profile != null)
		{
			if(profile.userId != null)
			{
				userId = string.Empty + profile.userId;
			}
			
			if(profile.mode != null)
			{
				mode = string.Empty + profile.mode;
			}
			
			if(profile.first_name != null)
			{
				first_name = string.Empty + profile.first_name;
			}
			
			if(profile.last_name != null)
			{
				last_name = string.Empty + profile.last_name;
			}
			
			if(profile.deviceId != null)
			{
				deviceId = string.Empty + profile.deviceId;
			}
			
			if(profile.fbId != null)
			{
				fbId = string.Empty + profile.fbId;
			}
			
			if(profile.timer_id != null)
			{
				timer_id = string.Empty + profile.timer_id;
			}
			
			if(profile.login_status != null)
			{
				login_status = string.Empty + profile.login_status;
			}
			
			if(profile.district != null)
			{
				district = string.Empty + profile.district;
			}
			
			if(profile.icon_url != null)
			{
				icon_url = null;
				icon_url = string.Format(profile.icon_url, new object[0]);
			}
			
			// Goes through setPicture, so a null source picture, or one under 30 pixels on a side,
			// leaves the current picture in place.
			setPicture(profile.picture);
				
			level = profile.level;
			played = profile.played;
			wins = profile.wins;
			losses = profile.losses;
			xp = profile.xp;
			hp = profile.hp;
			rp = profile.rp;			
			level_completion = profile.level_completion;			
			currency = profile.currency;
			
			
			// A null source list keeps the current sessions. Otherwise Clear empties the old list
			// object itself, which anyone else holding it will see, and a list of new PB_Session
			// instances filled by copySession replaces it.
			if(profile.active_sessions != null)
			{
				if(active_sessions != null)
				{
					active_sessions.Clear();
					active_sessions = null;
				}
				active_sessions = new List<PB_Session>();
				
				foreach(PB_Session session in profile.active_sessions)
				{
					PB_Session sessionRef = new PB_Session();
					sessionRef.copySession(session);
					
					active_sessions.Add(sessionRef);
				}
			}
				
			
			// As with sessions, a null source keeps the current extras. Keys must be strings and
			// values non-null, since each key is cast in the foreach and each value is stored as
			// its ToString text, so 5 becomes "5".
			if(profile.extras != null)
			{
				if(extras != null)
				{
					extras.Clear();
					extras = null;
				}
				extras = new Hashtable();
				
				foreach(string key in profile.extras.Keys)
				{
					extras.Add(key, profile.extras[key].ToString());
				}
			}
		}
	}
	
	/// <summary>
	/// Keeps the current picture when pic is null or narrower or shorter than 30 pixels: a 29x64
	/// texture is ignored and a 30x30 one is stored. The texture is held by reference, not
	/// duplicated.
	/// </summary>
	public void setPicture(Texture2D pic)
	{
		if(pic != null && pic.width >= 30 && pic.height >= 30)
		{
			if(picture != null)
			{
				picture = null;
			}
	
			
			picture = pic;
		}
	}
	
	/// <summary>
	/// Prefers the id that matches the current login: deviceId when the login is that device as
	/// "guest", or fbId when it is that fbId as "fb". Failing both, any fbId wins over deviceId.
	/// With deviceId "d", fbId "f", login id "d" and login mode "fb", the first two checks fail and
	/// userId becomes "f" with mode "fb". With neither id set, userId and mode stay as they were.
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
	
	// ------
	
	private void release()
	{
		// Called only from the finalizer below.
		userId = null;
		mode = null;
		first_name = null;
		last_name = null;
		deviceId = null;
		timer_id = null;
		icon_url = null;
		login_status = null;
		district = null;
		level = -1;
		played = -1;
		wins = -1;
		losses = -1;
		xp = -1;
		hp = -1;
		level_completion = -1;
		rp = -1f;
		currency = -1f;
		picture = null;
		active_sessions = null;
		extras = null;
	}
	
	public void console()
	{
		PlayblazerManager.PB_DebugLog( "class := " + this.GetType().ToString() );
		PlayblazerManager.PB_DebugLog( "userId := " + userId );
		PlayblazerManager.PB_DebugLog( "mode := " + mode );
		PlayblazerManager.PB_DebugLog( "first_name := " + first_name );
		PlayblazerManager.PB_DebugLog( "last_name := " + last_name );
		PlayblazerManager.PB_DebugLog( "deviceId := " + deviceId );
		PlayblazerManager.PB_DebugLog( "timer_id := " + timer_id );
		PlayblazerManager.PB_DebugLog( "icon_url := " + icon_url );
		PlayblazerManager.PB_DebugLog( "login_status := " + login_status );
		PlayblazerManager.PB_DebugLog( "district := " + district );
		PlayblazerManager.PB_DebugLog( "level := " + level );
		PlayblazerManager.PB_DebugLog( "played := " + played );
		PlayblazerManager.PB_DebugLog( "wins := " + wins );
		PlayblazerManager.PB_DebugLog( "looses := " + losses );
		PlayblazerManager.PB_DebugLog( "xp := " + xp );
		PlayblazerManager.PB_DebugLog( "hp := " + hp );
		PlayblazerManager.PB_DebugLog( "rp := " + rp );
		PlayblazerManager.PB_DebugLog( "level_completion     := " + level_completion );
		PlayblazerManager.PB_DebugLog( "currency := " + currency );
		PlayblazerManager.PB_DebugLog( "picture := " + picture );
		
		if(extras != null)
		{
			PlayblazerManager.PB_DebugLog( "---------- extras ----------" );
			PlayblazerManager.PB_DebugLog( extras );
			PlayblazerManager.PB_DebugLog( "----------------------------");
		}
		
		if(active_sessions != null)
		{
			// Each session's console logs its own users in turn, so one call dumps the whole
			// nested profile.
			foreach(PB_Session session in active_sessions)
			{
				session.console();
			}
		}
	}
	
	~PB_Profile()
	{
		release();
	}
}
