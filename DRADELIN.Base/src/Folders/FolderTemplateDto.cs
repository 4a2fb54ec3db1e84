/*
 * Plain data carrier for a folder template, filled by FolderTemplate.ToDto with its object type,
 * roles, title, code and closing-documents setting.
 */
using System.Collections.Generic;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.UserRoles;

namespace DRADELIN.Base.Folders
{
    public class FolderTemplateDto
    {
        public BaseObjectTypes ParentBaseObjectType { get; set; }
        public bool RequiredDogClosingDocs { get; set; }
        /// <summary>
        /// Starts as an empty list, not null.
        /// </summary>
        public List<string> EnabledForRoles { get; set; } = new List<string>();

        public string Title { get; set; } = "";
        public string FolderCode { get; set; } = "";
    }
}
