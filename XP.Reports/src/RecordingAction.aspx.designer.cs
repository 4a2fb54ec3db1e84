public partial class reports_RecordingAction
{
    protected global::System.Web.UI.WebControls.TextBox txtDetail;

    protected global::System.Web.UI.WebControls.TextBox dateFrom;

    protected global::System.Web.UI.WebControls.TextBox dateTo;

    protected global::System.Web.UI.WebControls.DropDownList ddlActionType;

    protected global::System.Web.UI.WebControls.ListBox ddlSubActionType;

    protected global::System.Web.UI.WebControls.Button btnClear;

    protected global::System.Web.UI.WebControls.Button btnSubmit;

    protected global::System.Web.UI.HtmlControls.HtmlForm form1;

    protected global::System.Web.UI.WebControls.Literal litSummary;

    protected global::System.Web.UI.WebControls.Literal litSelectedData;
}
