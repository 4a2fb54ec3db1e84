namespace DRADELIN.Base.Requests
{
    /// <summary>
    /// Codes of the request form's fields; the name of a member is the field code.
    /// </summary>
    public enum SiteMacroses
    {
        ddlRequestType,
        ddlWorkingState,
        infoClient_Client,
        infoClient_ClientName,
        ctrlPhones_ContactPersons,
        stepsPanel_Groups
    }
}
