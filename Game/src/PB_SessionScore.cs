/*
 * Holds one player's score in a session together with identity fields and extras. setMode fills
 * userId and mode, PB_User.copyUser reads the score from it, and console logs every field.
 */
using UnityEngine;
using System.Collections;

public class PB_SessionScore
{
	public string userId;
	public string first_name;
	public string last_name;
	public string deviceId;
	public string fbId;
	public string mode;
	public string email;
	public string sessId;
	public string district;
	public Hashtable extras;
	
	/// <summary>
	/// Stays -1 until set. PB_User.copyUser ignores a negative score and truncates any other score
	/// to int, so 12.9 becomes 12.
	/// </summary>
	public float score = -1;

	public PB_SessionScore()
	{
		userId = null;
		first_name = null;
		last_name = null;
		deviceId = null;
		fbId = null;
		mode = null;
		email = null;
		sessId = null;
		district = null;
		score = -1;
		extras = null;
	}
	
	/// <summary>
	/// Same priority as the other setMode methods: the id matching the current login comes first,
	/// then any fbId as "fb", then deviceId as "guest". With only deviceId "d" set and login mode
	/// "fb", userId becomes "d" with mode "guest". With neither id set, nothing changes.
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
		sessId = null;
		district = null;
		userId = null;
		first_name = null;
		last_name = null;
		deviceId = null;
		fbId = null;
		mode = null;
		email = null;
		
		score = -1;
		extras = null;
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
		PlayblazerManager.PB_DebugLog( "score        := " + score );
		PlayblazerManager.PB_DebugLog( "sessId       := " + sessId );
		
		if(extras != null)
		{
			PlayblazerManager.PB_DebugLog( "---------- extras ----------" );
			PlayblazerManager.PB_DebugLog( extras );
			PlayblazerManager.PB_DebugLog( "----------------------------");
		}
	}
	
	~PB_SessionScore()
	{
		release();
	}
}
