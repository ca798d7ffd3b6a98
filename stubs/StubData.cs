// The stand-ins' data: StubData.json beside the assemblies, read once and kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using Google.Apis.Admin.Directory.directory_v1.Data;
using MqCenCore;
using Newtonsoft.Json;

namespace Stubs
{
    public class StubData
    {
        private static StubData _current;

        public GSuiteCredentials GSuite { get; set; }
        public Dictionary<string, VNProject> Projects { get; set; }
        public List<MobileDevice> Mobiledevices { get; set; }
        public List<ChromeOsDevice> Chromeosdevices { get; set; }
        public List<User> Users { get; set; }

        public static StubData Current
        {
            get
            {
                return _current ?? (_current = JsonConvert.DeserializeObject<StubData>(File.ReadAllText(
                    Path.Combine(AppDomain.CurrentDomain.RelativeSearchPath ?? AppDomain.CurrentDomain.BaseDirectory, "StubData.json"))));
            }
        }
    }
}
