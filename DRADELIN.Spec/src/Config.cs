/*
 * Holds process-wide settings: Init passes the API address and token to the ARP InterOp Api and
 * stores the base-docs switch and user identity in public static fields. GetCurrentBaseDocsToken
 * builds a cached token from that identity, so Init should run first.
 */
using System;
using DRADELIN.ARP.InterOp;
using LANBEREX.InterOp;

namespace DRADELIN.Spec
{
    public static class Config
    {
        public static void Init(string apiUrl, string apiToken, bool enableBaseDocs, string currentUserName, string currentUserId)
        {
            DRADELIN.ARP.InterOp.Api.ApiUrl = apiUrl;
            DRADELIN.ARP.InterOp.Api.ApiToken = apiToken;
            EnableBaseDocs = enableBaseDocs;
            CurrentUserName = currentUserName;
            CurrentUserId = currentUserId;
        }
        /// <summary>
        /// A cached token is checked on every call and reused if valid. On failure the cache is
        /// reset and creation retried, at most three attempts in all. If all fail, the method
        /// returns Guid.Empty with error set.
        /// </summary>
        public static Guid GetCurrentBaseDocsToken(out string error)
        {
            error = "";
            int e = 0;
            do
            {
                e++;
                if (_currentBaseDocsToken == Guid.Empty)
                {
                    _currentBaseDocsToken = LANBEREX.InterOp.Api.Auth.CreateToken(CurrentUserId, CurrentUserName, out error);
                }
                if (_currentBaseDocsToken != Guid.Empty)
                {
                    if (!LANBEREX.InterOp.Api.Auth.CheckToken(_currentBaseDocsToken, out error))
                    {
                        _currentBaseDocsToken = Guid.Empty;//если есть проблема с токеном - инициируем его еще раз
                    }
                }
                else if (string.IsNullOrEmpty(error))
                {
                    // Creation returned no token and no message, so a generic error is supplied
                    // for the caller.
                    error = "basedocs create token unknown error";
                }
            }
            while (e < 3 && _currentBaseDocsToken == Guid.Empty);
            return _currentBaseDocsToken;
        }

        public static bool EnableBaseDocs = false;
        public static string CurrentUserName = "";
        public static string CurrentUserId = "";

        /// <summary>
        /// Guid.Empty means no usable token is cached.
        /// </summary>
        private static Guid _currentBaseDocsToken = Guid.Empty;
    }
}
