/*
 * Holds process-wide settings in static fields that Init sets in one call; until a call succeeds,
 * the fields keep their initial values.
 */
using System;

namespace DRADELIN.Images
{
    public class Config
    {
        public static string LocalStoragePath = "";
        public static string ApiUrl = "";
        public static string RootImagesFolderOnServer = "";
        //для скачивания http картинки с сервера - нужна папка для нормального оффлайна
        public static bool UsingForDownloadHttpRequest = false;

        /// <summary>
        /// Returns false and changes nothing when apiUrl or localStoragePath is null or empty; the
        /// root folder value is stored without any check.
        /// </summary>
        public static bool Init(string apiUrl, string localStoragePath, string rootImagesFolderOnServer, bool usingForDownloadHttpRequest)
        {
            if (string.IsNullOrEmpty(apiUrl) || string.IsNullOrEmpty(localStoragePath))
                return false;

            ApiUrl = apiUrl;
            RootImagesFolderOnServer = rootImagesFolderOnServer;
            LocalStoragePath = localStoragePath;
            // Strips one trailing backslash, so C:\data\ becomes C:\data.
            if (LocalStoragePath.EndsWith("\\"))
                LocalStoragePath = LocalStoragePath.Substring(0, LocalStoragePath.Length - 1);
            UsingForDownloadHttpRequest = usingForDownloadHttpRequest;

            return true;
        }
    }
}
