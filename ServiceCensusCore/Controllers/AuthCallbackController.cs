using Google;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Mvc;
using Google.Apis.Auth.OAuth2.Mvc.Filters;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Auth.OAuth2.Web;
using Google.Apis.Logging;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Mvc;

namespace ServiceCensusCore.Controllers
{
    [AuthorizationCodeActionFilter]
    public class AuthCallbackController : Controller
    {
        // A static logger for this class.
        protected static readonly ILogger Logger = ApplicationContext.Logger.ForType<AuthCallbackController>();


        /// <summary> Gets application's <see cref="IAuthorizationCodeFlow"/>.</summary>
        protected IAuthorizationCodeFlow Flow { get { return FlowData.Flow; } }

        /// <summary> Gets the current user's ID.</summary>
        protected string UserId { get { return FlowData.GetUserId(this); } }

        /// <summary> Gets application's specific <see cref="FlowMetadata"/>.</summary>
        protected FlowMetadata FlowData { get { return AuthResources.AppFlowMetadata; } }

        /// <summary> Returns an error result in case of invalid OAuth2 response.</summary>
        protected ActionResult OnTokenError(TokenErrorResponse errorResponse)
        {
            // This throws rather than returning a result, so an error callback never renders a
            // page.
            throw new TokenResponseException(errorResponse);
        }


        /// <summary> Index action which handles OAuth2 callback.</summary>
        /// <param name="authorizationCode"> C# model containing an OAuth2 authorization code parsed from the HttpRequest.</param>
        /// <param name="taskCancellationToken"> Cancellation token used to cancel the current operation.</param>
        [AsyncTimeout(10 * 1000)] // 10 seconds
        public async Task<ActionResult> IndexAsync(
            AuthorizationCodeResponseUrl authorizationCode, CancellationToken taskCancellationToken)
        {
            try { 
            // An empty code means the provider sent an error instead; its fields become the token
            // error.
            if (string.IsNullOrEmpty(authorizationCode.Code))
            {
                var errorResponse = new TokenErrorResponse(authorizationCode);
                Logger.Info("Received an error. The response is: {0}", errorResponse);
                return OnTokenError(errorResponse);
            }

            Logger.Debug("Received \"{0}\" code", authorizationCode.Code);

            string redirectUri = Request.Url.ToString();
            // Drops the query so the URI matches the redirect URI the code was issued for. This
            // assumes a query is present, since the code and state arrive in it.
            redirectUri = redirectUri.Substring(0, redirectUri.IndexOf("?"));

            // Passes None rather than the action's token, so the 10-second timeout does not cancel
            // the exchange.
            var token = await Flow.ExchangeCodeForTokenAsync(UserId, authorizationCode.Code,
                redirectUri, CancellationToken.None).ConfigureAwait(false);

            // Extract the right state.
            var oauthState = await AuthWebUtility.ExtracRedirectFromState(
                Flow.DataStore, UserId, authorizationCode.State).ConfigureAwait(false);

            // Sends the browser to the address recovered from the state.
            return new RedirectResult(oauthState);
            }
            catch (Exception ex)
            {
                throw ex;
            }
    }
}
}
