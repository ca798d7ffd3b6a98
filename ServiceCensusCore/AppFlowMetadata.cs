using System.Configuration;
using System.Web.Mvc;
using GSuiteImporter;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Mvc;
using MqCenCore;

namespace Google.Apis.Sample.MVC4
{
    /// <summary>
    /// The GSuite OAuth flow: client id and secret from the GSuite settings, tokens kept in
    /// EFDataStore under the GSuite customer id, which Manager also uses as its user.
    /// </summary>
    public class AppFlowMetadata : FlowMetadata
    {
        private readonly IAuthorizationCodeFlow _flow = new AuthorizationCodeFlow(
            new AuthorizationCodeFlow.Initializer(ConfigurationManager.AppSettings["GoogleAuthorizationUrl"], ConfigurationManager.AppSettings["GoogleTokenUrl"])
            {
                ClientSecrets = new ClientSecrets
                {
                    ClientId = SessionResources.GSuiteCredentials.API_ClientId,
                    ClientSecret = SessionResources.GSuiteCredentials.API_ClientSecret
                },
                Scopes = new[] { DirectoryService.Scope.AdminDirectoryUserReadonly, DirectoryService.Scope.AdminDirectoryDeviceMobileReadonly, DirectoryService.Scope.AdminDirectoryDeviceChromeosReadonly },
                DataStore = new EFDataStore()
            });

        public override IAuthorizationCodeFlow Flow
        {
            get { return _flow; }
        }

        public override string GetUserId(Controller controller)
        {
            return SessionResources.GSuiteCredentials.API_DirectoryCustomerId;
        }
    }
}

namespace ServiceCensusCore.Controllers
{
    /// <summary>
    /// The GSuite flow shared by the GSuite pages and the OAuth callback.
    /// </summary>
    public static class AuthResources
    {
        public static FlowMetadata AppFlowMetadata { get; set; }
    }
}
