/*
 * Serves a token-gated report of recorded actions, read from a factory that takes a search text,
 * date range, action type and sub-action codes. Page_Load checks the token and client IP on every
 * request, then resets the filter on first load only. The action-type dropdown drives which
 * sub-action codes are listed. Submit pulls matching records, optionally recounts them by
 * occurrences of the search text, and renders a summary plus a day-grouped HTML table whose rows
 * are linked by data-date and data-record-id attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DRADELIN.Base.RecordingAction;
using DRADELIN.Base.Security;
using DRADELIN.Parser.Shared;

public partial class reports_RecordingAction : Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing query parameter gives a null token, which is compared as-is against each
        // configured token together with the caller's IP.
        string token = Request.QueryString["token"];

        // Получить IP клиента (REMOTE_ADDR)
        string ip = GetClientIp();

        // Проверка наличия токена в списке доступных
        bool accessGranted = DRADELIN.Base.Security.Config.AvailableTokens.Count(x => x.Token == token && x.IsValid(ip)) > 0;

        if (!accessGranted)
        {
            string authority = Request.Url.GetLeftPart(UriPartial.Authority);
            // Response.Redirect(string) ends the response, so a denied request never reaches the
            // filter reset or any postback handler.
            Response.Redirect(authority); // Запрет доступа
        }

        // Defaults are applied only on the first GET so that the user's filter values survive
        // postbacks.
        if (!IsPostBack)
        {
            RefreshFilter();
        }
    }

    private string GetClientIp()
    {
        try
        {
            return Request.ServerVariables["REMOTE_ADDR"];
        }
        catch
        {
            // An unreadable server variable yields an empty IP, which is still passed to IsValid
            // rather than denying access outright.
            return "";
        }
    }

    private void RefreshFilter()
    {
        txtDetail.Text = "";

        SetDefaultDates();
        LoadActionTypes();
        // The sub-action list is built for GetVinInfo no matter which action type the dropdown
        // shows as selected after reload.
        LoadSubActionTypes(ActionTypes.GetVinInfo);

        litSummary.Text = "";
        litSelectedData.Text = "";
    }

    private void SetDefaultDates()
    {
        dateTo.Text = DateTime.Now.ToString("yyyy-MM-dd");
        // The range runs from the first day of the current month to today, in yyyy-MM-dd so
        // DateTime.TryParse in btnSubmit_Click can read it back.
        dateFrom.Text = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).ToString("yyyy-MM-dd");
    }

    private void LoadActionTypes()
    {
        ddlActionType.Items.Clear();

        foreach (ActionTypes action in Enum.GetValues(typeof(ActionTypes)))
        {
            // Item values are the numeric enum value as text; btnSubmit_Click relies on this with
            // int.Parse.
            if (action != ActionTypes.None)
                ddlActionType.Items.Add(new ListItem(action.ToString(), ((int)action).ToString()));
        }
    }

    private void LoadSubActionTypes(ActionTypes selectedAction)
    {
        ddlSubActionType.Items.Clear();

        // Action types other than the three handled leave the sub-action list empty.
        switch (selectedAction)
        {
            case ActionTypes.GetVinInfo:
            case ActionTypes.Authorisation:
                foreach (VinInfoCheckType subAct in Enum.GetValues(typeof(VinInfoCheckType)))
                {
                    ddlSubActionType.Items.Add(new ListItem(subAct.ToString(), ((int)subAct).ToString()));
                }
                break;
            case ActionTypes.ApiOperatorBalance:
                foreach (string subAct in Helpers.GetTotalFunctions())
                {
                    // For balance actions the value is the raw function key and the label is its
                    // service name, matching how GetViewSubActionType renders it.
                    ddlSubActionType.Items.Add(new ListItem(Helpers.GetServiceName(subAct), subAct));
                }
                break;
        }
    }


    private string GetViewSubActionType(ActionTypes action, string subAction)
    {
        string subActionType = "";
        switch (action)
        {
            case ActionTypes.GetVinInfo:
            case ActionTypes.Authorisation:
                // Expects the stored sub-action string to hold the numeric VinInfoCheckType value
                // written by the list above.
                subActionType = ((VinInfoCheckType)int.Parse(subAction)).ToString();
                break;
            case ActionTypes.ApiOperatorBalance:
                subActionType = Helpers.GetServiceName(subAction);
                break;
        }
        return subActionType;
    }

    protected void ddlActionType_SelectedIndexChanged(object sender, EventArgs e)
    {
        ActionTypes selectedActionType;
        // Enum.TryParse accepts the numeric string stored as the item value.
        if (Enum.TryParse(ddlActionType.SelectedValue, out selectedActionType))
        {
            LoadSubActionTypes(selectedActionType);
        }

        // Повторная инициализация Select2 после обновления ddlSubActionType
        ScriptManager.RegisterStartupScript(this, this.GetType(), "UpdateSelect2", "initializeSelect2();", true);
    }

    protected void btnClear_Click(object sender, EventArgs e)
    {
        RefreshFilter();
    }

    protected void btnSubmit_Click(object sender, EventArgs e)
    {
        DateTime? dateFromValue = null;
        DateTime? dateToValue = null;

        // An empty or unparsable date leaves the bound null when it is handed to the factory.
        if (DateTime.TryParse(dateFrom.Text, out DateTime parsedDateFrom))
            dateFromValue = parsedDateFrom;

        if (DateTime.TryParse(dateTo.Text, out DateTime parsedDateTo))
            dateToValue = parsedDateTo;

        string searchText = txtDetail.Text.Trim();

        int selectedActionType = int.Parse(ddlActionType.SelectedValue);
        // Collects the values of every selected item in the multi-select list; with nothing
        // selected the list is empty.
        List<string> selectedSubActionTypes = ddlSubActionType.Items.Cast<ListItem>().Where(i => i.Selected).Select(i => i.Value.ToString()).ToList();

        var actions = new RecordingActionFactory().GetActionsForReport(searchText, dateFromValue, dateToValue, (ActionTypes)selectedActionType, selectedSubActionTypes);

        // CreationTime is cut to its date so records from the same day group together in the
        // table.
        var detailedActions = actions.Select(a => new RecordingActionViewItem
        {
            Date = a.CreationTime.Date,
            SubType = GetViewSubActionType(a.ActionType, a.SubActionTypeStr),
            TotalCount = string.IsNullOrEmpty(searchText) ? a.TotalCount : CountOccurrences(a.SuccessDetail, searchText) + CountOccurrences(a.FailedDetail, searchText),
            SuccessCount = string.IsNullOrEmpty(searchText) ? a.SuccessCount : CountOccurrences(a.SuccessDetail, searchText),
            FailedCount = string.IsNullOrEmpty(searchText) ? a.FailedCount : CountOccurrences(a.FailedDetail, searchText),
            SuccessDetail = !string.IsNullOrEmpty(a.SuccessDetail) ? a.SuccessDetail : "",
            FailedDetail = !string.IsNullOrEmpty(a.FailedDetail) ? a.FailedDetail : "",
        }).OrderByDescending(x => x.Date).ToList();

        // Суммарная информация для всех отфильтрованных данных
        litSummary.Text = $"<strong>Общее количество:</strong> {detailedActions.Sum(x => x.TotalCount)}" +
            $"<br/><strong>Успешные:</strong> {detailedActions.Sum(x => x.SuccessCount)}" +
            $"<br/><strong>Неуспешные:</strong> {detailedActions.Sum(x => x.FailedCount)}<br/>";

        // Генерация таблицы для детализации
        litSelectedData.Text = GetDetailedActionsTable(detailedActions, searchText);
    }

    /// <summary>
    /// Regex.Escape makes the search match literally, and matches do not overlap: "aaaa" searched
    /// for "aa" counts 2.
    /// </summary>
    private  int CountOccurrences(string source, string search)
    {
        if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(search))
            return 0;

        return System.Text.RegularExpressions.Regex.Matches(source,
            System.Text.RegularExpressions.Regex.Escape(search),
            System.Text.RegularExpressions.RegexOptions.IgnoreCase).Count;
    }

    /// <summary>
    /// Returns HTML-encoded text with each case-insensitive match wrapped in a highlight span; null
    /// or empty text is returned unchanged.
    /// </summary>
    private string HighlightText(string text, string search)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        if (string.IsNullOrEmpty(search))
            return HttpUtility.HtmlEncode(text);

        string[] parts = System.Text.RegularExpressions.Regex.Split(text, 
            System.Text.RegularExpressions.Regex.Escape(search), 
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        // The span holds the search text as typed, so "ABC" in the text with search "abc" is shown
        // as "abc".
        return string.Join($"<span class='highlight'>{HttpUtility.HtmlEncode(search)}</span>",
            parts.Select(p => HttpUtility.HtmlEncode(p)));
    }

    private string GetDetailedActionsTable(List<RecordingActionViewItem> detailedActions, string search)
    {
        string tableHtml = "<table class='table table-bordered' style='--bs-table-bg: none;'>";
        tableHtml += "<thead><tr><th style='width: 25%;'>Дата</th><th style='width: 25%;'>Общее количество</th><th style='width: 25%;'>Успешные</th><th style='width: 25%;'>Неуспешные</th></tr></thead>";
        tableHtml += "<tbody>";

        // GroupBy keeps the order of first appearance, so groups come out newest day first because
        // the input was sorted descending.
        var groupedData = detailedActions.GroupBy(d => d.Date);
        foreach (var group in groupedData)
        {
            var totalCountGroup = group.Sum(x => x.TotalCount);
            var successCountGroup = group.Sum(x => x.SuccessCount);
            var failedCountGroup = group.Sum(x => x.FailedCount);

            // The configured format is only for display; the fixed yyyy-MM-dd id links the group
            // row to its detail rows via data-date.
            var groupDate = group.Key.ToString(DRADELIN.Base.Config.DefaultDateFormat);
            var groupDateID = group.Key.ToString("yyyy-MM-dd");

            tableHtml += $"<tr class='group-row' data-date='{groupDateID}'>" +
                            $"<td><div class='button-left'><button class='toggle-group' data-date='{groupDateID}'>+</button><span class='text'>{groupDate}</span></div></td>" +
                            $"<td>{totalCountGroup}</td>" +
                            $"<td>{successCountGroup}</td>" +
                            $"<td>{failedCountGroup}</td>" +
                        "</tr>";

            foreach (var item in group)
            {
                // A fresh id per render ties each record's toggle button to its two content rows
                // through data-record-id.
                string recordId = Guid.NewGuid().ToString();

                // Detail and content rows start hidden and share the group's data-date, so the
                // group toggle can show all of that day's rows.
                tableHtml += $"<tr class='details-row hidden' data-date='{groupDateID}'>" +
                                $"<td><div class='button-left'><button class='toggle-record' data-record-id='{recordId}'>+</button><span class='text'>{HttpUtility.HtmlEncode(item.SubType)}</span></div></td>" +
                                $"<td>{item.TotalCount}</td>" +
                                $"<td>{item.SuccessCount}</td>" +
                                $"<td>{item.FailedCount}</td>" +
                            "</tr>";

                tableHtml += $"<tr class='details-content hidden' data-date='{groupDateID}' data-record-id='{recordId}'>" +
                                "<td colspan='2'><strong>Успешные</strong></td>" +
                                "<td colspan='2'><strong>Неуспешные</strong></td>" +
                            "</tr>";
                tableHtml += $"<tr class='details-content hidden' data-date='{groupDateID}' data-record-id='{recordId}'>" +
                                $"<td colspan='2'>{HighlightText(item.SuccessDetail, search)}</td>" +
                                $"<td colspan='2'>{HighlightText(item.FailedDetail, search)}</td>" +
                            "</tr>";
            }
        }

        tableHtml += "</tbody></table>";
        return tableHtml;
    }

    protected System.Web.Profile.DefaultProfile Profile
    {
        // Exposes the request's profile cast to DefaultProfile; the cast throws if another profile
        // type is configured.
        get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
    }

    protected HttpApplication ApplicationInstance
    {
        get
        {
            return this.Context.ApplicationInstance;
        }
    }

    // Внутренний класс для детализированных данных
    private class RecordingActionViewItem
    {
        public DateTime Date { get; set; }
        public string SubType { get; set; }
        /// <summary>
        /// Counts are long so that summing over many records cannot overflow int.
        /// </summary>
        public long TotalCount { get; set; }
        public long SuccessCount { get; set; }
        public long FailedCount { get; set; }
        public string SuccessDetail { get; set; }
        public string FailedDetail { get; set; }
    }
}
