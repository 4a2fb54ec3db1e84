/*
 * Holds a settable module id string and a settable User object for the current user.
 */
using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc
{
    public interface ICurrentUser
    {
        string ModuleId { get; set; }
        User CurrentUser { get; set; }
    }
}
