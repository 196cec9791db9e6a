/*
 * Runs actions like its base but declares IReadOnlySessionState, so ASP.NET gives the request
 * read-only session state.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using PelroBex.Util;
using PelroBex.Util.Settings;

namespace PelroBex.Util.Http {
public class RoSessionActionHttpHandler : ActionHttpHandler, IReadOnlySessionState {
}

} // namespace PelroBex.Util.Http
