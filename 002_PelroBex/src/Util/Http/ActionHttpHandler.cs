/*
 * Runs the action named by the request path and then shows the page that action returns. The path,
 * less the virtual directory, splits into type, action and an argument part whose last dot starts
 * the extension. The action class is found by reflection from those names and the tornenia/actions
 * settings; it is made once and kept in a static table for every later request. After the security
 * behaviour checks, Act gets the dash-separated arguments and returns a target: a 301, a redirect,
 * or a path that is rewritten and run as a compiled page. ExceptionHelper.IsHandlingEnabled
 * decides whether failures go to the not-found page and ActionException or pass through unchanged.
 */
using System;
using System.Collections;
using System.Text;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Diagnostics;
using PelroBex.Util;
using PelroBex.Util.Settings;

namespace PelroBex.Util.Http {
public class ActionHttpHandler : IHttpHandler, IRequiresSessionState {
	private const int URL_PARAMETER_TYPE = 0;
	private const int URL_PARAMETER_ACTION = 1;
	private const int URL_PARAMETER_ARGS = 2;
	/// <summary>
	/// Key under which the argument part, less its extension, is put in context.Items for the
	/// action and the page.
	/// </summary>
	public const String ACTION_ARGS = "_torneniaActionArgs";

	/// <summary>
	/// One handler object may serve many requests, since all its state is static.
	/// </summary>
	public bool IsReusable {
		get { return true; }
	}

	public void ProcessRequest(HttpContext context) {
		String[] urlParameters;
		try {
			urlParameters = GetUrlParameters(context, false);
		} catch (ActionNotFoundException) {
			// A path that fails the action-type check is run as type action, action notfound and
			// args 0, with extension .do.
			urlParameters = new String[] { "action", "notfound", "0.do" };
		}
		ProcessRequest(context, urlParameters);
	}

	public void ProcessRequest(HttpContext context, String[] urlParameters) {
		bool handlingEnabled;

		// For an argument part of 12-3.aspx the extension is .aspx and args is 12-3, which Act
		// receives as 12 and 3; with no dot the extension is empty.
		String extension = GetExtension(urlParameters);
		String args = GetArgs(urlParameters, extension);
		// Items.Add throws on a key already present, so this overload can run only once per
		// context.
		context.Items.Add(ACTION_ARGS, args);
		handlingEnabled = ExceptionHelper.IsHandlingEnabled(context);

		Action action = null;
		String newPath = null;
		// The lock is held on the handler's runtime type while GetAction checks and fills the
		// static table. This keeps two first requests for one action under that type from both
		// reaching Hashtable.Add, which throws on a duplicate key.
		lock (GetType()) {
			if (handlingEnabled) {
				try {
					action = GetAction(urlParameters);
				} catch (TypeLoadException typeLoadException) {
					// Only with handling enabled is a type that won't load sent to the not-found
					// page, or to a 404 when none is set; otherwise the TypeLoadException
					// propagates.
					if (mNotFoundPage.Length > 0)
						newPath = mNotFoundPage;
					else
						throw new HttpException(404, 
							"Action path not found or invalid", typeLoadException);
				}
			} else
				action = GetAction(urlParameters);
		}
		
		// Check for security breaches
		string host = (context == null) ? "" : context.Request.Url.Host.ToLower();
		if(action != null && (mSecureLocalAndDebugged || 
				(!Debugger.IsAttached && host != "localhost" && host != "127.0.0.1"))) {
			// Strict behaviours throw when the connection is of the wrong kind; the loose ones
			// below redirect to the same URL over the other scheme.
			if(action.SecurityBehaviour == ActionSecurityBehaviour.NonSecureOnlyStrict && 
				IsSecureConnection(context.Request))
					throw new ActionException("Non-secure strict action cannot be access over secure connection");
			if(action.SecurityBehaviour == ActionSecurityBehaviour.SecureOnlyStrict && 
				!IsSecureConnection(context.Request))
				throw new ActionException("Secure strict action cannot be access over non-secure connection");

			// The non-secure redirect names port 80, while the secure one uses the default port.
			// Redirect with true ends the response.
			if(action.SecurityBehaviour == ActionSecurityBehaviour.NonSecureOnlyLoose && 
				IsSecureConnection(context.Request))
				context.Response.Redirect("http://" + 
					context.Request.ServerVariables["SERVER_NAME"] + ":80" + 
					context.Request.ServerVariables["URL"], true);
			else if(action.SecurityBehaviour == ActionSecurityBehaviour.SecureOnlyLoose && 
				!IsSecureConnection(context.Request))
				context.Response.Redirect("https://" + 
					context.Request.ServerVariables["SERVER_NAME"] + 
					context.Request.ServerVariables["URL"], true);
		}

		// A not-found page chosen above skips Act. With handling enabled, any other exception from
		// Act is reported and wrapped in ActionException; in the branch below it propagates
		// unchanged.
		if(newPath == null && handlingEnabled) {
			try {
				newPath = action.Act(args.Split(DashArray), extension, context.Items);
			} catch (ActionNotFoundException actionNotFoundException) {
				// Boolean.Parse throws unless this setting reads true or false.
				if(Boolean.Parse(AppSettingsHelper.GetAppSettings("tornenia/actions", "logActionNotFoundExceptions")))
					ExceptionStack.Instance().Add(actionNotFoundException);
				if (mNotFoundPage.Length > 0)
					newPath = mNotFoundPage;
				else
					throw new HttpException(404, "Action path not found or invalid",
						actionNotFoundException);
			} catch (Exception e) {
				ExceptionHelper.NotifyException(e, context);
				throw new ActionException("An error occurred processing the action", e);
			}
		} else if(newPath == null) {
			try {
				newPath = action.Act(args.Split(DashArray), extension, context.Items);
			} catch (ActionNotFoundException actionNotFoundException) {
				if(Boolean.Parse(AppSettingsHelper.GetAppSettings("tornenia/actions", "logActionNotFoundExceptions")))
					ExceptionStack.Instance().Add(actionNotFoundException);
				if (mNotFoundPage.Length > 0)
					newPath = mNotFoundPage;
				else
					throw new HttpException(404, "Action path not found or invalid",
						actionNotFoundException);
			}
		}
			
		// If it is not an external redirect...
		if(newPath.Length > 1 && newPath[0] == ':' && newPath[1] == ':') {
			// A target starting with :: gives a 301 to the rest under the virtual directory, and
			// no page runs. For example, ::home.aspx points Location at the virtual directory plus
			// home.aspx.
			context.Response.Status = "301 Moved Permanently";
			context.Response.AddHeader("Location", 
				mVirtualDirectory + newPath.Substring(2));
		} else {
			// Rewrite path
			if(newPath.Length > 0 && newPath[0] == ':')
				context.Response.Redirect(mVirtualDirectory + newPath.Substring(1), true);
			else if(newPath.IndexOf(':') > -1) {
				// A target starting with a single colon was redirected under the virtual directory
				// above. One with a colon elsewhere, such as a full URL, is redirected as it
				// stands.
				context.Response.Redirect(newPath, true);
				return;
			}
			// The page is named from the application root ("../" is kept as it is by Mono).
			context.RewritePath("~/" + newPath);

			// Process request
			if (handlingEnabled) {
				try {
					// Request.Path now holds the rewritten page path, so the compiled page for
					// that path handles the request.
					IHttpHandler httpHandler = PageParser.GetCompiledPageInstance(
						context.Request.Path, null, context);
					httpHandler.ProcessRequest(context);
				} catch (Exception e) {
					ExceptionHelper.NotifyException(e, context);
					throw new ActionException("An error occurred processing the action", e);
				}
			} else {
				IHttpHandler httpHandler = PageParser.GetCompiledPageInstance(
					context.Request.Path, null, context);
				httpHandler.ProcessRequest(context);
			}
		}
	}

	/// <summary>
	/// Caches one instance per action type and name, so each request for the same action finds
	/// the instance made for the first.
	/// </summary>
	public static Action GetAction(String[] urlParameters) {
		// Cached by type and action; the array itself is new on every request.
		String key = urlParameters[URL_PARAMETER_TYPE] + "/" + urlParameters[URL_PARAMETER_ACTION];
		if (mActions.ContainsKey(key))
			return (Action)mActions[key];
		else {
			// The first letter of each segment is upper-cased. With prefix P., suffix Action, type
			// user and action edit, the name is P.UserEditAction followed by the assembly. An
			// empty segment throws IndexOutOfRangeException.
			char[] cActionType = urlParameters[URL_PARAMETER_TYPE].ToCharArray();
			cActionType[0] = Char.ToUpper(cActionType[0]);
			char[] cAction = urlParameters[URL_PARAMETER_ACTION].ToCharArray();
			cAction[0] = Char.ToUpper(cAction[0]);
			string sType = mPrefix + new String(cActionType) +
				new String(cAction) + mSuffix + ", " + mAssembly;
			// Passing true makes a type that can't be found throw TypeLoadException, which
			// ProcessRequest catches when handling is enabled.
			Type type = Type.GetType(sType, true);
			// The class needs a public parameterless constructor, and the object is then shared by
			// every request for this key.
			Action action = (Action) type.InvokeMember("", BindingFlags.Instance
				| BindingFlags.Public | BindingFlags.CreateInstance, null, null, new object[] {});
			mActions.Add(key, action);
			return action;
		}
	}

	public static String GetExtension(String[] urlParameters) {
		// The extension keeps its dot, and LastIndexOf means a.b.aspx gives .aspx.
		return urlParameters[URL_PARAMETER_ARGS].Substring(urlParameters[URL_PARAMETER_ARGS].LastIndexOf('.') < 0 ?
			urlParameters[URL_PARAMETER_ARGS].Length : urlParameters[URL_PARAMETER_ARGS].LastIndexOf('.'));
	}

	public static String GetArgs(String[] urlParameters, String extension) {
		return urlParameters[URL_PARAMETER_ARGS].Substring(0, urlParameters[URL_PARAMETER_ARGS].Length - extension.Length);
	}

	public static String[] GetUrlParameters(HttpContext context, bool raw) {
		String path = raw ? context.Request.RawUrl : context.Request.Path;
		return GetUrlParameters(path);
	}

	public static String[] GetUrlParameters(String path) {
		// Replace removes every occurrence of the virtual directory, not only a leading one.
		if (mVirtualDirectory != null && mVirtualDirectory.Length > 0)
			path = path.Replace(mVirtualDirectory, "");
		if (path.Length > 0)
			path = path.TrimStart(SlashArray);
		// The split gives at most three parts, so slashes stay in the argument part:
		// /user/edit/12/3.aspx gives user, edit and 12/3.aspx.
		String[] result = path.Split(SlashArray, 3);
		// The second part must be one of the space-separated words in actionTypes.
		if (Array.IndexOf(mActionTypes, result[URL_PARAMETER_ACTION]) == -1)
			throw new ActionNotFoundException("Invalid action \"" + result[URL_PARAMETER_ACTION]
			+ "\" was passed to the handler; add a mapping to tornenia/actions/actionTypes");
		return result;
	}

	public static bool IsSecureConnection(HttpRequest request) {
		// A request counts as secure over HTTPS, or when its SERVER_PORT is listed in the
		// space-separated externallySecuredPorts setting, such as 8443 in "443 8443".
		return request.IsSecureConnection || 
			Array.IndexOf(AppSettingsHelper.GetAppSettings("tornenia/actions", "externallySecuredPorts").Split(' '),
				request.ServerVariables["SERVER_PORT"]) > -1;
	}

	private static char[] SlashArray = { '/' };
	private static char[] DashArray = { '-' };
	/// <summary>
	/// Shared by every handler instance and subclass, and keyed as type/action.
	/// </summary>
	private static Hashtable mActions = new Hashtable();
	/// <summary>
	/// Settings are read once, when the class is initialized, so changes made later are not seen.
	/// </summary>
	private static String mPrefix = AppSettingsHelper.GetAppSettings("tornenia/actions", "prefix");
	private static String mSuffix = AppSettingsHelper.GetAppSettings("tornenia/actions", "suffix");
	private static String mAssembly = AppSettingsHelper.GetAppSettings("tornenia/actions", "assembly");
	private static String mNotFoundPage = AppSettingsHelper.GetAppSettings("tornenia/actions", "notFoundPage");
	private static String mVirtualDirectory = AppSettingsHelper.GetAppSettings("tornenia/actions", "virtualDirectory");
	/// <summary>
	/// A value Boolean.Parse rejects makes the class initialization fail.
	/// </summary>
	private static bool mSecureLocalAndDebugged =
		Boolean.Parse(AppSettingsHelper.GetAppSettings("tornenia/actions", "respectSecurityLocalAndDebugged"));
	private static String[] mActionTypes = AppSettingsHelper.GetAppSettings("tornenia/actions",
		"actionTypes").Split(' ');
}

} // namespace PelroBex.Util.Http
