using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ObleLia
{
    public static class HttpWebRequestExtensions
    {
        public static async Task<HttpWebResponse> GetResponseAsync(this HttpWebRequest request, CancellationToken ct)
        {
            // Cancelling aborts the request in flight; the registration is disposed on return.
            await using var registration = ct.Register(request.Abort);
            // Do not pass cancellation token directly, since this would cause the original WebException to get replaced
            var response = await request.GetResponseAsync();
            // Throws on cancellation even when the response has already arrived, which is then
            // released.
            if (ct.IsCancellationRequested) response.Dispose();
            ct.ThrowIfCancellationRequested();
            return (HttpWebResponse) response;
        }
    }
}
