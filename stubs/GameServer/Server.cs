// Stand-in for the game's web server host: an HttpListener on 127.0.0.1 at a free port, run in-process by the
// start and the tests. Start points the game (GameGlobals' addresses) and the SDK (MelveLor's account server
// addresses) at it; paths beginning "/account/" go to AccountServer, every other path to GameEndpoints.
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace GameServer
{
	public static class Server
	{
		static HttpListener listener;
		static string baseUrl;

		/// <summary>showPolicy.php answers this: true puts the privacy policy button in place of skip-tutorial.</summary>
		public static bool ShowPolicy;
		/// <summary>maintenance.php answers this.</summary>
		public static bool UnderMaintenance;

		/// <summary>Starts listening (once; later calls only point the game at it again) and returns the base URL,
		/// e.g. "http://127.0.0.1:50123", with no trailing slash, as the game's addresses take endpoints "/x.php".</summary>
		public static string Start()
		{
			if (listener == null)
			{
				for (int attempt = 0; listener == null; attempt++)
				{
					var probe = new TcpListener(IPAddress.Loopback, 0);
					probe.Start();
					int port = ((IPEndPoint)probe.LocalEndpoint).Port;
					probe.Stop();
					var candidate = new HttpListener();
					candidate.Prefixes.Add("http://127.0.0.1:" + port + "/");
					try
					{
						candidate.Start();
						listener = candidate;
						baseUrl = "http://127.0.0.1:" + port;
					}
					catch (HttpListenerException)
					{
						if (attempt >= 10) throw;
					}
				}
				GameData.Load();
				Task.Run(() => Listen(listener));
			}
			PointGameAtServer();
			return baseUrl;
		}

		public static void Stop()
		{
			if (listener == null) return;
			listener.Close();
			listener = null;
		}

		/// <summary>Sets every server address of the loaded globals asset (the one GameGlobals reads, loading it
		/// first) and the SDK's account server addresses.</summary>
		static void PointGameAtServer()
		{
			int build = GameGlobals.Build;
			var so = (GameGlobalsSO)typeof(GameGlobals).GetField("_so", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			so.LiveWebServerAddr = so.ChinaWebServerAddr = so.MiddleEastWebServerAddr = so.StagingWebServerAddr = baseUrl;
			so.ChatServerLive = so.ChatServerStaging = so.ChatServerChina = so.ChatServerMENA = baseUrl;
			MelveLor.MelveLor.LiveServerAddress = MelveLor.MelveLor.DevServerAddress = baseUrl + "/account/";
		}

		static async Task Listen(HttpListener current)
		{
			while (current.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await current.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Answer(ctx));
			}
		}

		static void Answer(HttpListenerContext ctx)
		{
			try
			{
				string path = Regex.Replace(ctx.Request.Url.AbsolutePath, "/+", "/");
				if (path.StartsWith("/account/"))
				{
					AccountServer.Handle(ctx);
					return;
				}

				string body;
				using (var reader = new System.IO.StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
				GameEndpoints.Reply reply = GameEndpoints.Answer(path, HttpUtility.ParseQueryString(body));
				ctx.Response.StatusCode = reply == null ? 404 : 200;
				byte[] bytes = reply == null ? Encoding.UTF8.GetBytes("no such page: " + path) : reply.Body;
				ctx.Response.ContentType = reply == null ? "text/plain; charset=utf-8" : reply.ContentType;
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("GameServer: " + e);
				try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch (Exception) { }
			}
		}
	}
}
