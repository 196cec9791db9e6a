using System;
using System.IO;
using System.Web;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

using PelroBex.Util;
using PelroBex.Util.Http;

namespace PelroBex.DocumentRetrieval.Listener {
        public class RequestListenerController {
                protected List<RequestListener> mRequestListeners = new List<RequestListener>();
                protected Dictionary<RequestListener,Exception> mRequestListenerFailures = new Dictionary<RequestListener,Exception>();

                /// <summary>
                /// The instance is a public mutable static field. The list and failure map are used
                /// from listener threads, under a lock on the list.
                /// </summary>
                public static RequestListenerController mInstance = new RequestListenerController();

                private RequestListenerController () { }
                public static RequestListenerController Instance() { return mInstance; }

                public RequestListener[] ActiveListeners { get { lock (mRequestListeners) return mRequestListeners.ToArray(); } }

                public void Start (RequestListener listener) {
			if (IsRunning(listener))
                                throw new ApplicationException("Refusing to start listener, it is already running");

			// Only configuration, remoting and IO failures are recorded. Any other exception ends
			// the thread without removing the listener from the active list.
			Thread runner = new Thread(delegate () {
				try {
					listener.Start();
				} catch (System.Configuration.ConfigurationException e) {
					RequestListenerController.Instance().Stop(listener, e);

					System.Diagnostics.Trace.WriteLine(e);
				} catch (Util.Remote.RemotingMechanismException e) {
					RequestListenerController.Instance().Stop(listener, e);

					System.Diagnostics.Trace.WriteLine(e);
				} catch (System.IO.IOException e) {
					RequestListenerController.Instance().Stop(listener, e);

					System.Diagnostics.Trace.WriteLine(e);
				}
			});

			// A background thread, so a process that used the framework can still exit.
			runner.IsBackground = true;
			// The listener is added before its thread starts, so a fast failure's Stop finds it.
			lock (mRequestListeners) mRequestListeners.Add(listener);
			runner.Start();
                }

                /// Can't implement with the listener execution in another thread.
                public bool IsRunning (RequestListener listener) {
                        lock (mRequestListeners)
                        if (mRequestListeners.Contains(listener))
                                return true;
                        else if (!mRequestListenerFailures.ContainsKey(listener))
                                return false;
                        else {
                                // A recorded failure is rethrown on the next IsRunning call, so a
                                // failed listener cannot be restarted through Start. A
                                // non-configuration failure is cast to IOException, which throws
                                // InvalidCastException for a remoting failure.
                                if (mRequestListenerFailures[listener].GetType() == typeof(System.Configuration.ConfigurationException))
                                        throw (System.Configuration.ConfigurationException) mRequestListenerFailures[listener];

                                throw (IOException) mRequestListenerFailures[listener];
                        }
                }
                private void Stop (RequestListener listener, Exception e) {
			// Add throws if this listener already has a recorded failure.
			lock (mRequestListeners) {
				mRequestListenerFailures.Add(listener, e);
				mRequestListeners.Remove(listener);
			}

                        listener.Stop();
                }
        }
}
