// Stand-in for MqCenCore and MqCenX20: a census session over the projects, records and GSuite
// settings kept in StubData.json (in memory, so record updates last for the process).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MqCenX20;
using MqUtilsNET;
using Stubs;
using VNDBUtils;

namespace MqCenX20
{
    public class CenSessionApp
    {
        public MqCenCore.VNProject CurrentProject { get; set; }
    }
}

namespace MqCenCore
{
    public class VNProject
    {
        public VNFieldCollection Fields { get; set; }
        public List<Dictionary<string, string>> Records { get; set; }
    }

    public class GSuiteCredentials
    {
        public string API_DirectoryCustomerId { get; set; }
        public string API_DirectoryKEY { get; set; }
        public string API_ClientId { get; set; }
        public string API_ClientSecret { get; set; }
    }

    public static class SessionResources
    {
        public static MqCensusSessionCore CensusSession { get; set; }
        public static GSuiteCredentials GSuiteCredentials { get; set; }
    }

    public class MqCensusSessionCore
    {
        public MqCensusSessionCore(string userName)
        {
            UserName = userName;
            CenSessionApp = new CenSessionApp();
        }

        public string UserName { get; private set; }
        public CenSessionApp CenSessionApp { get; private set; }

        public VNProject CurrentProject
        {
            get { return CenSessionApp.CurrentProject; }
        }

        public void OpenProjectWithAPISession(string projectName)
        {
            VNProject project;
            if (!StubData.Current.Projects.TryGetValue(projectName, out project))
            {
                throw new ArgumentException("Project not found: " + projectName);
            }
            CenSessionApp.CurrentProject = project;
        }
    }

    public class SettingsManager
    {
        public SettingsManager(CenSessionApp app)
        {
        }

        public void GetGSuiteSettings()
        {
            SessionResources.GSuiteCredentials = StubData.Current.GSuite;
        }
    }

    public class MqIssueManager
    {
        private readonly MqCensusSessionCore _session;

        public MqIssueManager(MqCensusSessionCore session)
        {
            _session = session;
        }

        public void UpdateRecord(string id, Dictionary<string, string> properties)
        {
            var record = _session.CurrentProject.Records.First(r => r["ID"] == id);
            foreach (var property in properties)
            {
                record[property.Key] = property.Value;
                MqEventLog.LogWarning("Record " + id + ": " + property.Key + " = " + property.Value);
            }
        }
    }

    public class VNTokenMgr
    {
        /// <summary>
        /// Makes the SSO token for the signed-in user; the stand-in only logs it.
        /// </summary>
        public static string Generate(HttpRequestBase request)
        {
            string user = request.RequestContext.HttpContext.User.Identity.Name;
            string token = Guid.NewGuid().ToString("N");
            MqEventLog.LogWarning("SSO token for " + user + ": " + token);
            return token;
        }
    }
}
