/*
 * Hands work from request code to one background loop. QueueBackgroundWorkItem writes into an
 * unbounded channel and QueuedHostedService reads from it through DequeueAsync, so both must share
 * the same BackgroundTaskQueue for queued items to run. Items run strictly one after another, each
 * awaited before the next is taken.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Nodinite.Agent.Core.WorkerItems
{
    /// <summary>
    /// Work items waiting to be run in the background, in the order they were queued.
    /// </summary>
    public interface IBackgroundTaskQueue
    {
        void QueueBackgroundWorkItem(Func<CancellationToken, Task> workItem);
        Task<Func<CancellationToken, Task>> DequeueAsync(CancellationToken cancellationToken);
    }

    public class BackgroundTaskQueue : IBackgroundTaskQueue
    {
        private readonly Channel<Func<CancellationToken, Task>> _queue = Channel.CreateUnbounded<Func<CancellationToken, Task>>();

        public void QueueBackgroundWorkItem(Func<CancellationToken, Task> workItem)
        {
            // A null item is refused here, so the loop never calls a null delegate.
            ArgumentNullException.ThrowIfNull(workItem);
            _queue.Writer.TryWrite(workItem);
        }

        public async Task<Func<CancellationToken, Task>> DequeueAsync(CancellationToken cancellationToken)
        {
            // Waits until an item arrives; cancelling the token throws OperationCanceledException
            // instead of returning.
            return await _queue.Reader.ReadAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Runs the queued work items one at a time until the host stops; a failing item is logged and
    /// the next one runs.
    /// </summary>
    public class QueuedHostedService : BackgroundService
    {
        private readonly IBackgroundTaskQueue _taskQueue;
        private readonly ILogger<QueuedHostedService> _logger;

        public QueuedHostedService(IBackgroundTaskQueue taskQueue, ILogger<QueuedHostedService> logger)
        {
            _taskQueue = taskQueue;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                Func<CancellationToken, Task> workItem;
                try
                {
                    workItem = await _taskQueue.DequeueAsync(stoppingToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation while waiting means the host is stopping, so the loop ends
                    // without logging.
                    break;
                }

                try
                {
                    // The stopping token is passed on so that a long item can end early at
                    // shutdown.
                    await workItem(stoppingToken);
                }
                catch (Exception ex)
                {
                    // Catching every exception, including cancellation raised by the item, keeps
                    // the loop alive; the while test then decides whether to go on.
                    _logger.LogError(ex, "Error occurred executing background work item.");
                }
            }
        }
    }
}
