/*
 * Lists mobile devices, ChromeOS devices and users through the Google Directory API, sending _key
 * as the API key on each request. Each listing makes a single Execute call. Once a service exists
 * it stays in _service and every later call on the same instance reuses it. Authorization goes
 * through GoogleWebAuthorizationBroker, with tokens held in EFDataStore's in-memory list. Errors
 * reach the caller: the device calls run on the thread pool, while GetUsers runs on the caller's
 * thread.
 */
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Google.Apis.Services;
using MqUtilsNET;
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;

namespace GSuiteImporter
{
    /// <summary>
    /// Wraps Directory API listing for one account id; the parameterless calls use the service set
    /// through an overload taking a DirectoryService, or else build one with AuthGoogleDirectory.
    /// </summary>
    public class Manager
    {
        private const string ApplicationName = "Bravovio ChromeBooks";
        private DirectoryService _service;
        private string _user;
        private string _key;
        /// <summary>
        /// Requested at authorization; covers read-only access to users plus read and action access
        /// to mobile and ChromeOS devices.
        /// </summary>
        private string[] Scopes = { DirectoryService.Scope.AdminDirectoryUserReadonly, DirectoryService.Scope.AdminDirectoryDeviceMobile, DirectoryService.Scope.AdminDirectoryDeviceMobileAction, DirectoryService.Scope.AdminDirectoryDeviceMobileReadonly, DirectoryService.Scope.AdminDirectoryDeviceChromeosReadonly, DirectoryService.Scope.AdminDirectoryDeviceChromeos };
        /// <summary>
        /// _user is used both as the customer id in list requests and as the user key under which
        /// EFDataStore keeps the token.
        /// </summary>
        public Manager(string user, string key)
        {
            _user = user;
            _key = key;
        }
        /// <summary>
        /// Only the first page is read, so at most 50 devices come back.
        /// </summary>
        public async Task<IList<MobileDevice>> GetMobileDevices()
        {
            IList<MobileDevice> mobileDevices = null;
            try
            {
                mobileDevices = await Task.Run(() =>
                {
                    // When _service is null, AuthGoogleDirectory assigns it, and on failure it
                    // throws instead of returning null, so _service is set on the lines below.
                    if (_service != null || AuthGoogleDirectory() != null)
                    {
                        var request = _service.Mobiledevices.List(_user);
                        request.MaxResults = 50;
                        request.OrderBy = MobiledevicesResource.ListRequest.OrderByEnum.DeviceId;
                        request.Projection = MobiledevicesResource.ListRequest.ProjectionEnum.Full;
                        // Limits the response to these fields, so no paging token is read and
                        // later pages are never requested.
                        request.Fields = "etag,kind,mobiledevices";
                        request.Key = _key;
                        mobileDevices = request.Execute().Mobiledevices;

                    }
                    return mobileDevices;
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return mobileDevices;
        }

        /// <summary>
        /// Stores the given service on the instance, so later parameterless calls reuse it too.
        /// </summary>
        public async Task<IList<MobileDevice>> GetMobileDevices(DirectoryService service)
        {
            _service = service;
            return await GetMobileDevices();
        }

        public async Task<IList<ChromeOsDevice>> GetChromeOsDevices()
        {
            IList<ChromeOsDevice> chromeOsDevices = null;
            try
            {
                chromeOsDevices = await Task.Run(() =>
                {
                    if (_service != null || AuthGoogleDirectory() != null)
                    {
                        // No MaxResults is set, so one page of the server's default size comes
                        // back.
                        var request = _service.Chromeosdevices.List(_user);
                        request.OrderBy = ChromeosdevicesResource.ListRequest.OrderByEnum.SerialNumber;
                        request.Projection = ChromeosdevicesResource.ListRequest.ProjectionEnum.Full;
                        request.Key = _key;
                        chromeOsDevices = request.Execute().Chromeosdevices;

                    }
                    return chromeOsDevices;
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return chromeOsDevices;
        }

        public async Task<IList<ChromeOsDevice>> GetChromeOsDevices(DirectoryService service)
        {
            _service = service;
            return await GetChromeOsDevices();
        }
        /// <summary>
        /// Runs synchronously and reads only the first page of 10, so at most 10 users come back,
        /// ordered by email.
        /// </summary>
        public IList<User> GetUsers()
        {
            IList<User> users = null;
            try
            {
                if (_service != null || AuthGoogleDirectory() != null)
                {
                    var request = _service.Users.List();
                    request.Customer = _user;
                    request.MaxResults = 10;
                    request.OrderBy = UsersResource.ListRequest.OrderByEnum.Email;
                    request.Projection = UsersResource.ListRequest.ProjectionEnum.Full;
                    request.Key = _key;
                    users = request.Execute().UsersValue;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return users;
        }

        /// <summary>
        /// Called when no service was handed in; builds the service through interactive OAuth with
        /// tokens kept in EFDataStore, so a token stored under _user is used without a browser.
        /// </summary>
        private DirectoryService AuthGoogleDirectory()
        {
            try
            {

                ClientSecrets secrets = new ClientSecrets()
                {
                    ClientId = "YOUR_CLIENT_ID.apps.googleusercontent.com",
                    ClientSecret = "YOUR_CLIENT_SECRET"
                };
                MqEventLog.LogError("Before Get credentials" + _user);
                // .Result blocks until authorization finishes. When EFDataStore has no token for
                // _user, the broker may open a browser to ask for consent.
                var credentials = GoogleWebAuthorizationBroker.AuthorizeAsync(secrets, Scopes, _user, CancellationToken.None, new EFDataStore()).Result;
                MqEventLog.LogError("After Get credentials");
                // Every later request made through this service uses these credentials and this
                // API key.
                _service = new DirectoryService(new BaseClientService.Initializer { HttpClientInitializer = credentials, ApplicationName = ApplicationName, ApiKey = _key });

            }
            catch (Exception ex)
            {
                MqEventLog.LogError("AuthGoogleDirectory" + ex.Message);
                MqEventLog.LogError("AuthGoogleDirectory" + ex.InnerException?.Message);
                throw ex;
            }

            return _service;
        }
    }
}
