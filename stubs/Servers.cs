// Stand-ins for outside servers, served by the web application itself: Google's OAuth server
// (approves at once) and the Microsoft directory's users endpoint.
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Newtonsoft.Json;

namespace Stubs
{
    public class OAuthServerController : Controller
    {
        private static readonly ConcurrentDictionary<string, string> _codes = new ConcurrentDictionary<string, string>();

        public ActionResult Authorize(string redirect_uri, string state)
        {
            string code = Guid.NewGuid().ToString("N");
            _codes[code] = redirect_uri;
            return Redirect(redirect_uri + "?code=" + code + "&state=" + Uri.EscapeDataString(state ?? string.Empty));
        }

        /// <summary>
        /// Only the code is checked here. Google's token endpoint also checks the client id and
        /// secret, the grant type, and that redirect_uri matches the one authorized.
        /// </summary>
        [HttpPost]
        public ActionResult Token(string code)
        {
            string redirectUri;
            if (code == null || !_codes.TryRemove(code, out redirectUri))
            {
                Response.StatusCode = 400;
                return Json(new { error = "invalid_grant" });
            }
            return Json(new { access_token = Guid.NewGuid().ToString("N"), token_type = "Bearer", expires_in = 3600, refresh_token = Guid.NewGuid().ToString("N") });
        }
    }

    public class GraphUsersController : Controller
    {
        public ActionResult Index()
        {
            if (!Regex.IsMatch(Request.Headers["Authorization"] ?? string.Empty, @"^Bearer \S+$"))
            {
                return new HttpUnauthorizedResult();
            }
            return Content(JsonConvert.SerializeObject(new { value = StubData.Current.Users }), "application/json");
        }
    }
}
