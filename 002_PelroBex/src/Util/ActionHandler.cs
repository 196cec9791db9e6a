/*
 * Resolves actions by name through reflection and runs them, keeping one instance per name for the
 * process in a static table. GetAction builds a type name from the configured prefix, suffix and
 * assembly, loads it (throwing if the type is absent) and creates it with its public parameterless
 * constructor. Act fetches the action under a lock and calls it with the arguments.
 */
using System;
using System.Collections;
using PelroBex.Util.Settings;

namespace PelroBex.Util
{
	/// <summary>
	/// Can be invoked dynamically, to dismiss some Actions from the end user's input
	/// </summary>
	public class ActionHandler
	{
		private static Hashtable mActions = new Hashtable();
		private static string mPrefix = AppSettingsHelper.GetAppSettings("tornenia/actions", "prefix");
		private static string mSuffix = AppSettingsHelper.GetAppSettings("tornenia/actions", "suffix");
		private static string mAssembly = AppSettingsHelper.GetAppSettings("tornenia/actions", "assembly");
		private static string mVirtualDirectory = AppSettingsHelper.GetAppSettings("tornenia/actions", "virtualDirectory");
		private static string[] mActionTypes = AppSettingsHelper.GetAppSettings("tornenia/actions", "actionTypes").Split(' ');

		public void Act(string actionName, params string[] args)
		{
			Action action = null;

			lock (GetType())
			{
				action = GetAction(actionName);
			}

			string payload = action.Act(args, null, new Hashtable());
		}

		public static Action GetAction(string name)
		{
			if (mActions.ContainsKey(name))
				return (Action) mActions[name];

			// Example: prefix "A.", name "Save", suffix "Action" and assembly "B" give
			// "A.SaveAction, B".
			string classname = mPrefix + name + mSuffix + ", " + mAssembly;
            
			Type type = Type.GetType(classname, true);

			Action action = (Action) type.InvokeMember("", System.Reflection.BindingFlags.CreateInstance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, null, new string[0]);

			mActions.Add(name, action);

			return action;
		}
	}
}
