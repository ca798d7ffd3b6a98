using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the service afresh with start.sh and authorizes with Google as a new user would:
    /// the GSuite page, the OAuth server, the callback, and back to the page.
    /// </summary>
    public class ServiceFixture
    {
        public readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false })
        {
            BaseAddress = new Uri("http://127.0.0.1:8088"),
            Timeout = TimeSpan.FromSeconds(60)
        };
        public readonly List<HttpResponseMessage> AuthHops = new List<HttpResponseMessage>();
        public readonly string Work;

        public ServiceFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "start.sh")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            Work = Path.Combine(root, "work");
            using (var start = Process.Start(new ProcessStartInfo("bash", "start.sh --no-build") { WorkingDirectory = root, UseShellExecute = false }))
            {
                start.WaitForExit();
            }
            for (var url = "/GSuite/ChomeOSDevicesToXML?username=admin"; url != null && AuthHops.Count < 6;)
            {
                AuthHops.Add(Client.GetAsync(url).Result);
                url = AuthHops.Last().Headers.Location?.ToString();
            }
        }

        public string WorkFile(string name)
        {
            return Path.Combine(Work, name);
        }

        /// <summary>
        /// Removes an export, which the service writes in its working folder under its Windows name.
        /// </summary>
        public void DeleteExport(string name)
        {
            foreach (var path in Directory.GetFiles(Work, "*" + name))
            {
                File.Delete(path);
            }
        }

        public IList<XElement> ExportRows(string name)
        {
            return Rows(Directory.GetFiles(Work, "*" + name).Single());
        }

        public static IList<XElement> Rows(string path)
        {
            return XDocument.Parse(File.ReadAllText(path)).Descendants(XName.Get("row", "#RowsetSchema")).ToList();
        }
    }
}
