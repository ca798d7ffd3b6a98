/*
 * Pulls mobile and Chrome OS device lists from the Google Admin Directory API and writes them as
 * XML files under _strPath for a later import step. Each request builds a new controller, which
 * opens a project on a census session shared through SessionResources and loads suite settings.
 * The device actions first authorize with AuthorizationCodeMvcApp using shared flow metadata.
 * Without a stored credential they redirect to the consent page, whose callback
 * AuthCallbackController handles. With a credential they build a DirectoryService, fetch devices
 * through Manager, write them with Converter, and in the Chrome OS action then run the import
 * tool.
 */
using GSuiteImporter;
using Google.Apis.Sample.MVC4;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Mvc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using Google.Apis.Util.Store;
using Google.Apis.Services;
using System.Threading.Tasks;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Admin.Directory.directory_v1;
using MqCenCore;
using MqUtilsNET;

namespace ServiceCensusCore.Controllers
{
    /// <summary>
    /// This Controller contains the necessary code for downloading and parsing data from the Google API's.
    /// </summary>

    public class GSuiteController : Controller
    {
        /// <summary>
        /// Rebound to the session's current project before each XML write, and also by the
        /// two-argument initialize.
        /// </summary>
        Converter _converter;
        /// <summary>
        /// Set by the single-argument initialize, which the constructor always runs, so it exists
        /// whenever construction succeeds; ChomeOSDevicesToXML depends on it.
        /// </summary>
        ImportTool _importTool;
        Manager _manager;
        /// <summary>
        /// The Application Name of the Google Admin App
        /// </summary>
        const string ApplicationName = "Vizor ChromeBooks";

        /// <summary>
        /// The path where the XML files are stored and distributed.
        /// </summary>
        string _strPath = @"C:\Program Files (x86)\Vector\ConnectServer\Import\ExternalData\";
        /// <summary>
        /// Built from the session's application object and used only while the constructor loads
        /// suite settings.
        /// </summary>
        SettingsManager _settingsManager;

        /// <summary>
        /// Controller Constructor that initializes the session and settings manager.
        /// </summary>
        public GSuiteController()
        {
            // A new controller is built for every request, so the "Users&Contacts" project is
            // opened on the shared session each time.
            initialize("admin");
           
        }

        private void initialize(string vizorUser)
        {
            // GetSession either returns true or throws, so this block runs whenever it does not
            // throw.
            if (GetSession(vizorUser))
            {
                SessionResources.CensusSession.OpenProjectWithAPISession("Users&Contacts");
                _settingsManager = new SettingsManager(SessionResources.CensusSession.CenSessionApp);

                _settingsManager.GetGSuiteSettings();
                _importTool = new ImportTool();
            }
        }
        /// <summary>
        /// Opens the named project and points _converter at it; settings and the import tool are
        /// left as the constructor set them.
        /// </summary>
        private void initialize(string vizorUser,string projectName)
        {
            if (GetSession(vizorUser))
            {
                SessionResources.CensusSession.OpenProjectWithAPISession(projectName);
                _converter = new Converter(SessionResources.CensusSession.CurrentProject);
            }
        }

        private bool GetSession(string userName)
        {
            bool blnRetVal = false;
            try
            {
                 // The session is static and created only once, for the first user name passed;
                 // later calls with a different user reuse that session unchanged.
                 if (SessionResources.CensusSession == null)
                    SessionResources.CensusSession = new MqCensusSessionCore(userName);
                blnRetVal = true;
            }
            catch (Exception ex)
            {
                throw;
            }
            

            return blnRetVal;
        }

        /// <summary>
        /// Downloads the mobile devices through the Admin Directory API
        /// client library and writes them to an XML file.
        /// </summary>
        /// <returns>A JSON result, or a redirect to the authorization page</returns>
        [HttpPost]
        public async Task<ActionResult> MobileDevicesToXML(string userName)
        {
            IList<MobileDevice> mobileDevices = null;
            try
            {
                // Check to see if there's an active refresh token, if not then redirect to the auth
                // callback

                if (AuthResources.AppFlowMetadata == null)
                    AuthResources.AppFlowMetadata = new AppFlowMetadata();

                // AuthorizeAsync yields a Credential when the flow's data store already holds a
                // token for the metadata's user id; otherwise it yields a RedirectUri to the
                // consent page, after which AuthCallbackController exchanges the code and
                // redirects using the saved state.
                var result = await new AuthorizationCodeMvcApp(this, AuthResources.AppFlowMetadata).
                AuthorizeAsync(CancellationToken.None);

                if (result.Credential != null)
                {
                    // Create Directory Service
                    DirectoryService ds = new DirectoryService(new BaseClientService.Initializer()
                    {
                        HttpClientInitializer = result.Credential,
                        ApplicationName = GSuiteController.ApplicationName
                    });
                    // Customer id and key come from the shared SessionResources.GSuiteCredentials,
                    // so that object must be set before this runs or a NullReferenceException
                    // follows.
                    _manager = new Manager(SessionResources.GSuiteCredentials.API_DirectoryCustomerId, SessionResources.GSuiteCredentials.API_DirectoryKEY);

                    mobileDevices = await _manager.GetMobileDevices(ds);
                    _converter = new Converter(SessionResources.CensusSession.CurrentProject);
                    // Writes MobileDevices.xml in the MobileDevices subfolder of _strPath, the
                    // same file ChomeOSDevicesToXML writes.
                    _converter.ConvertToVNXML<MobileDevice>(_strPath + "MobileDevices\\MobileDevices.xml", mobileDevices);

                    return Json(new
                    {
                        success = true,
                        message = "Now you can close this window"
                    }
                    , JsonRequestBehavior.AllowGet);
                }
                else
                {
                    // No stored token yet: the browser goes to consent instead of receiving the
                    // JSON result.
                    return new RedirectResult(result.RedirectUri);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpGet]
        public async Task<ActionResult> ChomeOSDevicesToXML()
            {
            IList<MobileDevice> mobileDevices = null;
            try
            {
                // The user name is read only from the query string; a missing or empty value
                // returns the JSON error in the else branch.
                if (!string.IsNullOrEmpty(Request.QueryString["username"]))
                {
                    // Opens the "Roles" project and rebinds _converter; because the session is
                    // reused when it exists, the user name matters only when no session was
                    // created yet.
                    initialize(Request.QueryString["username"], "Roles");
                    
                    // Check to see if there's an active refresh token, if not then redirect to the auth
                    // callback
                    if (AuthResources.AppFlowMetadata == null)
                        AuthResources.AppFlowMetadata = new AppFlowMetadata();

                    var result = await new AuthorizationCodeMvcApp(this, AuthResources.AppFlowMetadata).
                    AuthorizeAsync(CancellationToken.None);

                    if (result.Credential != null)
                    {
                        // Create Directory Service
                        DirectoryService service = new DirectoryService(new BaseClientService.Initializer()
                        {
                            HttpClientInitializer = result.Credential,
                            ApplicationName = GSuiteController.ApplicationName
                        });
                        _manager = new Manager(SessionResources.GSuiteCredentials.API_DirectoryCustomerId, SessionResources.GSuiteCredentials.API_DirectoryKEY);

                        // Both device lists are fetched with the same service, and both files are
                        // written before the import tool runs.
                        var chromeDevices = await _manager.GetChromeOsDevices(service);
                        mobileDevices = await _manager.GetMobileDevices(service);
                        _converter = new Converter(SessionResources.CensusSession.CurrentProject);
                        _converter.ConvertToVNXML<ChromeOsDevice>(_strPath + @"ChromeOsDevices\ChomeOSDevices.xml", chromeDevices);
                        _converter.ConvertToVNXML<MobileDevice>(_strPath + "MobileDevices\\MobileDevices.xml", mobileDevices);
                        // The two runs are awaited one after the other, with "46" finishing before
                        // "47" starts.
                        await _importTool.Run("46");
                        await _importTool.Run("47");

                        // On success the browser is sent to this controller's IndexAsync view
                        // instead of receiving JSON.
                        return RedirectToAction("IndexAsync","GSuite");
                    }
                    else
                    {
                        return new RedirectResult(result.RedirectUri);
                    }
                }
                else
                {
                    // Unlike the other branches, this result also reports connected = false.
                    return Json(new
                    {
                        connected = false,
                        success = false,
                        message = "The User Name is required."
                    }
                    , JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        
        [HttpGet]
        public ActionResult IndexAsync(CancellationToken cancellationToken)
        {
            try
            {
                // This is the page ChomeOSDevicesToXML redirects to after a successful import.
                return View();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
