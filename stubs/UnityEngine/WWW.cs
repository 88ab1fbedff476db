// Stand-in for the engine's web requests (WWW, WWWForm): a WWW sends real HTTP and finishes inside
// its constructor, so isDone is already true when a coroutine yields it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		/// <summary>The fields url-encoded, in the order added, as the body of a POST.</summary>
		public byte[] data
		{
			get
			{
				List<string> pairs = new List<string>();
				foreach (KeyValuePair<string, string> f in fields)
					pairs.Add(WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value));
				return Encoding.UTF8.GetBytes(string.Join("&", pairs));
			}
		}
	}

	public class WWW
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };

		public bool isDone { get; private set; }
		public string text { get; private set; }
		/// <summary>Null on success; the HTTP status or the connection's failure otherwise.</summary>
		public string error { get; private set; }

		/// <summary>A GET.</summary>
		public WWW(string url) : this(url, null) { }

		/// <summary>A POST of the form's fields (a GET when form is null).</summary>
		public WWW(string url, WWWForm form)
		{
			HttpRequestMessage message = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (form != null)
			{
				message.Content = new ByteArrayContent(form.data);
				message.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
			}
			text = "";
			try
			{
				using (HttpResponseMessage response = client.Send(message))
				{
					text = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
					if (!response.IsSuccessStatusCode)
						error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
			{
				error = e.Message;
			}
			isDone = true;
		}

		/// <summary>Form encoding: a space is '+', other reserved characters %xx.</summary>
		public static string EscapeURL(string s) { return HttpUtility.UrlEncode(s); }
	}
}
