using System.Threading;
using PelroBex.Util.Settings;

namespace PelroBex.Util.Daemon
{
	/// <summary>
	/// Daemon is a thread that does some sort of routine helpful function.
	/// </summary>
	public abstract class Daemon
	{
		//instance vars
		protected string mName;			//Name of the task
		protected Timer mTimer; 		//Timer maintains a separate thread where the method will execute

		/// <summary>
		/// Signature matches TimerCallback, so Run can be handed straight to the Timer.
		/// </summary>
		public abstract void Run(object timerArgument);

		public string Name 
		{
			get { return mName; }
			set { mName = value; }
		}
		public Timer Timer
		{
			get { return mTimer; }
			set { mTimer = value; }
		}

		/// <summary>
		/// Gets the interval that the task will run in milliseconds
		/// </summary>
		public virtual int GetInterval()
		{
			// For name "Cleanup" this reads key "Cleanup:Interval"; int.Parse throws if the value
			// isn't a whole number.
			return int.Parse(AppSettingsHelper.GetAppSettings("tornenia/daemons", mName + ":Interval"));
		}

		/// <summary>
		/// Stop the execution of this Daemon.
		/// This will result in the task no longer running.
		/// </summary>
		public void Halt()
		{
			// With no timer set, halting does nothing.
			if (mTimer != null)
				mTimer.Dispose();
		}
	}
}
