using System.Threading;
using System.Threading.Tasks;

namespace AsteriskCallManagerPluginAPI
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Waits for the task, or throws OperationCanceledException when the token fires first.
        /// </summary>
        public static Task WithCancellation(this Task task, CancellationToken ct) => task.WaitAsync(ct);

        public static Task<T> WithCancellation<T>(this Task<T> task, CancellationToken ct) => task.WaitAsync(ct);
    }
}
