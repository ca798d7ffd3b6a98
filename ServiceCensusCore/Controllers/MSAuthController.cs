/*
 * Handles users signed in through claims-based authentication: GetIdentity reads the display name,
 * username, subject and tenant claims from the current ClaimsIdentity, logs the display name and
 * redirects to the logon page with LogonType=4 and the username in the query string. GetUser calls
 * the directory users endpoint configured in app settings with a bearer header and writes the raw
 * response to the console.
 */
using System;
using System.IdentityModel;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Microsoft.Owin;
using MqUtilsNET;

namespace ServiceCensusCore.Controllers
{
    /// <summary>
    /// Every action requires an authenticated user, so this.User carries the claims read below.
    /// </summary>
    [Authorize]
    public class MSAuthController : Controller
    {
        public RedirectResult GetIdentity()
        {
            IOwinContext context = HttpContext.GetOwinContext();
            ClaimsIdentity id = this.User.Identity as ClaimsIdentity;
            ViewBag.Name = id?.FindFirst("name")?.Value;

            MqEventLog.LogWarning("userClaims:" + this.ViewBag.Name.ToString());

            ViewBag.Username = id?.FindFirst(ClaimTypes.Name)?.Value;
            // These two URIs are the standard name-identifier and Azure AD tenant-id claim types.
            ViewBag.Subject = id?.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value;
            ViewBag.TenantId = id?.FindFirst("http://schemas.microsoft.com/identity/claims/tenantid")?.Value;

            MqCenCore.VNTokenMgr ssoTokenManager = new MqCenCore.VNTokenMgr();
            String ssoToken = MqCenCore.VNTokenMgr.Generate(this.Request);

            StringBuilder parm = new StringBuilder();
            // The query ends up as LogonType=4&UserName=<username>; only the username is passed on
            // to the logon page.
            parm.Append("LogonType=4&");
            // User  
            parm.Append("UserName=" + ViewBag.Username);

            return Redirect("/connectadmin00/logon.asp?" + parm.ToString());
        }

        public async System.Threading.Tasks.Task GetUser()
        {
            HttpClient httpClient = new HttpClient();
            var cookies = Request.GetOwinContext().Request.Cookies;
            // The value of the .AspNet.Cookies cookie is what gets sent as the bearer token.
            string access_token = cookies[".AspNet.Cookies"];

            httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.
                AuthenticationHeaderValue("Bearer", access_token);
            System.Collections.Specialized.NameValueCollection parameters =
                System.Web.HttpUtility.ParseQueryString(string.Empty);
            ClaimsIdentity id = this.User.Identity as ClaimsIdentity;

            // ParseQueryString on an empty string gives a collection whose ToString renders
            // api-version=1.6, so the URI becomes the configured URL followed by ?api-version=1.6.
            parameters["api-version"] = "1.6";

            var uri = System.Configuration.ConfigurationManager.AppSettings["DirectoryUsersUrl"] + "?" + parameters;
            var response = await httpClient.GetAsync(uri);

            if (response.Content != null)
            {
                var responseString = await response.Content.ReadAsStringAsync();

                Console.WriteLine(responseString);
            }
        }
    }
}
