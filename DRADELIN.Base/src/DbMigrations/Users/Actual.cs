/*
 * Holds one-off migrations over stored user records, each run as a single transaction that throws
 * when any user fails to save. They rewrite the additional-filials list into a delimited form and
 * rebuild name and passport objects from older flat properties. They also copy phones from linked
 * clients and reset a session key on every user. The last one converts favourite-module entries in
 * the settings JSON into objects.
 */
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Linq;
using OBBELOR.Libs.Text;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Users;
using Address = DRADELIN.Base.Classes.Address;

namespace DRADELIN.Base.DbMigrations.Users
{
    public static class Actual
    {
        public static void ChangeFormatAddFilials(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                foreach (var us in UserItemsFactory.Instance.GetUsers(false, false, t))
                {
                    var u = (DataElement) us;
                    // The stored addFilials text is parsed into ids by GetLongArray and then
                    // written back with a colon before and after each id. For example, ids 3 and 8
                    // become ":3:8:", and an empty list becomes ":".
                    var addFilials = DRADELIN.Base.Utils.CommonTools.GetLongArray(u.GetItem().AliasProperties["addFilials"].StringValue);
                    u.GetItem().AliasProperties["addFilials"].StringValue = addFilials.Aggregate(new System.Text.StringBuilder(":"), (sb, c) => sb.Append(c.ToString()).Append(":")).ToString();

                    if (!u.GetItem().Update(t))
                        throw new Exception();
                }

            }, transaction);
        }

        public static void FixFioAndPassport(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                foreach (var user in UserItemsFactory.Instance.GetUsers(false, false, t))
                {
                    var fio = new Fio();
                    // The gender comes from the BooleanProperty flag: true means Female and false
                    // means Male. The cast throws InvalidCastException if the property has another
                    // type.
                    fio.Gender = ((BooleanProperty) user.CurrentItem.AliasProperties["Pol_zhenskij"]).TypedValue ? Gender.Female : Gender.Male;
                    fio.Result = user.CurrentItem.AliasProperties["FIO_imenitelnyj"].StringValue;
                    fio.ResultGenitive = user.CurrentItem.AliasProperties["FIO_roditelnyj"].StringValue;
                    fio.ResultDative = user.CurrentItem.AliasProperties["FIO_roditelnyj"].StringValue;
                    fio.ResultAblative = user.CurrentItem.AliasProperties["FIO_roditelnyj"].StringValue;
                    // The name is marked as entered manually, because it is copied from stored
                    // fields rather than recognised.
                    fio.RecognitionResult = DaData.RecognitionResult.Manual;
                    user.SetFio(fio);

                    // The passport is assembled from separate flat properties. The register
                    // address keeps only its source text.
                    var passport = new PassportFull();
                    passport.Birthplace = user.CurrentItem.AliasProperties["birthdayPlace"].StringValue;
                    passport.Series = user.CurrentItem.AliasProperties["Seriya"].StringValue;
                    passport.Number = user.GetItem().AliasProperties["Nomer"].StringValue;
                    passport.IssuedPlaceNo = user.GetItem().AliasProperties["Kod_podrazdeleniya"].StringValue;
                    passport.IssuedPlace   = user.GetItem().AliasProperties["Kem_vydan"].StringValue;
                    // The DateProperty cast throws if Data_vydachi is stored as another property
                    // type, and that ends the whole run.
                    passport.IssuedDate = ((DateProperty) user.GetItem().AliasProperties["Data_vydachi"]).TypedValue;
                    passport.RegisterAddress = new Address()
                    {
                        source = user.GetItem().AliasProperties["Zaregistrirovan_po_adresu"].StringValue
                    };
                    user.SetPassport(passport);

                    if (!user.CurrentItem.Update(t))
                        throw new Exception();
                }
            }, transaction);

        }
        
        public static void InitLinkedPhones(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // Only users with a positive LinkedClientId are queried, and each returned item is
                // wrapped in a User.
                var q = UserItemsFactory.Instance.GetUsersQuery(null, false);
                var clientsFactory = new DRADELIN.Base.Clients.ClientItemsFactory();

                q.Condition("LinkedClientId", SearchSign.Greater, 0);
                q.Transaction = t;
                var users = EnumerableUtils.NotNull(q.QueryItems().Values).Select(i => new User(i));
                foreach (var user in users)
                {
                    var clientId = user.GetLinkedClientId();
                    var linked = clientsFactory.GetById(clientId, t);
                    // If the linked client exists, its phones are copied onto the user. Otherwise
                    // the stale link is cleared, so later reads do not point at a missing client.
                    if (linked != null)
                    {
                        user.CurrentItem.SetPhones(linked.Phones);
                    }
                    else
                    {
                        user.CurrentItem.SetLinkedClient(null);
                    }

                    if (!user.GetItem().Update(t))
                        throw new Exception();
                }
            }, transaction);
        }

        public static void ResetSessionKey(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // new Guid throws FormatException if the configured string is not a valid GUID,
                // and then no user is changed.
                var guid = new Guid(DRADELIN.Base.Config.RestoreGuidString);

                foreach (var user in UserItemsFactory.Instance.GetUsers(false, true, t))
                {
                    // The same GUID is written into the property at index 10 of every user
                    // returned by GetUsers(false, true), and each user is saved at once.
                    user.CurrentItem.Properties[10].ObjectValue = guid;
                    if (!user.GetItem().Update(t))
                        throw new Exception();
                }

                foreach (var user in UserItemsFactory.Instance.GetUsers(true, true, t))
                {
                    user.CurrentItem.Properties[10].ObjectValue = guid;
                }

            }, transaction);
        }

        public static void FixFavoriteModules(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                foreach (var u in UserItemsFactory.Instance.GetUsers(false, false, t))
                {
                    // Users without the settings property, or with an empty value, are skipped.
                    if (!u.GetItem().AliasProperties.ContainsKey("UserAdditionalSettings"))
                        continue;

                    var jsonString = u.GetItem().AliasProperties["UserAdditionalSettings"].StringValue;
                    if (string.IsNullOrEmpty(jsonString))
                        continue;

                    // JObject.Parse throws on invalid JSON, and that ends the run. The cast to
                    // JArray throws if FavoritesModules holds something other than an array, while
                    // a missing key gives null, which is skipped.
                    var jObject = JObject.Parse(jsonString);
                    var favoritesModules = (JArray)jObject["FavoritesModules"];

                    if (favoritesModules == null || favoritesModules.Count <= 0)
                        continue;

                    // Each entry's string form becomes the FullViewId of a FavoriteModule object.
                    // For example, ["a","b"] becomes two objects with FullViewId "a" and "b".
                    var newFavoritesModules = new JArray();
                    foreach (var favItem in favoritesModules)
                    {
                        newFavoritesModules.Add(JObject.FromObject(new FavoriteModule() {FullViewId = favItem.ToString()}));
                    }
                    // The converted list is stored under a new key, and the original
                    // FavoritesModules array stays in the JSON unchanged.
                    jObject["FavoritesModulesNew"] = newFavoritesModules;

                    // The JSON is serialized with the shared date format settings before it is
                    // written back and saved.
                    u.CurrentItem.AliasProperties["UserAdditionalSettings"].ObjectValue = JsonConvert.SerializeObject(jObject, DRADELIN.Base.Config.JsonDateFormatSettings);
                    if (!u.CurrentItem.Update(t))
                        throw new Exception();
                }
            }, transaction);
        }
    } // class Actual
}
