using System.Collections.Specialized;
using System.Web;
using Microsoft.AspNetCore.Components;

namespace QuanoRia.Royalty.Client.Extensions
{
    public static class NavigationManagerExtensions
    {
        /// <summary>
        /// The current address's query values; a missing key reads as null.
        /// </summary>
        public static NameValueCollection QueryString(this NavigationManager navigationManager)
        {
            return HttpUtility.ParseQueryString(navigationManager.ToAbsoluteUri(navigationManager.Uri).Query);
        }
    }
}
