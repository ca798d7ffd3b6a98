/*
 * Redirects the Home Index request to the logon page at /connectadmin00/logon.asp.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using System;
using System.Web;
using System.Web.Mvc;

namespace ServiceCensusCore.Controllers
{
    public class HomeController : Controller
    {
        public RedirectResult Index()
        {
            return Redirect("/connectadmin00/logon.asp");
        }
    }
}
