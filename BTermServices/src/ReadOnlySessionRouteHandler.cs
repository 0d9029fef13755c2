using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.SessionState;

namespace BTermServices
{
    /// <summary>
    /// MVC applies a controller's [SessionState(ReadOnly)] through HttpContext.SetSessionStateBehavior, which Mono's
    /// session module ignores; this route handler gives such requests a handler the module sees as read-only, so the
    /// long-polling server push does not hold the session's lock against the user's other requests. A request that
    /// brings no session cookie stays read-write: Mono keeps no session that a read-only request started.
    /// </summary>
    public class ReadOnlySessionRouteHandler : MvcRouteHandler
    {
        class ReadOnlySessionMvcHandler : MvcHandler, IReadOnlySessionState
        {
            public ReadOnlySessionMvcHandler(RequestContext requestContext) : base(requestContext) { }
        }

        protected override IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            bool hasSession = requestContext.HttpContext.Request.Cookies["ASP.NET_SessionId"] != null;
            return hasSession && GetSessionStateBehavior(requestContext) == SessionStateBehavior.ReadOnly
                ? new ReadOnlySessionMvcHandler(requestContext) : base.GetHttpHandler(requestContext);
        }
    }
}
