/*
 * Builds the lite view of a call analysis item. For the RechkaAI and XReCall providers, the
 * constructor fills an Analysis group of scored metrics and a CallResult group of free-text
 * answers; for any other provider both groups stay null. GetQuestionField turns one metric code
 * into a percent field with a highlight colour and detailing text. GetQuestionFieldResult turns
 * one question number into a comment field. The constructor calls both helpers once per entry of
 * fixed arrays, and the order of those arrays is the order of the fields in each group; the
 * transcript is copied for every provider.
 */
using DRADELIN.Base.CallAnalysis;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
using DRADELIN.Base.Services.Interaction.CallAnalysis;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.CallAnalysis
{
    public class LiteViewCallAnalysisDto : BaseCallAnalysisDto
    {
        /// <summary>
        /// Parameterless constructor: Analysis and CallResult stay null and CallTranscipt keeps its
        /// empty-string default.
        /// </summary>
        public LiteViewCallAnalysisDto()
        {
        }

        public LiteViewCallAnalysisDto(CallAnalysisItem item, UserProfileDto userProfile) : base(item, DtoObjectViewType.LiteView, userProfile)
        {
            // ProviderType is nullable and is read with .Value, so an item without a provider
            // throws InvalidOperationException here before any group is built.
            switch ((CallAnalysisProviderTypes) item.ProviderType.Value)
            {
                case CallAnalysisProviderTypes.RechkaAI:
                case CallAnalysisProviderTypes.XReCall:
                    
                    // The lite Analysis group is a two-panel list with a fixed title, while
                    // CallResult below gets no title.
                    Analysis = new GroupViewDto
                    {
                        Code = "Analysis",
                        Title = "Анализ звонка с помощью ИИ",
                        GroupType = GroupViewTypes.DoublePanelList,
                    };

                    // Each code must have a case in GetQuestionField; an unknown code would add a
                    // field carrying only Code and FieldType, with no title or value.
                    foreach (var questionFieldResult in new []
                    {
                        "SellProbability",
                        "Leader",
                        "SetContact",
                        "IdentifyNeeds",
                        "Pain",
                        "HandlingObjections",
                        "ConflictProbability",
                        "Presentation",
                    })
                    {
                        Analysis.Fields.Add(GetQuestionField(questionFieldResult, item));
                    }


                    // CallResult is only created for these two providers, so it is null for Mango
                    // and for unknown providers.
                    CallResult = new GroupViewDto
                    {
                        Code = "CallResult",
                        GroupType = GroupViewTypes.PanelList,
                    };

                    // Numbers 4, 14, 15, 16 and 18 are left out because GetQuestionField already
                    // shows those answers as Detailing of the Analysis fields, as it does with 20
                    // and 21. Each listed number needs a case in GetQuestionFieldResult, or the
                    // field gets no title or value.
                    foreach (var questionFieldResult in new []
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
                // Mango and any unrecognised provider build no groups, so consumers of Analysis
                // and CallResult must allow null.
                case CallAnalysisProviderTypes.Mango:
                    break;
                default:
                    break;
            }

            // This runs after the switch, so every provider gets a transcript, and the
            // empty-string default is overwritten with whatever item.Transcipt holds.
            CallTranscipt = item.Transcipt;
        }

        /// <summary>
        /// Creates a SimpleWithTextDetail field for one metric code. Each scored case pairs a
        /// numeric answer with a text answer: GetPositivePercent formats the number,
        /// GetHighlightColorForGui3 picks its colour, and the text becomes Detailing. For example,
        /// SellProbability takes its value and colour from QuestionNumeric1 and its detailing from
        /// Question4.
        /// </summary>
        private FieldViewDto GetQuestionField(string code, CallAnalysisItem item)
        {
            var result = new FieldViewDto
            {
                Code = code,
                FieldType = ViewFieldTypes.SimpleWithTextDetail,
            };

            switch (code)
            {
                case "SellProbability":
                    result.Title = "Вероятность продажи";
                    result.Value = DRADELIN.Base.CallAnalysis.Utils.GetPositivePercent(item.QuestionNumeric1);
                    result.Detailing = item.Question4;
                    result.SystemColor = DRADELIN.Base.CallAnalysis.Utils.GetHighlightColorForGui3(item.QuestionNumeric1, false);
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
                    // ConflictProbability is the only metric that passes true as the second
                    // argument of GetHighlightColorForGui3.
                    result.SystemColor = DRADELIN.Base.CallAnalysis.Utils.GetHighlightColorForGui3(item.QuestionNumeric9, true);
                    break;
                case "Presentation":
                    result.Title = "Презентация %";
                    result.Value = DRADELIN.Base.CallAnalysis.Utils.GetPositivePercent(item.QuestionNumeric5);
                    result.Detailing = item.Question21;
                    result.SystemColor = DRADELIN.Base.CallAnalysis.Utils.GetHighlightColorForGui3(item.QuestionNumeric5, false);
                    break;
                // Leader has no percent, detailing or colour. A QuestionNumeric7 of 0 gives the
                // client label, and any other value gives the operator label.
                case "Leader":
                    result.Title = "Лидер разговора";
                    result.Value = item.QuestionNumeric7 == 0 ? "Клиент" : "Оператор";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Creates a Comment field for one question number. The code is "Question" plus the number
        /// (17 gives "Question17"), and the value is the matching text answer copied as is; a
        /// number with no case leaves Title and Value unset.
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
                    // This combines the leader label with the text answer. For example,
                    // QuestionNumeric7 = 3 and Question19 = "x" give "Оператор, x", and a null
                    // Question19 leaves "Оператор, " because string concatenation treats null as
                    // empty.
                    result.Value = (item.QuestionNumeric7 == 0 ? "Клиент" : "Оператор") + ", " + item.Question19;
                    break;
            }


            return result;
        }

        /// <summary>
        /// Scored metric fields, null unless the provider is RechkaAI or XReCall.
        /// </summary>
        public GroupViewDto Analysis { get; set; }

        /// <summary>
        /// Free-text answers, keyed Question1 to Question19 with gaps. It is null under the same
        /// condition as Analysis.
        /// </summary>
        public GroupViewDto CallResult { get; set; }

        /// <summary>
        /// Empty only when the parameterless constructor is used; otherwise it holds the item's
        /// transcript.
        /// </summary>
        public string CallTranscipt { get; set; } = "";
    }
}
