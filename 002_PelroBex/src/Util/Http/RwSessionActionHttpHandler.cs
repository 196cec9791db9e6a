/*
 * Runs actions like its base and declares IRequiresSessionState for read-write session state,
 * which the base also declares.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using PelroBex.Util;
using PelroBex.Util.Settings;

namespace PelroBex.Util.Http {
public class RwSessionActionHttpHandler : ActionHttpHandler, IRequiresSessionState {
}

} // namespace PelroBex.Util.Http
