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
