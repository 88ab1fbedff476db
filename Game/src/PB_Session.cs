/*
 * Holds one session between two users, with its id, start and end times, timestamp and extras.
 * copySession merges another session into this one, copying users through PB_User.copyUser and
 * rebuilding extras as string values. console logs the session and then each user.
 */
using UnityEngine;
using System.Collections;

public class PB_Session 
{
	public PB_User user_1;
	public PB_User user_2;
	
	public string sess_id;
	public string start_time;
	public string end_time;
	
	public long timeStamp = -1;
	
	public Hashtable extras;
	
	public PB_Session() 
	{
		user_1 = null;
		user_2 = null;
		sess_id = null;
		start_time = null;
		end_time = null;
		timeStamp = -1;
		extras = null;
	}

	private void release() 
	{
		user_1 = null;
		user_2 = null;
		sess_id = null;
		start_time = null;
		end_time = null;
		timeStamp = -1;
		extras = null;
	}
	
	/// <summary>
	/// Merges rather than replaces. A null session does nothing, and null fields and a negative
	/// timeStamp leave the current values. Users are merged into the existing PB_User objects,
	/// which are created when missing, so fields a source user leaves unset stay as they were.
	/// </summary>
	public void copySession(PB_Session session)
	{
		if(session == null)
		{
			return;
		}
		
		if(session.user_1 != null)
		{
			if(user_1 == null)
			{
					user_1 = new PB_User();
			}
			user_1.copyUser(session.user_1);
		}
				
		if(session.user_2 != null)
		{
			if(user_2 == null)
			{
					user_2 = new PB_User();
			}
			user_2.copyUser(session.user_2);
		}
				
		if(session.sess_id != null)
		{
			sess_id = string.Empty + session.sess_id;
		}
				
		if(session.start_time != null)
		{
			start_time = string.Empty + session.start_time;
		}
				
		if(session.end_time != null)
		{
			end_time = string.Empty + session.end_time;
		}
				
		if(session.timeStamp >= 0)
		{
			timeStamp = session.timeStamp;
		}
		
		if(session.extras != null)
		{
			if(extras != null)
			{
				extras.Clear();
				extras = null;
			}
			
			extras = new Hashtable();
			// Keys must be strings and values non-null, since each key is cast and each value is
			// stored as its ToString text.
			foreach(string key in session.extras.Keys)
			{
				extras.Add(key, session.extras[key].ToString());
			}
		}
	}
	
	public void console()
	{
		PlayblazerManager.PB_DebugLog( "class        := " + this.GetType().ToString() );
		PlayblazerManager.PB_DebugLog( "sess_id      := " + sess_id );
		PlayblazerManager.PB_DebugLog( "start_time   := " + start_time );
		PlayblazerManager.PB_DebugLog( "end_time     := " + end_time );
		PlayblazerManager.PB_DebugLog( "timeStamp    := " + timeStamp);

		if(user_1 != null)
		{
			user_1.console();		
		}
		
		if(user_2 != null)
		{
			user_2.console();		
		}
		
		if(extras != null)
		{
			PlayblazerManager.PB_DebugLog( "---------- extras ----------" );
			PlayblazerManager.PB_DebugLog( extras );
			PlayblazerManager.PB_DebugLog( "----------------------------");
		}
	}
	
	~PB_Session()
	{
		release();
	}
}
