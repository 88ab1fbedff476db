// Stand-in for the game's backend server: an HTTP server on 127.0.0.1, on a free port, in this
// process. It checks only the app id and the secret key: under /<appId>/, a request whose
// secret_key (form field or query) is right gets {"status":"ok"}; any other gets a status "error"
// with a message and a code. Every reply is HTTP 200, so the client reads the error from the JSON.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

public sealed class BackendServer
{
	readonly HttpListener listener = new HttpListener();
	readonly string appId, secretKey;

	/// <summary>The server's address, ending with '/'.</summary>
	public string Url { get; private set; }

	BackendServer(string appId, string secretKey)
	{
		this.appId = appId;
		this.secretKey = secretKey;
	}

	public static BackendServer Start(string appId, string secretKey)
	{
		BackendServer server = new BackendServer(appId, secretKey);
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		server.Url = "http://127.0.0.1:" + port + "/";
		server.listener.Prefixes.Add(server.Url);
		server.listener.Start();
		new Thread(server.Serve) { IsBackground = true, Name = "BackendServer" }.Start();
		return server;
	}

	public void Stop() { listener.Close(); }

	void Serve()
	{
		while (true)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
			{
				return;
			}
			byte[] reply = Encoding.UTF8.GetBytes(Answer(context.Request));
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = reply.Length;
			context.Response.OutputStream.Write(reply, 0, reply.Length);
			context.Response.Close();
		}
	}

	string Answer(HttpListenerRequest request)
	{
		string key = request.QueryString["secret_key"];
		if (request.HasEntityBody)
		{
			string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
			NameValueCollection form = HttpUtility.ParseQueryString(body);
			if (form["secret_key"] != null)
				key = form["secret_key"];
		}
		if (!request.Url.AbsolutePath.StartsWith("/" + appId + "/"))
			return "{\"status\":\"error\",\"error\":{\"message\":\"unknown app\",\"code\":404}}";
		if (key != secretKey)
			return "{\"status\":\"error\",\"error\":{\"message\":\"invalid secret key\",\"code\":403}}";
		return "{\"status\":\"ok\"}";
	}
}
