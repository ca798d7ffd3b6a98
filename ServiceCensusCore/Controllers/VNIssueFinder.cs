using System.Linq;
using Entities.Common;
using Entities.Request;
using Entities.Response;
using MqCenX20;

namespace ServiceCensusCore.Controllers
{
    /// <summary>
    /// Finds records of the session application's open project.
    /// </summary>
    public class VNIssueFinder
    {
        private CenSessionApp _app;

        public void Initialize(CenSessionApp app)
        {
            _app = app;
        }

        /// <summary>
        /// The IDs of the records whose Location is the request's location.
        /// </summary>
        public OperationResult<FindIdResponse> FindRecordByLocation(FindIdRequest request)
        {
            return new OperationResult<FindIdResponse>
            {
                Result = true,
                Data = new FindIdResponse { IdCollection = _app.CurrentProject.Records.Where(r => r["Location"] == request.Location).Select(r => r["ID"]).ToList() }
            };
        }
    }
}
