/*
 * Saves a moderator comment on a phone call. Execute loads the call inside a transaction and, only
 * when the ModeratorComment field validated, sets the comment, the moderator and a UTC timestamp.
 * It then writes the call back and throws if the load or the write fails. GetFormFields declares
 * that single optional field.
 */
using Tortalor.Aquilon2.Core;
using LANBEREX.Fields;
using HtmlAgilityPack;
using MangoCalls;
using MangoCalls.Common;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Net.Mail;
using System.Web;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Modules.Configs.Telephony;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Telephony;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Services;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Validation;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests;
using DRADELIN.Images;
using DRADELIN.Phone;
using DRADELIN.RabbitMq;
using DRADELIN.Spec;
using DRADELIN.Users;
using DRADELIN.Users.InterOp;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Telephony.Processor
{
	public class UpdateAdditionalData : ValidationProcessor
	{
		/// <summary>
		/// The caller's transaction, possibly null, is passed to TransactionHelper. The call is
		/// written back even when the comment field was not valid.
		/// </summary>
		public static PhoneCall Execute(
			long callId,
			Dictionary<string, FieldValidResult> fields,
			Tortalor.Aquilon2.Core.User user,
			IDbTransaction transaction = null)
		{
			PhoneCall item = null;
			TransactionHelper.InTransaction(t =>
			{
				var factory = new PhoneCallsItemsFactory();
				item = factory.GetById(callId, t) ?? throw new Exception("ошибка выборки звонка");

				//коментарий модератора
				if (fields["ModeratorComment"].State == FieldValidStates.ValidValue)
				{
					// The comment, moderator and time change together, so a stored comment always
					// carries who wrote it and when.
					item.ModeratorComment = fields["ModeratorComment"].StringValue;
					item.Moderator = user;
					item.ModeratorDateUtc = DateTime.UtcNow;
				}
				
				// The write is bound to t, like the read above. A false
				// result throws.
				if (!factory.TryModify(item, t))
				{
					throw new Exception("ошибка сохранения звонка");
				}
			}, transaction);

			// Returns the call as modified inside the callback.
			return item;
		}

		#region FormValidation
		public override List<FieldValidResult> GetFormFields(string functionName)
		{
			var fields = new List<FieldValidResult>
			{
				//комментарий
				new FieldValidResult
				{
					// The only field on this form; it is optional, so an empty submission leaves
					// the moderator data unchanged.
					FieldCode = "ModeratorComment",
					FieldTitle = "Комментарий модератора",
					FieldType = FieldType.String,
					IsRequired = false
				}
			};

			return fields;
		}
		#endregion
	}
}
