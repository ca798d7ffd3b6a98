// Stand-in for Google.Apis.Auth.Mvc: the MVC glue over Google.Apis.Auth's AuthorizationCodeWebApp.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Auth.OAuth2.Web;

namespace Google.Apis.Auth.OAuth2.Mvc
{
    public abstract class FlowMetadata
    {
        public virtual string AuthCallback
        {
            get { return "/AuthCallback/IndexAsync"; }
        }

        public abstract IAuthorizationCodeFlow Flow { get; }

        public abstract string GetUserId(Controller controller);
    }

    /// <summary>
    /// Authorizes the controller's user; the callback address is the request's authority plus AuthCallback,
    /// and the state is the address of the request that asked.
    /// </summary>
    public class AuthorizationCodeMvcApp : AuthorizationCodeWebApp
    {
        private readonly string _userId;

        public AuthorizationCodeMvcApp(Controller controller, FlowMetadata flowData)
            : base(flowData.Flow, new Uri(controller.Request.Url, flowData.AuthCallback).ToString(), controller.Request.Url.ToString())
        {
            _userId = flowData.GetUserId(controller);
        }

        public Task<AuthResult> AuthorizeAsync(CancellationToken taskCancellationToken)
        {
            return AuthorizeAsync(_userId, taskCancellationToken);
        }
    }
}

namespace Google.Apis.Auth.OAuth2.Mvc.Filters
{
    /// <summary>
    /// Fills the action's AuthorizationCodeResponseUrl parameter from the query (code, state, error).
    /// </summary>
    public class AuthorizationCodeActionFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            foreach (var parameter in filterContext.ActionDescriptor.GetParameters())
            {
                if (parameter.ParameterType == typeof(AuthorizationCodeResponseUrl))
                {
                    var query = filterContext.HttpContext.Request.QueryString;
                    filterContext.ActionParameters[parameter.ParameterName] = new AuthorizationCodeResponseUrl(query.AllKeys.ToDictionary(k => k, k => query[k]));
                }
            }
        }
    }
}
