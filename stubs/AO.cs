// Stand-in for the active object library (Ixvera.IFace.AO and the global ao class): one background thread
// working a queue of actions.
using System;
using System.Collections.Generic;
using System.Threading;
using Ixvera.Proglibs.Dus;

public static class ao
{
    public static class Ao
    {
        public sealed class Inner<T>(T value)
        {
            public T Value => value;
        }
    }
}

namespace Ixvera.IFace.AO
{
    public interface IActiveObject
    {
        void Schedule(Action action);
        bool IsScheduled { get; }
        ao.Ao.Inner<object> CreateInner(object value);
    }

    public static class ActiveObjectFactory
    {
        private static readonly List<ActiveObject> sCreated = [];

        public static IActiveObject CreateActiveObject()
        {
            var created = new ActiveObject();
            lock (sCreated) sCreated.Add(created);
            return created;
        }

        /// <summary>Waits until every active object has an empty queue and runs nothing.</summary>
        public static void WaitIdle()
        {
            lock (sCreated) sCreated.ForEach(o => o.WaitIdle());
        }
    }

    public class ActiveObject : IActiveObject
    {
        private readonly Queue<Action> mQueue = new();
        private readonly Thread mThread;
        private bool mBusy;

        public ActiveObject()
        {
            mThread = new Thread(Run) { IsBackground = true, Name = "AO" };
            mThread.Start();
        }

        public bool IsScheduled => Thread.CurrentThread == mThread;

        public ao.Ao.Inner<object> CreateInner(object value) => new(value);

        public void Schedule(Action action)
        {
            lock (mQueue)
            {
                mQueue.Enqueue(action);
                Monitor.PulseAll(mQueue);
            }
        }

        public void WaitIdle()
        {
            lock (mQueue)
            {
                while (mBusy || mQueue.Count > 0) Monitor.Wait(mQueue);
            }
        }

        private void Run()
        {
            while (true)
            {
                Action action;
                lock (mQueue)
                {
                    mBusy = false;
                    Monitor.PulseAll(mQueue);
                    while (mQueue.Count == 0) Monitor.Wait(mQueue);
                    action = mQueue.Dequeue();
                    mBusy = true;
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Dus.Trace1(e.ToString());
                }
            }
        }
    }
}
