/*
 * Exposes Web API routes that pull users, ChromeOS devices and mobile devices from the Google
 * directory through the GSuite importer, and write device lists to XML files under a fixed import
 * folder. Each action first calls initialize, which makes sure the shared census session exists,
 * opens the Users&Contacts project and builds the settings manager, converter, import tool and
 * directory manager that the action then uses. The census session lives in the static
 * SessionResources, so it is shared across requests, while the helper objects are fields rebuilt
 * on every call. Only the mobile-device export catches errors and reports them in its
 * OperationResult.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Entities;
using Entities.Common;
using Entities.Request;
using Entities.Response;
using MqCenCore;
using VNDBUtils;
using MqCenX20;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Services;
using System.IO;
using GoogleData = Google.Apis.Admin.Directory.directory_v1.Data;
using GSuite = GSuiteImporter;

namespace ServiceCensusCore.Controllers
{
    public class GoogleDirectoryClientController : ApiController
    {
        /// <summary>
        /// Base folder for exported XML; it ends in a backslash, so appending
        /// MobileDevices\MobileDevices.xml yields ...\ExternalData\MobileDevices\MobileDevices.xml.
        /// </summary>
        private string _strPath = @"C:\Program Files (x86)\Vector\ConnectServer\Import\ExternalData\";
        /// <summary>
        /// These four fields are null until initialize runs, so every action must call it before
        /// touching them.
        /// </summary>
        private GSuite.Manager _manager;
        private GSuite.Converter _converter;
        private GSuite.ImportTool _importTool;
        private SettingsManager _settingsManager;

        /// <summary>
        /// Creates the shared census session for userName only when none exists, so a later call
        /// with a different name reuses the first session. It returns true or rethrows whatever the
        /// session constructor throws; it never returns false.
        /// </summary>
        private bool GetSession(string userName)
        {
            bool result = false;

            try
            {
                if (SessionResources.CensusSession == null)
                {
                    SessionResources.CensusSession = new MqCensusSessionCore(userName);
                }
                result = true;
            }
            catch (Exception e)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Order matters here: the project must be open before the Converter is built from
        /// CurrentProject, and the GSuite settings are loaded before the Manager is built from
        /// SessionResources.GSuiteCredentials.
        /// </summary>
        private void initialize(string bravovioUser)
        {
            if (this.GetSession(bravovioUser))
            {
                SessionResources.CensusSession.OpenProjectWithAPISession("Users&Contacts");
                _settingsManager = new MqCenCore.SettingsManager(SessionResources.CensusSession.CenSessionApp);
                _settingsManager.GetGSuiteSettings();
                _converter = new GSuiteImporter.Converter(SessionResources.CensusSession.CurrentProject);
                _importTool = new GSuite.ImportTool();
                _manager = new GSuite.Manager(SessionResources.GSuiteCredentials.API_DirectoryCustomerId, SessionResources.GSuiteCredentials.API_DirectoryKEY);
            }
        }

        [HttpGet, Route("GoogleDirectory/Users")]
        public OperationResult<IList<GoogleData.User>> GetUsers()
        {
            OperationResult<IList<GoogleData.User>> result = new OperationResult<IList<GoogleData.User>>();

            // Always initializes as admin, whoever the caller is, and the manager call below is
            // not awaited.
            this.initialize("admin");
            result.Data = _manager.GetUsers();

            return result;
        }

        [HttpPost, Route("GoogleDirectory/ChomeOSDevices")]
        public async Task<OperationResult<IList<GoogleData.ChromeOsDevice>>> GetChomeOSDevices([FromBody]string bravovioUser)
        {
            OperationResult<IList<GoogleData.ChromeOsDevice>> result = new OperationResult<IList<GoogleData.ChromeOsDevice>>();

            this.initialize(bravovioUser);

            result.Data = await _manager.GetChromeOsDevices();

            return result;
        }

        [HttpPost, Route("GoogleDirectory/MobileDevicesToXML")]
        public async Task<OperationResult> MobileDevicesToXML([FromBody]string bravovioUser)
        {
            OperationResult result = new OperationResult();
            try
            {
                if (!string.IsNullOrEmpty(bravovioUser))
                {
                    this.initialize(bravovioUser);

                    // Replaces the Manager that initialize just built with a new one made from the
                    // same credentials.
                    _manager = new GSuite.Manager(SessionResources.GSuiteCredentials.API_DirectoryCustomerId, SessionResources.GSuiteCredentials.API_DirectoryKEY);
                    IList<GoogleData.MobileDevice> mobileDevices = await _manager.GetMobileDevices();
                    _converter.ConvertToVNXML<GoogleData.MobileDevice>(_strPath + "MobileDevices\\MobileDevices.xml", mobileDevices);
                    result.Result = true;
                }
                else
                {
                    result.Result = false;
                    result.ErrorCodes = HelpersTools.GetErrorCode(ErrorId.LoadFailed, "The User Name is required");
                }
            }
            catch (Exception e)
            {
                result.Result = false;
                // When there is no inner exception the null-conditional yields null, and
                // concatenating null adds nothing, so only the outer message is kept.
                result.ErrorCodes = HelpersTools.GetErrorCode(ErrorId.LoadFailed, e.Message + e.InnerException?.Message);
            }
            return result;
        }

        [HttpPost, Route("GoogleDirectory/ChomeOSDevicesToXML")]
        public async Task<OperationResult> ChomeOSDevicesToXML([FromBody]string bravovioUser)
        {
            OperationResult result = new OperationResult();

            this.initialize(bravovioUser);
            
            IList<GoogleData.ChromeOsDevice> chromeDevices = await _manager.GetChromeOsDevices();
            _converter.ConvertToVNXML<GoogleData.ChromeOsDevice>(_strPath + @"ChromeOsDevices\ChomeOSDevices.xml", chromeDevices);
            // Runs the import tool only after the XML has been written, so it sees the fresh file;
            // an exception here or above propagates instead of being put in result.
            await _importTool.Run("46");

            result.Result = true;
            return result;
        }
    }
}
