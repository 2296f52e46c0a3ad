// Stand-in for Microsoft Graph v1.0, which cannot be reached here: a small HTTP server on 127.0.0.1 that
// serves the calls the Teams plug-in makes (joined teams, channels, chats, channel files folder, the
// signed-in user's drive, upload sessions, invites, channel and chat messages) from the data it is given.
// It checks the bearer token, stores uploaded bytes, grants and posted messages so that they can be read
// back, computes ids and web URLs, and answers unknown ids with a Graph error body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace GraphStandIn
{
	public sealed class User
	{
		public string Id { get; set; }
		public string DisplayName { get; set; }
	}

	public sealed class Team
	{
		public string Id { get; set; }
		public string DisplayName { get; set; }
		public bool IsArchived { get; set; }
		public List<string> MemberIds { get; set; } = new List<string>();
		public List<Channel> Channels { get; set; } = new List<Channel>();
	}

	public sealed class Channel
	{
		public string Id { get; set; }
		public string DisplayName { get; set; }
		public List<Message> Messages { get; } = new List<Message>();
	}

	public sealed class Chat
	{
		public string Id { get; set; }
		public string Topic { get; set; }
		public bool IsHidden { get; set; }
		public List<string> MemberIds { get; set; } = new List<string>();
		public DateTimeOffset CreatedDateTime { get; set; }
		public DateTimeOffset? LastMessageDateTime { get; set; }
		public List<Message> Messages { get; } = new List<Message>();
	}

	public sealed class Message
	{
		public string Id { get; set; }
		public string WebUrl { get; set; }
		public string Content { get; set; }
		public JsonArray Attachments { get; set; }
	}

	public sealed class Drive
	{
		public string Id { get; set; }
		public string OwnerId { get; set; }
		public Dictionary<string, DriveItem> Items { get; } = new Dictionary<string, DriveItem>();
	}

	public sealed class DriveItem
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string ParentId { get; set; }
		public string ETag { get; set; }
		public string WebUrl { get; set; }
		public byte[] Content { get; set; }
		/// <summary>Roles granted per user id.</summary>
		public Dictionary<string, List<string>> Permissions { get; } = new Dictionary<string, List<string>>();
	}

	public sealed class GraphServer : IDisposable
	{
		sealed class UploadSession
		{
			public Drive Drive;
			public DriveItem Item;
			public byte[] Buffer;
			public long Received;
		}

		readonly HttpListener _listener = new HttpListener();
		readonly string _accessToken;
		readonly string _meId;
		readonly object _lock = new object();
		readonly Dictionary<string, UploadSession> _uploads = new Dictionary<string, UploadSession>();
		int _nextId;

		public GraphServer(string accessToken, string signedInUserId)
		{
			_accessToken = accessToken;
			_meId = signedInUserId;
			var port = FreePort();
			Root = "http://127.0.0.1:" + port;
			_listener.Prefixes.Add(Root + "/");
			_listener.Start();
			Task.Run(ServeAsync);
		}

		public string Root { get; }
		public string BaseUrl => Root + "/v1.0";
		public List<User> Users { get; } = new List<User>();
		public List<Team> Teams { get; } = new List<Team>();
		public List<Chat> Chats { get; } = new List<Chat>();
		/// <summary>Drives by id: one per team (its channels' folders) and one per user, made on first use.</summary>
		public Dictionary<string, Drive> Drives { get; } = new Dictionary<string, Drive>();

		static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		async Task ServeAsync()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
				{
					return;
				}
				int status;
				JsonNode body;
				lock (_lock)
				{
					try
					{
						(status, body) = Handle(context.Request);
					}
					catch (Exception ex)
					{
						(status, body) = Error(500, "generalException", ex.Message);
					}
				}
				var bytes = Encoding.UTF8.GetBytes(body?.ToJsonString() ?? "");
				context.Response.StatusCode = status;
				context.Response.ContentType = "application/json";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		(int, JsonNode) Handle(HttpListenerRequest request)
		{
			var rawPath = request.RawUrl.Split('?')[0];
			var query = Uri.UnescapeDataString(request.Url.Query);
			var method = request.HttpMethod;
			byte[] content;
			using (var memory = new MemoryStream())
			{
				request.InputStream.CopyTo(memory);
				content = memory.ToArray();
			}

			if (method == "PUT" && Match(rawPath, @"^/upload/([^/]+)$", out var upload))
			{
				return Upload(upload[0], request.Headers["Content-Range"], content);
			}
			// This stub accepts only the exact token given to its constructor, whereas Microsoft
			// Graph validates a signed Azure AD access token and its permissions.
			if (request.Headers["Authorization"] != "Bearer " + _accessToken)
			{
				return Error(401, "InvalidAuthenticationToken", "Access token is missing or invalid.");
			}
			var json = content.Length > 0 && request.ContentType?.StartsWith("application/json") == true ? JsonNode.Parse(content) : null;

			// $select is ignored in this stub, which always returns its fixed fields, unlike
			// Graph, which returns only the selected properties.
			if (method == "GET" && rawPath == "/v1.0/me/joinedTeams")
			{
				return (200, List(Teams.Where(team => team.MemberIds.Contains(_meId)).Select(team =>
					new JsonObject { ["id"] = team.Id, ["displayName"] = team.DisplayName, ["isArchived"] = team.IsArchived })));
			}
			if (method == "GET" && Match(rawPath, @"^/v1\.0/teams/([^/]+)/channels$", out var ids))
			{
				var team = MyTeam(ids[0]);
				return team == null ? NotFound() : (200, List(team.Channels.Select(channel =>
					new JsonObject { ["id"] = channel.Id, ["displayName"] = channel.DisplayName })));
			}
			if (method == "GET" && rawPath == "/v1.0/me/chats")
			{
				// Every chat comes back in one response without @odata.nextLink, whereas Graph can
				// split this list into pages.
				return (200, List(Chats.Where(chat => chat.MemberIds.Contains(_meId)).Select(chat => ChatJson(chat, query))));
			}
			if (method == "GET" && Match(rawPath, @"^/v1\.0/teams/([^/]+)/channels/([^/]+)/filesFolder$", out ids))
			{
				var team = MyTeam(ids[0]);
				var channel = team?.Channels.FirstOrDefault(c => c.Id == ids[1]);
				return channel == null ? NotFound() : (200, ItemJson(ChannelFolder(team, channel), "drive-" + team.Id));
			}
			if (method == "GET" && rawPath == "/v1.0/me/drive")
			{
				var drive = DriveOf("drive-" + _meId, _meId);
				return (200, new JsonObject { ["id"] = drive.Id, ["owner"] = new JsonObject { ["user"] = new JsonObject { ["id"] = _meId } } });
			}
			if (method == "POST" && Match(rawPath, @"^/v1\.0/drives/([^/]+)/items/([^/:]+):/([^/:]+):/createUploadSession$", out ids))
			{
				return CreateUploadSession(ids[0], ids[1], Uri.UnescapeDataString(ids[2]), json);
			}
			if (method == "POST" && Match(rawPath, @"^/v1\.0/drives/([^/]+)/items/([^/]+)/invite$", out ids))
			{
				return Invite(ids[0], ids[1], json);
			}
			if (method == "POST" && Match(rawPath, @"^/v1\.0/teams/([^/]+)/channels/([^/]+)/messages$", out ids))
			{
				var channel = MyTeam(ids[0])?.Channels.FirstOrDefault(c => c.Id == ids[1]);
				return channel == null ? NotFound() : Post(channel.Messages, channel.Id, json);
			}
			if (method == "POST" && Match(rawPath, @"^/v1\.0/chats/([^/]+)/messages$", out ids))
			{
				var chat = Chats.FirstOrDefault(c => c.Id == ids[0] && c.MemberIds.Contains(_meId));
				if (chat == null)
				{
					return NotFound();
				}
				chat.LastMessageDateTime = DateTimeOffset.UtcNow;
				return Post(chat.Messages, chat.Id, json);
			}
			return Error(400, "BadRequest", "Unsupported request: " + method + " " + rawPath);
		}

		/// <summary>A team the signed-in user belongs to; others are not found, as in Graph.</summary>
		Team MyTeam(string teamId) => Teams.FirstOrDefault(team => team.Id == teamId && team.MemberIds.Contains(_meId));

		JsonObject ChatJson(Chat chat, string query)
		{
			var result = new JsonObject
			{
				["id"] = chat.Id,
				["topic"] = chat.Topic,
				["createdDateTime"] = chat.CreatedDateTime.ToString("o"),
				["viewpoint"] = new JsonObject { ["isHidden"] = chat.IsHidden },
			};
			var expand = Regex.Match(query, @"\$expand=([^&]*)").Groups[1].Value.Split(',');
			if (expand.Contains("members"))
			{
				result["members"] = new JsonArray(chat.MemberIds.Select(userId => (JsonNode)new JsonObject
				{
					["@odata.type"] = "#microsoft.graph.aadUserConversationMember",
					["id"] = chat.Id + "_" + userId,
					["userId"] = userId,
					["displayName"] = Users.FirstOrDefault(user => user.Id == userId)?.DisplayName,
				}).ToArray());
			}
			if (expand.Contains("lastMessagePreview") && chat.LastMessageDateTime != null)
			{
				result["lastMessagePreview"] = new JsonObject { ["createdDateTime"] = chat.LastMessageDateTime.Value.ToString("o") };
			}
			return result;
		}

		Drive DriveOf(string driveId, string ownerId)
		{
			if (!Drives.TryGetValue(driveId, out var drive))
			{
				drive = new Drive { Id = driveId, OwnerId = ownerId };
				drive.Items["root"] = new DriveItem { Id = "root", Name = "root", WebUrl = Root + "/" + driveId };
				Drives[driveId] = drive;
			}
			return drive;
		}

		DriveItem ChannelFolder(Team team, Channel channel)
		{
			var drive = DriveOf("drive-" + team.Id, null);
			return drive.Items.Values.FirstOrDefault(item => item.ParentId == "root" && item.Name == channel.DisplayName)
				?? AddItem(drive, "root", channel.DisplayName);
		}

		DriveItem AddItem(Drive drive, string parentId, string name)
		{
			var guid = Guid.NewGuid();
			var item = new DriveItem
			{
				Id = guid.ToString("N").ToUpperInvariant(),
				Name = name,
				ParentId = parentId,
				ETag = "\"{" + guid.ToString().ToUpperInvariant() + "},1\"",
				WebUrl = drive.Items[parentId].WebUrl + "/" + Uri.EscapeDataString(name),
			};
			drive.Items[item.Id] = item;
			return item;
		}

		(int, JsonNode) CreateUploadSession(string driveId, string folderId, string name, JsonNode body)
		{
			if (!Drives.TryGetValue(driveId, out var drive) || !drive.Items.ContainsKey(folderId))
			{
				return NotFound();
			}
			var rename = (string)body?["item"]?["@microsoft.graph.conflictBehavior"] == "rename";
			var stem = Path.GetFileNameWithoutExtension(name);
			for (var n = 1; rename && drive.Items.Values.Any(item => item.ParentId == folderId && item.Name == name); ++n)
			{
				name = stem + " " + n + Path.GetExtension(name);
			}
			var sessionId = Guid.NewGuid().ToString("N");
			_uploads[sessionId] = new UploadSession { Drive = drive, Item = new DriveItem { ParentId = folderId, Name = name } };
			return (200, new JsonObject
			{
				["uploadUrl"] = Root + "/upload/" + sessionId,
				["expirationDateTime"] = DateTimeOffset.UtcNow.AddHours(1).ToString("o"),
				["nextExpectedRanges"] = new JsonArray("0-"),
			});
		}

		(int, JsonNode) Upload(string sessionId, string contentRange, byte[] content)
		{
			var range = Regex.Match(contentRange ?? "", @"^bytes (\d+)-(\d+)/(\d+)$");
			if (!_uploads.TryGetValue(sessionId, out var session))
			{
				return NotFound();
			}
			if (!range.Success || long.Parse(range.Groups[1].Value) != session.Received ||
				long.Parse(range.Groups[2].Value) - session.Received + 1 != content.Length)
			{
				return Error(416, "invalidRange", "The Content-Range does not continue the upload.");
			}
			session.Buffer = session.Buffer ?? new byte[long.Parse(range.Groups[3].Value)];
			Array.Copy(content, 0, session.Buffer, session.Received, content.Length);
			session.Received += content.Length;
			if (session.Received < session.Buffer.Length)
			{
				return (202, new JsonObject { ["nextExpectedRanges"] = new JsonArray(session.Received + "-") });
			}
			_uploads.Remove(sessionId);
			var item = AddItem(session.Drive, session.Item.ParentId, session.Item.Name);
			item.Content = session.Buffer;
			return (201, ItemJson(item, session.Drive.Id));
		}

		(int, JsonNode) Invite(string driveId, string itemId, JsonNode body)
		{
			if (!Drives.TryGetValue(driveId, out var drive) || !drive.Items.TryGetValue(itemId, out var item))
			{
				return NotFound();
			}
			// requireSignIn and sendInvitation are ignored here, whereas Graph sends an invitation
			// mail when sendInvitation is true.
			var roles = body["roles"].AsArray().Select(role => (string)role).ToList();
			var granted = new JsonArray();
			foreach (var recipient in body["recipients"].AsArray())
			{
				var userId = (string)recipient["objectId"];
				if (Users.FirstOrDefault(user => user.Id == userId) == null)
				{
					return Error(400, "invalidRequest", "Unknown recipient " + userId);
				}
				item.Permissions[userId] = roles;
				granted.Add(new JsonObject { ["id"] = Guid.NewGuid().ToString("N"), ["roles"] = new JsonArray(roles.Select(role => (JsonNode)role).ToArray()) });
			}
			return (200, new JsonObject { ["value"] = granted });
		}

		(int, JsonNode) Post(List<Message> messages, string threadId, JsonNode body)
		{
			var message = new Message
			{
				Id = (++_nextId).ToString(),
				Content = (string)body["body"]?["content"],
				Attachments = body["attachments"]?.DeepClone().AsArray() ?? new JsonArray(),
			};
			message.WebUrl = Root + "/l/message/" + Uri.EscapeDataString(threadId) + "/" + message.Id;
			messages.Add(message);
			return (201, new JsonObject
			{
				["id"] = message.Id,
				["webUrl"] = message.WebUrl,
				["body"] = body["body"]?.DeepClone(),
				["attachments"] = message.Attachments.DeepClone(),
			});
		}

		static JsonObject ItemJson(DriveItem item, string driveId)
		{
			return new JsonObject
			{
				["id"] = item.Id,
				["name"] = item.Name,
				["eTag"] = item.ETag,
				["webUrl"] = item.WebUrl,
				["size"] = item.Content?.Length ?? 0,
				["parentReference"] = new JsonObject { ["driveId"] = driveId, ["id"] = item.ParentId },
			};
		}

		static bool Match(string path, string pattern, out string[] groups)
		{
			var match = Regex.Match(path, pattern);
			groups = match.Groups.Cast<Group>().Skip(1).Select(group => group.Value).ToArray();
			return match.Success;
		}

		static JsonObject List(IEnumerable<JsonObject> items) => new JsonObject { ["value"] = new JsonArray(items.Cast<JsonNode>().ToArray()) };

		static (int, JsonNode) NotFound() => Error(404, "NotFound", "The requested resource does not exist.");

		static (int, JsonNode) Error(int status, string code, string message)
		{
			return (status, new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } });
		}

		public void Dispose()
		{
			_listener.Close();
		}
	}
}
