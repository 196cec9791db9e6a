/*
 * Emails an HTML report about an exception, built from the web request's form, cookies and server
 * variables, and throttles that mail when exceptions come too fast. Every NotifyException overload
 * ends in the four-argument one. That method checks configuration, then records the exception in
 * the shared ExceptionStack and updates the static choke flag under a lock on that stack. While
 * choking, only the switch-on and switch-off notices go out. If building or sending the report
 * fails, the failure is recorded and reported once more, with recursion stopped by the
 * UnnotifiedException type.
 */
using System;
using System.Diagnostics;
using System.Net.Mail;
using System.Collections.Specialized;
using System.Web;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;
using PelroBex.Util.Settings;

namespace PelroBex.Util
{
	public class ExceptionHelper
	{
		/// <summary>
		/// How many exceptions back to look when deciding to choke; with the default 10, choking
		/// starts once eleven exceptions fall inside the duration.
		/// </summary>
		public static int STACK_CEILING = AppSettingsHelper.GetAppSettingsAsInt("tornenia/exceptions", "chokeStackCeiling", 10);
		/// <summary>
		/// Window in milliseconds for the choke test; the default 60000 is one minute.
		/// </summary>
		public static int STACK_DURATION = AppSettingsHelper.GetAppSettingsAsInt("tornenia/exceptions", "chokeStackDuration", 60000);
		/// <summary>
		/// Default HTML template, read once at type initialization from an embedded resource; used
		/// when no emailTemplate file is configured.
		/// </summary>
		public static string EMAIL_TEMPLATE = new StreamReader(new PelroBex.DocumentRetrieval.Document.Impl.ResourceDocumentSource(null).GetDocument(
			"resource://GalnoMex/PelroBex.Resources.Email.ExceptionTemplate.html".ToCharArray()).Render(null)).ReadToEnd();

		/// <summary>
		/// False when the enabled setting is false, and false for a local host or an attached
		/// debugger unless handleLocalAndDebugged is true; Boolean.Parse throws if a setting is not
		/// a boolean.
		/// </summary>
		public static bool IsHandlingEnabled(HttpContext context)
		{
			// With no context the host is empty, so only the debugger test can count the call as
			// local.
			string host = (context == null) ? "" : context.Request.Url.Host.ToLower();

			if (!Boolean.Parse(AppSettingsHelper.GetAppSettings("tornenia/exceptions", "enabled")))
				return false;

			if ((Debugger.IsAttached || host == "localhost" || host == "127.0.0.1") && !Boolean.Parse(AppSettingsHelper.GetAppSettings("tornenia/exceptions", "handleLocalAndDebugged")))
				return false;

			return true;
		}

		public static bool Choking
		{
			get { return mChokeLock; }
		}

		/// <summary>
		/// Shared by all callers; set and cleared only inside the lock on the exception stack in
		/// NotifyException.
		/// </summary>
		protected static bool mChokeLock = false;

		/// <summary>
		/// The overloads fill in HttpContext.Current as the context and the emailTo setting as the
		/// space-separated recipients.
		/// </summary>
		public static void NotifyException(Exception e)
		{
			NotifyException(e, HttpContext.Current);
		}

		public static void NotifyException(Exception e, HttpContext context)
		{
			NotifyException(e, context, AppSettingsHelper.GetAppSettings("tornenia/exceptions", "emailTo"));
		}

		public static void NotifyException(Exception e, string to)
		{
			NotifyException(e, HttpContext.Current, to);
		}

		public static void NotifyException(Exception e, HttpContext context, string to)
		{
			// Retrieve useful information from the web request
			NameValueCollection form = new NameValueCollection();

			// Form stays an empty collection if reading it throws HttpException, so the report
			// still goes out, without form rows.
			try
			{
				form = (context == null) ? new NameValueCollection() : context.Request.Form;
			}
			catch (HttpException)
			{
				// Ignore; don't have the right sort of encoding
			}
			
			NameValueCollection server = (context == null) ? new NameValueCollection() : context.Request.ServerVariables;
			HttpCookieCollection cookies = (context == null) ? new HttpCookieCollection() : context.Request.Cookies;
			string url = (context == null) ? "" : context.Request.RawUrl;

			try
			{
				// Determine at the oustet whether we're handling exceptions
				if (!IsHandlingEnabled(context))
					return;

				// Check the exception stack
				lock (ExceptionStack.Instance())
				{
					// Add the exception to the stack - which will automatically purge old exceptions first
					ExceptionStack.Instance().Add(e);

					// GetDateNthBack gives DateTime.MinValue when the stack is too short, so this
					// stays false until enough exceptions exist. With defaults: the eleventh
					// newest is 40 s old, 40 s + 60 s lies after now, so it is true.
					bool timeExceeded = (ExceptionStack.Instance().GetDateNthBack(STACK_CEILING).AddMilliseconds(STACK_DURATION) > DateTime.Now);

					// Switch choking on if this is a high-frequency application fault
					try
					{
						// On release this exception's own report is still sent below; on enabling,
						// the return below drops it.
						if (mChokeLock && !timeExceeded)
						{
							// The flag changes before the notice is sent, so a failed notice still
							// switches the state.
							mChokeLock = false;

							MailMessage notification = new MailMessage();

							notification.From = new MailAddress(AppSettingsHelper.GetAppSettings("tornenia/exceptions", "emailFrom"), "Machine " + Environment.MachineName);
							foreach (string t in to.Split(' '))
								notification.To.Add(new MailAddress(t));
							notification.Subject = "TORNENIA exception choke released";
							notification.Body = "The TORNENIA's exception choke has been released as the underlying application has ceased generating a high volume of exceptions.";
							notification.IsBodyHtml = false;
							notification.Priority = MailPriority.High;

							SmtpClient client = new SmtpClient(AppSettingsHelper.GetAppSettings("tornenia/exceptions", "smtpHost"));
							client.Send(notification);
						}
						else if (!mChokeLock && timeExceeded)
						{
							mChokeLock = true;

							MailMessage notification = new MailMessage();

							notification.From = new MailAddress(AppSettingsHelper.GetAppSettings("tornenia/exceptions", "emailFrom"), "Machine " + Environment.MachineName);
							foreach (string t in to.Split(' '))
								notification.To.Add(new MailAddress(t));
							notification.Subject = "TORNENIA exception choke enabled";
							notification.Body = "The TORNENIA's exception choke has been enabled as the underlying application is generating a high volume of exceptions.\n\nIt probably needs immediate attention. The exception introspection mechanism on /tornenia/exceptions.aspx should provide some visibility; the machine's application logs will be more thorough.";
							notification.IsBodyHtml = false;
							notification.Priority = MailPriority.High;

							SmtpClient client = new SmtpClient(AppSettingsHelper.GetAppSettings("tornenia/exceptions", "smtpHost"));
							client.Send(notification);
						}
					}
					catch (Exception se)
					{
						// A mail that can't be sent is kept in the stack; it doesn't fail the caller.
						UnnotifiedException ue = new UnnotifiedException("Failed to notify on exception", se);
						ExceptionStack.Instance().Add(ue);
					}

					// Cease in case of choking
					if (mChokeLock)
						return;
				}

				// Keep track
				bool isSecure = false;
				isSecure = (context == null) ? false : context.Request.IsSecureConnection;
				string fullUrl = "http" + (isSecure ? "s" : "") + "://" + server["SERVER_NAME"];

				if (server["SERVER_PORT"] != "80")
					fullUrl += ":" + server["SERVER_PORT"];

				fullUrl += server["URL"];

				if (StringHelper.NoNull(server["QUERY_STRING"]).Length > 0)
					fullUrl += "?" + server["QUERY_STRING"];

				// Get the exception type/details
				Type exceptionType = e.GetType();

				// For these two wrapper types the subject names the inner exception's type, one
				// level down; the body still shows the whole chain.
				if (exceptionType.FullName == "System.Web.HttpUnhandledException" || exceptionType.FullName == "System.Web.Services.Protocols.SoapException")
					if (e.InnerException != null)
						exceptionType = e.InnerException.GetType();

				string exceptionText = "";

				// Walks from the outermost exception inward, each message followed by its stack
				// trace when present, joined by a "Thrown up from" line.
				for (Exception ie = e; ie != null; ie = ie.InnerException)
				{
					if (exceptionText.Length > 0)
						exceptionText += "\nThrown up from:\n\n";

					exceptionText += ie.Message + "\n";

					if (ie.StackTrace != null)
						exceptionText += ie.StackTrace + "\n";
				}

				// Show form
				bool shade = false;
				StringBuilder formParts = new StringBuilder();
				string[] protected_input_names = new string[] {};

				// hideFormValues is a comma-separated list of form field names, matched without
				// regard to case, whose values are masked.
				if (AppSettingsHelper.HasAppSettings("tornenia/exceptions", "hideFormValues"))
					protected_input_names = AppSettingsHelper.GetAppSettings("tornenia/exceptions", "hideFormValues").ToLower().Split(',');

				foreach (string key in form.Keys)
				{
					string value;

					if (form[key] == null)
						value = "<i>Not set</i>";
					else
					{
						value = form[key];

						// Each character other than an asterisk becomes one, keeping the length:
						// "secret" shows as "******".
						if (key != null && Array.IndexOf(protected_input_names, key.ToLower()) >= 0)
							value = (new Regex("[^*]")).Replace(value, "*");

						value = HttpUtility.HtmlEncode(value);
					}

					formParts.Append("<tr" + (shade ? " bgcolor=\"lightgrey\"" : "") + ">" +
						"<td>" + HttpUtility.HtmlEncode(key) + "</td>" +
						"<td>" + value + "</td>" +
						"</tr>");
					shade = !shade;
				}

				// Show cookies
				shade = false;
				StringBuilder cookieParts = new StringBuilder();

				foreach (string key in cookies.Keys)
				{
					cookieParts.Append("<tr" + (shade ? " bgcolor=\"lightgrey\"" : "") + ">" +
						"<td>" + HttpUtility.HtmlEncode(cookies[key].Name) + "</td>" +
						"<td>" + HttpUtility.HtmlEncode(cookies[key].Domain) + "</td>" +
						"<td>" + (cookies[key].Expires == DateTime.MinValue ? "<i>Never</i>" : cookies[key].Expires.ToString()) + "</td>" +
						"<td>" + HttpUtility.HtmlEncode(cookies[key].Path) + "</td>" +
						"<td>" + cookies[key].Secure + "</td>" +
						"</tr>");

					// A cookie's named values follow its row as extra right-aligned rows with the
					// same shading.
					foreach (string vkey in cookies[key].Values.Keys)
						cookieParts.Append("<tr" + (shade ? " bgcolor=\"lightgrey\"" : "") + ">" +
							"<td colspan=\"5\" align=\"right\">&nbsp;&nbsp;\"<i>" + HttpUtility.HtmlEncode(vkey) + "</i>\" = \"<i>" + HttpUtility.HtmlEncode(cookies[key].Values[vkey]) + "</i>\"</td>" +
							"</tr>");

					shade = !shade;
				}

				// Template the HTML message
				StringBuilder message = new StringBuilder();

				// A configured template file is read as ASCII from a path relative to the
				// application base directory.
				if (AppSettingsHelper.HasAppSettings("tornenia/exceptions", "emailTemplate"))
					message.Append(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + AppSettingsHelper.GetAppSettings("tornenia/exceptions", "emailTemplate"), Encoding.ASCII));
				else
					message.Append(EMAIL_TEMPLATE);

				message = message.Replace("{hostname}", Environment.MachineName);
				message = message.Replace("{dateTime}", DateTime.Now.ToString());
				message = message.Replace("{exceptionSummary}", HttpUtility.HtmlEncode(e.Message));
				message = message.Replace("{url}", HttpUtility.HtmlEncode(fullUrl));
				message = message.Replace("{rawUrl}", HttpUtility.HtmlEncode(url));

				message = message.Replace("{runtimeVersion}", Environment.Version.ToString());
				message = message.Replace("{applicationDomain}", AppDomain.CurrentDomain.FriendlyName);

				message = message.Replace("{userAgent}", HttpUtility.HtmlEncode(server["HTTP_USER_AGENT"]));
				message = message.Replace("{remoteUser}", HttpUtility.HtmlEncode(server["REMOTE_USER"]));
				message = message.Replace("{remoteAddress}", HttpUtility.HtmlEncode(server["REMOTE_ADDR"]));
				message = message.Replace("{remoteHost}", HttpUtility.HtmlEncode(server["REMOTE_HOST"]));
				message = message.Replace("{referer}", HttpUtility.HtmlEncode(server["HTTP_REFERER"]));

				message = message.Replace("{exception}", HttpUtility.HtmlEncode(exceptionText));
				// Form and cookie rows go in as HTML already built and encoded, so they are not
				// encoded again.
				message = message.Replace("{form}", formParts.ToString());
				message = message.Replace("{cookies}", cookieParts.ToString());

				// Fullfil e-mail notification
				MailMessage mail = new MailMessage();

				mail.From = new MailAddress(AppSettingsHelper.GetAppSettings("tornenia/exceptions", "emailFrom"), "Machine " + Environment.MachineName);
				foreach (string t in to.Split(' '))
					mail.To.Add(new MailAddress(t));
				// Carriage returns and newlines in the message become literal \r and \n so the
				// subject stays on one line.
				mail.Subject = exceptionType.Name + "(\"" + HttpUtility.HtmlEncode(StringHelper.NoNull(e.Message).Replace("\n", "\\n").Replace("\r", "\\r")) + "\") thrown by " + fullUrl;
				mail.Body = message.ToString();
				mail.IsBodyHtml = true;

				// Only an exception of exactly the NonFatalException type, not a subclass, gets
				// low priority.
				if (typeof(NonFatalException) == e.GetType())
					mail.Priority = MailPriority.Low;

				SmtpClient mailClient = new SmtpClient(AppSettingsHelper.GetAppSettings("tornenia/exceptions", "smtpHost"));
				mailClient.Send(mail);
			}
			catch (Exception se)
			{
				// Reached when any step fails, including reading settings or sending mail; the
				// failure is recorded in the stack first.
				UnnotifiedException ue = new UnnotifiedException("Failed to notify on exception", se);
				ExceptionStack.Instance().Add(ue);

				// This type check bounds recursion: both follow-up reports carry
				// UnnotifiedException, so if they fail they only record the failure. The first
				// sends the wrapped original to the same recipients, the second sends the failure
				// to the configured emailTo.
				if (e.GetType() != typeof(UnnotifiedException))
				{
					NotifyException(new UnnotifiedException("Failed to notify on exception", e), context, to);
					NotifyException(ue, context);
				}
			}
		}
	}
}
