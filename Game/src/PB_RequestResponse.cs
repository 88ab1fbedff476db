/*
 * Runs a request's lifecycle and turns its JSON replies into result tables. setStatus moves the
 * request through PB_requestState: on EXECUTING it adds the pause delegate and starts the clock,
 * and on DONE it removes the delegate and records timeTaken. cancelRequest jumps straight to DONE.
 * A reply reaches finishedWithSuccess or failedWithError, which hand a table or parsed object to
 * OnSuccess or OnFailure. The static builders and the two LitJson readers fill tables with the
 * keys request, status, type, msg and code.
 */
using System;
using System.Collections;
using UnityEngine;
using LitJson;

public partial class PB_Request
{
	public enum PB_requestState
	{
		NONE,
		PENDING,
		EXECUTING,
		DONE	
	};

	// ---------------------------------------------------

	public bool isValid()
	{
		return bIsValid;
	}
	
	/// <summary>
	/// Sets DONE directly instead of going through setStatus, so timeTaken is not recorded. After
	/// this, finishedWithSuccess returns without calling either callback.
	/// </summary>
	public void cancelRequest()
	{
		status = PB_requestState.DONE;
		bIsCanceled = true;
		removePauseDelegate();
	}
	
	public bool isCanceled()
	{
		return bIsCanceled;
	}
	
	public int getIndex()
	{
		return index;
	}
	
	public bool isManaged()
	{
		return status != PB_requestState.NONE;
	}
	
	public PlayblazerRequest getRequestType()
	{
		return request;
	}
	
	// ----------
	
	public PB_requestState getStatus()
	{
		return status;
	}
	
	/// <summary>
	/// Side effects run only when the state changes, so setting EXECUTING twice does not restart
	/// the clock. The new status is stored in any case, and PENDING and NONE carry no side effects.
	/// </summary>
	public void setStatus(PB_requestState state)
	{
		if(state != status)
		{
			switch(state)
			{
				case PB_requestState.EXECUTING:
					addPauseDelegate();
					setStartTime();
					break;
			
				case PB_requestState.DONE:
					removePauseDelegate();
					timeTaken = GetTimeElapsed();
					break;
			}
		}
		
		status = state;
	}
	
	// ----------
	
	public string getUrl()
	{
		return url;
	}
	
	public WWWForm getWWWForm()
	{
		return form;
	}
	
	// ---------
	
	public void setStartTime()
	{
		startTime = Time.realtimeSinceStartup;
		timeTaken = 0;
		pauseDelay = 0;
	}
	
	public float GetTimeTaken()
	{
		return timeTaken;
	}
	

	/// <summary>
	/// Real-time seconds since setStartTime, with pauses included. It returns 0 before any start.
	/// </summary>
	public float GetTimeElapsed()
	{
		if(startTime > 0)
		{
			return Time.realtimeSinceStartup - startTime;
		}
		else
		{
			return 0;
		}
	}
	
	public bool isTakingTimeToRespond()
	{
		
		// Unlike GetTimeElapsed, this subtracts pauseDelay. Started at 100 s and now at 160 s with
		// 10 s of pauseDelay gives 50 s, which is over the 45 s limit, so the result is true. With
		// 20 s of pauseDelay it gives 40 s and false.
		float threshold = 45.0f;
		return startTime > 0 && (Time.realtimeSinceStartup - pauseDelay - startTime) > threshold;
	}

	// ---------
	
	public void finishedWithSuccess(string jsonString)
	{
		PlayblazerManager.PB_DebugLog("finishedWithSuccess");
		
		if(bIsCanceled == true)
		{
			return;
		}
		
		// A null parse result becomes a parsing-error table for OnFailure. Only an exact Hashtable
		// has its status checked, so a subclass or any other parsed type goes straight to
		// OnSuccess.
		object res = ParseRequestResponse(jsonString);
		
		if(res != null)
		{
			if(res.GetType() == typeof(Hashtable))
			{
				Hashtable table = res as Hashtable;
					
				// The table must hold a status entry, since a missing one leaves ToString called
				// on null. Any value other than "ok" sends the same table to OnFailure.
				if(table["status"].ToString() == "ok")
				{
					if(OnSuccess != null)
					{
						OnSuccess(res);
					}
				}
				else
				{
					if(OnFailure != null)
					{
						OnFailure(res);
					}
				}
			}
			else
			{
				if(OnSuccess != null)
				{
					OnSuccess(res);
				}
			}
		}
		else
		{
			Hashtable response = getParsingErrorResponse(request);
			if(OnFailure != null)
			{
				OnFailure(response);
			}
		}
	}
	
	/// <summary>
	/// The error text is ignored; every failure here is reported as a network error with code 0.
	/// </summary>
	public void failedWithError(string error)
	{
		// Unlike finishedWithSuccess, it does not check bIsCanceled, so OnFailure still runs for a
		// canceled request.
		PlayblazerManager.PB_DebugLog("failedWithError");
		Hashtable response = getConnectionErrorResponse(request);
		if(OnFailure != null)
		{
			OnFailure(response);
		}
	}
	
	// ----------------------
	
	
	public static Hashtable getConnectionErrorResponse(PlayblazerRequest request)
	{
		Hashtable result = new Hashtable();							
		result.Add("request", request);							
		result.Add("status", "error");
		
		
		string msg = "connection error";
		int code = 0;
		
		result.Add("msg", msg);							
		result.Add("code", code);							
		result.Add("type", PlayblazerRequestError.PB_NETWORK_ERROR);							
		
		return result;
	}
	
	/// <summary>
	/// Expects the reader to sit already on a status property name and does not search for one. Any
	/// other token yields a parsing-error table.
	/// </summary>
	public Hashtable getStatusErrorResponse(JsonReader reader)
	{	
		Hashtable response = null;
		
		if(reader.Token.ToString() == "PropertyName" && reader.Value.ToString() == "status")
		{
			Hashtable result = new Hashtable();							
			result.Add("request", request);							
			
			if(extraInfo != null)
			{
				result.Add( "extraInfo", extraInfo );							
			}
			
			reader.Read();
				
			if(reader.Token.ToString() == "String" && reader.Value != null)
			{
				string resStatus = reader.Value.ToString();
				
				if(resStatus.CompareTo("ok") == 0)
				{
					result.Add("status", "ok");							
					result.Add("type", PlayblazerRequestError.PB_NO_ERROR);							
					response = result;
				}
				else if(resStatus.CompareTo("error") == 0)
				{
					result.Add("status", "error");
			
					// The error object must directly follow the status value. If the next property
					// is not "error", the table keeps only request, extraInfo and status, with no
					// msg, code or type.
					reader.Read();
					if(reader.Token.ToString() == "PropertyName" && reader.Value.ToString() == "error")
					{
						reader.Read();
					
						if(reader.Token.ToString() == "ObjectStart")
						{
							// Collects message and code and passes over other properties. A code
							// is kept only from an Int token, and a repeated message or code key
							// makes Hashtable.Add throw ArgumentException.
							while(reader.Read() && reader.Token.ToString() != "ObjectEnd")
							{
								if(reader.Token.ToString() == "PropertyName")
								{
									if(reader.Value.ToString() == "message")
									{
										reader.Read();
									
										if(reader.Token.ToString() == "String")
										{
											result.Add("msg", reader.Value.ToString());							
										}
									}
									else if(reader.Value.ToString() == "code")
									{
										reader.Read();
										
										if(reader.Token.ToString() == "Int" && reader.Value != null)
										{
											result.Add("code", Convert.ToInt32(reader.Value.ToString()));							
										}
									}
								}
							}
						}
						
						result.Add("type", PlayblazerRequestError.PB_REQUEST_RESPONSE_ERROR);										
					}
					
					response = result;					
				}
				else
				{
					// A status other than "ok" or "error" drops the partial table and reports a
					// parsing error.
					result.Clear();
					response = getParsingErrorResponse(request);
				}
			}
			else
			{
				response = getParsingErrorResponse(request);
			}
		}
		else
		{
			response = getParsingErrorResponse(request);
		}
		
		return response;
	}
	
	/// <summary>
	/// Unlike getStatusErrorResponse, it scans every token, at any depth, for the first status
	/// property, and skips one whose value is not a string. For
	/// {"status":"error","error":{"message":"m","code":5}} it yields status error, msg "m", code 5
	/// and type PB_REQUEST_RESPONSE_ERROR.
	/// </summary>
	public Hashtable getCommonResponse(string jsonString)
	{
		JsonReader reader = new JsonReader(jsonString);
		
		Hashtable response = null;
		
		bool haveResponse = false;
		
		while(haveResponse == false && reader.Read())
		{
			if(reader.Token.ToString() == "PropertyName" && reader.Value.ToString() == "status")
			{
				Hashtable result = new Hashtable();							
				result.Add("request", request);							

				if(extraInfo != null)
				{
					result.Add( "extraInfo", extraInfo );							
				}

				reader.Read();
				
				
				if(reader.Token.ToString() == "String" && reader.Value != null)
				{
					string resStatus = reader.Value.ToString();
					
					if(resStatus.CompareTo("ok") == 0)
					{
						result.Add("status", "ok");							
						result.Add("type", PlayblazerRequestError.PB_NO_ERROR);							
						
						haveResponse = true;
						response = result;
					}
					else if(resStatus.CompareTo("error") == 0)
					{
						result.Add("status", "error");
				
						reader.Read();
						if(reader.Token.ToString() == "PropertyName" && reader.Value.ToString() == "error")
						{
							reader.Read();
						
							if(reader.Token.ToString() == "ObjectStart")
							{
								while(reader.Read() && reader.Token.ToString() != "ObjectEnd")
								{
									if(reader.Token.ToString() == "PropertyName")
									{
										if(reader.Value.ToString() == "message")
										{
											reader.Read();
										
											if(reader.Token.ToString() == "String")
											{
												result.Add("msg", reader.Value.ToString());							
											}
										}
										else if(reader.Value.ToString() == "code")
										{
											reader.Read();
											
											if(reader.Token.ToString() == "Int" && reader.Value != null)
											{
												result.Add("code", Convert.ToInt32(reader.Value.ToString()));							
											}
										}
										else if( reader.Value.ToString() == "code_str")
										{
											reader.Read();
											
											if(reader.Token.ToString() == "String" && reader.Value != null)
											{
												result.Add("code_str", reader.Value.ToString());							
											}
										}
									}
								}
							}
															
							result.Add("type", PlayblazerRequestError.PB_REQUEST_RESPONSE_ERROR);										
							
						}					
						
						response = result;		
						haveResponse = true;

					}
					else
					{
						// An unknown status ends the scan without a table, and the null check
						// below turns that into a parsing error.
						result.Clear();
						haveResponse = true;
					}
				}
			}
		}
		
		// Also reached when no status property exists at all, as for an empty object.
		if(response == null)
		{
			response = getParsingErrorResponse(request);
		}
		
		return response;
	}
	
	public static Hashtable getNoDataErrorResponse(PlayblazerRequest request)
	{
		Hashtable result = new Hashtable();							
		result.Add("request", request);							
		result.Add("status", "error");
		
		string msg = "no data available";
		int code = 0;
		
		result.Add("msg", msg);							
		result.Add("code", code);							
		result.Add("type", PlayblazerRequestError.PB_NO_DATA_ERROR);							
		
		return result;
	}
	
	public static Hashtable getParsingErrorResponse(PlayblazerRequest request)
	{
		Hashtable result = new Hashtable();							
		result.Add("request", request);							
		result.Add("status", "error");
		
		string msg = "data parsing error";
		int code = 0;
		
		result.Add("msg", msg);							
		result.Add("code", code);							
		result.Add("type", PlayblazerRequestError.PB_DATA_PARSING_ERROR);							
		
		return result;
	}

	public static Hashtable getRequestResponseError(PlayblazerRequest request, int code, string msg)
	{
		Hashtable result = new Hashtable();							
		result.Add("request", request);							
		result.Add("status", "error");
		result.Add("msg", msg);							
		result.Add("code", code);							
		result.Add("type", PlayblazerRequestError.PB_REQUEST_RESPONSE_ERROR);							
		
		return result;
	}
	
	public static Hashtable getRequestResponseOk(PlayblazerRequest request, string extraInfo = null)
	{
		Hashtable result = new Hashtable();							
		result.Add("request", request);							
		result.Add("status", "ok");
		
		if(extraInfo != null)
		{
			result.Add( "extraInfo", extraInfo );							
		}
		
		result.Add("type", PlayblazerRequestError.PB_NO_ERROR);							
		
		return result;
	}	
	

	/// <summary>
	/// Runs from the finalizer. It returns the request to NONE, so isManaged reports false, and
	/// drops the callbacks, URL, form and pause delegate.
	/// </summary>
	private void release()
	{
		request = PlayblazerRequest.PB_NONE;
		OnSuccess = null;
		OnFailure = null;
		url = null;
		form = null;
		bIsValid = false;
		bIsCanceled = false;
		index = -1;
		
		status = PB_requestState.NONE;
		
		timeWhenPaused = 0f;
		pauseDelay = 0f;
		removePauseDelegate();
	}
	~PB_Request()
	{
		release();
	}
}
