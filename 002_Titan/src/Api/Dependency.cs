/*
 * Decides whether the API is reachable, accepting any network access when a custom endpoint is set
 * in stored settings.
 */
using System;

namespace Api
{
    public static class Dependency
    {
        /// <summary>
        /// Without a custom endpoint only full Internet access counts, and NetworkAccess.None
        /// always fails.
        /// </summary>
        public static bool IsOnline { get { return Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet || (!String.IsNullOrEmpty(ApiCustomEndpoint) && Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.None); } }
        public static string ApiCustomEndpoint { get { return Titan.Storage.Settings.Instance.ApiEndPoint ?? string.Empty; } }
    }
}
