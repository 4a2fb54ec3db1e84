/*
 * Holds one chat's dialog state for the Telegram bot: the last message type and texts,
 * registration progress, a pending request, and the linked user. Partner and block flags are
 * derived from that user each time it is assigned. The extension methods map message types and
 * request states to display labels, and fall back to a default label for any value not listed.
 */
using Tortalor.Aquilon2.Core;
using System;
using DRADELIN.Base.Users;
using DRADELIN.Base.WebHelpers.Requests;

namespace DRADELIN.Base.Bots.Telegram.Common
{
	public class BotDialogCacheObject
	{
		public long ChatID { get; set; }
		public object Contact { get; set; }
		public MessagesTypes LastMessageType { get; set; } = MessagesTypes.Blank;
		public string LastBotMessage { get; set; }
		public string LastUserMessage { get; set; }

		private User _user;
		public User user
		{
			get
			{
				return _user;
			}
			set
			{
				_user = value;
				// Assigning user recomputes both flags. With null, the dialog counts as not a
				// partner and as blocked, which matches the blocked default below for a dialog
				// whose user was never set.
				UserIsPartner = _user != null ? UserExtension.IsParthner(_user) : false;
				// For a real user, the block flag is the Boolean conversion of the object value of
				// property 7 on the user's item.
				UserIsBlock = _user == null ? true : Convert.ToBoolean(_user.GetItem().Properties[7L].ObjectValue);
			}
		}
		public bool UserIsPartner { get; set; }
		public bool UserIsBlock { get; set; } = true;
		public InputRequest NewRequest { get; set; }
		public bool RegistrationSequence { get; set; }
		public bool RegistrationRequestSended { get; set; }
		public string RegistrationUserName { get; set; }
		public string RegistrationEmail { get; set; }
	}
	public static class Extensions
	{
		public static string ToBaseViewRepresentation(this MessagesTypes value)
		{
			switch (value)
			{
				case MessagesTypes.Register:
					return "Подать заявку на регистрацию";
				case MessagesTypes.AddRequest:
					return "Добавить заявку";
				case MessagesTypes.RequestStatus:
					return "Статус заявки";
				case MessagesTypes.GetRequests:
					return "Список заявок";
				case MessagesTypes.RejectOperation:
					return "Отмена операции";
				case MessagesTypes.Authorize:
					return "Авторизоваться";
				case MessagesTypes.Ping:
					return "Пинг сервиса";
				case MessagesTypes.Logout:
					return "Выход";
				case MessagesTypes.NeedMoney:
					return "Мне нужны деньги";
				case MessagesTypes.Contacts:
					return "Контакты";
				default:
					return "Неизвестно";
			}
		}

		public static string ToBaseViewRepresentation(this DRADELIN.Base.Requests.RequestState value)
		{
			switch (value)
			{
				case Requests.RequestState.Process:
					return "В работе";
				case Requests.RequestState.New:
					return "Новая";
				case Requests.RequestState.Closed:
					return "Закрыта";
				default:
					return "Неизвестно";
			}
		}
	}
}
