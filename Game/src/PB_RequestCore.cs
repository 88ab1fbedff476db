using System;
using UnityEngine;
using LitJson;

/// <summary>
/// The request's state and callbacks; PrepareRequest (PB_Request.cs) fills url and form, and
/// PlayblazerManager sends it and reports the reply through finishedWithSuccess or failedWithError.
/// </summary>
public partial class PB_Request
{
	private PlayblazerRequest request;
	private bool bIsValid = false;
	internal int index = -1;
	private PB_requestState status = PB_requestState.NONE;
	private string url = null;
	private WWWForm form = null;
	private string extraInfo = null;
	private bool bIsCanceled = false;
	
	private float startTime = 0f;
	private float timeTaken = 0f;
	private float pauseDelay = 0f;
	private float timeWhenPaused = 0f;
	
	private Action<object> OnSuccess;
	private Action<object> OnFailure;
	
	public PB_Request(PlayblazerRequest request, Action<object> onSuccess, Action<object> onFailure)
	{
		this.request = request;
		OnSuccess = onSuccess;
		OnFailure = onFailure;
	}
	
	/// <summary>
	/// The reply's status table; null when the reply is not JSON, which finishedWithSuccess reports
	/// as a parsing error.
	/// </summary>
	public object ParseRequestResponse(string jsonString)
	{
		try
		{
			return getCommonResponse(jsonString);
		}
		catch(JsonException)
		{
			return null;
		}
	}
	
	// ---------
	
	private void addPauseDelegate()
	{
		PlayblazerManager.OnPause -= onApplicationPause;
		PlayblazerManager.OnPause += onApplicationPause;
	}
	
	private void removePauseDelegate()
	{
		PlayblazerManager.OnPause -= onApplicationPause;
	}
	
	private void onApplicationPause(bool paused)
	{
		if(paused)
		{
			timeWhenPaused = Time.realtimeSinceStartup;
		}
		else if(timeWhenPaused > 0)
		{
			pauseDelay += Time.realtimeSinceStartup - timeWhenPaused;
			timeWhenPaused = 0f;
		}
	}
}
