using System;
using System.Threading;
using System.Threading.Tasks;

namespace AsteriskCallManagerPluginAPI
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Waits for the task, or throws OperationCanceledException when the token fires first.
        /// </summary>
        public static async Task WithCancellation(this Task task, CancellationToken ct)
        {
            var cancelled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (ct.Register(() => cancelled.TrySetResult(true)))
            {
                if (await Task.WhenAny(task, cancelled.Task) != task)
                    throw new OperationCanceledException(ct);
            }
            await task;
        }

        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken ct)
        {
            await ((Task)task).WithCancellation(ct);
            return await task;
        }
    }
}
