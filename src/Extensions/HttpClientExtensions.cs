using System.Net.Http.Json;
using QuanoRia.Royalty.Shared;

namespace QuanoRia.Royalty.Client.Extensions
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// Posts the request as JSON (or GETs when it is null) and reads the API's ServiceResponse.
        /// A failed call comes back as Success false with the error's message.
        /// </summary>
        public static async Task<ServiceResponse<T>> CallAsync<T>(this HttpClient httpClient, string url, object request = null)
        {
            try
            {
                var response = request == null ? await httpClient.GetAsync(url) : await httpClient.PostAsync(url, JsonContent.Create(request, request.GetType()));
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadFromJsonAsync<ServiceResponse<T>>();
            }
            catch (Exception ex)
            {
                return new ServiceResponse<T> { Success = false, Message = ex.Message };
            }
        }
    }
}
