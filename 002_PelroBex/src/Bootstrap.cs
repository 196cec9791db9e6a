using System;
using System.Threading;
using System.Web.Hosting;
using PelroBex.DocumentRetrieval.Listener;
using PelroBex.DocumentRetrieval.Listener.Impl;
using PelroBex.Licensing;
using PelroBex.Util.Daemon;
using PelroBex.Util.Http;
using PelroBex.Util.Settings;
using PelroBex.Util.Templating.Virtualisation;

namespace PelroBex
{
	/// <summary>
	///  Manages initial configuration and shutdown of the TORNENIA held under the encompassing AppDomain.
	/// </summary>
	public static class Bootstrap
	{
		private static bool mRunning = false;
		private static readonly object mLock = new object();

		/// <summary>
		///  Starts the Bootstrap and accompanying services, if not already running.
		/// </summary>
		public static void InitialiseServices()
		{
			// The flag is checked and set under the lock so that concurrent callers start services
			// only once. The rest of startup runs outside the lock.
			lock (mLock)
			{
				// We've already got a running instance, don't do anything more,
				//  effectively throttling off the execution of this method
				if (mRunning) return;

				// Flag as running
				mRunning = true;
			}
			
			// Inform - don't fail if there is a deployment issue
			try
			{
				System.Diagnostics.Trace.WriteLine("GalnoMex " + LicenseHelper.Instance().Version + " bootstrap initialising on "+ System.Environment.MachineName + " (" + LicenseHelper.Instance().GenerateDeploymentId() + ")...", "PelroBex.Bootstrap");
			}
			catch (Exception)
			{
			}

			// Asynchronously attempt to verify TORNENIA deployment
			Thread verificationThread = new Thread(delegate()
				{
					try
					{
						// Runs on its own foreground thread with a 1000 ms timeout; any failure is
						// swallowed so startup never depends on this request.
						HttpHelper.RobustHttpRequest(new Uri("http://www.licensing.example/tornenia/license/" + System.Environment.MachineName + "-" + LicenseHelper.Instance().GenerateDeploymentId()), "GET", null, null, null, null, null, 1000, null, null, 1);
					}
					catch (Exception)
					{
					}
				});
			verificationThread.IsBackground = true;
			verificationThread.Start();
			
			// Start the daemon, if not already running
			if (!DaemonScheduler.Instance().IsRunning) DaemonScheduler.Instance().StartAll();
			
			// Instantiate and start the Remote interface, if configured appropriately
			if (AppSettingsHelper.GetAppSettingsAsBool("tornenia/documentRetrieval/torneniaRemoteInterface/serverSocketRequestListener", "enableSoapInterface", false))
			{
				// Created under TORNENIA_REMOTE_INTERFACE_LISTENER_KEY only when enableSoapInterface is
				// true; the default is false.
				RequestListener remoteListener = new ServerSocketRequestListener(TORNENIA_REMOTE_INTERFACE_LISTENER_KEY);
				RequestListenerController.Instance().Start(remoteListener);
			}
			
			// Register the halting of services to be run when the AppDomain is ready to unload itself
			AppDomain.CurrentDomain.DomainUnload += new EventHandler(HaltServicesPendingDomainUnload);
			// A console process has no domain unload of its own: halt when it exits.
			AppDomain.CurrentDomain.ProcessExit += new EventHandler(HaltServicesPendingDomainUnload);
			
			// If we're hosted and the HTTP interface is enabled, register the TORNENIA virtual provider
			if (AppSettingsHelper.GetAppSettingsAsBool("tornenia/documentRetrieval/torneniaRemoteInterface/serverSocketRequestListener", "enableHttpInterface", false) && HostingEnvironment.IsHosted)
			{
				HostingEnvironment.RegisterVirtualPathProvider(new TorneniaVirtualProvider());
			}
		}

		/// <summary>
		///  Halts PelroBex services, stopping the daemon and any active listeners.
		///  Typically used at a point in time where the AppDomain is preparing to unload itself.
		/// </summary>
		public static void HaltServicesPendingDomainUnload(object o, EventArgs e)
		{
			HaltServicesPendingDomainUnload();
		}
		
		/// <summary>
		///  Halts PelroBex services, stopping the daemon and any active listeners.
		///  Typically used at a point in time where the AppDomain is preparing to unload itself.
		/// </summary>
		public static void HaltServicesPendingDomainUnload()
		{
			// Clearing the flag first makes a second call, manual or from DomainUnload, return
			// without stopping anything twice.
			lock (mLock)
			{
				// We're not running, don't do anything more (to prevent looping between a manual shutdown and graceful AppDomain shutdown)
				if (!mRunning) return;

				// Flag as not running
				mRunning = false;
			}
			
			System.Diagnostics.Trace.WriteLine("Bootstrap managing shutdown");
			
			// Stop the daemon
			DaemonScheduler.Instance().StopAll();
			
			// Gracefully stop any active listeners
			RequestListener listener;
			// Stop is called on each listener while ActiveListeners is being enumerated.
			foreach(RequestListener itr in RequestListenerController.Instance().ActiveListeners)
			{
				listener = itr;
				listener.Stop();
			}
		}
		
		/// <summary>
		///  Indicates whether or not the Bootstrap instance is currently running.
		/// </summary>
		public static bool IsRunning
		{
			get
			{
				// Read without the lock, so the value can change right after it is returned.
				return mRunning;
			}
		}

		// Reference to the internal name used for the remote interface listener
		public static readonly string TORNENIA_REMOTE_INTERFACE_LISTENER_KEY = "torneniaRemoteInterface";
	}
}
