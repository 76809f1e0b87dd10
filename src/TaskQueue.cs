using System;
using System.Collections.Generic;
using Ixvera.Proglibs.Dus;

namespace Ixvera.Dvcprx.Dmms.Tray
{
	/// <summary>
	/// Every path of Execute must end by calling Done, sometimes from an asynchronous reply;
	/// otherwise the queue stalls.
	/// </summary>
	internal abstract class ATask : IDisposable
	{
		internal bool Finished { get; private set; }

		internal State State => State.get;

		internal void Start(Action<ATask> onDone)
		{
			mOnDone = onDone;
			Execute();
		}

		internal abstract void Execute();

		internal void Done()
		{
			Finished = true;
			mOnDone(this);
		}

		public virtual void Dispose()
		{
		}

		private Action<ATask> mOnDone;
	}

	/// <summary>
	/// Runs tasks one at a time in FIFO order. The head task stays queued while it runs and is
	/// removed only when it reports Done.
	/// </summary>
	internal class TaskQueue
	{
		public TaskQueue()
		{
		}

		internal void Add(ATask task)
		{
			Dus.Trace2(task.GetType().Name);
			mTasks.Enqueue(task);
			ProcessNext();
		}

		internal void Done(ATask task)
		{
			Dus.Trace2("TASK_DONE: " + task.ToString() + " [" + System.Convert.ToString(mTasks.Count) + "]");
			// Only the head is ever started. A task discarded by Clear may still report Done from a
			// late reply; it has left the queue, so the head that runs now is left alone.
			if (mTasks.Count == 0 || task != mTasks.Peek())
			{
				return;
			}
			mBusy = false;
			mTasks.Dequeue();

			// Disposed before the next task starts. Tasks added by the finished task run later,
			// behind those already queued.
			task.Dispose();
			ProcessNext();
		}

		private void ProcessNext()
		{
			if (mTasks.Count == 0)
			{
				Dus.Trace2("TASK_QUEUE_EMPTY");
				return;
			}

			if (mBusy == false)
			{
				ATask task = mTasks.Peek();
				Dus.Trace2("TASK_START: " + task.ToString() );
				mBusy = true;
				task.Start(Done);
			}
		}

		/// <summary>
		/// Disposes every pending task, including the one running, so that callers waiting on hold
		/// tasks are told of the failure.
		/// </summary>
		internal void Clear()
		{
			Dus.Trace2("All pending tasks are discarded");
			foreach (ATask task in mTasks)
			{
				Dus.Trace2("TASK_DISPOSE: " + task.ToString() );
				task.Dispose();
			}
			mTasks.Clear();
			mBusy = false;
		}

		private Queue<ATask> mTasks = new Queue<ATask>();

		private bool mBusy = false;
	}
}
