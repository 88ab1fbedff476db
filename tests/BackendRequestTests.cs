/*
 * Checks how PB_Request turns a kind and a Hashtable of arguments into a URL and a form, and what
 * ParseRequestResponse carries into its result. Each test gets its own BackendServer, started with
 * the manager's app id and secret key, points PlayblazerManager.BASE_URL at it and creates the
 * manager through Host; Dispose stops the server. Prepare parses JSON into the argument table,
 * overlays optional keys and prepares the request. Fields decodes the form, asserts that
 * secret_key comes first and returns the remaining pairs in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web;
using UnityEngine;
using Xunit;

// Preparing a request (url and form) for each kind.
public class BackendRequestTests : IDisposable
{
	// Every key that some kind requires, and nothing optional but amount, device_id and gift.
	const string Common = "{\"mode\":\"guest\",\"userId\":\"a b\",\"token\":\"t\",\"oppn_mode\":\"fb\",\"oppn_userId\":\"o1\","
		+ "\"score\":12,\"sessId\":\"S1\",\"type\":\"weekly\",\"device_id\":\"d1\",\"msg\":\"hi\",\"push\":1,\"amount\":5,"
		+ "\"sessions\":\"S1,S2\",\"gift\":\"g1\",\"request_id\":\"r1\",\"resp\":\"accept\",\"to_userId\":\"u2\",\"to_mode\":\"fb\"}";

	/// <summary>
	/// xUnit builds a new instance for each test, so every test runs against its own server.
	/// </summary>
	readonly BackendServer server;

	public BackendRequestTests()
	{
		Host.Reset();
		server = BackendServer.Start(PlayblazerManager.APP_ID, PlayblazerManager.SECRET_KEY);
		PlayblazerManager.BASE_URL = server.Url;
		// Host.Create makes the manager's GameObject, fills its null public Component fields and
		// runs Awake, as a scene load would.
		Host.Create<PlayblazerManager>("PlayblazerManager");
	}

	public void Dispose() { server.Stop(); }

	internal static PB_Request Prepare(PlayblazerRequest kind, string json, string extraJson = null)
	{
		Hashtable data = PlayblazerManager.JsonToHashTable(json);
		if (extraJson != null)
			foreach (DictionaryEntry e in PlayblazerManager.JsonToHashTable(extraJson))
				data[e.Key] = e.Value;
		PB_Request request = new PB_Request(kind, null, null);
		request.PrepareRequest(data);
		return request;
	}

	// The form's fields as sent, decoded, after its leading secret_key; null when there is no form.
	internal static string Fields(PB_Request request)
	{
		WWWForm form = request.getWWWForm();
		if (form == null)
			return null;
		// ParseQueryString undoes the form encoding, so the userId "a b", sent as "a+b", reads
		// back as "a b". A key sent twice would show once, with its values joined by commas.
		var fields = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(form.data));
		// NameValueCollection keeps keys in the order they were first added, so index 0 is the
		// form's first field.
		Assert.Equal("secret_key", fields.GetKey(0));
		Assert.Equal(PlayblazerManager.SECRET_KEY, fields[0]);
		List<string> rest = new List<string>();
		for (int i = 1; i < fields.Count; i++)
			rest.Add(fields.GetKey(i) + "=" + fields[i]);
		return string.Join("&", rest);
	}

	[Fact]
	public void APreparedRequestIsAcceptedByTheServer()
	{
		PB_Request request = BackendSendTests.Request(PlayblazerRequest.PB_CREATE_PROFILE, "{\"mode\":\"guest\",\"userId\":\"a b\",\"attribs\":{\"level\":3}}");
		// The request is sent to the running local server, which answers with status ok.
		Hashtable result = BackendSendTests.Send(request, true);

		Assert.True(request.isValid());
		// The userId "a b" is escaped to "a+b" inside the path.
		Assert.Equal(server.Url + PlayblazerManager.APP_ID + "/profile/guest/a+b/new", request.getUrl());
		Assert.Equal("attrib:level=3", Fields(request));
		Assert.Equal("ok", result["status"]);
	}

	// The secret key goes in the query and there is no form: the request is a GET.
	[Theory]
	[InlineData(PlayblazerRequest.PB_GET_PROFILE, "profile/guest/a+b")]
	[InlineData(PlayblazerRequest.PB_GET_PROFILE_SCORES, "scores/profile/guest/a+b")]
	[InlineData(PlayblazerRequest.PB_GET_WALLET_CURRENCY, "wallet/guest/a+b")]
	[InlineData(PlayblazerRequest.PB_GET_WEEKLY_RESULTS, "leagues/last/results/guest/a+b")]
	[InlineData(PlayblazerRequest.PB_GET_CURRENT_TIME, "timer/current_time")]
	[InlineData(PlayblazerRequest.PB_GET_LEAGUE_TIME, "leagues/current/time_remaining")]
	public void QueryKindsHaveTheKeyInTheUrlAndNoForm(PlayblazerRequest kind, string path)
	{
		// Common holds the keys of every kind. The query kinds use at most mode and userId, and
		// put the secret key in the query instead of a form.
		PB_Request request = Prepare(kind, Common);

		Assert.True(request.isValid());
		// The expected URL ends with "?secret_key=" and the key, with no other query parameters.
		Assert.Equal(server.Url + PlayblazerManager.APP_ID + "/" + path + "?secret_key=" + PlayblazerManager.SECRET_KEY, request.getUrl());
		Assert.Null(request.getWWWForm());
	}

	// The secret key is the form's first field, then the kind's required fields; optional ones only
	// when given (here amount, device_id and gift are given).
	[Theory]
	// profile/{mode}/{id}...
	[InlineData(PlayblazerRequest.PB_CREATE_PROFILE, "profile/guest/a+b/new", "")]
	[InlineData(PlayblazerRequest.PB_UPDATE_PROFILE, "profile/guest/a+b", "")]
	[InlineData(PlayblazerRequest.PB_SET_USER_LOGIN, "profile/guest/a+b/login", "ua:device_id=d1")]
	[InlineData(PlayblazerRequest.PB_SET_USER_LOGOUT, "profile/guest/a+b/logout", "")]
	[InlineData(PlayblazerRequest.PB_MIGRATE_PROFILE, "profile/guest/a+b/migrate", "to:id=u2&to:mode=fb")]
	[InlineData(PlayblazerRequest.PB_LIST_PROFILES, "profile/details", "input_fmt=json&users=[]")]
	// social/...
	[InlineData(PlayblazerRequest.PB_SET_FB_TOKEN, "social/graph/guest/a+b/token", "token=t")]
	[InlineData(PlayblazerRequest.PB_GET_FRIEND_LIST, "social/graph/guest/a+b", "")]
	[InlineData(PlayblazerRequest.PB_PUBLISH_MESSAGE, "social/publish/guest/a+b/post", "to:id=a b&to:mode=guest&template=single-line")]
	// notifications/...
	[InlineData(PlayblazerRequest.PB_GET_NOTIFICATIONS, "notifications/guest/a+b", "")]
	[InlineData(PlayblazerRequest.PB_POST_NOTIFICATION, "notifications/guest/a+b/post", "msg=hi&push=1")]
	[InlineData(PlayblazerRequest.PB_REGISTER_DEVICE_TOKEN, "notifications/push/guest/a+b/register", "os=android&device_id=d1")]
	[InlineData(PlayblazerRequest.PB_UN_REGISTER_DEVICE_TOKEN, "notifications/push/guest/a+b/unregister", "os=android")]
	// sessions and challenges
	[InlineData(PlayblazerRequest.PB_GET_RANDOM_PROFILES, "lobby/guest/a+b/random", "")]
	[InlineData(PlayblazerRequest.PB_SEND_NEW_CHALLENGE, "session/challenge/guest/a+b/new", "oppn:id=o1&oppn:mode=fb&score=12")]
	[InlineData(PlayblazerRequest.PB_CHECK_CHALLENGE_POSSIBLITY, "session/challenge/guest/a+b/check", "oppn:id=o1&oppn:mode=fb")]
	[InlineData(PlayblazerRequest.PB_SEND_CHALLENGE_REPLY, "session/challenge/S1/guest/a+b/reply", "score=12")]
	[InlineData(PlayblazerRequest.PB_DELETE_SESSION, "session/S1/guest/a+b/delete", "")]
	[InlineData(PlayblazerRequest.PB_BULK_DELETE_SESSIONS, "session/guest/a+b/bulk_delete", "sessions=S1,S2")]
	// scores and leaderboards
	[InlineData(PlayblazerRequest.PB_SET_PROFILE_SCORES, "scores/profile/guest/a+b/set", "")]
	[InlineData(PlayblazerRequest.PB_GET_USER_LEADERBOARD, "leaderboards/user/guest/a+b", "type=weekly")]
	[InlineData(PlayblazerRequest.PB_GET_GLOBAL_LEADERBOARD, "leaderboards", "type=weekly")]
	// wallet and gifts
	[InlineData(PlayblazerRequest.PB_CREDIT_WALLET_CURRENCY, "wallet/guest/a+b/credit", "amount=5")]
	[InlineData(PlayblazerRequest.PB_DEBIT_WALLET_CURRENCY, "wallet/guest/a+b/debit", "amount=5")]
	[InlineData(PlayblazerRequest.PB_SEND_GIFT_REQUEST, "gifts/guest/a+b/request/new", "custom:gift=g1")]
	[InlineData(PlayblazerRequest.PB_GET_GIFT_REQUEST_LIST, "gifts/guest/a+b/list", "")]
	[InlineData(PlayblazerRequest.PB_REPLY_GIFT_REQUEST, "gifts/guest/a+b/request/reply", "request_id=r1&resp=accept&custom:gift=g1")]
	public void FormKindsPostTheKeyAndTheirFields(PlayblazerRequest kind, string path, string fields)
	{
		// The same Common serves every kind, so each row shows which keys that kind picks. Debit
		// posts only amount=5, and unregister leaves out the device_id that register posts.
		// Publish takes to:id and to:mode from userId and mode rather than to_userId.
		// List-profiles with no users posts users=[] with input_fmt=json.
		PB_Request request = Prepare(kind, Common);

		Assert.True(request.isValid());
		Assert.Equal(server.Url + PlayblazerManager.APP_ID + "/" + path, request.getUrl());
		Assert.Equal(fields, Fields(request));
	}

	[Theory]
	[InlineData(PlayblazerRequest.PB_CREATE_PROFILE, "{\"attribs\":{\"level\":3}}", "attrib:level=3")]
	[InlineData(PlayblazerRequest.PB_UPDATE_PROFILE, "{\"attribs\":{\"name\":\"x y\"}}", "attrib:name=x y")]
	[InlineData(PlayblazerRequest.PB_SET_PROFILE_SCORES, "{\"attribs\":{\"xp\":10}}", "xp=10")]
	[InlineData(PlayblazerRequest.PB_SET_USER_LOGIN, "{\"platform\":\"android\",\"app_ver\":\"1.0\",\"oem_str\":\"o\"}",
		"ua:platform=android&ua:app_ver=1.0&ua:device_id=d1&ua:oem_str=o")]
	[InlineData(PlayblazerRequest.PB_SET_FB_TOKEN, "{\"expires\":100,\"delayed\":1}", "token=t&expires=100&delayed=1")]
	[InlineData(PlayblazerRequest.PB_GET_RANDOM_PROFILES, "{\"exclude_friends\":1,\"limit\":5,\"compare\":\"level\",\"delta\":2,\"epsilon\":3}",
		"exclude_friends=1&limit=5&compare=level&delta=2&epsilon=3")]
	[InlineData(PlayblazerRequest.PB_SEND_NEW_CHALLENGE, "{\"custom\":{\"district\":\"d2\"},\"send_notification\":0,\"bet_amount\":50}",
		"oppn:id=o1&oppn:mode=fb&score=12&custom:district=d2&send_notification=1&bet=1&bet_amount=50")]
	[InlineData(PlayblazerRequest.PB_SEND_CHALLENGE_REPLY, "{\"custom\":{\"arrows\":4}}", "score=12&custom:arrows=4")]
	[InlineData(PlayblazerRequest.PB_PUBLISH_MESSAGE, "{\"message\":\"m\",\"template\":\"pic-description\",\"picture\":\"p\",\"caption\":\"c\"}",
		"to:id=a b&to:mode=guest&message=m&template=pic-description&picture=p&caption=c")]
	[InlineData(PlayblazerRequest.PB_GET_FRIEND_LIST, "{\"limit\":5,\"start\":2,\"show\":\"all\"}", "limit=5&start=2&show=all")]
	[InlineData(PlayblazerRequest.PB_GET_GIFT_REQUEST_LIST, "{\"limit\":5,\"start\":2,\"sort\":\"new\"}", "limit=5&start=2&sort=new")]
	[InlineData(PlayblazerRequest.PB_SEND_GIFT_REQUEST, "{\"expiry\":60}", "custom:gift=g1&expiry=60")]
	public void OptionalFieldsArePostedWhenGiven(PlayblazerRequest kind, string extraJson, string fields)
	{
		// Each extra key shows one rule. Set-profile-scores posts attribs without the attrib:
		// prefix, and the login's device_id from Common goes between ua:app_ver and ua:oem_str. A
		// new challenge posts send_notification=1 even when 0 is given, and adds bet=1 before
		// bet_amount.
		Assert.Equal(fields, Fields(Prepare(kind, Common, extraJson)));
	}

	[Fact]
	public void ListProfilesPostsEachUserTrimmed()
	{
		// users maps an id to a mode, both with spaces around them.
		PB_Request request = Prepare(PlayblazerRequest.PB_LIST_PROFILES, "{\"users\":{\" u1 \":\" fb \"}}");
		var fields = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(request.getWWWForm().data));

		// The form's users field is a JSON array of objects with id and mode, here one entry with
		// both trimmed.
		LitJson.JsonData users = LitJson.JsonMapper.ToObject(fields["users"]);
		Assert.Equal(1, users.Count);
		Assert.Equal("u1", (string)users[0]["id"]);
		Assert.Equal("fb", (string)users[0]["mode"]);
	}

	// The wallet and session kinds carry extraInfo into the result table; the others carry none.
	[Theory]
	[InlineData(PlayblazerRequest.PB_CREDIT_WALLET_CURRENCY, "{\"extraInfo\":\"coins\"}", "coins")]
	[InlineData(PlayblazerRequest.PB_CREDIT_WALLET_CURRENCY, null, "5")]
	[InlineData(PlayblazerRequest.PB_DEBIT_WALLET_CURRENCY, null, "5")]
	[InlineData(PlayblazerRequest.PB_DELETE_SESSION, null, "S1")]
	[InlineData(PlayblazerRequest.PB_BULK_DELETE_SESSIONS, null, "S1,S2")]
	[InlineData(PlayblazerRequest.PB_GET_WALLET_CURRENCY, null, null)]
	public void ExtraInfoComesBackInTheResult(PlayblazerRequest kind, string extraJson, string extraInfo)
	{
		// A bare ok reply is enough. Credit without extraInfo reports Common's amount 5 as the
		// string "5", and a given extraInfo of "coins" takes its place. The delete kinds report
		// the session ids, and get-wallet reports none.
		Hashtable result = (Hashtable)Prepare(kind, Common, extraJson).ParseRequestResponse("{\"status\":\"ok\"}");

		Assert.Equal(extraInfo, result["extraInfo"]);
	}
}
