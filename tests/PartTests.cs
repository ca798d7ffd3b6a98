/*
 * Checks the pieces the jobs rely on: the Converter, which writes device lists as XML rowsets that
 * are read back through ServiceFixture.Rows; the EFDataStore key store; and the Directory
 * controller's failure answer. The converter test writes to one file three times, so each later
 * assertion depends on the file being replaced rather than appended to.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Entities;
using GSuiteImporter;
using Google.Apis.Admin.Directory.directory_v1.Data;
using MqCenCore;
using ServiceCensusCore.Controllers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The parts the jobs rest on, in this process.
    /// </summary>
    public class PartTests
    {
        /// <summary>
        /// A row type other than ChromeOsDevice with a DeviceId, used to show the converter also
        /// accepts other element types.
        /// </summary>
        private class Reading
        {
            public string DeviceId { get; set; }
            public List<int> Levels { get; set; }
        }

        [Fact]
        public void ConverterWritesItsRulesAndReplacesAnEarlierExport()
        {
            var session = new MqCensusSessionCore("admin");
            session.OpenProjectWithAPISession("Roles");
            var converter = new Converter(session.CurrentProject);
            var devices = new List<ChromeOsDevice>
            {
                new ChromeOsDevice { DeviceId = "ab-12:3", AnnotatedLocation = "Mexico", Model = "Chromebook" },
                new ChromeOsDevice { DeviceId = "cd-4", AnnotatedLocation = "Atlantis" }
            };
            // Removes any file left by an earlier run, so the first read sees only this
            // conversion.
            File.Delete("converter.xml");
            converter.ConvertToVNXML("converter.xml", devices);
            var rows = ServiceFixture.Rows("converter.xml");
            // The expected values show tSID with '-' and ':' stripped ("ab-12:3" becomes "ab123"),
            // "Mexico" written as 3, "Atlantis" as 0, and a missing Model as an empty string.
            Assert.Equal(new[] { "ab123 3 Chromebook", "cd4 0 " }, rows.Select(r => r.Attribute("tSID").Value + " " + r.Attribute("AnnotatedLocation").Value + " " + r.Attribute("Model").Value));
            converter.ConvertToVNXML("converter.xml", devices.Take(1).ToList());
            // One row, not three, means the second call replaced the earlier export.
            Assert.Single(ServiceFixture.Rows("converter.xml"));
            converter.ConvertToVNXML("converter.xml", new List<Reading> { new Reading { DeviceId = "r1", Levels = new List<int> { 3 } } });
            Assert.Equal("r1", ServiceFixture.Rows("converter.xml").Single().Attribute("tSID").Value);
        }

        [Fact]
        public void ConverterHandsOnTheErrorWhenNothingIsWritten()
        {
            // A null project with an empty list must still raise an exception, not pass silently.
            Assert.ThrowsAny<System.Exception>(() => new Converter(null).ConvertToVNXML("empty.xml", new List<ChromeOsDevice>()));
        }

        [Fact]
        public async Task EFDataStoreDeletesAndClearsWhatItStored()
        {
            var store = new EFDataStore();
            await store.StoreAsync("part-test", "value");
            await store.DeleteAsync<string>("part-test");
            Assert.Null(await store.GetAsync<string>("part-test"));
            await store.StoreAsync("part-test", "value");
            // Clear must remove keys that were stored but never deleted one by one.
            await store.ClearAsync();
            Assert.Null(await store.GetAsync<string>("part-test"));
        }

        [Fact]
        public async Task DirectoryMobileExportAnswersTheErrorWhenListingFails()
        {
            // No token is stored in this process, so the Directory can't be authorized.
            var result = await new GoogleDirectoryClientController().MobileDevicesToXML("admin");
            Assert.False(result.Result);
            // Exactly one error code, LoadFailed, is expected.
            Assert.Equal(ErrorId.LoadFailed, result.ErrorCodes.Single().Id);
        }
    }
}
