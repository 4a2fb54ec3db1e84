/*
 * Builds the primary view of a call analysis item. It covers the client contact, the Analysis and
 * CallResult groups for the RechkaAI and XReCall providers, the transcript, and two editable
 * estimation blocks. Each block pairs a combobox filled from an estimation enum with a comment
 * text box and a detail line showing when it was changed and by whom. Manager fields stay enabled
 * only for the call's own manager, and the EstimationRop pair stays enabled only for users holding
 * a role listed in CallAnalysisConfig.Instance.QualityRoleIds. The constructor calls
 * GetQuestionField and GetQuestionFieldResult once per entry of fixed arrays, and those arrays set
 * the display order.
 */
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs;
using DRADELIN.Base.CallAnalysis;
using DRADELIN.Base.CallAnalysis.Estimation;
using DRADELIN.Base.Common.Utils.Enums;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Modules.Configs.CallAnalysis;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Services.Interaction.CallAnalysis;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Controls;

namespace DRADELIN.Base.Modules.DtoFactory.CallAnalysis
{
    public class PrimaryCallAnalysisDto : BaseCallAnalysisDto
    {
        /// <summary>
        /// Parameterless constructor: every group and field stays null, and the string properties
        /// keep their empty defaults.
        /// </summary>
        public PrimaryCallAnalysisDto()
        {
        }

        public PrimaryCallAnalysisDto(CallAnalysisItem item, UserProfileDto userProfile) : base(item, DtoObjectViewType.PrimaryView, userProfile)
        {
            // CallClientId is nullable, and a lifted comparison of null > 0 is false. So Contact
            // stays null when there is no client id or when the id is not positive, and .Value is
            // read only when a value exists.
            if (item.CallClientId > 0)
            {
                Contact = new BaseObjectProxy(item.CallClientId.Value, BaseObjectTypes.Client, item.CallClientFIO);
            }
            
            
            // As in LiteViewCallAnalysisDto, ProviderType must have a value, or .Value throws
            // before anything below is set.
            switch ((CallAnalysisProviderTypes) item.ProviderType.Value)
            {
                case CallAnalysisProviderTypes.RechkaAI:
                case CallAnalysisProviderTypes.XReCall:

                    // Unlike the lite view, this Analysis group is a plain PanelList with no
                    // title.
                    Analysis = new GroupViewDto
                    {
                        Code = "Analysis",
                        GroupType = GroupViewTypes.PanelList,
                    };

                    // This list has nine codes, one more than the lite view: Leader2Test sits
                    // between Pain and HandlingObjections, and the order here is the order shown.
                    foreach (var questionFieldResult in new[]
                    {
                        "SellProbability",
                        "Leader",
                        "SetContact",
                        "IdentifyNeeds",
                        "Pain",
                        "Leader2Test",
                        "HandlingObjections",
                        "ConflictProbability",
                        "Presentation",
                    })
                    {
                        Analysis.Fields.Add(GetQuestionField(questionFieldResult, item));
                    }


                    CallResult = new GroupViewDto
                    {
                        Code = "CallResult",
                        GroupType = GroupViewTypes.PanelList,
                    };

                    // The same question numbers as the lite view, leaving out those whose text
                    // already appears as Analysis detailing.
                    foreach (var questionFieldResult in new[]
                    {
                        1,
                        2,
                        3,
                        5,
                        6,
                        7,
                        8,
                        9,
                        10,
                        11,
                        12,
                        13,
                        17,
                        19,
                    })
                    {
                        CallResult.Fields.Add(GetQuestionFieldResult(questionFieldResult, item));
                    }
                    break;
                // For Mango and unknown providers, Analysis and CallResult stay null, but the
                // estimation fields below are still built.
                case CallAnalysisProviderTypes.Mango:
                    break;
                default:
                    break;
            }

            CallTranscipt = item.Transcipt;

            // The combobox shows the stored manager estimation through CurrentValue, and its
            // option list is filled right after.
            EstimationManagerField = new FilterFieldDto
            {
                FieldId = "ddlEstimationManager",
                FieldTitle = "Оценка менеджера",
                FieldType = FilterFieldTypes.Combobox,
                CurrentValue = item.EstimationManager.ToString(),
                Values = new List<FilterFieldValueDto>(),
            };
            // There is one option per EstimationManager member. None is shown as a single space so
            // the empty choice still has a visible row. Each option value is the member's integer
            // as text, so a member with value 2 is posted as "2".
            var estimationsManager = EnumExtensions.GetList<EstimationManager>();
            foreach (var value in estimationsManager)
            {
                EstimationManagerField.Values.Add(new FilterFieldValueDto
                {
                    Title = value == EstimationManager.None ? " " : value.ToBaseViewRepresentation(),
                    Value = ((int)value).ToString(),
                });
            }
            // A free-text field prefilled with the manager's saved comment, which is null if the
            // item has none.
            CommentManagerField = new FilterFieldDto
            {
                FieldId = "txtManagerComment",
                FieldTitle = "Комментарий менеджера",
                FieldType = FilterFieldTypes.Text,
                CurrentValue = item.EstimationManagerComment,
            };

            // This must come after both fields are created. Any user whose CurrentUserId differs
            // from the call's CallManagerId gets the estimation and the comment as read-only.
            if (userProfile.CurrentUserId != item.CallManagerId)
            {
                EstimationManagerField.Disabled = true;
                CommentManagerField.Disabled = true;
            }
            
            // The "Изменён: " ("Changed: ") prefix is always set. If the date is not later than
            // DateTime2.MinSystemDate, the detail stays just that prefix with a trailing space.
            EstimationManagerDetail = "Изменён: ";
            if (item.EstimationManagerDate > DateTime2.MinSystemDate)
            {
                // This produces the date in Config.DefaultTimeMediumFormat, then ", ", then
                // CallManagerFIO. The name is the call manager's, who is the only user whose field
                // is enabled above.
                EstimationManagerDetail += item.EstimationManagerDate.ToString(Config.DefaultTimeMediumFormat) + ", ";
                EstimationManagerDetail += item.CallManagerFIO;
            }

            EstimationRopField = new FilterFieldDto
            {
                FieldId = "ddlEstimationRop",
                FieldTitle = "Оценка РОП",
                FieldType = FilterFieldTypes.Combobox,
                CurrentValue = item.EstimationRop.ToString(),
                Values = new List<FilterFieldValueDto>(),
            };
            // Same option building as for EstimationManager, using EstimationRop members, None
            // shown as a space, and integer values as text.
            var estimationRops = EnumExtensions.GetList<EstimationRop>();
            foreach (var value in estimationRops)
            {
                EstimationRopField.Values.Add(new FilterFieldValueDto
                {
                    Title = value == EstimationRop.None ? " " : value.ToBaseViewRepresentation(),
                    Value = ((int)value).ToString(),
                });
            }
            CommentRopField = new FilterFieldDto
            {
                FieldId = "txtRopComment",
                FieldTitle = "Комментарий РОП",
                FieldType = FilterFieldTypes.Text,
                CurrentValue = item.EstimationRopComment,
            };
            // One of the user's RoleIds matching any id in QualityRoleIds is enough to edit. With
            // no match, including an empty role list, both EstimationRop fields are disabled.
            if(!(userProfile.RoleIds.Any(r => CallAnalysisConfig.Instance.QualityRoleIds.Contains(r))))
            {
                EstimationRopField.Disabled = true;
                CommentRopField.Disabled = true;
            }

            // Same rule as the manager detail: only the prefix stays until a date later than
            // MinSystemDate is stored.
            EstimationRopDetail = "Изменён: ";
            if (item.EstimationRopDate > DateTime2.MinSystemDate)
            {
                EstimationRopDetail += item.EstimationRopDate.ToString(Config.DefaultTimeMediumFormat) + ", ";
                // The name comes from EstimationRopFIO stored on the item, not from the call
                // manager, because any holder of a quality role may have set it.
                EstimationRopDetail += item.EstimationRopFIO;
            }
        }

        /// <summary>
        /// Same pairing of numeric and text answers as the lite view. Here fields default to
        /// TextPercentAndDetailAdditional; SellProbability is raised to TextPercentAndDetailMain,
        /// and both leader codes switch to CommentLeader.
        /// </summary>
        private FieldViewDto GetQuestionField(string code, CallAnalysisItem item)
        {
            var result = new FieldViewDto
            {
                Code = code,
                FieldType = ViewFieldTypes.TextPercentAndDetailAdditional,
            };

            switch (code)
            {
                case "SellProbability":
                    result.Title = "Вероятность продажи";
                    result.Value = DRADELIN.Base.CallAnalysis.Utils.GetPositivePercent(item.QuestionNumeric1);
                    result.Detailing = item.Question4;
                    result.SystemColor = DRADELIN.Base.CallAnalysis.Utils.GetHighlightColorForGui3(item.QuestionNumeric1, false);
                    // SellProbability is the only metric given the main field type, so it is the
                    // one shown as the headline value.
                    result.FieldType = ViewFieldTypes.TextPercentAndDetailMain;
                    break;

                case "SetContact":
                    result.Title = "Установление контакта";
                    result.Value = DRADELIN.Base.CallAnalysis.Utils.GetPositivePercent(item.QuestionNumeric2);
                    result.Detailing = item.Question14;
                    result.SystemColor = DRADELIN.Base.CallAnalysis.Utils.GetHighlightColorForGui3(item.QuestionNumeric2, false);
                    break;
                case "IdentifyNeeds":
                    result.Title = "Выявление потребностей";
                    result.Value = DRADELIN.Base.CallAnalysis.Utils.GetPositivePercent(item.QuestionNumeric3);
                    result.Detailing = item.Question15;
                    result.SystemColor = DRADELIN.Base.CallAnalysis.Utils.GetHighlightColorForGui3(item.QuestionNumeric3, false);
                    break;
                case "Pain":
                    result.Title = "Усиление боли";
                    result.Value = DRADELIN.Base.CallAnalysis.Utils.GetPositivePercent(item.QuestionNumeric4);
                    result.Detailing = item.Question16;
                    result.SystemColor = DRADELIN.Base.CallAnalysis.Utils.GetHighlightColorForGui3(item.QuestionNumeric4, false);
                    break;
                case "HandlingObjections":
                    result.Title = "Отработка возражений";
                    result.Value = DRADELIN.Base.CallAnalysis.Utils.GetPositivePercent(item.QuestionNumeric6);
                    result.Detailing = item.Question18;
                    result.SystemColor = DRADELIN.Base.CallAnalysis.Utils.GetHighlightColorForGui3(item.QuestionNumeric6, false);
                    break;
                case "ConflictProbability":
                    result.Title = "Вероятность конфликта";
                    result.Value = DRADELIN.Base.CallAnalysis.Utils.GetPositivePercent(item.QuestionNumeric9);
                    result.Detailing = item.Question20;
                    result.SystemColor = DRADELIN.Base.CallAnalysis.Utils.GetHighlightColorForGui3(item.QuestionNumeric9, true);
                    break;
                case "Presentation":
                    result.Title = "Презентация %";
                    result.Value = DRADELIN.Base.CallAnalysis.Utils.GetPositivePercent(item.QuestionNumeric5);
                    result.Detailing = item.Question21;
                    result.SystemColor = DRADELIN.Base.CallAnalysis.Utils.GetHighlightColorForGui3(item.QuestionNumeric5, false);
                    break;
                // The plain leader field gets CommentLeader but, as in the lite view, no colour or
                // detailing.
                case "Leader":
                    result.Title = "Лидер разговора";
                    result.Value = item.QuestionNumeric7 == 0 ? "Клиент" : "Оператор";
                    result.FieldType = ViewFieldTypes.CommentLeader;
                    break;
                // Test variant of the leader field. It is coloured Failure when the client leads
                // (QuestionNumeric7 == 0) and Primary otherwise, and its detailing describes the
                // sale probability in words.
                case "Leader2Test":
                    result.Title = "Лидер разговора ТЕСТ";
                    result.Value = item.QuestionNumeric7 == 0 ? "Клиент" : "Оператор";
                    result.FieldType = ViewFieldTypes.CommentLeader;
                    result.SystemColor = item.QuestionNumeric7 == 0 ? DataValueTypes.Failure : DataValueTypes.Primary;

                    result.Detailing = "вероятность продажи ";
                    // The wording comes from the colour of QuestionNumeric1, not from its number:
                    // Primary gives "высокая" (high), Warning gives "средняя" (medium) and Failure
                    // gives "низкая" (low). Any other colour leaves "вероятность продажи " with a
                    // trailing space and no level.
                    var probabilitySell = DRADELIN.Base.CallAnalysis.Utils.GetHighlightColorForGui3(item.QuestionNumeric1, false);
                    if (probabilitySell == DataValueTypes.Primary)
                        result.Detailing += "высокая";
                    else if (probabilitySell == DataValueTypes.Warning)
                        result.Detailing += "средняя";
                    else if (probabilitySell == DataValueTypes.Failure)
                        result.Detailing += "низкая";
                    
                    break;
            }

            return result;
        }

        /// <summary>
        /// Builds the same Comment fields as LiteViewCallAnalysisDto.GetQuestionFieldResult, coded
        /// "Question" plus the number and holding the text answer as is.
        /// </summary>
        private FieldViewDto GetQuestionFieldResult(int questionNum, CallAnalysisItem item)
        {
            var result = new FieldViewDto
            {
                Code = $"Question{questionNum}",
                FieldType = ViewFieldTypes.Comment
            };

            switch (questionNum)
            {
                case 1:
                    result.Title = "Итог разговора";
                    result.Value = item.Question1;
                    break;
                case 2:
                    result.Title = "Подробное резюме разговора";
                    result.Value = item.Question2;
                    break;
                case 3:
                    result.Title = "Следующий шаг";
                    result.Value = item.Question3;
                    break;
                case 5:
                    result.Title = "Как продать";
                    result.Value = item.Question5;
                    break;
                case 6:
                    result.Title = "ЛПР?";
                    result.Value = item.Question6;
                    break;
                case 7:
                    result.Title = "Факты";
                    result.Value = item.Question7;
                    break;
                case 8:
                    result.Title = "Потребности";
                    result.Value = item.Question8;
                    break;
                case 9:
                    result.Title = "Боли";
                    result.Value = item.Question9;
                    break;
                case 10:
                    result.Title = "Возражения";
                    result.Value = item.Question10;
                    break;
                case 11:
                    result.Title = "Предложение соответствует потребностям";
                    result.Value = item.Question11;
                    break;
                case 12:
                    result.Title = "Потребности закрыли";
                    result.Value = item.Question12;
                    break;
                case 13:
                    result.Title = "Потребности НЕ закрыли";
                    result.Value = item.Question13;
                    break;
                case 17:
                    result.Title = "Как улучшить";
                    result.Value = item.Question17;
                    break;
                case 19:
                    result.Title = "Кто лидер?";
                    // For example, QuestionNumeric7 = 0 with Question19 = "x" gives "Клиент, x",
                    // and a null Question19 leaves "Клиент, ".
                    result.Value = (item.QuestionNumeric7 == 0 ? "Клиент" : "Оператор") + ", " + item.Question19;
                    break;
            }


            return result;
        }

        /// <summary>
        /// Null unless the item has a positive CallClientId. It links to a Client object labelled
        /// with CallClientFIO.
        /// </summary>
        public BaseObjectProxy Contact { get; set; }

        public GroupViewDto Analysis { get; set; }

        public GroupViewDto CallResult { get; set; }

        public string CallTranscipt { get; set; } = "";

        /// <summary>
        /// Always built by the full constructor, whatever the provider; it is disabled for anyone
        /// but the call's manager.
        /// </summary>
        public FilterFieldDto EstimationManagerField { get; set; }

        public FilterFieldDto CommentManagerField { get; set; }

        /// <summary>
        /// Either "Изменён: " alone, or that prefix followed by the formatted date and the manager
        /// name.
        /// </summary>
        public string EstimationManagerDetail { get; set; } = "";

        /// <summary>
        /// Disabled unless the user holds at least one quality role from CallAnalysisConfig.
        /// </summary>
        public FilterFieldDto EstimationRopField { get; set; }

        public FilterFieldDto CommentRopField { get; set; }

        /// <summary>
        /// Built like EstimationManagerDetail, but it ends with EstimationRopFIO.
        /// </summary>
        public string EstimationRopDetail { get; set; } = "";
    }
}
