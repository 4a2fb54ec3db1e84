/*
 * Builds, checks and reconciles the field groups (steps) of a request form. GetSteps takes the
 * steps from the deal type template, or uses groups the caller supplies, and can merge client data
 * into them. ValidateSteps checks the required fields of each group by field type. GetRealSteps
 * copies values sent by the front end onto clones of the current groups, records what changed and
 * re-derives each changed group's state through ValidateSteps. GetFormFields and ComplexValidation
 * declare and cross-check the parameters of the API functions, keyed by function name strings, and
 * read the same Config.DealTypesBuffer lookup that GetSteps relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using LANBEREX.Fields;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Events;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.Security;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Validation;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Requests;
using DRADELIN.Phone;
using DRADELIN.Validator;
using DRADELIN.Validator.Validation;
using Field = LANBEREX.Fields.Field;

namespace DRADELIN.Base.Requests.Processor
{
	/// <summary>
	/// GetFormFields and ComplexValidation override ValidationProcessor and dispatch on literal
	/// "RequestsUtilsApi.*" names, so a renamed API function must be renamed in both switches.
	/// </summary>
	public class RequestUtilsOperations : ValidationProcessor
	{
		#region Steps

		/// <summary>
		/// Получение этапов, записанных в шаблоне услуги.
		/// </summary>
		/// <param name="currentUser"></param>
		/// <param name="dealTypeId"></param>
		/// <param name="clientId"></param>
		/// <param name="groups"></param>
		/// <returns></returns>
		public static List<FieldGroupDTO> GetSteps(User currentUser, long dealTypeId, long clientId, List<FieldGroupDTO> groups)
		{
			// Получаем DealType
			var dealType = Config.DealTypesBuffer.Values.LastOrDefault(x => (x.DealTypeBaseType == 0 || x.DealTypeBaseType == BaseObjectTypes.Request) && x.ItemID == dealTypeId);
			// The filter accepts base type 0 as well as Request, and LastOrDefault takes the last
			// buffer entry when several share the ItemID; the API path runs the same filter in
			// ComplexValidation first, so this throw is reached mainly by other callers.
			if (dealType is null)
				throw new Exception("переданный тип услуги не найден");
			// The null-conditional chain yields null when the deal type has no sales steps, and
			// that null flows on unless it is replaced below.
			var itemsDtoGroupsList = dealType.SalesSteps?.GetStepsForEdit(null)?.Select(x => x.ToDto()).ToList();
			// A non-empty caller list replaces the template entirely rather than being merged with
			// it; an empty list counts as none.
			if (groups != null && groups.Count > 0)
				itemsDtoGroupsList = groups;
			// A zero or negative clientId skips the merge and returns the template or the caller's
			// groups as they are.
			if (clientId > 0)
				itemsDtoGroupsList = MergeUtils.MergeToRequest(currentUser, -1, dealTypeId, clientId, itemsDtoGroupsList).Select(x => x.ToDto()).ToList();

			return itemsDtoGroupsList;
		}

		/// <summary>
		/// Обновить текущую группу полей
		/// </summary>
		/// <param name="requestId"></param>
		/// <param name="dealTypeId"></param>
		/// <returns></returns>
		public static List<FieldGroupDTO> UpdateCurrentSteps(long requestId, long dealTypeId)
		{
			// Rebuilds the steps of an existing request against the given deal type through
			// MergeUtils and converts them back to DTOs.
			return MergeUtils.MergeRequestToRequest(requestId, dealTypeId, null).Select(x => x.ToDto()).ToList();
		}

		#region Validate Steps

		/// <summary>
		/// Метод валидации полей шаблонов услуги (значение полей соотвествует их типу, все обязательные поля заполнены, на каждом шаблоне может быть только один контрол)
		/// </summary>
		/// <param name="validateFirstStep">Проверить только первый этап</param>
		/// <param name="groups">шаблон записи</param>
		/// <param name="workingState">Состояние заявки</param>
		/// <returns>Возвращает true, если указанный шаблон записи прошел валидацию, иначе возвращает false</returns>
		public static ValidateStepsOutputDto ValidateSteps(bool validateFirstStep, List<FieldGroupDTO> groups, RequestWorkingState workingState)
		{
			// Null or empty input returns a newly constructed output with no checks run.
			if (groups == null || groups.Count <= 0)
				return new ValidateStepsOutputDto();

			// Only the first group is checked, and the same flag later selects the wording of the
			// error message.
			if (validateFirstStep)
				groups = new List<FieldGroupDTO> { groups[0] };
			var ret = true;

			var invalidFields = new List<Tuple<string, string>>();
			// For ClientFailure and ProcessingCancel no field is checked, so ret stays true and
			// FullValid comes back true.
			switch (workingState)
			{
				case RequestWorkingState.ClientFailure:
				case RequestWorkingState.ProcessingCancel:
					// нет необходимости себя утруждать в проверке, т.к. все равно не фиг запись создавать, поэтому return true
					break;
				default:
					foreach (var s in groups)
					{
						foreach (var df in s.Fields)
						{
							// Each DTO is converted to Field to reach Value, Validator and
							// AviableValues; fields that are not required are never reported,
							// whatever their value.
							var f = Field.FromDto(df);
							if (f.IsRequired)
							{
								switch (f.FieldType)
								{
									// Checkbox and the date-list/contract-date kinds pass even
									// when required, with no value check.
									case "checkbox":
										break;
									case "date-list":
										break;
									case "dogovor-date":
										break;
									case "dateTime-list":
										break;
									case "dogovor-dateTime":
										break;
									case "input":
									case "email":
										// An empty value fails; a filled one fails only if a
										// Validator name is set and ValidInput rejects it, and a
										// validator name that resolves to nothing also counts as a
										// rejection.
										if (string.IsNullOrEmpty(f.Value))
										{
											invalidFields.Add(Tuple.Create(f.Code, f.Title));
											ret = false;
										} else if (!string.IsNullOrEmpty(f.Validator) && !ValidInput(f))
										{
											invalidFields.Add(Tuple.Create(f.Code, f.Title));
											ret = false;
										}
										break;
									case "text":
										if (string.IsNullOrEmpty(f.Value))
										{
											invalidFields.Add(Tuple.Create(f.Code, f.Title));
											ret = false;
										}
										break;
									case "security-result":
									case "dropdown":
										if (string.IsNullOrEmpty(f.Value))
										{
											invalidFields.Add(Tuple.Create(f.Code, f.Title));
											ret = false;
										} else if (!f.AviableValues.Split(',').Contains(f.Value))
										{
											invalidFields.Add(Tuple.Create(f.Code, f.Title));
											ret = false;
										}
										break;
									case "checklist":
										if (string.IsNullOrEmpty(f.Value))
										{
											invalidFields.Add(Tuple.Create(f.Code, f.Title));
											ret = false;
										} else
										{
											// Every comma-separated item must be listed: against
											// "A,B,C", the value "A,C" passes and "A,D" fails.
											var av = f.AviableValues.Split(',');
											if (!f.Value.Split(',').All(x => av.Contains(x)))
											{
												invalidFields.Add(Tuple.Create(f.Code, f.Title));
												ret = false;
											}
										}
											
										break;
									case "number":
										// A value whose GetLong(false) result is long.MinValue is
										// treated as not a number.
										if (string.IsNullOrEmpty(f.Value) || f.Value.GetLong(false) == long.MinValue)
										{
											invalidFields.Add(Tuple.Create(f.Code, f.Title));
											ret = false;
										}
										break;
									case "dogovor-period":
									case "dogovor-summ":
									case "dogovor-deposit":
									case "summ-int":
									case "auto-milleage":
										// These amounts must parse to a positive number, so "0" or
										// "-5" fails.
										if (string.IsNullOrEmpty(f.Value) || f.Value.GetLong(false) <=0)
										{
											invalidFields.Add(Tuple.Create(f.Code, f.Title));
											ret = false;
										}	
										break;
									case "date-string":
										// The parsed date must be later than
										// DateTime2.MinSystemDate to count as filled.
										if (string.IsNullOrEmpty(f.Value) || f.Value.GetDate(false) <= DateTime2.MinSystemDate)
										{
											invalidFields.Add(Tuple.Create(f.Code, f.Title));
											ret = false;
										}
										break;
									case "phone-string":
										// No separate empty check here: the field fails only when
										// parsing and clearing the number yields an empty string.
										if (string.IsNullOrEmpty(PhoneNumberUtils.ToClearingNumber(PhoneNumberUtils.ParseNumber(f.Value))))
										{
											invalidFields.Add(Tuple.Create(f.Code, f.Title));
											ret = false;
										}
										break;
									case "reg-number":
										// The value is trimmed before validation, and the parsed
										// out result is discarded.
										if (string.IsNullOrEmpty(f.Value) || !RegNumber.Validate(f.Value.Trim(), out _))
										{
											invalidFields.Add(Tuple.Create(f.Code, f.Title));
											ret = false;
										}
										break;
									case "vin-string":
										if (string.IsNullOrEmpty(f.Value) || !VIN.SimpleValidate(f.Value.Trim()))
										{
											invalidFields.Add(Tuple.Create(f.Code, f.Title));
											ret = false;
										}
										break;
									default:
										// Dictionary-backed types and security-statement-result
										// only need a non-empty value; the chosen entry itself is
										// not checked.
										if (f.FieldType.StartsWith("dict:") || f.FieldType == "security-statement-result")
										{
											if (string.IsNullOrEmpty(f.Value))
											{
												invalidFields.Add(Tuple.Create(f.Code, f.Title));
												ret = false;
											}
										} else if (f.FieldType.StartsWith("multidict:"))
										{
											if (string.IsNullOrEmpty(f.Value))
											{
												invalidFields.Add(Tuple.Create(f.Code, f.Title));
												ret = false;
											}
										} else if (f.FieldType.StartsWith("complex_"))
										{
											// A complex field is restored from its JSON into
											// ComplexType and judged by IsValid; when ComplexType
											// is null the field passes unchecked.
											if (f.ComplexType is not null)
											{
												var cj = ClonnableJsonObject.RestoreObject(f.Value, f.ComplexType, true) as JsonObject;
												if (!cj.IsValid)
												{
													invalidFields.Add(Tuple.Create(f.Code, f.Title));
													ret = false;
												}
											}
										}
										break;

								}
							}

						}
					}
					break;
			}
			// FullValid mirrors ret; messages and codes are filled only on failure.
			var t = new ValidateStepsOutputDto {FullValid = ret};
			if (!ret)
			{
				// A first-step failure is worded as a demand to fill the listed titles, while a
				// full check is worded as a confirmation question about saving anyway.
				if (validateFirstStep)
					t.ErrorMessage = "Заполните поля - " + string.Join(",", invalidFields.Select(x => x.Item2)) + ", и повторите операцию сохранения.";
				else
					t.ErrorMessage = "Не все поля исходных заявки заполнены корректно - " + string.Join(",", invalidFields.Select(x => x.Item2)) + "; вы уверены что хотите сохранить данные?";

				// Codes keep the same order as the titles in the message; a code that appears in
				// two groups is listed twice.
				t.ErrorFieldCodes = invalidFields.Select(x => x.Item1).ToList<string>();
			}
			return t;
		}
		#region Validation

		/// <summary>
		/// Проверка полей, введённых пользователем. 
		/// </summary>
		/// <param name="field"></param>
		/// <returns></returns>
		private static bool ValidInput(Field field)
		{
			// r starts false, so a null field, an empty validator or any branch that assigns
			// nothing means rejection.
			var r = false;
			if (field is not null && !string.IsNullOrEmpty(field.Validator))
			{
				var validators = field.Validator;
				switch (validators)
				{
					case "OSAGO_NUMBER":
						// Only regions "0" and "1" choose a validator; in any other region these
						// three kinds leave r false and the field fails.
						if (Base.Config.ProgramRegion == "0")
							r = Osago.Validate(field.Value);
						else if (Base.Config.ProgramRegion == "1" /*RB*/)
							r = OsagoRB.Validate(field.Value);
						break;
					case "DriverLicence":
						if (Base.Config.ProgramRegion == "0")
							r = DriverLicence.Validate(field.Value);
						else if (Base.Config.ProgramRegion == "1" /*RB*/)
							r = DriverLicenceRB.Validate(field.Value); //на замену обычного функционала РФ
						break;
					case "STS":
						if (Base.Config.ProgramRegion == "0")
							r = DRADELIN.Validator.STS.Validate(field.Value);
						else if (Base.Config.ProgramRegion == "1" /*RB*/)
							r = STSRB.Validate(field.Value); //на замену обычного функционала РФ
						break;
					case "PTS":
						// PTS, VIN and the passport checks do not depend on the region.
						r = DRADELIN.Validator.PTS.Validate(field.Value);
						break;
					case "VIN":
						r = VIN.SimpleValidate(field.Value);
						break;

					case "PassportRF.Series":
						r = Passport.RF.ValidateSeria(field.Value);
						break;
					case "PassportRF.Number":
						r = Passport.RF.ValidateNumber(field.Value);
						break;
					default:

						// Other names are read as "TypeName_MethodName", optionally followed by
						// "|"-separated parts that are ignored: "Some.Type_Check|x" resolves type
						// "Some.Type" and method "Check". Splitting on '_' must give exactly two
						// parts, so a type or method name containing '_' never resolves.
						var arr = validators.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
						if (arr.Length > 0)
						{
							var objAndMethodNames = arr[0].Split('_');
							if (objAndMethodNames.Length == 2)
							{
								var typeFromStr = Type.GetType(objAndMethodNames[0]);
								if (typeFromStr is not null)
								{
									// The method must be public and static and return bool; it is
									// invoked with the field value as its only argument.
									var method = typeFromStr.GetMethod(objAndMethodNames[1], System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
									if (method is not null && method.ReturnType == typeof(bool))
									{
										if ((method.Invoke(null, new object[] { field.Value })) is bool result)
											r = result;
									}
								}
							}
						}

						break;
				}
			}
			return r;
		}
		#endregion
		#endregion 
		#endregion
		#region Frontend (GetRealSteps) 

		/// <summary>
		/// Clones every current group and overwrites field values with front-end values matched by
		/// group code and field code, so the caller's currentGroups stay untouched. Groups or
		/// fields missing from the front keep their current values, and front groups with no
		/// current counterpart are ignored. All out collections are created before the argument
		/// checks.
		/// </summary>
		public static List<FieldGroup> GetRealSteps(User currentUser, List<FieldGroup> currentGroups, List<FieldGroupDTO> groups,
			out List<string> changedStepCodes,
			out List<FieldChange> fieldsChanges,
			out Dictionary<string, string> controlFieldsChanges,
			out List<Field> changedFields)
		{
			changedStepCodes = new List<string>();
			fieldsChanges = new List<FieldChange>();
			controlFieldsChanges = new Dictionary<string, string>();
			changedFields = new List<Field>();
			if (null == currentGroups)
				throw new ArgumentNullException(nameof(currentGroups));
			if (null == groups)
				throw new ArgumentNullException(nameof(groups));
			var resultGroups = new List<FieldGroup>();
			foreach (var currentGroup in currentGroups)
			{
				var group = currentGroup.CloneGroup();
				// The changed flag is cleared so that IsChanged reflects only the values assigned
				// in the loop below.
				group.ResetChangedFlag();
				foreach (var field in group.Fields)
				{
					// When several front groups share a code, the first one wins.
					var groupFromFront = groups.FirstOrDefault(x => x.Code == group.Code);
					var fieldFromFront = groupFromFront?.Fields.FirstOrDefault(x => x.Code == field.Code);
					if (fieldFromFront != null)
					{
						var tempF = Field.FromDto(fieldFromFront);

						// Only Value is taken from the front-end field; its other properties are
						// ignored.
						field.Value = tempF.Value;
					}
				}

				// Unchanged groups are added as plain clones, with no audit stamp, change records
				// or state update.
				if (group.IsChanged)
				{
					// Short values default to the full values and come from the JSON ShortValue
					// only when a complex value is present.
					foreach (var f in group.Fields.Where(f => f.IsValueChanged))
						fieldsChanges.Add(new FieldChange
						{
							FiledGroupName = group.Title,
							FiledName = f.Title,
							NewValue = f.Value,
							OldValue = f.OldValue,
							NewShortValue = f.IsComplex && f.ComplexValue is not null ? ((JsonObject)f.ComplexValue).ShortValue : f.Value, //по умочанию краткие значения такие же как и длинные
							OldShortValue = f.IsComplex && f.OldComplexValue is not null ? ((JsonObject)f.OldComplexValue).ShortValue : f.OldValue
						});
					// Keyed by field title, so two changed control fields with the same title make
					// Dictionary.Add throw.
					foreach (var f in group.Fields.Where(f => f.IsControl && (f.IsEstablished || f.IsChanged)))
						controlFieldsChanges.Add(f.Title, f.Value);

					// Local time and the current user mark who last edited the group.
					group.LastChangedDate = DateTime.Now;
					group.LastUserCode = currentUser.ID.ToString();
					group.LastUserName = currentUser.FistName + " " + currentUser.LastName;

					#region state

					// The single group is checked as a full validation in state New, so
					// required-field rules always apply. A valid group becomes EditSuccess when
					// ready for the next step and EditValues otherwise; an invalid group becomes
					// EditValues unless it is empty, in which case its state is left as it was.
					var stepValidation = ValidateSteps(false,new List<FieldGroupDTO>() { group.ToDto() }, RequestWorkingState.New);
					if (stepValidation.FullValid)
					{
						if (group.IsReadyToNextStep)
							group.FieldGroupState = FieldGroupStates.EditSuccess;
						else
							group.FieldGroupState = FieldGroupStates.EditValues;
					}
					else
						if (!group.IsEmpty) 
						group.FieldGroupState = FieldGroupStates.EditValues;

					// For security groups the state from the security-result field, or failing
					// that the security-statement-result field, overrides the state set above.
					if (group.IsSecurity)
					{
						var f = group.GetFieldsByFieldType("security-result").FirstOrDefault() ??
						         group.GetFieldsByFieldType("security-statement-result").FirstOrDefault();
						if (f is not null)
						{
							var grState = Security.Utils.GetFieldGroupStateBySecurityStateString(f); //группа читается с формы, т.ч. f.Value настоящее
							if (group.FieldGroupState != grState)
								group.FieldGroupState = grState;
						}
					}

					#endregion
				}

				resultGroups.Add(group);
			}

			return resultGroups;

		}


		#endregion

		/// <summary>
		/// Declares the expected parameters of each API function; an unknown name yields an empty
		/// list. Codes come from SiteMacroses names via ToString and must match the keys
		/// ComplexValidation reads.
		/// </summary>
		public override List<FieldValidResult> GetFormFields(string functionName)
		{
			switch (functionName)
			{
				case "RequestsUtilsApi.GetSteps":
					return new List<FieldValidResult>
					{
						new FieldValidResult
						{
							FieldCode = SiteMacroses.ddlRequestType.ToString(),
							FieldTitle = "Тип услуги",
							FieldType = FieldType.CodeValue,
							ValidationValueType = ValidationValueType.LongValue
						},
						new FieldValidResult
						{
							FieldCode = SiteMacroses.infoClient_Client.ToString(),
							FieldTitle = "id клиента",
							FieldType = FieldType.CodeValue,
							IsRequired = false
						},
						new FieldValidResult
						{
							FieldCode = SiteMacroses.stepsPanel_Groups.ToString(),
							FieldTitle = "Этапы заявки",
							FieldType = FieldType.String,
							ValidationValueType = ValidationValueType.None,
							Validator = DtoUtils.ValidateDeserializeObject<List<FieldGroupDTO>>,
							IsRequired = false
						}
					};

				case "RequestsUtilsApi.ValidateSteps":
					return new List<FieldValidResult>
					{
						new FieldValidResult
						{
							// This literal code must match the request parameter name exactly.
							FieldCode = "validateFirstStep",
							FieldTitle = "Проверять только первый шаг",
							FieldType = FieldType.Boolean
						},
						new FieldValidResult 
						{
							FieldCode = SiteMacroses.stepsPanel_Groups.ToString(),
							FieldTitle = "Этапы заявки",
							FieldType = FieldType.String,
							ValidationValueType = ValidationValueType.None,
							Validator = DtoUtils.ValidateDeserializeObject<List<FieldGroupDTO>>
						},
						new FieldValidResult
						{
							FieldCode = SiteMacroses.ddlWorkingState.ToString(),
							FieldTitle = "Текущий результат",
							FieldType = FieldType.CodeValue,
							ValidationValueType = ValidationValueType.None,
							Validator = DtoUtils.ValidateEnum<RequestWorkingState>
						},
					};

				case "RequestsUtilsApi.MergeToClient":
					return new List<FieldValidResult>
					{
						new FieldValidResult
						{
							// ComplexValidation reads this entry by the literal key "ObjectId", so
							// the two strings must stay identical or the indexer throws
							// KeyNotFoundException.
							FieldCode = "ObjectId",
							FieldTitle = "objectId",
							FieldType = FieldType.CodeValue
						},
						new FieldValidResult
						{
							FieldCode = SiteMacroses.ddlRequestType.ToString(),
							FieldTitle = "Тип услуги",
							FieldType = FieldType.CodeValue,
							IsRequired = false
						},
						new FieldValidResult
						{
							FieldCode = SiteMacroses.infoClient_Client.ToString(),
							FieldTitle = "id клиента",
							FieldType = FieldType.CodeValue
						},
						new FieldValidResult
						{
							FieldCode = SiteMacroses.infoClient_ClientName.ToString(),
							FieldTitle = "Имя клиента",
							FieldType = FieldType.String
						},
						new FieldValidResult
						{
							FieldCode = SiteMacroses.ctrlPhones_ContactPersons.ToString(),
							FieldTitle = "Контакты",
							FieldType = FieldType.String,
							ValidationValueType = ValidationValueType.None,
							Validator = DtoUtils.ValidateDeserializeObject<List<ContactPersonDto>>,
							IsRequired = false
						},
						new FieldValidResult
						{
							FieldCode = SiteMacroses.stepsPanel_Groups.ToString(),
							FieldTitle = "Этапы заявки",
							FieldType = FieldType.String,
							ValidationValueType = ValidationValueType.None,
							Validator = DtoUtils.ValidateDeserializeObject<List<FieldGroupDTO>>
						},
					};
				case "RequestsUtilsApi.UpdateCurrentSteps":
					return new List<FieldValidResult>
					{
						new FieldValidResult
						{
							// Only the deal type is declared here; ComplexValidation checks that
							// it exists.
							FieldCode = SiteMacroses.ddlRequestType.ToString(),
							FieldTitle = "Тип услуги",
							FieldType = FieldType.CodeValue,
							ValidationValueType = ValidationValueType.LongValue,
						}
					};
				default:
					return new List<FieldValidResult>();
			}
		}

		/// <summary>
		/// Runs cross-field checks after the per-field validation and marks failures on the entries
		/// of fields themselves.
		/// </summary>
		public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
		{
			switch (functionName)
			{
				case "RequestsUtilsApi.GetSteps":
					var fielDdlRequestType = fields[SiteMacroses.ddlRequestType.ToString()];

					// The deal type is checked only if it already passed field validation, using
					// the same filter as GetSteps, so a request that passes here does not hit
					// GetSteps' not-found throw.
					if (fielDdlRequestType.State == FieldValidStates.Valid && Config.DealTypesBuffer.Values.Where(x => x.DealTypeBaseType == 0 || x.DealTypeBaseType == BaseObjectTypes.Request).Count(x => x.ItemID == fielDdlRequestType.LongValue) == 0)
					{
						fielDdlRequestType.State = FieldValidStates.Invalid;
						fielDdlRequestType.ErrorCode = ValidErrorCodes.ComplexValidationError;
						fielDdlRequestType.ErrorDesription = "для продолжения операции необходимо указать корректный тип услуги";
						return;
					}

					break;
				case "RequestsUtilsApi.ValidateSteps":
					break;
				//Общая схема: из фронта получаем, что до идентификатора клиента дошли, тогда:
				//продолжаем регистрацию, даже без id, если !(id=0 && фио=""), если id=0 тогда должна быть передача записей последних и это идентификатор return;
				//Иначе ERROR
				case "RequestsUtilsApi.MergeToClient":
					var fieldObjectId = fields["ObjectId"];
					fielDdlRequestType = fields[SiteMacroses.ddlRequestType.ToString()];
					var fieldClient = fields[SiteMacroses.infoClient_Client.ToString()];
					var fieldClientName = fields[SiteMacroses.infoClient_ClientName.ToString()];
					// A non-positive ObjectId makes the deal type required and checks that it
					// exists; a positive ObjectId leaves the deal type optional and unchecked.
					if (fieldObjectId.IsValid && fieldObjectId.LongValue <= 0)
					{
						fielDdlRequestType.IsRequired = true;
						if(fielDdlRequestType.IsValid && Config.DealTypesBuffer.Values.Where(x => x.DealTypeBaseType == 0 || x.DealTypeBaseType == BaseObjectTypes.Request).Count(x => x.ItemID == fielDdlRequestType.LongValue) == 0)
						{
							fielDdlRequestType.State = FieldValidStates.Invalid;
							fielDdlRequestType.ErrorCode = ValidErrorCodes.ComplexValidationError;
							fielDdlRequestType.ErrorDesription = "для продолжения операции необходимо указать корректный тип услуги";
						}
					}

					//нет ни клиента, ни имени
					if ((fieldClient.IsValid) && fieldClient.LongValue <= 0
					 && (fieldClientName.IsValid) && string.IsNullOrEmpty(fieldClientName.StringValue))
					{
						fieldClientName.State = FieldValidStates.Invalid;
						fieldClientName.ErrorCode = ValidErrorCodes.ComplexValidationError;
						fieldClientName.ErrorDesription = "необходимо указать имя клиента";
						return;
					}

					break;
				case "RequestsUtilsApi.UpdateCurrentSteps":
					fielDdlRequestType = fields[SiteMacroses.ddlRequestType.ToString()];

					// Same existence check as for GetSteps, ending in break rather than return,
					// which has the same effect here.
					if (fielDdlRequestType.State == FieldValidStates.Valid && Config.DealTypesBuffer.Values.Where(x => x.DealTypeBaseType == 0 || x.DealTypeBaseType == BaseObjectTypes.Request).Count(x => x.ItemID == fielDdlRequestType.LongValue) == 0)
					{
						fielDdlRequestType.State = FieldValidStates.Invalid;
						fielDdlRequestType.ErrorCode = ValidErrorCodes.ComplexValidationError;
						fielDdlRequestType.ErrorDesription = "для продолжения операции необходимо указать корректный тип услуги";
					}
					break;
				default:
					break;
			}
		}
	}
}
