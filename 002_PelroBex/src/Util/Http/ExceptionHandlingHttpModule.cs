using System;
using System.Web;

namespace PelroBex.Util.Http
{
	/// <summary>
	/// HTTP Module to handle unhandled exceptions
	/// </summary>
	public class ExceptionHandlingHttpModule: IHttpModule
	{
		public const string HTTP_ROOT_EXCEPTION = "System.Web.HttpUnhandledException";
		public const string WS_ROOT_EXCEPTION = "System.Web.Services.Protocols.SoapException";

		public void Init(HttpApplication application)
		{
			// Subscribes at app domain level, so exceptions from any thread reach the handler, not
			// only those raised inside a request.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ErrorHandler);
			// Errors inside a request reach the application's Error event.
			application.Error += new EventHandler(RequestErrorHandler);
		}

		protected void RequestErrorHandler(object sender, EventArgs args)
		{
			HttpApplication application = (HttpApplication)sender;
			Exception e = application.Server.GetLastError();
			// ASP.NET wraps a page's exception; the report is of the exception it wraps.
			if (e != null && e.GetType().FullName == HTTP_ROOT_EXCEPTION && e.InnerException != null)
				e = e.InnerException;
			// An action's failure was reported where the action handler caught it.
			if (e != null && !(e is ActionException))
				ExceptionHelper.NotifyException(e, application.Context);
		}

		public void Dispose()
		{
			
		}

		protected void ErrorHandler(object sender, UnhandledExceptionEventArgs args)
		{
			ExceptionHelper.NotifyException((Exception)args.ExceptionObject);
		}
	}
}
