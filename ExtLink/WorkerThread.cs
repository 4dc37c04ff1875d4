using System;
using System.Threading;

namespace ExtLink
{
	/// <summary>
	/// WorkerThread superclass 
	/// This class implements a background worker thread that runs DoWork until it is
	/// signalled to stop.
	/// </summary>
	public abstract class WorkerThread
	{
		// Data members for the implementation of the worker thread
		public bool IsRunning
		{
			get
			{
				// if no thread then it isn't running
				if (_workerThread == null)
					return false;

				// A thread that was started and has since finished reports not running, even
				// before StopWorker clears the reference.
				return _workerThread.IsAlive;
			}
		}

		protected Thread			_workerThread = null;		// only *one* worker thread
		private object				_mutex = new object();		// to get lock on shared variables
		private bool				_stopWorker;				// true if worker should shut down

		//=================================================================================
		// Constructor
		//
		// Default constructor
		//=================================================================================
		protected WorkerThread()
		{
		}

		//=================================================================================
		// StartWorker (internal)
		//
		// Kicks off the one-shot running of the worker thread.  Waits during the
		// supplied wait period for the thread to kick off before returning.
		//
		// inputs:
		//		waitPeriod:		gives a period to wait for the thread to start
		//
		// outputs:				method throws exception upon failure
		//=================================================================================
		internal virtual void StartWorker(int waitPeriod)
		{
			// create the worker thread
			try
			{
				// Set default to kick off worker thread
				SetStopWorker(false);				// false means don't stop

				_workerThread = new Thread(DoWork);
				_workerThread.Start();				// start the thread
			}
			catch
			{
				throw new Exception("Error starting worker thread");
			}

			// Wait for our worker thread to make first pass if requested	
			if (waitPeriod > 0)

			{
				// Sleep for the supplied wait period
				Thread.Sleep(waitPeriod);

				// check thread running flag
				if (!IsRunning)
					throw new Exception("Thread did not start in time");
			}
			
		}

		//=================================================================================
		// StopWorker (virtual internal)
		//
		// Signals the worker thread to shut down. Waits specified period in milliseconds
		// and aborts the thread if it has not terminated by then.
		//
		// inputs:
		//		waitPeriod:		maximum time in milliseconds to wait for thread to stop
		//
		// outputs:				none
		//=================================================================================
		internal virtual void StopWorker(int waitPeriod)
		{
			if (_workerThread == null)
				return;

			// tell the thread to not keep working
			SetStopWorker(true);

			// wait for the thread to shut itself down
			if (waitPeriod > 0)
				_workerThread.Join(waitPeriod);		// wait a maximum of waitPeriod
			else
				_workerThread.Join();

			// Do we still have *some* worker thread running after the wait
			if (_workerThread.IsAlive)
			{
				// problem so shut down thread
				_workerThread.Abort();
			}

			// remove pointer to the worker thread
			_workerThread = null;
		}

		//=================================================================================
		// DoWork
		//
		// This is the main work-horse of the thread.  Derived classes override this
		// method with the work the thread should do.
		//
		// inputs:				none
		//
		// outputs:				none
		//=================================================================================
		protected virtual void DoWork()
		{
			throw new Exception("Virtual function called");
		}

		//=================================================================================
		// SetStopWorker
		//
		// used by sub-classes to set the stop flag, used to start/stop worker thread
		//=================================================================================
		protected void SetStopWorker(bool status)
		{
			lock(_mutex)
			{
				_stopWorker = status;
			}
		}

		//=================================================================================
		// ShouldStopWorker
		//
		// used by derived classes (or us) to see if we should stop thread
		//=================================================================================
		protected bool ShouldStopWorker
		{
			get
			{
				lock(_mutex)
				{
					return _stopWorker;
				}
			}
		}
	}
}
