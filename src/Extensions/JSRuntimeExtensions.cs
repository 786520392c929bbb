using Microsoft.JSInterop;

namespace QuanoRia.Royalty.Client.Extensions
{
    public static class JSRuntimeExtensions
    {
        /// <summary>
        /// Starts a file download from an API address, as the pages open their files.
        /// </summary>
        public static void Download(this IJSRuntime jsRuntime, string url)
        {
            _ = jsRuntime.InvokeVoidAsync("eval", $"let _discard_ = open(`{url}`, `_blank`)").AsTask();
        }
    }
}
