/*
 * Keeps auth tokens, clients and users in an ASP.NET cache under prefixed keys ("atoken_",
 * "clients_", "users_"), with typed lookups that return null when an entry is missing or holds
 * another type. Tokens expire a fixed 3 hours after insertion, and their removal is logged through
 * TokenRemoveCallback. Clients and users stay as long as they are read within 24 hours. Each
 * client is stored twice, under its Id and under its ApiKey, so adding, updating and dropping
 * clients must keep both entries in step.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using System.IO;
using DRADELIN.Users;

namespace DRADELIN.Users
{
    public class Cache
    {
        /// <summary>
        /// Logging is off while this is empty. The daily file name is appended with no separator,
        /// so a set path needs its own trailing separator.
        /// </summary>
        static public string LogFolderPath = "";

        /// <summary>
        /// The cache calls this when a token entry leaves it, with the reason (for example expiry).
        /// Only the first 8 characters of the token are written to the log.
        /// </summary>
        static public void TokenRemoveCallback(string key, object value, System.Web.Caching.CacheItemRemovedReason reason)
        {
            if (value is DRADELIN.Users.AuthToken)
            {
                WriteLog("token removed:" + (value as AuthToken).Token.ToString().Substring(0, 8) + "...," + reason.ToString());
            }
        }

        static protected void WriteLog(string content)
        {
            if (String.IsNullOrEmpty(LogFolderPath) == false)
            {
                if (Directory.Exists(LogFolderPath) == false)
                {
                    Directory.CreateDirectory(LogFolderPath);
                }
                // One file per day, named by date such as "2024-05-01.txt", with each line
                // prefixed by the local time.
                File.AppendAllText(LogFolderPath + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", DateTime.Now.ToString() + ":" + content + System.Environment.NewLine);
            }
        }

        static protected string GetAuthTokenKey(string tokenKey)
        {
            return "atoken_" + tokenKey;
        }

        static public void AddAuthToken(System.Web.Caching.Cache cache, AuthToken token)
        {
            if (token != null)
            {
                // The expiry is absolute, so reading the token does not extend it past 3 hours. A
                // second insert with the same token replaces the entry.
                cache.Insert(GetAuthTokenKey(token.Token.ToString()), token, null, DateTime.Now.AddHours(3), System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.High, TokenRemoveCallback);
                WriteLog("token added:" + token.Client.Id.ToString() + "," + token.Token.ToString().Substring(0, 8) + "...");
            }
        }

        static public AuthToken GetAuthToken(System.Web.Caching.Cache cache, string tokenKey)
        {
            AuthToken ret = null;
            // A null or empty key returns null without touching the cache.
            if (String.IsNullOrEmpty(tokenKey) == false)
            {
                object value = cache.Get(GetAuthTokenKey(tokenKey));
                if (value != null && value is AuthToken)
                {
                    ret = (AuthToken)value;
                }
            }
            return ret;
        }

        static protected string GetClientKey(object id)
        {
            return "clients_" + id.ToString();
        }

        static public void AddClient(System.Web.Caching.Cache cache, Client client)
        {
            if (client != null)
            {
                // The same object goes in under both keys, so lookups by id and by API key return
                // the same instance.
                cache.Insert(GetClientKey(client.Id), client, null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(24, 0, 0), CacheItemPriority.High, null);
                cache.Insert(GetClientKey(client.ApiKey), client, null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(24, 0, 0), CacheItemPriority.High, null);
            }
        }

        static public void UpdateClient(System.Web.Caching.Cache cache, Client client)
        {
            if (client != null)
            {
                // The drop runs first so that it removes the ApiKey entry of the previously cached
                // record. Without it, an old API key would still resolve to this client after its
                // key changed.
                DropClient(cache, client.Id);
                AddClient(cache, client);
            }
        }

        static public Client GetClient(System.Web.Caching.Cache cache, long id)
        {
            Client ret = null;
            object value = cache.Get(GetClientKey(id));
            if (value != null && value is Client)
            {
                ret = (Client)value;
            }

            return ret;
        }

        static public Client GetClient(System.Web.Caching.Cache cache, string apiKey)
        {
            Client ret = null;
            object value = cache.Get(GetClientKey(apiKey));
            if (value != null && value is Client)
            {
                ret = (Client)value;
            }

            return ret;
        }

        static public void DropClient(System.Web.Caching.Cache cache, long id)
        {
            // The API key entry can only be found through the cached record. If the client is no
            // longer cached under its id, only the id key is removed.
            Client cached = GetClient(cache, id);
            if (cached != null)
            {
                cache.Remove(GetClientKey(cached.ApiKey));
            }
            cache.Remove(GetClientKey(id));
        }

        static protected string GetUserKey(Guid token)
        {
            return "users_" + token.ToString();
        }

        static public void AddUser(System.Web.Caching.Cache cache, User user)
        {
            // A later insert for the same token replaces the user. Each read restarts the 24-hour
            // window.
            cache.Insert(GetUserKey(user.Token), user, null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(24, 0, 0), CacheItemPriority.High, null);
        }

        static public User GetUser(System.Web.Caching.Cache cache, Guid token)
        {
            User ret = null;
            object value = cache.Get(GetUserKey(token));
            if (value != null && value is User)
            {
                ret = (User)value;
            }

            return ret;
        }

        static public void DropUser(System.Web.Caching.Cache cache, Guid token)
        {
            cache.Remove(GetUserKey(token));
        }
    }
}
