/*
 * Looks up companies by scanning the in-memory Config.CompaniesBuffer and creates new companies in
 * storage. Each lookup walks the buffer's values and returns the first match in enumeration order,
 * or null (an empty string for the short title) when nothing matches. AddCompany inserts a new
 * core Item, reloads it, wraps it in a Company, and copies the caller's data onto it via XML. It
 * then validates and saves that Company, deleting the inserted item again if validation or saving
 * fails.
 */
using System;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.BaseInfo;
using Tortalor.KORM;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.Companies
{
    public class CompaniesFactory
    {
        /// <summary>
        /// Получить компанию из буфера по ID
        /// </summary>
        /// <param name="id">Код компании</param>
        public static Company GetCompanyByIdFromBuffer(long id)
        {
            // Linear scan of the buffer by ItemID; the buffer's keys are not used for the match.
            return Config.CompaniesBuffer.Values.FirstOrDefault(x => x.ItemID == id);
        }

        /// <summary>
        /// Получить компанию по ИНН
        /// </summary>
        /// <param name="inn">ИНН</param>
        public static Company GetCompanyByInn(string inn)
        {
            Company resultCompany = null;
            // Both sides are trimmed and lowercased, so an argument of "  12AB " matches a stored
            // INN of "12ab".
            inn = inn.Trim().ToLower();
            foreach (var av in Config.CompaniesBuffer.Values)
            {
                if (av.INN.Trim().ToLower() == inn)
                {
                    resultCompany = av;
                    break;
                }
            }

            return resultCompany;
        }

        /// <summary>
        /// Получить компанию по названию компании
        /// </summary>
        /// <param name="name">Название компании</param>
        public static Company GetCompanyByName(string name)
        {
            Company resultCompany = null;
            foreach (var av in Config.CompaniesBuffer.Values)
            {
                // Only case is ignored here; unlike the INN lookup there is no trimming, so "Acme
                // " does not match "Acme".
                if (av.CompanyName.ToLower() == name.ToLower())
                {
                    resultCompany = av;
                    break;
                }
            }

            return resultCompany;
        }

        /// <summary>
        /// Получить краткое наименование компании по ID
        /// </summary>
        /// <param name="companyId">ID компании</param>
        public static string GetCompanyShortTitleById(long companyId)
        {
            // A missing company yields string.Empty rather than null, so callers can display the
            // result directly.
            Company company_obj = Config.CompaniesBuffer.Values.FirstOrDefault(x => x.ItemID == companyId);
            if (company_obj != null)
                return company_obj.CompanyShortName;
            else
                return string.Empty;
        }

        /// <summary>
        /// Добавить компанию
        /// </summary>
        /// <param name="company">компания</param>
        /// <param name="transaction">Транзакция</param>
        public static Company AddCompany(Company company, IDbTransaction transaction)
        {
            Company result = null;

            // The work runs through TransactionHelper.InTransaction with the caller's transaction,
            // and the outcome leaves the delegate only through the captured result variable.
            TransactionHelper.InTransaction((t) =>
            {
                Item newCore = new Item(ConfigSettings.DefaultLanguage, 17L);
                newCore.Title = company.CompanyShortName;
                newCore.GroupId = Config.BaseGroup.ID;

                // A null identity from the insert means no row was created, which is reported as
                // an add error.
                if ((newCore.InsertIdentity(t) != null))
                {
                    // The item is reloaded in full inside the same transaction so that the new
                    // Company wraps the stored item, including its assigned identity.
                    newCore.Select(LoadingType.Full, t);
                    result = new Company(newCore);
                    var companyXml = company.GetXml(true);
                    // The caller's company is serialized to XML and loaded onto the new object, so
                    // the passed instance's data is copied while the new ItemID is kept.
                    result.LoadXml(companyXml);
                    // An invalid result returns null without throwing; the inserted core item
                    // is deleted and the caller must handle the null.
                    if (result.IsValid)
                    {
                        // When the save fails, the freshly inserted core item is deleted before
                        // throwing; the message tells whether that cleanup also failed.
                        if (!result.Update(t))
                        {
                            result = null;
                            if (!CoreValues.DeleteCoreItem(newCore, t))
                                throw new SimpleErrorMessageException("ошибка удаления поврежденного элемента");
                            else
                                throw new SimpleErrorMessageException("ошибка добавления элемента");
                        }
                    }
                    else
                    {
                        result = null;
                        if (!CoreValues.DeleteCoreItem(newCore, t))
                            throw new SimpleErrorMessageException("ошибка удаления поврежденного элемента");
                        // This return leaves only the delegate. If the cleanup delete had failed,
                        // an exception would have been thrown instead of returning null.
                        return;
                    }
                }
                else
                {
                    throw new SimpleErrorMessageException("ошибка добавления элемента");
                }
            }, transaction);

            return result;
        }
    }
}
