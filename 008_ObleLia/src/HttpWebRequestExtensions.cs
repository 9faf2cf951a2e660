/*
 * Adds a cancellable GetResponseAsync to HttpWebRequest: cancelling aborts the request, and
 * failures are cleaned up or annotated before they are rethrown.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ObleLia
{
    public static class HttpWebRequestExtensions
    {
        public static async Task<HttpWebResponse> GetResponseAsync(this HttpWebRequest request, CancellationToken ct)
        {
            // Disposing the registration on exit stops a later cancellation from aborting a
            // finished request.
            await using var ctHook = ct.Register(() => request.Abort());
            try
            {
                return (HttpWebResponse)await request.GetResponseAsync();
            }
            catch (WebException ex)
            {
                // Frees the error response's connection before the exception propagates.
                ex.Response?.Dispose();
                throw;
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                ex.Data["request"] = request;
                throw;
            }
        }
    }
}
