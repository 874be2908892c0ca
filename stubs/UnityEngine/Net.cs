// Stand-in for Unity's WWW and WWWForm (UnityEngine): real HTTP through HttpClient. A form of plain fields posts
// url-encoded, one with binary data posts multipart/form-data; a request is registered with EngineHost so its
// reply is in before the next frame runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<Tuple<string, byte[], string, string>> files = new List<Tuple<string, byte[], string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			files.Add(Tuple.Create(fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
		}

		internal HttpContent Content()
		{
			if (files.Count == 0) return new FormUrlEncodedContent(fields);
			var multipart = new MultipartFormDataContent();
			foreach (var f in fields) multipart.Add(new StringContent(f.Value, Encoding.UTF8), f.Key);
			foreach (var f in files)
			{
				var part = new ByteArrayContent(f.Item2);
				part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.Item4);
				multipart.Add(part, f.Item1, f.Item3);
			}
			return multipart;
		}
	}

	/// <summary>A GET (url only) or POST (with a form); yield it to wait for the reply.</summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(14) };
		volatile bool done;
		byte[] body = new byte[0];
		Texture2D textureValue;

		public WWW(string url) : this(url, null) { }
		public WWW(string url, WWWForm form)
		{
			this.url = url;
			var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (form != null) request.Content = form.Content();
			EngineHost.RegisterPending(() => done);
			Task.Run(() => Send(request));
		}

		async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await client.SendAsync(request))
				{
					body = await response.Content.ReadAsByteArrayAsync();
					responseHeaders = response.Headers.Concat(response.Content.Headers)
						.ToDictionary(h => h.Key.ToUpperInvariant(), h => string.Join(", ", h.Value));
					responseHeaders["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e is TaskCanceledException ? "Request timeout" : e.GetBaseException().Message;
			}
			finally { done = true; }
		}

		public string url { get; private set; }
		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1f : 0f; } }
		/// <summary>null when the request succeeded.</summary>
		public string error { get; private set; }
		public byte[] bytes { get { return body; } }
		public string text { get { return Encoding.UTF8.GetString(body); } }
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
		/// <summary>Art is not decoded here: a blank texture.</summary>
		public Texture2D texture { get { return textureValue ?? (textureValue = new Texture2D(8, 8)); } }
		public override bool keepWaiting { get { return !done; } }
		public void Dispose() { }
	}
}
