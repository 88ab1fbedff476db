using System;
using System.Collections;
using UnityEngine;
using LitJson;

/// <summary>
/// The backend's settings and the scene's sender: SendRequest takes a prepared PB_Request to the
/// server and reports the reply through the request's callbacks.
/// </summary>
public class PlayblazerManager : MonoBehaviour
{
	// PrepareRequest formats "{0}{1}/{2}" from these, so BASE_URL ends with '/'.
	public static string BASE_URL = "http://127.0.0.1:8080/";
	public const string APP_ID = "archery-game";
	public const string SECRET_KEY = "archery-game-key";
	
	// The current login, which every setMode compares with.
	public static string USER_LOGIN_ID = null;
	public static string USER_LOGIN_MODE = null;
	
	public static PlayblazerManager Instance;
	
	/// <summary>
	/// Raised with the app's pause and resume; executing requests follow it to leave the paused
	/// time out of their slow-response check.
	/// </summary>
	public static event Action<bool> OnPause;
	
	private int nextIndex = 0;
	
	void Awake()
	{
		Instance = this;
	}
	
	void OnApplicationPause(bool paused)
	{
		if(OnPause != null)
		{
			OnPause(paused);
		}
	}
	
	public void SendRequest(PB_Request request)
	{
		request.index = nextIndex++;
		request.setStatus(PB_Request.PB_requestState.PENDING);
		StartCoroutine(Execute(request));
	}
	
	private IEnumerator Execute(PB_Request request)
	{
		yield return null;
		
		if(request.isCanceled())
		{
			yield break;
		}
		
		request.setStatus(PB_Request.PB_requestState.EXECUTING);
		
		WWWForm form = request.getWWWForm();
		WWW www = form == null ? new WWW(request.getUrl()) : new WWW(request.getUrl(), form);
		yield return www;
		
		// A cancelled request reports nothing.
		if(!request.isCanceled())
		{
			if(www.error == null)
			{
				request.finishedWithSuccess(www.text);
			}
			else
			{
				request.failedWithError(www.error);
			}
		}
		
		request.setStatus(PB_Request.PB_requestState.DONE);
	}
	
	// ----------
	
	/// <summary>
	/// Logs on Welderix's Server channel; a Hashtable is logged one "key := value" line a key.
	/// </summary>
	public static void PB_DebugLog(object message)
	{
		Hashtable table = message as Hashtable;
		if(table != null)
		{
			foreach(DictionaryEntry entry in table)
			{
				Welderix.Util.Debug.Log(entry.Key + " := " + entry.Value, Welderix.Util.Debug.Channel.Server);
			}
		}
		else
		{
			Welderix.Util.Debug.Log(message, Welderix.Util.Debug.Channel.Server);
		}
	}
	
	/// <summary>
	/// The top-level keys of a JSON object; each value is its text: a string's characters, or the
	/// JSON of a number, object or array.
	/// </summary>
	public static Hashtable JsonToHashTable(string json)
	{
		Hashtable table = new Hashtable();
		JsonData data = JsonMapper.ToObject(json);
		foreach(string key in data.Keys)
		{
			JsonData value = data[key];
			if(value == null)
			{
				table.Add(key, null);
			}
			else
			{
				table.Add(key, value.IsString ? (string)value : value.ToJson());
			}
		}
		return table;
	}
}
