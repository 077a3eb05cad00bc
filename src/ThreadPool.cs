/*
 * Runs queued callbacks on a fixed set of named background threads. QueueUserWorkItem stores each
 * callback with its state and captured ExecutionContext in a FIFO queue, then releases the
 * semaphore once. Each worker waits on the semaphore, dequeues one item and runs it under that
 * context, so the semaphore count tracks the number of queued items. Dispose interrupts the
 * workers, which ends those blocked in a wait.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using log4net;

namespace Ixledor.Library
{
	public sealed class ThreadPool : ThreadPoolBase
	{
		public ThreadPool(string name, int numThreads) : base(name, numThreads) {}
	}

	public class ThreadPoolBase : IDisposable
	{
		/// <summary>
		/// Starts the workers at once, named name-0 through name-(numThreads-1); as background
		/// threads they do not keep the process alive.
		/// </summary>
		public ThreadPoolBase(string name, int numThreads)
		{
			if(numThreads <= 0)
				throw new ArgumentOutOfRangeException("Invalid number of threads - must be more than 0.");
			
			_threads = new List<Thread>(numThreads);
			_queue = new SimpleQueue<WaitQueueItem>();
			_workWaiting = new Semaphore(0, int.MaxValue);
			for(int i = 0; i < numThreads; i++)
			{
				var thread = new Thread(_workThread);
				thread.Name = string.Concat(name, "-", i);
				thread.IsBackground = true;
				_threads.Add(thread);
				thread.Start();
			}
		}

		/// <summary>
		/// See System.Threading.ThreadPool.QueueUserWorkItem
		/// </summary>
		public virtual void QueueUserWorkItem(WaitCallback callback, object state)
		{
			if(_threads == null)
				throw new ObjectDisposedException(GetType().Name);
			if(callback == null)
				throw new ArgumentNullException("Must provide a callback method argument.");
			
			var item = new WaitQueueItem();
			item.Callback = callback;
			item.State = state;
			item.Context = ExecutionContext.Capture();
			lock(_queue) _queue.Enqueue(item);
			_workWaiting.Release();
		}

		void _workThread()
		{
			try
			{
				while(true)
				{
					// The lock lets only one worker wait on the semaphore at a time; the others
					// block on the monitor until it is free.
					lock(_workWaiting) _workWaiting.WaitOne();
					WaitQueueItem item;
					lock(_queue) item = _queue.Dequeue();
					try
					{
						// Exceptions thrown by a callback are swallowed so that one failing item
						// does not end the worker.
						ExecutionContext.Run(item.Context, item.Callback.Invoke, item.State);
					}
					catch(Exception ex) {}
				}
			}
			catch(ThreadInterruptedException ex)
			{
				log.Error("Threads aborted", ex);
			}
		}

		protected static readonly ILog log = LogManager.GetLogger(typeof(ThreadPoolBase));
		protected class WaitQueueItem : IComparable
		{
			public WaitCallback Callback;
			public object State;
			public ExecutionContext Context;
			public int weight;
			/// <summary>
			/// Orders by descending weight: for weights 5 and 2, 5.CompareTo(2) is 1, negated to
			/// -1, so the heavier item sorts first. A non-item argument yields -1.
			/// </summary>
			public int CompareTo(object obj)
			{
				var other = obj as WaitQueueItem;
				if(other == null)
					return -1;
				return weight.CompareTo(other.weight) * -1;
			}
		}

		protected Semaphore _workWaiting;
		protected IQueue<WaitQueueItem> _queue;
		protected List<Thread> _threads;
		protected interface IQueue<T>
		{
			void Enqueue(T item);
			T Dequeue();
		}
		/// <summary>
		/// Plain FIFO with no locking of its own; every caller locks _queue around each call.
		/// </summary>
		private sealed class SimpleQueue<T> : IQueue<T>
		{
			private Queue<T> _items = new Queue<T>();
			public void Enqueue(T item)
			{
				_items.Enqueue(item);
			}
			public T Dequeue()
			{
				return _items.Dequeue();
			}
		}
		public void Dispose()
		{
			if(_threads != null)
			{
				_threads.ForEach(x => x.Interrupt());
				_threads = null;
			}
		}
	}
}
