/*
 * Exposes metric groups and widgets over JSON-RPC. Read calls check the current user and the
 * numeric and string slots of SimpleInputDto, then hand them straight to MetricProcessor or
 * EditMetricProcessor. SaveWidget and DeleteWidget instead stamp an operation code, validate the
 * field values through Validate and read typed values from the result by control key. Both edit
 * codes share one EditMetricProcessor validator, as GetValidationProcessors records, while the
 * read operations appear only in GetVoidValidationProcessors. Group id and widget guid must be
 * given together or not at all, a rule checked in GetEditWidget and again in SaveWidget.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.Metrics.Periods;
using DRADELIN.Base.Metrics.Processor;
using DRADELIN.Base.Metrics.Widgets;
using DRADELIN.Base.Modules.DtoFactory.Metrics;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    public class MetricApi
    {
        public List<MetricGroupDto> GetUserGroupList(SimpleInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // BoolParamValue is forwarded unchecked, and the last argument is always null from
            // this API.
            return MetricProcessor.GetUserGroupList(parameters.CurrentUser, parameters.BoolParamValue, null);
        }

        public MetricGroupDto GetGroupData(SimpleInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // Non-positive group ids are refused before any lookup.
            if (parameters.LongParamValue <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код группы должен быть > 0");
            
            return MetricProcessor.GetGroupData(parameters.CurrentUser, parameters.LongParamValue, null);
        }

        public MetricWidgetDto GetWidgetData(SimpleInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.LongParamValue <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код группы должен быть > 0");
            // A null or empty widget code is refused, while the second long and string slots go
            // through unchecked.
            if (string.IsNullOrEmpty(parameters.StringParamValue))
                throw new InteractionApiException(ErrorCodes.ValidationError, "код виджета должен быть не пуст");

            return MetricProcessor.GetWidgetDto(parameters.CurrentUser, parameters.LongParamValue, parameters.StringParamValue, parameters.LongParamValue2, parameters.StringParamValue2);
        }

        public EditWidgetDto GetEditWidget(SimpleInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // The ^ is exclusive or and binds looser than <=, so this throws when exactly one
            // value is missing. Group 5 with an empty guid gives false ^ true and throws, group 0
            // with an empty guid gives true ^ true and passes, and group 5 with a guid gives false
            // ^ false and passes.
            if (parameters.LongParamValue <= 0 ^ string.IsNullOrEmpty(parameters.StringParamValue))
                throw new InteractionApiException(ErrorCodes.ValidationError, "код группы должен быть и код виджета должны быть заданы только вместе");

            return EditMetricProcessor.GetEditWidgetDto(parameters.CurrentUser, parameters.LongParamValue, parameters.StringParamValue);
        }

        public VoidRequestParams SaveWidget(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // A fixed code makes Validate pick the EditMetricProcessor validator regardless of
            // what the client sent.
            parameters.OperationCode = "Metric.SaveWidget";
            var validationResult = Validate(parameters);
            if (!validationResult.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            var valsResults = validationResult.Results;

            // Fields not marked valid fall back to -1 and an empty guid, which then count as
            // missing in the paired check below, so both may be absent together.
            long groupId = valsResults["GroupId"].IsValid ? valsResults["GroupId"].LongValue.Value : -1;
            string widgetGuid = valsResults["WidgetGuid"].IsValid ? valsResults["WidgetGuid"].StringValue : "";

            if (groupId <= 0 ^ string.IsNullOrEmpty(widgetGuid))
                throw new InteractionApiException(ErrorCodes.ValidationError, "код группы должен быть и код виджета должны быть заданы только вместе");

            // Each member is read by the control key the validator reports it under. The period
            // type, compare setting and view type become null when their value does not parse as
            // the enum, while WidgetType and AggregateType use EnumValue directly.
            var saveParams = new SaveWidgetParams()
            {
                Name = valsResults["tbWidgetName"].StringValue,
                MetricType = valsResults["ddlMetricType"].StringValue,
                WidgetType = valsResults["WidgetType"].EnumValue<WidgetTypes>(),
                ExecutorType = valsResults["ddlExecutorType"].LongValue.Value,
                UserIds = valsResults["lstUsers"].LstLongValue,
                RoleCodes = valsResults["ctrlDictsRoles"].LstStringValue,
                OwnerId = valsResults["infoWorker"].LongValue.Value,

                PeriodType = valsResults["ddlPeriodType"].TryEnumValue<TimeSpanPeriodType>(out TimeSpanPeriodType _periodType) ? _periodType as TimeSpanPeriodType? : null,
                PeriodShift = valsResults["ctrlPeriodShiftSize"].IntValue,

                AggregateType = valsResults["ddlAggType"].EnumValue<AggregatorTypes>(),
                AggregateColumn = valsResults["ddlAggColumn"].StringValue,
                Grouping = valsResults["ddlGroupings"].StringValue,
                DateTimeParam = valsResults["ddlDateTimeParam"].StringValue,
                SqlFunction = valsResults["txtSqlFunction"].StringValue,

                CompareWithPrevious =  valsResults["chbCompareWithPreviousPeriod"].BoolValue.Value,
                CompareGoodOrBad = valsResults["ddlCompareSettings"].TryEnumValue<DifferenceDetailedType>(out DifferenceDetailedType _compareGoodOrBad)
                    ? _compareGoodOrBad as DifferenceDetailedType?
                    : null,
                CompareDiffViewType = valsResults["ddlCompareView"].TryEnumValue<DifferenceViewType>(out DifferenceViewType _compareDiffViewType)
                    ? _compareDiffViewType as DifferenceViewType?
                    : null,
                ValueBorderCheck = valsResults["chbBorders"].BoolValue.Value,
                ValueBorderMin = valsResults["ctrlMinMediumValue"].DecimalValue,
                ValueBorderMax = valsResults["ctrlMaxMediumValue"].DecimalValue,
            };

            // The group id and guid go alongside the settings even when they are -1 and empty; the
            // last argument is always null from this API.
            EditMetricProcessor.SaveWidget(parameters.CurrentUser, groupId, widgetGuid, saveParams, null);

            return new VoidRequestParams();
        }

        public VoidRequestParams DeleteWidget(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            parameters.OperationCode = "Metric.DeleteWidget";
            var validationResult = Validate(parameters);
            if (!validationResult.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            var valsResults = validationResult.Results;

            // Unlike SaveWidget, these are read without an IsValid fallback, relying on the
            // passing summary to supply both values.
            long groupId = valsResults["GroupId"].LongValue.Value;
            string widgetGuid = valsResults["WidgetGuid"].StringValue;

            EditMetricProcessor.DeleteWidget(parameters.CurrentUser, groupId, widgetGuid, null);

            return new VoidRequestParams();
        }

        /// <summary>
        /// Callers overwrite OperationCode before calling, but a direct call validates under
        /// whatever code the client sent.
        /// </summary>
        public ValidationSummary Validate(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.Vals == null)
                throw new ArgumentNullException(nameof(parameters.Vals), "Входные значения полей не заданы");

            switch (parameters.OperationCode)
            {
                // Both codes share one validator type, which is given the code along with the
                // values.
                case "Metric.SaveWidget":
                case "Metric.DeleteWidget":
                    return new EditMetricProcessor().Validate(parameters.OperationCode, parameters.Vals);
            }

            // Read operations such as Metric.GetWidgetData have no case and end here.
            throw new NotImplementedException("Не найдена реализация для проверки: " + parameters.OperationCode);
        }

        /// <summary>
        /// Both entries point to the same type, and each repeats its code in the first two tuple
        /// items.
        /// </summary>
        public static List<Tuple<string, string, Type>> GetValidationProcessors()
        {
            return new List<Tuple<string, string, Type>>()
            {
                Tuple.Create("Metric.SaveWidget", "Metric.SaveWidget", typeof(EditMetricProcessor)),
                Tuple.Create("Metric.DeleteWidget", "Metric.DeleteWidget", typeof(EditMetricProcessor)),
            };
        }

        /// <summary>
        /// Lists the read operations, which take SimpleInputDto and never go through Validate.
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            return new List<string>()
                    {
                        "Metric.GetUserGroupList",
                        "Metric.GetGroupData",
                        "Metric.GetWidgetData",
                        "Metric.GetEditWidget",
                    };
        }
    }
}
