/*
 * Runs the daemons named in configuration on timers, through one shared instance. StartAll first
 * stops and forgets every current daemon. It then loads each configured class by name, creates it
 * through its public parameterless constructor, names it after the class, and gives it a timer
 * that calls Run at once and then every GetInterval milliseconds. Every change to the daemon list
 * happens under a lock on the instance, and Daemons hands out a copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

using PelroBex.Util.Settings;

namespace PelroBex.Util.Daemon
{
	public class DaemonScheduler
	{
        protected static readonly DaemonScheduler mInstance = new DaemonScheduler();

        public static DaemonScheduler Instance() {
        	return mInstance;
        }

        /// <summary>
        /// Reads setting daemonClasses from section tornenia/daemons as class names separated by
        /// single spaces; a missing section or an empty value gives an empty list, so StartAll
        /// starts nothing.
        /// </summary>
        protected static IList<string> GetDaemonClassNames() {
        	IList<string> names = new List<string>();
            if(AppSettingsHelper.HasAppSettings("tornenia/daemons") == false) return names;

            string classes = AppSettingsHelper.GetAppSettings("tornenia/daemons", "daemonClasses");
            if(classes == null || classes.Length == 0) return names;

            foreach(string daemonClass in classes.Split(' ')) {
                names.Add(daemonClass);
            }

            return names;
        }

		protected IList<Daemon> mDaemons = new List<Daemon>();
		protected bool mIsRunning = false;

        public Daemon[] Daemons {
            get {
                lock(this) {
                    Daemon[] daemons = new Daemon[mDaemons.Count];
                    mDaemons.CopyTo(daemons, 0);
                    return daemons;
                }
            }
        }
        public bool IsRunning {
            get { return mIsRunning; }
        }

        public void StartAll() {
            lock(this) {
                // Called inside this lock, which the same thread may take again, so other callers
                // see halting the old daemons and starting the new ones as one step.
                StopAll();

                mIsRunning = true;

                foreach(string daemonClass in GetDaemonClassNames()) {
                    Type daemonType;

                    // load daemon type
                    try {
                        // Passing true makes an unresolvable name throw; only FileLoadException is
                        // wrapped with the class name, and any failure leaves the daemons started
                        // earlier in this loop running and listed.
                        daemonType = Type.GetType(daemonClass, true);
                    }
                    catch(FileLoadException e) {
                        throw new ApplicationException("Couldn't load daemon class \"" + daemonClass + "\"", e);
                    }

                    // instantiate daemon
                    Daemon daemon = (Daemon)daemonType.InvokeMember(
                        "", 
                        BindingFlags.CreateInstance | 
                        BindingFlags.Instance | BindingFlags.Public,
                        null, null, new object[]{}
                    );
                    
                    daemon.Name = daemonClass;

                    daemon.Timer = new Timer(new TimerCallback(daemon.Run), null, 0, daemon.GetInterval());
                    mDaemons.Add(daemon);

                    Trace.WriteLine("Starting " + daemon.Name + " daemon with interval of "+daemon.GetInterval()+"ms.", "PelroBex.Util.Daemon.Daemon");
                }
            }
        }

        /// <summary>
        /// Adds the daemon to the list without giving it a timer; the next StopAll halts and
        /// removes it along with the rest.
        /// </summary>
        public void Register(Daemon daemon) { 
        	lock(this) {
        		mDaemons.Add(daemon);
        	}
        }

        public void StopAll() {
            lock(this) {
                mIsRunning = false;
                foreach(Daemon daemon in mDaemons) { 
                    Trace.WriteLine("Stopping " + daemon.Name + " daemon.", "PelroBex.Util.Daemon.Daemon");
                    daemon.Halt();
                }
                mDaemons.Clear();
            }
        }
	}
}
