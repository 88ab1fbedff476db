using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The backend server stand-in and the `send` command: a request of a kind with its data, prepared
/// and sent through PlayblazerManager, then its result table printed.
/// </summary>
public static class Backend
{
	static BackendServer server;

	/// <summary>Starts the server stand-in once, points BASE_URL at it and puts a PlayblazerManager in
	/// the scene when there is none.</summary>
	public static void Start()
	{
		if (server == null)
			server = BackendServer.Start(PlayblazerManager.APP_ID, PlayblazerManager.SECRET_KEY);
		PlayblazerManager.BASE_URL = server.Url;
		if (PlayblazerManager.Instance == null)
			Host.Create<PlayblazerManager>("PlayblazerManager");
	}

	public static void Send(string kind, string json)
	{
		PlayblazerRequest type;
		if (!Enum.TryParse(kind, out type) || type == PlayblazerRequest.PB_NONE)
		{
			Console.WriteLine("unknown request kind: " + kind);
			return;
		}
		object result = null;
		PB_Request request = new PB_Request(type, r => result = r, r => result = r);
		try
		{
			request.PrepareRequest(PlayblazerManager.JsonToHashTable(json));
		}
		catch (Exception e)
		{
			Console.WriteLine("send " + kind + ": bad data: " + e.Message);
			return;
		}
		PlayblazerManager.Instance.SendRequest(request);
		while (request.getStatus() != PB_Request.PB_requestState.DONE)
			Host.Frame();
		Console.WriteLine("send " + kind + " (" + request.GetTimeTaken().ToString("0.00") + " s):");
		Hashtable table = result as Hashtable;
		if (table == null)
		{
			Console.WriteLine("  " + result);
			return;
		}
		List<string> keys = new List<string>();
		foreach (object key in table.Keys)
			keys.Add(key.ToString());
		keys.Sort(StringComparer.Ordinal);
		foreach (string key in keys)
			Console.WriteLine("  " + key + ": " + table[key]);
	}
}
