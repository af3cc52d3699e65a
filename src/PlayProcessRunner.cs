/*
 * Runs an external program on a BackgroundWorker thread and streams its redirected output and
 * error lines to OutputReceived by way of ReportProgress. The derived class builds the command
 * line in GetCommandFromProcInfo. RunProcess stores the info and starts the worker, which either
 * waits for one exit or, when KeepProcessAlive is set, relaunches the program until cancellation
 * is requested. StopProcess cancels the worker, then closes or kills the current process on a
 * separate thread once _processWillNotLaunchAgain is signalled. When the worker finishes,
 * ProcessCompleted is raised, or ProcessErrored if the work threw.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading;
using System.Net.Sockets;
namespace TVPlayer
{
    public abstract class PlayProcessRunner<TprocInfo>
	{
		/// <summary>
		/// Milliseconds CloseOrKillProcess allows after CloseMainWindow before it calls Kill.
		/// </summary>
		private const short WAIT_FOR_PROCESS_DEATH_MS = 3000;
		public bool isclose = true;
		private Process _process;
		private TprocInfo _procInfo;
		private int _startCount;
		BackgroundWorker _worker = new BackgroundWorker() { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
		/// <summary>
		/// Set only while _process holds a started process that will not be replaced before it
		/// exits, so EndProcess never acts on a process that is about to be swapped.
		/// </summary>
		ManualResetEvent _processWillNotLaunchAgain = new ManualResetEvent(false);

		/// <summary>
		/// Empty default handlers let these events be raised without null checks.
		/// </summary>
		public event Action<int> ProcessStarted = e => { };
		public event Action<string> OutputReceived = e => { };
		public event Action<Exception> ProcessErrored = e => { };
		public event Action ProcessCompleted = () => { };

		protected abstract void GetCommandFromProcInfo(TprocInfo procInfo, out string path, out string args);
		public bool KeepProcessAlive { get; set; }
		public bool Running
		{
			get { return _worker.IsBusy; }
		}

		public PlayProcessRunner()
		{
			_worker.DoWork += RunProcess;
			_worker.ProgressChanged += (sender, e) => OutputReceived((string)e.UserState);

			_worker.RunWorkerCompleted += (sender, e) =>
			{
				if (e.Error == null)
					ProcessCompleted();
				else
					ProcessErrored(e.Error);
			};
		}

		public void RunProcess(TprocInfo procInfo)
		{
			// A call while the worker is busy is ignored, and its procInfo is not stored.
			if (this.Running)
				return;
			_procInfo = procInfo;
			_processWillNotLaunchAgain.Reset();
			_worker.RunWorkerAsync();
		}

		// sends the _raw_ command to the process started in RunProcess
		public bool SendCommand(string cmd)
		{
			try
			{
				if (_process != null && !_process.HasExited)
				{
					// Each command is ended with a newline; any exception, such as a closed pipe,
					// turns into false.
					_process.StandardInput.Write(cmd + "\n");

					return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		void RunProcess(object sender, DoWorkEventArgs e)
		{
			_startCount = 0;
			OnBeforeProcessInitialStart(_procInfo);
			if (this.KeepProcessAlive)
				KeepProcessAliveMonitor();
			else
				WaitForProcessExitMonitor();
		}

		/// <summary>
		/// Waits forever for the process to exit
		/// </summary>
		void WaitForProcessExitMonitor()
		{
			StartMonitoredProcess();
			ProcessStarted(0);

			_processWillNotLaunchAgain.Set();

			_process.WaitForExit();
			MonitoredProcessEnded();
		}

		/// <summary>
		/// Keeps on restarting the process until CancelAsync is called
		/// </summary>
		void KeepProcessAliveMonitor()
		{
			while (!_worker.CancellationPending)
			{
				// The previous pass's exited process is released before it is replaced.
				if (_process != null) _process.Close();
				StartMonitoredProcess();
				// The count passed is 0 on the first launch and rises by one per restart: 0, 1, 2
				// and so on.
				ProcessStarted(_startCount++);
				_processWillNotLaunchAgain.Set();
				_process.WaitForExit();
				// This reset blocks EndProcess while the loop decides whether to relaunch; after
				// cancellation the set that follows the loop releases it.
				_processWillNotLaunchAgain.Reset();
			}

			_processWillNotLaunchAgain.Set();
			MonitoredProcessEnded();
		}

		void StartMonitoredProcess()
		{
			string path, args;
			GetCommandFromProcInfo(_procInfo, out path, out args);

			StartMonitoredProcess(path, args);
		}

		void MonitoredProcessEnded()
		{
			int exitCode = _process.ExitCode;
			if (exitCode != 0)
				ReportProgress("Warning - process exited with non zero ExitCode: " + exitCode);

			_process.Close();
		}

		public void StopProcess()
		{
			if (!_worker.IsBusy)
				return;
			_worker.CancelAsync();

			// A foreground thread keeps the application alive until the close or kill has
			// finished.
			Thread t = new Thread(EndProcess) { IsBackground = false };
			t.Start();
		}

		void EndProcess()
		{
			_processWillNotLaunchAgain.WaitOne();
			CloseOrKillProcess();
		}

		void StartMonitoredProcess(string path, string args)
		{
			if (string.IsNullOrEmpty(path))
				throw new ArgumentException("No path specified for process");

			_process = new Process()
				{
					EnableRaisingEvents = true,
					StartInfo =
					{
						FileName = path,
						Arguments = args,

						UseShellExecute = false,
						RedirectStandardError = true,
						RedirectStandardInput  = true,
						RedirectStandardOutput = true,

						CreateNoWindow = true
					}
				};

			_process.OutputDataReceived += (sender, e) => ReportProgress(e.Data);
			_process.ErrorDataReceived += (sender, e) => ReportProgress(e.Data);

			_process.Start();
			_process.BeginOutputReadLine(); // async read
			_process.BeginErrorReadLine();
			isclose = false;
		}

		void CloseOrKillProcess()
		{
			try
			{
				// Kill runs when CloseMainWindow finds no window to close, or when the process is
				// still alive after 3000 ms; exceptions are swallowed and leave isclose unchanged.
				if (!_process.CloseMainWindow() || !_process.WaitForExit(WAIT_FOR_PROCESS_DEATH_MS))
					_process.Kill();
				isclose = true;
			}
			catch { }
		}

		protected void ReportProgress(string str)
		{
			// The percentage is unused; the line travels as UserState and is cast back to string
			// by the constructor's ProgressChanged handler.
			_worker.ReportProgress(0, str);
		}

		public static string Quote(string str)
		{
			return "\"" + str + "\"";
		}

		/// <summary>
		/// Called once per worker run, on the worker thread, before the first launch.
		/// </summary>
		protected virtual void OnBeforeProcessInitialStart(TprocInfo procInfo)
		{

		}
	}
}
