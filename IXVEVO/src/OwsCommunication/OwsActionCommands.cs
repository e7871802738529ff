/*
 * Declares how setup actions are queued and tracked. Actions and failed completions sit in
 * concurrent queues, and a list of tasks with matching TaskDetails records, looked up per action,
 * holds each action's status and whether the flow continued, changed or stopped. Both status enums
 * start at unknown (0), which is their default value.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.OwsCommunication
{
	public enum TaskStatusEnum
	{
		unknown,
		queued,
		performing,
		cancelled,
		completed
	}

	public enum TaskContinueEnum
	{
		unknown,
		continued,
		changed,
		stopped
	}

	public interface IActionCommands
	{
		ConcurrentQueue<OwsAction> Queue { get; }

		ConcurrentQueue<OwsFailedActionComplete> FailedQueue { get; }

		List<Task> QueueTasks { get; }

		List<TaskDetails> QueueTaskDetails { get; }

		int FailedCount { get; }

		bool Enqueue(OwsAction command);

		void Clear();

		bool AddNotComplete(OwsAction command, CompletionCodeEnum result);

		bool RemoveCommand(OwsAction command);

		TaskDetails UpdateCurrentStatus(OwsAction action, TaskStatusEnum newStatus, CancellationTokenSource cts = null);

		void UpdateNextStatus(OwsAction action, TaskContinueEnum newStatus);

		/// <summary>
		/// newState defaults to unknown, so a call that omits it passes the enum's default.
		/// </summary>
		void UpdateDetails(OwsAction action, Task t, TaskStatusEnum newStatus, TaskContinueEnum newState = TaskContinueEnum.unknown);

		TaskDetails GetTaskDetails(OwsAction action);

		void ClearNextStatus(List<TaskDetails> old);
	}
}
