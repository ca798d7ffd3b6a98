// Stand-ins for the OWIN sign-in pipeline (Microsoft.Owin.Host.SystemWeb and the cookie sign-in):
// GetOwinContext over the request's headers, and a module that signs in the user named by the
// .AspNet.Cookies cookie.
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Microsoft.Owin;

namespace System.Web
{
    public static class HttpContextBaseExtensions
    {
        public static IOwinContext GetOwinContext(this HttpContextBase context)
        {
            return context.Request.GetOwinContext();
        }

        public static IOwinContext GetOwinContext(this HttpRequestBase request)
        {
            var headers = request.Headers.AllKeys.ToDictionary(k => k, k => request.Headers.GetValues(k), StringComparer.OrdinalIgnoreCase);
            return new OwinContext(new Dictionary<string, object> { { "owin.RequestHeaders", headers } });
        }
    }

    public class CookieSignInModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += (sender, e) =>
            {
                var cookie = application.Request.Cookies[".AspNet.Cookies"];
                if (!string.IsNullOrEmpty(cookie?.Value))
                {
                    application.Context.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("name", cookie.Value), new Claim(ClaimTypes.Name, cookie.Value) }, "Cookies"));
                }
            };
        }

        public void Dispose()
        {
        }
    }
}
