/*
 * A task scheduler that never queues anything. Each task handed to it runs at once, on the thread
 * that schedules or inlines it, so no task is ever pending and the reported concurrency level is
 * one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LorsaRa.UI.WPF.MVVM
{
    public sealed class CurrentThreadTaskScheduler : TaskScheduler
    {
        protected override void QueueTask(Task task)
        {
            TryExecuteTask(task);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return Enumerable.Empty<Task>();
        }

        public override int MaximumConcurrencyLevel
        {
            get { return 1; }
        }
    }
}
