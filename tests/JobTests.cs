/*
 * xUnit tests that drive the started service over HTTP through ServiceFixture's client and check
 * redirects, JSON bodies, the exported XML files and the service's log files. A signed-in request
 * carries the user name in an .AspNet.Cookies cookie, which CookieSignInModule turns into the
 * request's user. Tests that check an export delete the file first, because the recordset's Save
 * throws when the file exists. Log checks poll service.log, since an entry may be written after
 * the response arrives.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each job over HTTP against the started service.
    /// </summary>
    public class JobTests : IClassFixture<ServiceFixture>
    {
        private const string MobileXml = "MobileDevices.xml";
        private const string ChromeXml = "ChomeOSDevices.xml";
        private readonly ServiceFixture _service;

        public JobTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>
        /// With signedInUser, the name is sent as the cookie's value. The call blocks on Result, so
        /// each test stays synchronous.
        /// </summary>
        private HttpResponseMessage Get(string url, string signedInUser = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (signedInUser != null)
            {
                request.Headers.Add("Cookie", ".AspNet.Cookies=" + signedInUser);
            }
            return _service.Client.SendAsync(request).Result;
        }

        /// <summary>
        /// Posts the text as application/json and parses the reply. Callers pass a bare JSON string
        /// such as "admin" where the action takes a string body.
        /// </summary>
        private JToken Post(string url, string json)
        {
            return Read(_service.Client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result);
        }

        private static JToken Read(HttpResponseMessage response)
        {
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Polls up to 50 times, 200 ms apart (about 10 seconds in all), then reads once more so a
        /// late entry still counts. A missing service.log throws.
        /// </summary>
        private bool ServiceLogShows(string text)
        {
            for (int i = 0; i < 50 && !File.ReadAllText(_service.WorkFile("service.log")).Contains(text); i++)
            {
                Thread.Sleep(200);
            }
            return File.ReadAllText(_service.WorkFile("service.log")).Contains(text);
        }

        [Fact]
        public void HomeRedirectsToTheAdminLogon()
        {
            Assert.Equal("/connectadmin00/logon.asp", Get("/").Headers.Location.ToString());
        }

        [Fact]
        public void GetIdentityHandsTheSignedInUserToTheLogonAndRefusesOthers()
        {
            Assert.Equal("/connectadmin00/logon.asp?LogonType=4&UserName=ann@example.com", Get("/MSAuth/GetIdentity", "ann@example.com").Headers.Location.ToString());
            Assert.True(ServiceLogShows("SSO token for ann@example.com"));
            // With no cookie the request has no user, so the action answers 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Get("/MSAuth/GetIdentity").StatusCode);
        }

        [Fact]
        public void GetUserWritesTheDirectoryUsersToTheOutput()
        {
            Get("/MSAuth/GetUser", "ann@example.com");
            Assert.True(ServiceLogShows("{\"value\":[{\"Id\":\"u2\""));
        }

        [Fact]
        public void AuthCallbackStoresTheTokenAndReturnsToThePageThatAsked()
        {
            // The state set by AuthorizationCodeMvcApp is the address of the page that started the
            // flow, so the callback hop redirects back there; that page's hop then goes on to
            // IndexAsync.
            var callback = _service.AuthHops[2];
            Assert.StartsWith("/AuthCallback/IndexAsync?code=", callback.RequestMessage.RequestUri.PathAndQuery);
            Assert.Equal("/GSuite/ChomeOSDevicesToXML?username=admin", callback.Headers.Location.PathAndQuery);
            Assert.Equal("/GSuite/IndexAsync", _service.AuthHops[3].Headers.Location.ToString());
            // An error in the query instead of a code makes the callback answer 500, with the
            // error named in the body.
            var refused = Get("/AuthCallback/IndexAsync?error=access_denied");
            Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
            Assert.Contains("access_denied", refused.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void GSuiteMobileDevicesToXmlWritesTheFile()
        {
            _service.DeleteExport(MobileXml);
            // The empty body sends no user name, and this action answers with a lowercase success
            // flag rather than the GoogleDirectory actions' Result.
            Assert.True((bool)Read(_service.Client.PostAsync("/GSuite/MobileDevicesToXML", new StringContent("")).Result)["success"]);
            Assert.Equal(2, _service.ExportRows(MobileXml).Count);
        }

        [Fact]
        public void GSuiteChromeOsDevicesToXmlExportsAndRunsBothImports()
        {
            _service.DeleteExport(ChromeXml);
            _service.DeleteExport(MobileXml);
            File.Delete(_service.WorkFile("imports.log"));
            Assert.Equal("/GSuite/IndexAsync", Get("/GSuite/ChomeOSDevicesToXML?username=admin").Headers.Location.ToString());
            var rows = _service.ExportRows(ChromeXml);
            // Rows are compared in document order as tSID and AnnotatedLocation pairs.
            Assert.Equal(new[] { "cr01 1", "cr02 0" }, rows.Select(r => r.Attribute("tSID").Value + " " + r.Attribute("AnnotatedLocation").Value));
            Assert.Equal(2, _service.ExportRows(MobileXml).Count);
            // imports.log was deleted at the start, so this shows exactly two import runs, rule 46
            // then rule 47, each line ending in \n.
            Assert.Equal("Import program: /RuleID 46\nImport program: /RuleID 47\n", File.ReadAllText(_service.WorkFile("imports.log")));
            // Without a username the action answers JSON with a message instead of a redirect.
            Assert.Equal("The User Name is required.", (string)Read(Get("/GSuite/ChomeOSDevicesToXML"))["message"]);
        }

        [Fact]
        public void GSuitePageIsShown()
        {
            Assert.Contains("<h1>GSuite</h1>", Get("/GSuite/IndexAsync").Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void DirectoryUsersAreOrderedByEmail()
        {
            var users = Read(Get("/GoogleDirectory/Users"))["Data"];
            Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, users.Select(u => (string)u["PrimaryEmail"]));
        }

        [Fact]
        public void DirectoryChromeOsDevicesAreListed()
        {
            var devices = Post("/GoogleDirectory/ChomeOSDevices", "\"admin\"")["Data"];
            Assert.Equal(new[] { "SN100", "SN200" }, devices.Select(d => (string)d["SerialNumber"]));
        }

        [Fact]
        public void DirectoryMobileDevicesToXmlWritesTheFile()
        {
            _service.DeleteExport(MobileXml);
            Assert.True((bool)Post("/GoogleDirectory/MobileDevicesToXML", "\"admin\"")["Result"]);
            Assert.Equal(2, _service.ExportRows(MobileXml).Count);
            // An empty string body fails. This message has no trailing period, unlike the messages
            // from FindIdRequest.Validate.
            Assert.Equal("The User Name is required", (string)Post("/GoogleDirectory/MobileDevicesToXML", "\"\"")["ErrorCodes"][0]["Messages"].Single());
        }

        [Fact]
        public void DirectoryChromeOsDevicesToXmlWritesTheFileAndRunsImport46()
        {
            _service.DeleteExport(ChromeXml);
            File.Delete(_service.WorkFile("imports.log"));
            Assert.True((bool)Post("/GoogleDirectory/ChomeOSDevicesToXML", "\"admin\"")["Result"]);
            Assert.Equal(2, _service.ExportRows(ChromeXml).Count);
            // Only rule 46 runs here, whereas the GSuite ChomeOSDevicesToXML test also sees rule
            // 47.
            Assert.Equal("Import program: /RuleID 46\n", File.ReadAllText(_service.WorkFile("imports.log")));
        }

        [Fact]
        public void ResourcesTestAnswersTheLocationField()
        {
            var field = Read(Get("/Resources/Test"));
            Assert.Equal("Location", (string)field["Name"]);
            Assert.Contains("USA", field["Choices"].Select(c => (string)c["Short_Name"]));
        }

        [Fact]
        public void FindRecordsByLocationStampsTheRecordsAndRefusesAnInvalidRequest()
        {
            // Location "1" is compared as text with each record's Location, so records 21 and 23
            // match in record order.
            var found = Post("/Resources/FindRecordsByLocation", "{\"UserName\":\"admin\",\"ProjectName\":\"Roles\",\"Location\":\"1\"}");
            Assert.Equal(new[] { "21", "23" }, found["Data"]["IdCollection"].Select(id => (string)id));
            // The line is written by MqIssueManager.UpdateRecord, so it shows that record 23 was
            // given a LastAudit value.
            Assert.True(ServiceLogShows("Record 23: LastAudit = "));
            // The same request without UserName fails Validate, so Result is false and the only
            // error is ModelInvalid with its single message.
            var invalid = Post("/Resources/FindRecordsByLocation", "{\"ProjectName\":\"Roles\",\"Location\":\"1\"}");
            Assert.False((bool)invalid["Result"]);
            Assert.Equal("ModelInvalid", (string)invalid["ErrorCodes"][0]["Id"]);
            Assert.Equal("UserName is required.", (string)invalid["ErrorCodes"][0]["Messages"].Single());
        }
    }
}
