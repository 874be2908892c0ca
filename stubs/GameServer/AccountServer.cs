// Stand-in for the MelveLor SDK's account server: app info, register, login, logout, profile edit,
// progress (save, get, read its file), game stats and the unfulfilled exchanges with their fulfilment.
// Each reply is answered from the request and the users kept in memory, in the JSON shapes the SDK's
// result classes read: every reply has "success", "message" and "error_code" (an Error description).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class AccountServer
	{
		class User
		{
			public int Id;
			public string UserName, Password, Email, NickName, CountryCode, Gender;
			public JObject Progress;
			public string FileData;
			public JArray Stats = new JArray();
			public List<JObject> Exchanges = new List<JObject>();
		}

		static readonly object gate = new object();
		static readonly Dictionary<string, User> users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, User> sessions = new Dictionary<string, User>();
		/// <summary>A file that keeps the users between runs (the start sets it); null keeps them in memory only.</summary>
		public static string StatePath;
		static bool loaded;

		/// <summary>Answers a request whose path begins "/account/"; the rest of the path names the call.</summary>
		public static void Handle(HttpListenerContext ctx)
		{
			string action = ctx.Request.Url.AbsolutePath.Substring("/account/".Length).Trim('/');
			Dictionary<string, string> form = ReadForm(ctx.Request);
			JObject reply;
			lock (gate)
			{
				if (!loaded && StatePath != null && File.Exists(StatePath))
					JsonConvert.PopulateObject(File.ReadAllText(StatePath), users);
				loaded = true;
				reply = Answer(action, form);
				if (StatePath != null)
					File.WriteAllText(StatePath, JsonConvert.SerializeObject(users));
			}
			byte[] body = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
			ctx.Response.ContentType = "application/json; charset=utf-8";
			ctx.Response.ContentLength64 = body.Length;
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.Close();
		}

		static JObject Answer(string action, Dictionary<string, string> form)
		{
			switch (action)
			{
				case "app_info": return AppInfo();
				case "register": return Register(form);
				case "login":
					User known;
					if (!users.TryGetValue(Field(form, "username"), out known) || known.Password != Field(form, "password"))
						return Fail("invalid_credentials", "Wrong username or password");
					return SignIn(known);
			}
			User user;
			if (!sessions.TryGetValue(Field(form, "session"), out user))
				return Fail("invalid_session", "Please log in first");
			JObject reply = Ok();
			switch (action)
			{
				case "logout":
					sessions.Remove(Field(form, "session"));
					return reply;
				case "edit_profile":
					user.Email = Field(form, "email");
					user.NickName = Field(form, "nickname");
					user.Gender = Field(form, "gender");
					reply["user"] = Profile(user);
					return reply;
				case "save_progress":
					bool withFile = form.ContainsKey("file");
					user.Progress = new JObject { ["data"] = Field(form, "data"), ["meta"] = Field(form, "meta"),
						["file"] = withFile ? Field(form, "file") : string.Empty, ["saved_at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
					user.FileData = withFile ? Field(form, "file_data") : null;
					reply["saved_at"] = user.Progress["saved_at"];
					return reply;
				case "get_progress":
					if (user.Progress == null)
						return Fail("not_found", "No progress saved");
					reply.Merge(user.Progress);
					if (Field(form, "include_data") != "1")
						reply["data"] = string.Empty;
					return reply;
				case "read_progress":
					if (user.FileData == null)
						return Fail("not_found", "No progress file saved");
					reply["file"] = user.Progress["file"];
					reply["file_data"] = user.FileData;
					return reply;
				case "update_game_stats":
					JArray stats;
					try
					{
						stats = JArray.Parse(Field(form, "stats"));
					}
					catch (JsonException)
					{
						return Fail("invalid_request", "stats must be a JSON array");
					}
					foreach (JObject stat in stats.OfType<JObject>())
					{
						user.Stats.Where(s => (string)s["title"] == (string)stat["title"]).ToList().ForEach(s => s.Remove());
						user.Stats.Add(stat);
					}
					return reply;
				case "get_unfulfilled_exchanges":
					string segregation = Field(form, "segregation");
					reply["exchanges"] = new JArray(user.Exchanges.Where(e => segregation.Length == 0 || (string)e["game_segregation_category"] == segregation));
					return reply;
				case "fulfill_exchange":
					JObject exchange = user.Exchanges.FirstOrDefault(e => string.Equals((string)e["transaction_id"], Field(form, "transaction_id"), StringComparison.OrdinalIgnoreCase));
					if (exchange == null)
						return Fail("not_found", "No such unfulfilled exchange");
					user.Exchanges.Remove(exchange);
					reply["exchange"] = exchange;
					return reply;
			}
			return Fail("invalid_request", "Unknown call " + action);
		}

		static JObject AppInfo()
		{
			JObject reply = Ok();
			reply["app_name"] = "MelveLor Demo";
			reply["app_id"] = "melvelor-demo";
			reply["game_id"] = "6c1f3a52-4d0e-4b8e-9f57-2a9d1c7e0b31";
			reply["appid_android"] = "melvelor-demo-android";
			reply["appid_ios"] = "melvelor-demo-ios";
			reply["version_android"] = "1.0";
			reply["version_ios"] = "1.0";
			// Fields a language leaves out keep the SDK's English defaults.
			reply["languages"] = new JArray(
				new JObject { ["code"] = "EN" },
				new JObject { ["code"] = "VI", ["username"] = "Tên đăng nhập", ["password"] = "Mật khẩu", ["confirm"] = "Xác nhận",
					["remember_me"] = "Ghi nhớ", ["login"] = "Đăng nhập", ["signup"] = "Đăng ký" });
			reply["gateway_languages"] = new JArray(new JObject { ["code"] = "en" }, new JObject { ["code"] = "vi" });
			return reply;
		}

		/// <summary>The same checks as the SDK's register screen: a name of 3-20 letters, digits, '.', '_' or '-'
		/// (not leading with the last three), a password of 3-20 characters. A new account comes with one free
		/// unfulfilled exchange, the "get 1 free" gift the screen promises.</summary>
		static JObject Register(Dictionary<string, string> form)
		{
			string name = Field(form, "username");
			string password = Field(form, "password");
			if (name.Length < 3 || name.Length > 20 || "._-".IndexOf(name[0]) >= 0 || !name.All(c => c < 128 && (char.IsLetterOrDigit(c) || "._-".IndexOf(c) >= 0)))
				return Fail("invalid_request", "Username is betwen 3-20 characters and can only contain letters, numbers, _, - and .");
			if (password.Length < 3 || password.Length > 20)
				return Fail("invalid_request", "Password must be more than 2 characters and less than 20 characters");
			if (users.ContainsKey(name))
				return Fail("username_taken", "Username is already taken");
			User user = new User { Id = users.Count + 1, UserName = name, Password = password, Email = Field(form, "email"),
				NickName = Field(form, "nickname").Length > 0 ? Field(form, "nickname") : name, CountryCode = Field(form, "country_code"), Gender = Field(form, "gender") };
			user.Exchanges.Add(new JObject
			{
				["transaction_id"] = Guid.NewGuid().ToString(),
				["exchange_option_type"] = "Package",
				["exchange_option_identifier"] = "welcome_gift",
				["fenroria_token_value"] = 0,
				["quantity"] = 1,
				["is_free"] = "true",
				["game_segregation_category"] = string.Empty,
			});
			users[name] = user;
			return SignIn(user);
		}

		static JObject SignIn(User user)
		{
			string token = Guid.NewGuid().ToString("N");
			sessions[token] = user;
			JObject reply = Ok();
			reply["session"] = token;
			reply["user"] = Profile(user);
			return reply;
		}

		static JObject Profile(User user)
		{
			return new JObject
			{
				["id"] = user.Id,
				["username"] = user.UserName,
				["nickname"] = user.NickName,
				["email"] = user.Email,
				["country_code"] = user.CountryCode,
				["free_balance"] = 0,
				["fenroria_token"] = 0,
				["gender"] = user.Gender,
				["vip_status"] = "standard",
			};
		}

		static JObject Ok()
		{
			return new JObject { ["success"] = true, ["message"] = string.Empty, ["error_code"] = string.Empty };
		}

		static JObject Fail(string errorCode, string message)
		{
			return new JObject { ["success"] = false, ["message"] = message, ["error_code"] = errorCode };
		}

		static string Field(Dictionary<string, string> form, string name)
		{
			string value;
			return form.TryGetValue(name, out value) ? value : string.Empty;
		}

		/// <summary>The url-encoded form of a POST (the query string of a GET).</summary>
		static Dictionary<string, string> ReadForm(HttpListenerRequest request)
		{
			string body = request.HasEntityBody ? new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd() : request.Url.Query.TrimStart('?');
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0)
					form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return form;
		}
	}
}
