/*
 * Loads companies from the storage group with alias base_companies into the static CompaniesBuffer
 * dictionary, keyed by ItemID. If a query finds no such group, the code creates it first. Init
 * must run before AdditionalInit, UpdateCompanyInBuffer or DeleteCompanyFromBuffer, because the
 * buffer is null until Init assigns it. AdditionalInit then fills in missing agreement selections
 * from the client configuration. The update and delete methods keep the buffer in step with later
 * edits.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.Companies
{
    public class Config
    {
        protected static string _baseGroupAlias = "base_companies";
        protected static Group _baseGroup = null;

        public static Group BaseGroup
        {
            get
            {
                return _baseGroup;
            }
        }

        /// <summary>
        /// Returns true only when the group exists or was created. On an exception, the buffer is
        /// reset to empty and the message, with a label in front, goes to error.
        /// </summary>
        public static bool Init(out string error)
        {
            error = "";
            bool b_result = false;
            CompaniesBuffer = new Dictionary<long, Company>();
            try
            {
                _baseGroup = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17).Condition(DbItemField.Alias, _baseGroupAlias).QueryGroup();
                if (_baseGroup == null)
                {
                    _baseGroup = new Group(BaseInfo.ConfigSettings.DefaultLanguage, 17)
                    {
                        Alias = _baseGroupAlias,
                        ParentId = 0,
                        Title = "Юридические лица"
                    };
                    // If the insert yields no identity, the group stays null, so Init returns
                    // false with an empty error; otherwise Select is called on the new group.
                    if (_baseGroup.InsertIdentity() == null)
                        _baseGroup = null;
                    else
                        _baseGroup.Select();
                }
                if (_baseGroup != null)
                {
                    foreach (var item in new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17).OrderBy(DbItemField.SortIndex).QueryItems(_baseGroup.ID).Values)
                    {
                        var i = new Company(item);
                        // The first item with a given ItemID wins; later duplicates and items
                        // whose IsValid is false are skipped.
                        if (!CompaniesBuffer.ContainsKey(i.ItemID))
                        {
                            if (i.IsValid)
                            {
                                CompaniesBuffer.Add(i.ItemID, i);
                            }
                        }
                    }
                    b_result = true;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                CompaniesBuffer = new Dictionary<long, Company>();
                b_result = false;
            }
            if (!String.IsNullOrEmpty(error)) error = "Компании:" + error;
            return b_result;
        }

        public static Dictionary<long, Company> CompaniesBuffer = null;

        public static void AdditionalInit()
        {
            foreach (var companyItem in CompaniesBuffer.Values)
            {
                var lk_checked = companyItem.LK_CheckedAgreements;
                // Null, not empty, means unset: such companies get the titles of all active
                // agreement types.
                if (lk_checked == null)
                {
                    lk_checked = Clients.Config.TypesAgreementActive.Select(x => x.Title).ToList();
                }
                companyItem.LK_CheckedAgreements = lk_checked;
            }
        }

        public static void UpdateCompanyInBuffer(Company company)
        {
            if (CompaniesBuffer.ContainsKey(company.ItemID))
            {
                CompaniesBuffer[company.ItemID] = company;
                return;
            }
            CompaniesBuffer.Add(company.ItemID, company);
        }

        public static void DeleteCompanyFromBuffer(Company company)
        {
            if (CompaniesBuffer.ContainsKey(company.ItemID))
            {
                CompaniesBuffer.Remove(company.ItemID);
            }
        }
    }
}
