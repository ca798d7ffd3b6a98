// Stand-in for the Admin SDK Directory client (Google.Apis.Admin.Directory.directory_v1): lists the
// mobile devices, Chrome OS devices and users of StubData.json, honouring OrderBy and MaxResults.
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Services;
using Stubs;

namespace Google.Apis.Admin.Directory.directory_v1
{
    public class DirectoryService
    {
        /// <summary>
        /// The initializer is ignored in this stub, and Execute reads StubData.json; the real
        /// service takes its credentials and HTTP client from the initializer and sends each
        /// request to Google.
        /// </summary>
        public DirectoryService(BaseClientService.Initializer initializer)
        {
            Mobiledevices = new MobiledevicesResource();
            Chromeosdevices = new ChromeosdevicesResource();
            Users = new UsersResource();
        }

        public MobiledevicesResource Mobiledevices { get; private set; }
        public ChromeosdevicesResource Chromeosdevices { get; private set; }
        public UsersResource Users { get; private set; }

        public class Scope
        {
            public const string AdminDirectoryDeviceChromeos = "https://www.googleapis.com/auth/admin.directory.device.chromeos";
            public const string AdminDirectoryDeviceChromeosReadonly = "https://www.googleapis.com/auth/admin.directory.device.chromeos.readonly";
            public const string AdminDirectoryDeviceMobile = "https://www.googleapis.com/auth/admin.directory.device.mobile";
            public const string AdminDirectoryDeviceMobileAction = "https://www.googleapis.com/auth/admin.directory.device.mobile.action";
            public const string AdminDirectoryDeviceMobileReadonly = "https://www.googleapis.com/auth/admin.directory.device.mobile.readonly";
            public const string AdminDirectoryUserReadonly = "https://www.googleapis.com/auth/admin.directory.user.readonly";
        }
    }

    public abstract class DirectoryListRequest
    {
        public enum ProjectionEnum { Full }

        public ProjectionEnum? Projection { get; set; }

        public string Customer { get; set; }
        public int? MaxResults { get; set; }
        public string Fields { get; set; }
        public string Key { get; set; }

        /// <summary>
        /// Gives only the first MaxResults items, or 100 when MaxResults is unset, with no
        /// next-page token, and ignores Customer, Fields, Key and Projection. The real request
        /// sends these to the API, which filters by customer and pages with NextPageToken.
        /// </summary>
        protected IList<T> Page<T>(IEnumerable<T> items, Func<T, string> key, bool ordered)
        {
            return (ordered ? items.OrderBy(key, StringComparer.Ordinal) : items).Take(MaxResults ?? 100).ToList();
        }
    }

    public class MobiledevicesResource
    {
        public ListRequest List(string customerId)
        {
            return new ListRequest { Customer = customerId };
        }

        public class ListRequest : DirectoryListRequest
        {
            public enum OrderByEnum { DeviceId }

            public OrderByEnum? OrderBy { get; set; }

            public MobileDevices Execute()
            {
                return new MobileDevices { Mobiledevices = Page(StubData.Current.Mobiledevices, d => d.DeviceId, OrderBy != null) };
            }
        }
    }

    public class ChromeosdevicesResource
    {
        public ListRequest List(string customerId)
        {
            return new ListRequest { Customer = customerId };
        }

        public class ListRequest : DirectoryListRequest
        {
            public enum OrderByEnum { SerialNumber }

            public OrderByEnum? OrderBy { get; set; }

            public ChromeOsDevices Execute()
            {
                return new ChromeOsDevices { Chromeosdevices = Page(StubData.Current.Chromeosdevices, d => d.SerialNumber, OrderBy != null) };
            }
        }
    }

    public class UsersResource
    {
        public ListRequest List()
        {
            return new ListRequest();
        }

        public class ListRequest : DirectoryListRequest
        {
            public enum OrderByEnum { Email }

            public OrderByEnum? OrderBy { get; set; }

            public Users Execute()
            {
                return new Users { UsersValue = Page(StubData.Current.Users, u => u.PrimaryEmail, OrderBy != null) };
            }
        }
    }
}

namespace Google.Apis.Admin.Directory.directory_v1.Data
{
    public class MobileDevice
    {
        public string DeviceId { get; set; }
        public string SerialNumber { get; set; }
        public string Model { get; set; }
        public string Os { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public IList<string> Email { get; set; }
        public IList<string> Name { get; set; }
        public DateTime? LastSync { get; set; }
    }

    public class ChromeOsDevice
    {
        public string DeviceId { get; set; }
        public string SerialNumber { get; set; }
        public string Model { get; set; }
        public string AnnotatedLocation { get; set; }
        public string AnnotatedUser { get; set; }
        public string OrgUnitPath { get; set; }
        public string Status { get; set; }
        public DateTime? LastSync { get; set; }
    }

    public class User
    {
        public string Id { get; set; }
        public string PrimaryEmail { get; set; }
        public bool? IsAdmin { get; set; }
        public bool? Suspended { get; set; }
    }

    public class MobileDevices
    {
        public IList<MobileDevice> Mobiledevices { get; set; }
    }

    public class ChromeOsDevices
    {
        public IList<ChromeOsDevice> Chromeosdevices { get; set; }
    }

    public class Users
    {
        public IList<User> UsersValue { get; set; }
    }
}
