// Replacement for the old event API of the Telegram.Bot client library (TelegramBotClient with StartReceiving and
// the OnMessage event, MessageEventArgs, GetUpdatesAsync, SendTextMessageAsync, and the Message/Update/keyboard
// types), which the registry no longer serves in that form. A small working client of the Bot API over HTTP:
// getUpdates and sendMessage as JSON; StartReceiving polls getUpdates in the background and raises OnMessage for
// each message. The service's base address is the static BaseUrl, so a run can point it elsewhere.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telegram.Bot.Args;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;

namespace Telegram.Bot
{
	public class TelegramBotClient
	{
		/// <summary>
		/// Base address of the Bot API; requests go to BaseUrl/bot{token}/{method}.
		/// </summary>
		public static string BaseUrl = "https://api.telegram.org";

		private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

		private readonly string _token;
		private readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };
		private int _receivingStarted;

		public TelegramBotClient(string token)
		{
			if (string.IsNullOrEmpty(token))
				throw new ArgumentException("Bot token is empty", nameof(token));
			_token = token;
		}

		/// <summary>
		/// Raised for each message received after StartReceiving.
		/// </summary>
		public event EventHandler<MessageEventArgs> OnMessage;

		/// <summary>
		/// Starts polling getUpdates in the background (once per client); each update that holds a message raises
		/// OnMessage. A failed request is retried after a second.
		/// </summary>
		public void StartReceiving()
		{
			if (Interlocked.Exchange(ref _receivingStarted, 1) == 1)
				return;
			Task.Run(async () =>
			{
				var offset = 0;
				while (true)
				{
					try
					{
						var updates = await GetUpdatesAsync(offset, 0, 25, null, default(CancellationToken)).ConfigureAwait(false);
						foreach (var update in updates)
						{
							offset = update.Id + 1;
							if (update.Message != null)
								OnMessage?.Invoke(this, new MessageEventArgs(update.Message));
						}
					}
					catch (Exception)
					{
						await Task.Delay(1000).ConfigureAwait(false);
					}
				}
			});
		}

		/// <summary>
		/// getUpdates: updates from offset on; limit and timeout 0 leave the service's defaults.
		/// </summary>
		public Task<Update[]> GetUpdatesAsync(int offset = 0, int limit = 0, int timeout = 0, IEnumerable<UpdateType> allowedUpdates = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			var args = new JObject { ["offset"] = offset };
			if (limit > 0)
				args["limit"] = limit;
			if (timeout > 0)
				args["timeout"] = timeout;
			if (allowedUpdates != null)
				args["allowed_updates"] = new JArray(allowedUpdates.Select(u => (object)ToApiName(u)).ToArray());
			return CallAsync<Update[]>("getUpdates", args, cancellationToken);
		}

		/// <summary>
		/// sendMessage: sends the text to the chat, with the keyboard when given; gives the message sent.
		/// </summary>
		public Task<Message> SendTextMessageAsync(long chatId, string text, IReplyMarkup replyMarkup = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			var args = new JObject { ["chat_id"] = chatId, ["text"] = text };
			if (replyMarkup != null)
				args["reply_markup"] = JObject.FromObject(replyMarkup, JsonSerializer.Create(SerializerSettings));
			return CallAsync<Message>("sendMessage", args, cancellationToken);
		}

		private async Task<T> CallAsync<T>(string method, JObject args, CancellationToken cancellationToken)
		{
			var url = BaseUrl.TrimEnd('/') + "/bot" + _token + "/" + method;
			using (var content = new StringContent(args.ToString(Formatting.None), Encoding.UTF8, "application/json"))
			using (var response = await _http.PostAsync(url, content, cancellationToken).ConfigureAwait(false))
			{
				var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				JObject reply;
				try
				{
					reply = JObject.Parse(body);
				}
				catch (JsonException)
				{
					throw new HttpRequestException("Bot API " + method + ": " + (int)response.StatusCode + " " + response.ReasonPhrase);
				}
				if (reply.Value<bool?>("ok") != true)
					throw new InvalidOperationException("Bot API " + method + ": " + (reply.Value<string>("description") ?? ((int)response.StatusCode).ToString()));
				return reply["result"].ToObject<T>(JsonSerializer.Create(SerializerSettings));
			}
		}

		private static string ToApiName(UpdateType type)
		{
			return type == UpdateType.Message ? "message" : type.ToString().ToLowerInvariant();
		}
	}
}

namespace Telegram.Bot.Args
{
	public class MessageEventArgs : EventArgs
	{
		public MessageEventArgs(Message message)
		{
			Message = message;
		}

		public Message Message { get; }
	}
}

namespace Telegram.Bot.Types.Enums
{
	public enum UpdateType
	{
		Unknown = 0,
		Message = 1
	}
}

namespace Telegram.Bot.Types
{
	public class Update
	{
		[JsonProperty("update_id")]
		public int Id { get; set; }

		[JsonProperty("message")]
		public Message Message { get; set; }
	}

	public class Message
	{
		[JsonProperty("from")]
		public User From { get; set; }

		[JsonProperty("chat")]
		public Chat Chat { get; set; }

		[JsonProperty("text")]
		public string Text { get; set; }

		[JsonProperty("contact")]
		public Contact Contact { get; set; }
	}

	public class Chat
	{
		[JsonProperty("id")]
		public long Id { get; set; }
	}

	public class User
	{
		[JsonProperty("id")]
		public long Id { get; set; }
	}

	public class Contact
	{
		[JsonProperty("phone_number")]
		public string PhoneNumber { get; set; }

		[JsonProperty("user_id")]
		public long UserId { get; set; }
	}
}

namespace Telegram.Bot.Types.ReplyMarkups
{
	public interface IReplyMarkup
	{
	}

	public class KeyboardButton
	{
		[JsonProperty("text")]
		public string Text { get; set; }

		[JsonProperty("request_contact")]
		public bool RequestContact { get; set; }
	}

	public class ReplyKeyboardMarkup : IReplyMarkup
	{
		[JsonProperty("keyboard")]
		public IEnumerable<IEnumerable<KeyboardButton>> Keyboard { get; set; }

		[JsonProperty("resize_keyboard")]
		public bool ResizeKeyboard { get; set; }
	}
}
