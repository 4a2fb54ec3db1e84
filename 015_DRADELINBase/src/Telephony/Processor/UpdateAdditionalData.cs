using Tortalor.Aquilon2.Core;
using LANBEREX.Fields;
using HtmlAgilityPack;
using MangoCalls;
using MangoCalls.Common;
using MangoCalls.CommonInfo;
using MangoCalls.Telephony.Call;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using S22.Imap;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Net.Mail;
using System.Web;
using System.Web.Mvc;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Controllers;
using DRADELIN.Base.Common.CustomComparers;
using DRADELIN.Base.Common.CustomHelpers;
using DRADELIN.Base.Common.DataElement.ListWalkerMethods;
using DRADELIN.Base.Common.Dto.Html.Workspace;
using DRADELIN.Base.Common.EdmxUtilsMethods;
using DRADELIN.Base.Common.EntityInfo;
using DRADELIN.Base.Common.Extensions;
using DRADELIN.Base.Common.ExtraInterfaces;
using DRADELIN.Base.Common.MainDbConstants;
using DRADELIN.Base.Common.MainDbEntities;
using DRADELIN.Base.Common.ObjectFactories;
using DRADELIN.Base.Common.Requests;
using DRADELIN.Base.Common.Responses;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Extensions;
using DRADELIN.Base.Common.Utils.Extensions.IDbTransactionExtensions;
using DRADELIN.Base.Configuration.Configs.Clients;
using DRADELIN.Base.Configuration.Configs.Filters;
using DRADELIN.Base.Configurations;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Emails.Attachments;
using DRADELIN.Base.ExportData;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Filters;
using DRADELIN.Base.Flags;
using DRADELIN.Base.HtmlBuilders;
using DRADELIN.Base.HttpEngine;
using DRADELIN.Base.IO.Ftp;
using DRADELIN.Base.Manuals;
using DRADELIN.Base.Manuals.Telephony;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Modules.Config;
using DRADELIN.Base.Modules.Configs.Sms;
using DRADELIN.Base.Modules.Configs.Telephony;
using DRADELIN.Base.Modules.DtoFactory.Classes.EventManager;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.Modules.DtoFactory.Classes.RequestCard;
using DRADELIN.Base.Modules.DtoFactory.Classes.Telephony;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Telephony;
using DRADELIN.Base.Modules.Enums;
using DRADELIN.Base.Modules.Enums.DictEnums;
using DRADELIN.Base.Modules.ExcelExport.Styles;
using DRADELIN.Base.Modules.QueueMailerItems;
using DRADELIN.Base.Modules.QueueMailerItems.QueueSmsMailerItems;
using DRADELIN.Base.Modules.TraceLog.MergerLogProcessors;
using DRADELIN.Base.Mq;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Permissions.EdmxExtendedMethods;
using DRADELIN.Base.Permissions.ModuleAccessUnits;
using DRADELIN.Base.Phone.RegistryInfos;
using DRADELIN.Base.Processors;
using DRADELIN.Base.Processors.ServiceMessage;
using DRADELIN.Base.Processors.SpecificationObject;
using DRADELIN.Base.Requests;
using DRADELIN.Base.SeeHelpers;
using DRADELIN.Base.Services;
using DRADELIN.Base.Settings;
using DRADELIN.Base.Settings.ModuleSettings;
using DRADELIN.Base.Sms;
using DRADELIN.Base.Sms.Interfaces;
using DRADELIN.Base.Telegram;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Validation;
using DRADELIN.Base.Validation.Telephony;
using DRADELIN.Base.Variables;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests;
using DRADELIN.Base.WebServices;
using DRADELIN.Base.WebServices.ReceiveCallProcessors;
using DRADELIN.Base.WebServices.SpecificationObjectServices;
using DRADELIN.Base.YandexMarket;
using DRADELIN.FinMonitoring;
using DRADELIN.Images;
using DRADELIN.Phone;
using DRADELIN.RabbitMq;
using DRADELIN.Spec;
using DRADELIN.Users;
using DRADELIN.Users.InterOp;
using DRADELIN.Validator.Common.DataBinding;
using DRADELIN.Validator.Validation;
using DRADELIN.Validator.Validation.Types;
using DRADELIN.Web.Html;

namespace DRADELIN.Base.Telephony.Processor
{
	/// <summary>
	/// Saves only the moderator's remark on an existing call.
	/// </summary>
	public class UpdateAdditionalData : ValidationProcessor
	{
		public static PhoneCall Execute(
			long callId,
			Dictionary<string, FieldValidResult> fields,
			Tortalor.Aquilon2.Core.User user,
			IDbTransaction transaction = null)
		{
			PhoneCall item = null;
			// Runs in the caller's transaction if one is given. Otherwise a new one is used.
			TransactionHelper.InTransaction(t =>
			{
				var factory = new PhoneCallsItemsFactory();
				// An unknown call id throws before anything is changed.
				item = factory.GetById(callId, t) ?? throw new Exception("ошибка выборки звонка");

				//коментарий модератора
				if (fields["ModeratorComment"].State == FieldValidStates.ValidValue)
				{
					item.ModeratorComment = fields["ModeratorComment"].StringValue;
					item.Moderator = user;
					item.ModeratorDateUtc = DateTime.UtcNow;
				}
				
				// A null transaction is passed here, so this write is not bound to t. A false
				// result throws.
				if (!factory.TryModify(item, null))
				{
					throw new Exception("ошибка сохранения звонка");
				}
			}, transaction);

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
					// This is the only field on the form, and it is optional, so an empty form
					// still passes validation.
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
