/*
 * Drives PB_Request objects through PlayblazerManager against a BackendServer started for each
 * test, advancing time with Host.Frame and Host.Run, and checks the Hashtable that reaches the
 * success or failure callback. The constructor resets Host, starts the server with the manager's
 * app id and secret key, points BASE_URL at it and only then creates the manager; Dispose stops
 * that server. Request builds a request whose callbacks store their table in the static success
 * and failure fields, and Send pumps frames until the request is DONE. Some tests skip the manager
 * and feed a reply or a state straight to the request.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

// Sending through PlayblazerManager to the server stand-in, the slow-response
// check, and the example's `send` command.
public class BackendSendTests : IDisposable
{
	readonly BackendServer server;
	/// <summary>
	/// Static so that the lambdas made in the static Request can write them, and so they are shared
	/// by every instance of the class; each holds the table its callback last received, or null
	/// when that callback has not run.
	/// </summary>
	static Hashtable success, failure;

	public BackendSendTests()
	{
		Host.Reset();
		// A second server with another key may replace this one within a test, but this one is
		// still the one stopped in Dispose.
		server = BackendServer.Start(PlayblazerManager.APP_ID, PlayblazerManager.SECRET_KEY);
		PlayblazerManager.BASE_URL = server.Url;
		Host.Create<PlayblazerManager>("PlayblazerManager");
	}

	public void Dispose() { server.Stop(); }

	internal static PB_Request Request(PlayblazerRequest kind, string json)
	{
		success = failure = null;
		// The casts assume each callback receives a Hashtable; any other argument would throw
		// inside the callback.
		PB_Request request = new PB_Request(kind, r => success = (Hashtable)r, r => failure = (Hashtable)r);
		request.PrepareRequest(PlayblazerManager.JsonToHashTable(json));
		return request;
	}

	// Sends a prepared request and runs frames until it is done; the table of the callback expected.
	internal static Hashtable Send(PB_Request request, bool ok)
	{
		// Cleared again so that a callback from an earlier request in the same test is not
		// mistaken for this one's.
		success = failure = null;
		PlayblazerManager.Instance.SendRequest(request);
		// At most 10 frames; the loop stops early once the request is DONE, and if it never gets
		// there the assert below fails.
		for (int i = 0; i < 10 && request.getStatus() != PB_Request.PB_requestState.DONE; i++)
			Host.Frame();
		Assert.Equal(PB_Request.PB_requestState.DONE, request.getStatus());
		// The callback that was not expected must not have run: on ok, failure stays null;
		// otherwise success does.
		Assert.Null(ok ? failure : success);
		return ok ? success : failure;
	}

	[Fact]
	public void ARequestGoesPendingExecutingDoneAndReportsOk()
	{
		PB_Request request = Request(PlayblazerRequest.PB_GET_PROFILE, "{\"mode\":\"guest\",\"userId\":\"a b\"}");

		// SendRequest puts the request in PENDING with an index; the first frame moves it to
		// EXECUTING without a callback, and the second finishes it.
		PlayblazerManager.Instance.SendRequest(request);
		Assert.Equal(PB_Request.PB_requestState.PENDING, request.getStatus());
		Assert.True(request.getIndex() >= 0);
		Host.Frame();
		Assert.Equal(PB_Request.PB_requestState.EXECUTING, request.getStatus());
		Assert.Null(success);
		Host.Frame();
		Assert.Equal(PB_Request.PB_requestState.DONE, request.getStatus());

		Assert.Null(failure);
		Assert.Equal(PlayblazerRequest.PB_GET_PROFILE, success["request"]);
		Assert.Equal("ok", success["status"]);
		Assert.Equal(PlayblazerRequestError.PB_NO_ERROR, success["type"]);
		Assert.False(success.ContainsKey("extraInfo"));
		// Exactly one frame passes between EXECUTING and DONE, so the time taken equals Host.Step
		// to three decimal places.
		Assert.Equal(Host.Step, request.GetTimeTaken(), 3);
	}

	[Theory]
	[InlineData(PlayblazerRequest.PB_GET_PROFILE_SCORES)]
	[InlineData(PlayblazerRequest.PB_UPDATE_PROFILE)]
	public void AWrongSecretKeyIsAResponseError(PlayblazerRequest kind)
	{
		// The manager keeps its own SECRET_KEY, so this server, started with a different key,
		// answers with 403 and "invalid secret key".
		BackendServer other = BackendServer.Start(PlayblazerManager.APP_ID, "another-key");
		PlayblazerManager.BASE_URL = other.Url;
		Hashtable result = Send(Request(kind, "{\"mode\":\"guest\",\"userId\":\"u\"}"), false);
		other.Stop();

		Assert.Equal("error", result["status"]);
		Assert.Equal(PlayblazerRequestError.PB_REQUEST_RESPONSE_ERROR, result["type"]);
		Assert.Equal("invalid secret key", result["msg"]);
		Assert.Equal(403, result["code"]);
	}

	[Fact]
	public void NoServerIsANetworkError()
	{
		PlayblazerManager.BASE_URL = server.Url;
		// BASE_URL still names the stopped server, so the connection itself fails: a network error
		// with code 0 rather than a response error.
		server.Stop();
		Hashtable result = Send(Request(PlayblazerRequest.PB_GET_PROFILE, "{\"mode\":\"guest\",\"userId\":\"u\"}"), false);

		Assert.Equal("error", result["status"]);
		Assert.Equal(PlayblazerRequestError.PB_NETWORK_ERROR, result["type"]);
		Assert.Equal(0, result["code"]);
	}

	// How a reply becomes the table: the first "status" anywhere decides; an error's message, code
	// and code_str are read; anything else is a parsing error.
	[Theory]
	[InlineData("{\"data\":{\"status\":\"ok\"}}", "ok", PlayblazerRequestError.PB_NO_ERROR, null, null)]
	[InlineData("{\"status\":\"error\",\"error\":{\"message\":\"m\",\"code\":7,\"code_str\":\"E7\"}}", "error", PlayblazerRequestError.PB_REQUEST_RESPONSE_ERROR, "m", 7)]
	[InlineData("{\"status\":\"maybe\"}", "error", PlayblazerRequestError.PB_DATA_PARSING_ERROR, "data parsing error", 0)]
	[InlineData("{\"result\":1}", "error", PlayblazerRequestError.PB_DATA_PARSING_ERROR, "data parsing error", 0)]
	[InlineData("<html>busy</html>", "error", PlayblazerRequestError.PB_DATA_PARSING_ERROR, "data parsing error", 0)]
	[InlineData("", "error", PlayblazerRequestError.PB_DATA_PARSING_ERROR, "data parsing error", 0)]
	public void TheStatusOfTheReplyDecidesTheResult(string reply, string status, PlayblazerRequestError type, string msg, object code)
	{
		PB_Request request = Request(PlayblazerRequest.PB_GET_PROFILE, "{\"mode\":\"guest\",\"userId\":\"u\"}");

		// The raw reply text goes straight to the parsing, with no manager or server involved.
		request.finishedWithSuccess(reply);

		// On a missing key the Hashtable indexer gives null, which is what the ok row expects for
		// msg, code and code_str.
		Hashtable result = status == "ok" ? success : failure;
		Assert.Null(status == "ok" ? failure : success);
		Assert.Equal(status, result["status"]);
		Assert.Equal(type, result["type"]);
		Assert.Equal(msg, result["msg"]);
		Assert.Equal(code, result["code"]);
		// Only the row whose message is "m" carries code_str "E7"; every other row expects no
		// code_str at all.
		Assert.Equal(msg == "m" ? "E7" : null, result["code_str"]);
	}

	// A reader already on the "status" property: an "ok" gives the ok table.
	[Fact]
	public void AReaderOnAnOkStatusGivesTheOkTable()
	{
		LitJson.JsonReader reader = new LitJson.JsonReader("{\"status\":\"ok\"}");
		// The first Read enters the object and the second reads the property name, leaving the
		// reader just before the "status" value.
		reader.Read();
		reader.Read();

		Hashtable result = Request(PlayblazerRequest.PB_GET_PROFILE, "{\"mode\":\"guest\",\"userId\":\"u\"}").getStatusErrorResponse(reader);

		Assert.Equal("ok", result["status"]);
		Assert.Equal(PlayblazerRequestError.PB_NO_ERROR, result["type"]);
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	public void ACancelledRequestReportsNothing(int framesBeforeCancel)
	{
		// With no server, the request would fail: a failure is not reported either.
		server.Stop();
		PB_Request request = Request(PlayblazerRequest.PB_GET_PROFILE, "{\"mode\":\"guest\",\"userId\":\"u\"}");
		// With 0 frames the cancel lands while PENDING; with 1 it lands after the request has
		// moved to EXECUTING.
		PlayblazerManager.Instance.SendRequest(request);
		for (int i = 0; i < framesBeforeCancel; i++)
			Host.Frame();

		request.cancelRequest();
		// Enough time for the failed connection to finish; the request still ends DONE, but
		// neither callback runs.
		Host.Run(0.2f);

		Assert.True(request.isCanceled());
		Assert.Equal(PB_Request.PB_requestState.DONE, request.getStatus());
		Assert.Null(success);
		Assert.Null(failure);
	}

	// 45 s since EXECUTING, less the paused time, at every check.
	[Fact]
	public void TheSlowResponseCheckLeavesOutThePausedTime()
	{
		PB_Request request = Request(PlayblazerRequest.PB_GET_PROFILE, "{\"mode\":\"guest\",\"userId\":\"u\"}");
		Host.Frame();
		// The status is set by hand without sending, so the slow-response clock starts here.
		request.setStatus(PB_Request.PB_requestState.EXECUTING);

		Host.Run(30);
		Host.ApplicationPause(true);
		Host.Run(20);
		Host.ApplicationPause(false);
		Host.Run(10);
		// Trace: 30 s, then 20 s paused and left out, then 10 s, makes 40 s, under 45; asking
		// twice gives the same answer.
		Assert.False(request.isTakingTimeToRespond());
		Assert.False(request.isTakingTimeToRespond());
		// Six more seconds make 46 s, past 45.
		Host.Run(6);
		Assert.True(request.isTakingTimeToRespond());

		PB_Request fresh = Request(PlayblazerRequest.PB_GET_PROFILE, "{\"mode\":\"guest\",\"userId\":\"u\"}");
		// Made after the pause ended, so nothing is left out: 44 s is still false, and 46 s is
		// true.
		fresh.setStatus(PB_Request.PB_requestState.EXECUTING);
		Host.Run(44);
		Assert.False(fresh.isTakingTimeToRespond());
		Host.Run(2);
		Assert.True(fresh.isTakingTimeToRespond());
	}

	// The example's `send` and `quit`.
	[Fact]
	public void TheExampleSendsAndQuits()
	{
		TextReader stdin = Console.In;
		TextWriter stdout = Console.Out;
		StringWriter output = new StringWriter();
		// The third line comes after quit; the last assert checks that it is never sent.
		Console.SetIn(new StringReader("send PB_GET_PROFILE {\"mode\":\"guest\",\"userId\":\"a b\"}\nquit\nsend PB_GET_CURRENT_TIME {}\n"));
		Console.SetOut(output);
		try
		{
			Program.Main(new string[0]);
		}
		finally
		{
			// Restored in finally so that a throwing Main does not leave the console redirected
			// for later tests.
			Console.SetIn(stdin);
			Console.SetOut(stdout);
		}

		Assert.Contains("status: ok", output.ToString());
		Assert.Contains("request: PB_GET_PROFILE", output.ToString());
		Assert.DoesNotContain("PB_GET_CURRENT_TIME", output.ToString());
	}
}
