/*
 * Windows service shell. OnStart enables timer1 and runs mainLoop on its own thread, so OnStart
 * returns at once. OnStop only raises stopping and disables the timer; it neither waits for nor
 * ends that thread.
 */
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using Microsoft.Win32;
using System.Net.Sockets;

namespace rvasvc {
	/// <summary>
	/// Summary description for Service1.
	/// </summary>
	public partial class rvasvcWinService : System.ServiceProcess.ServiceBase 
	{
		/// <summary>
		/// Set by OnStop; mainLoop is expected to read it to finish.
		/// </summary>
		bool stopping = false;
		bool rantoday;
		int runHour;
		private System.Timers.Timer timer1;
		Thread servicethread;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		// Constructor
		public rvasvcWinService()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		protected override void OnStart(string[] args)
		{
			timer1.Enabled = true;
			ThreadStart threadStarter = new ThreadStart(this.mainLoop);
			servicethread = new Thread(threadStarter);
			// Runs without a join, so the service reports started while mainLoop keeps going.
			servicethread.Start();
		}

		protected override void OnStop()
		{
			stopping=true;
			timer1.Enabled = false;
		}
	}
}
