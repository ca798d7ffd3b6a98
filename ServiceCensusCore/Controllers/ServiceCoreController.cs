/*
 * Offers record lookups in the census system over Web API: FindRecordsByLocation validates the
 * request, ensures the shared census session, opens the requested project, asks VNIssueFinder for
 * matching record ids and stamps each found record with a LastAudit time. The test route opens the
 * Roles project and returns its Location field. Both rely on the static
 * SessionResources.CensusSession, created on first use by GetSession.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using Entities;
using Entities.Common;
using Entities.Request;
using Entities.Response;
using MqCenCore;
using VNDBUtils;
using MqCenX20;

namespace ServiceCensusCore.Controllers
{
    public class ServiceCoreController : ApiController
    {
        /// <summary>
        /// Created once per controller instance and initialized against the session application on
        /// each lookup before it is used.
        /// </summary>
        private VNIssueFinder _recordFinder;
        private MqIssueManager _recordManager;

        public ServiceCoreController()
        {
            this._recordFinder = new VNIssueFinder();
        }

        [HttpGet, Route("Resources/Test")]
        public VNDBUtils.VNField test()
        {
            VNDBUtils.VNField field = null;
            // GetSession never returns false, so this guard only marks where a session constructor
            // exception escapes, uncaught in this action.
            if (this.GetSession("admin"))
            {
                SessionResources.CensusSession.OpenProjectWithAPISession("Roles");
                MqCenCore.VNProject currentProject = SessionResources.CensusSession.CurrentProject;
                VNDBUtils.VNFieldCollection currentFields = currentProject.Fields;
                field = currentFields.GetFieldByName("Location");
                IEnumerable<VNDBUtils.IChoiceValue> choiceValues = field.GetChoiceList().MatchValue("Short_Name", "USA");
            }
            return field;
        }

        [HttpPost, Route("Resources/FindRecordsByLocation")]
        public Entities.Common.OperationResult<FindIdResponse> FindRecordsByLocation(FindIdRequest request)
        {
            Entities.Common.OperationResult<FindIdResponse> result = new Entities.Common.OperationResult<FindIdResponse>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {


                // An invalid request never touches the session and returns ModelInvalid with the
                // validation messages, Validate being called a second time to fetch them.
                if (request.Validate().IsOk)
                {
                    // The request user name only takes effect if no session exists yet.
                    if (this.GetSession(request.UserName))
                    {
                        SessionResources.CensusSession.OpenProjectWithAPISession(request.ProjectName);
                        _recordFinder.Initialize(SessionResources.CensusSession.CenSessionApp);
                       
                        
                        // The finder's result object becomes the response, so the loop below reads
                        // its Data.IdCollection and whatever it set is returned as is.
                        result = _recordFinder.FindRecordByLocation(request);

                        _recordManager = new MqCenCore.MqIssueManager(SessionResources.CensusSession);
                        // One properties map is shared by all records, so every record in the
                        // batch gets the same LastAudit text, the server's local time formatted in
                        // its current culture.
                        properties.Add("LastAudit", DateTime.Now.ToString());
                        foreach (object item in result.Data.IdCollection)
                        {
                            // An exception from any update stops the loop, leaving earlier records
                            // stamped, and is reported as ModelInvalid with its message.
                            _recordManager.UpdateRecord(item.ToString(), properties);
                        }
                    }
                }
                else
                {
                    result.Result = false;
                    result.ErrorCodes = HelpersTools.GetErrorCode(ErrorId.ModelInvalid, request.Validate().Messages);
                }
            }
            catch (Exception e)
            {
                result.Result = false;
                result.ErrorCodes = HelpersTools.GetErrorCode(ErrorId.ModelInvalid, e.Message);
            }
            return result;
        }

        /// <summary>
        /// Returns true or rethrows, creating the shared session only when it is null, so the first
        /// caller's user name decides the session.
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
    }
}
