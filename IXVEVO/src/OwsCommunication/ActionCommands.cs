using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.OwsCommunication
{
    /// <summary>
    /// The onboarding actions to run, the completions that could not be sent, and the state of
    /// each action's task. An action is known by its command and result URL, so the same action
    /// received again in a later poll finds its task details.
    /// </summary>
    public class ActionCommands : IActionCommands
    {
        private readonly ILogHelper _logger;
        private readonly string _name;

        public ActionCommands(ILogHelper logger, string name)
        {
            _logger = logger;
            _name = name;
        }

        public ConcurrentQueue<OwsAction> Queue { get; private set; } = new ConcurrentQueue<OwsAction>();

        public ConcurrentQueue<OwsFailedActionComplete> FailedQueue { get; } = new ConcurrentQueue<OwsFailedActionComplete>();

        public List<Task> QueueTasks { get; } = new List<Task>();

        public List<TaskDetails> QueueTaskDetails { get; } = new List<TaskDetails>();

        public int FailedCount => FailedQueue.Count;

        private static bool IsSame(OwsAction a, OwsAction b)
        {
            // Two distinct actions match only when both command and resultUrl are equal; null
            // matches only null.
            return ReferenceEquals(a, b) || (a != null && b != null && a.command == b.command && a.resultUrl == b.resultUrl);
        }

        public bool Enqueue(OwsAction command)
        {
            if (command == null)
            {
                return false;
            }
            Queue.Enqueue(command);
            _logger?.LogInfo(LogLevel.Verbose, () => $"{_name} queued {command}");
            return true;
        }

        public void Clear()
        {
            // The queue is swapped for a new one, not drained, so a caller still holding the old
            // queue keeps its items.
            Queue = new ConcurrentQueue<OwsAction>();
            while (FailedQueue.TryDequeue(out _))
            {
            }
            QueueTasks.Clear();
            lock (QueueTaskDetails)
            {
                QueueTaskDetails.Clear();
            }
        }

        /// <summary>
        /// Keeps a completion that could not be sent, to be sent again.
        /// </summary>
        public bool AddNotComplete(OwsAction command, CompletionCodeEnum result)
        {
            if (command == null)
            {
                return false;
            }
            FailedQueue.Enqueue(new OwsFailedActionComplete(command, result));
            _logger?.LogInfo(LogLevel.Verbose, () => $"{_name} completion not sent {command} {result}");
            return true;
        }

        public bool RemoveCommand(OwsAction command)
        {
            // Every matching action is dropped, duplicates included; found is true when at least
            // one was.
            var kept = Queue.Where(queued => !IsSame(queued, command)).ToList();
            var found = kept.Count != Queue.Count;
            Queue = new ConcurrentQueue<OwsAction>(kept);
            return found;
        }

        public TaskDetails GetTaskDetails(OwsAction action)
        {
            lock (QueueTaskDetails)
            {
                return QueueTaskDetails.FirstOrDefault(td => IsSame(td.action, action));
            }
        }

        /// <summary>
        /// Looking up and adding under one lock gives two callers for the same action one shared
        /// entry, never two.
        /// </summary>
        private TaskDetails GetOrAddTaskDetails(OwsAction action)
        {
            lock (QueueTaskDetails)
            {
                var details = QueueTaskDetails.FirstOrDefault(td => IsSame(td.action, action));
                if (details == null)
                {
                    details = new TaskDetails { action = action };
                    QueueTaskDetails.Add(details);
                }
                return details;
            }
        }

        public TaskDetails UpdateCurrentStatus(OwsAction action, TaskStatusEnum newStatus, CancellationTokenSource cts = null)
        {
            var details = GetOrAddTaskDetails(action);
            details.currentStatus = newStatus;
            // A null cts keeps the source already held for the action.
            if (cts != null)
            {
                details.cts = cts;
            }
            return details;
        }

        public void UpdateNextStatus(OwsAction action, TaskContinueEnum newStatus)
        {
            GetOrAddTaskDetails(action).nextStatus = newStatus;
        }

        /// <summary>
        /// An unknown newState keeps the next status the action has.
        /// </summary>
        public void UpdateDetails(OwsAction action, Task t, TaskStatusEnum newStatus, TaskContinueEnum newState = TaskContinueEnum.unknown)
        {
            var details = GetOrAddTaskDetails(action);
            details.task = t;
            details.currentStatus = newStatus;
            if (newState != TaskContinueEnum.unknown)
            {
                details.nextStatus = newState;
            }
        }

        /// <summary>
        /// The actions given go back to having no next status.
        /// </summary>
        public void ClearNextStatus(List<TaskDetails> old)
        {
            // A null list changes nothing.
            foreach (var details in old ?? new List<TaskDetails>())
            {
                details.nextStatus = TaskContinueEnum.unknown;
            }
        }
    }
}
