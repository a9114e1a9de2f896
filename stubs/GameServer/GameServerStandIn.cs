// Stand-in for the game's PHP server: answers the .php scripts, news page, interstitial and CDN files on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace GameServer
{
	public class GameServerStandIn
	{
		private const string ROOT_PATH = "/ZK2/";

		private readonly GameServerPlayer _player;
		private readonly Dictionary<string, Action<Dictionary<string, string>, List<KeyValuePair<string, string>>>> _scripts;
		private HttpListener _listener;
		private Thread _thread;
		private string _rootUrl;

		public GameServerStandIn()
		{
			_player = new GameServerPlayer(ReadJson("PondData.json"), ReadJson("ItemData.json"), ReadJson("GemsData.json"), ReadJson("GameServicesData.json"));
			_scripts = new Dictionary<string, Action<Dictionary<string, string>, List<KeyValuePair<string, string>>>>
			{
				{ "GetGameStartData", (f, r) => _player.AddStartData(r, true) },
				{ "RestoreGameOverExistingID", (f, r) => _player.AddStartData(r, false) },
				{ "CommunicationsTick", (f, r) => _player.ApplySessions(Field(f, "var4"), r) },
				{ "ProcessInAppPurchase", RefusePurchase },
				{ "SendGiftRequest", (f, r) => r[0] = Pair("result", _player.GiveFishToFriend(Field(f, "var4"), Field(f, "var5")) ? "ok" : "ok_fail_friendNotFound") },
				{ "GetGamesMatchingSocialIDs", (f, r) => r.Add(Pair("list", _player.GamesMatchingSocialIds())) },
				{ "UpdateServerFriendsData", (f, r) => _player.UpdateFriends(Field(f, "var6"), Field(f, "var4"), Field(f, "var5"), r) },
				{ "GetServerFriendsData", (f, r) => r.Add(Pair("friends", _player.FriendsJson())) },
				{ "GetFriendsPond", (f, r) => _player.AddFriendsPond(Field(f, "var4"), r) },
				{ "ResetAccount", (f, r) => _player.Reset() },
				{ "SendSupportMessage", (f, r) => _player.AddSupportMessage(Field(f, "var4"), Field(f, "var5")) },
				{ "GetSupportHistory", (f, r) => { r.Add(Pair("email", _player.SupportEmail)); r.Add(Pair("data", _player.SupportMessages.ToJsonString())); } },
				{ "SaveZenPond", (f, r) => { _player.ZenPondVersion = int.Parse(Field(f, "var4")); _player.ZenPondData = Field(f, "var5"); } },
				{ "RegisterFeeds", (f, r) => { } },
				{ "UpdateUserPermissions", (f, r) => { } },
				{ "ReportError", (f, r) => { } }
			};
		}

		public static string ContentFolder
		{
			get { return Path.Combine(Path.GetDirectoryName(typeof(GameServerStandIn).Assembly.Location), "GameServer", "CDN"); }
		}

		public string RootURL
		{
			get { return _rootUrl; }
		}

		public GameServerPlayer Player
		{
			get { return _player; }
		}

		// Listens on the given port of this machine, or on a free one.
		public void Start(int inPort = 0)
		{
			int port = inPort;
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			_listener = new HttpListener();
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			_listener.Start();
			_rootUrl = "http://127.0.0.1:" + port + ROOT_PATH;
			HttpListener listener = _listener;
			_thread = new Thread(() => Serve(listener));
			_thread.IsBackground = true;
			_thread.Start();
		}

		public void Stop()
		{
			if (_listener != null)
			{
				_listener.Close();
				_listener = null;
			}
		}

		private void Serve(HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					Send(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.ToString()));
				}
			}
		}

		private void Answer(HttpListenerContext inContext)
		{
			string path = Uri.UnescapeDataString(inContext.Request.Url.AbsolutePath);
			string name = path.StartsWith(ROOT_PATH) ? path.Substring(ROOT_PATH.Length) : null;
			if (name == null || name.Contains(".."))
			{
				Send(inContext, 404, "text/plain", new byte[0]);
			}
			else if (name.StartsWith("CDN/"))
			{
				string file = FindContentFile(name.Substring(4));
				byte[] bytes = file == null ? null : Path.GetFileName(file) == "VersionLookup.json" ? VersionLookup(file) : File.ReadAllBytes(file);
				Send(inContext, bytes == null ? 404 : 200, "application/octet-stream", bytes ?? new byte[0]);
			}
			else if (name.StartsWith("news/News_"))
			{
				Send(inContext, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(NewsPage()));
			}
			else if (name == "GetInterstitial.php")
			{
				Send(inContext, 200, "image/png", new byte[0]); // no in-house interstitial to show: no zkfilename header
			}
			else if (name.EndsWith(".php"))
			{
				Send(inContext, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(RunScript(name.Substring(0, name.Length - 4), ReadForm(inContext.Request))));
			}
			else
			{
				Send(inContext, 404, "text/plain", new byte[0]);
			}
		}

		private string RunScript(string inName, Dictionary<string, string> inForm)
		{
			List<KeyValuePair<string, string>> reply = new List<KeyValuePair<string, string>>();
			reply.Add(Pair("result", "ok"));
			Action<Dictionary<string, string>, List<KeyValuePair<string, string>>> script;
			if (_scripts.TryGetValue(inName, out script))
			{
				script(inForm, reply);
			}
			else
			{
				reply[0] = Pair("result", "error_unknownScript_" + inName);
			}
			string seq;
			if (inForm.TryGetValue("seq", out seq))
			{
				reply.Insert(1, Pair("seq", seq));
			}
			return string.Join("&", reply.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
		}

		private static void RefusePurchase(Dictionary<string, string> inForm, List<KeyValuePair<string, string>> inReply)
		{
			string transactionId = "refused";
			try
			{
				transactionId = (string)JsonNode.Parse(Field(inForm, "var5"))["transactionId"] ?? transactionId;
			}
			catch (Exception)
			{
			}
			inReply[0] = Pair("result", "ok_invalidReceipt");
			inReply.Add(Pair("transactionId", transactionId));
			inReply.Add(Pair("errorCode", "receiptNotVerified"));
		}

		public static KeyValuePair<string, string> Pair(string inKey, string inValue)
		{
			return new KeyValuePair<string, string>(inKey, inValue);
		}

		private static string Field(Dictionary<string, string> inForm, string inName)
		{
			string value;
			return inForm.TryGetValue(inName, out value) ? value : string.Empty;
		}

		private static Dictionary<string, string> ReadForm(HttpListenerRequest inRequest)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			string body = new StreamReader(inRequest.InputStream, Encoding.UTF8).ReadToEnd();
			string type = inRequest.ContentType ?? string.Empty;
			int boundaryAt = type.IndexOf("boundary=");
			if (type.StartsWith("multipart/form-data") && boundaryAt >= 0)
			{
				string boundary = "--" + type.Substring(boundaryAt + 9).Split(';')[0].Trim('"');
				foreach (string part in body.Split(boundary))
				{
					int headerEnd = part.IndexOf("\r\n\r\n");
					Match name = headerEnd < 0 ? Match.Empty : Regex.Match(part.Substring(0, headerEnd), "\\bname=\"?([^\";\r\n]+)");
					if (name.Success)
					{
						string value = part.Substring(headerEnd + 4);
						form[name.Groups[1].Value] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
					}
				}
			}
			else
			{
				foreach (string pair in (inRequest.Url.Query.TrimStart('?') + "&" + body).Split('&', StringSplitOptions.RemoveEmptyEntries))
				{
					int equalsAt = pair.IndexOf('=');
					string name = WebUtility.UrlDecode(equalsAt < 0 ? pair : pair.Substring(0, equalsAt));
					form[name] = equalsAt < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(equalsAt + 1));
				}
			}
			return form;
		}

		private static void Send(HttpListenerContext inContext, int inStatus, string inType, byte[] inBytes)
		{
			inContext.Response.StatusCode = inStatus;
			inContext.Response.ContentType = inType;
			inContext.Response.ContentLength64 = inBytes.Length;
			inContext.Response.OutputStream.Write(inBytes, 0, inBytes.Length);
			inContext.Response.Close();
		}

		// A CDN file by its path, else by its name anywhere in the content folder, else by its name without the variant suffix.
		private static string FindContentFile(string inPath)
		{
			string exact = Path.Combine(ContentFolder, inPath);
			if (File.Exists(exact))
			{
				return exact;
			}
			string name = Path.GetFileName(inPath);
			string[] files = Directory.GetFiles(ContentFolder, "*", SearchOption.AllDirectories);
			string byName = files.FirstOrDefault(f => Path.GetFileName(f) == name);
			int dotAt = name.IndexOf('.');
			return byName ?? (dotAt > 0 ? files.FirstOrDefault(f => Path.GetFileName(f) == name.Substring(0, dotAt)) : null);
		}

		private static JsonNode ReadJson(string inName)
		{
			return JsonNode.Parse(File.ReadAllText(FindContentFile(inName)));
		}

		// The version table with each file's hash (MD5 hex) taken from the file as it is now.
		private static byte[] VersionLookup(string inFile)
		{
			JsonNode table = JsonNode.Parse(File.ReadAllText(inFile));
			JsonObject versions = table["clientVersions"].AsObject();
			foreach (string name in versions.Select(p => p.Key).ToList())
			{
				string file = FindContentFile(name);
				if (file != null)
				{
					versions[name] = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(file))).ToLowerInvariant();
				}
			}
			return Encoding.UTF8.GetBytes(table.ToJsonString());
		}

		private static string NewsPage()
		{
			return "<html><body>\n"
				+ NewsItem("Welcome to the pond", "welcome.png", "1 March 2024", "Feed your koi, grow them and watch them ascend.")
				+ NewsItem("Zen pond", "zenpond.png", "2 March 2024", "Decorate your own pond and visit your friends' ponds.")
				+ "</body></html>\n";
		}

		private static string NewsItem(string inHeading, string inImage, string inDate, string inBody)
		{
			return "<div class=\"newsItem\">\n<span class=\"heading\">" + inHeading + "</span>\n<img src='https://news-three.example/img/" + inImage + "' />\n"
				+ "<p class=\"timestamp\">" + inDate + "</p>\n<p class=\"bodyText\">" + inBody + "</p>\n</div>\n";
		}
	}
}
