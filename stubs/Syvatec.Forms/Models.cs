// Stand-in for the vendor's Syvatec.Forms.Models: the connection's settings and the server's answer.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace Syvatec.Forms.Models
{
    /// <summary>Where the server is (the "SyvatecHost" setting, host:port) and who is signed in on it.</summary>
    public class Connection
    {
        public bool IsSecure => Preferences.Get("SyvatecSecure", false);
        public string SyvatecHost => Preferences.Get("SyvatecHost", "127.0.0.1:5080");
        public string BaseUrl => (IsSecure ? "https://" : "http://") + SyvatecHost;
        public string AuthToken { get; private set; }
        public string StoreId { get; private set; }
        public string StoreCode { get; private set; }
        public string UserName { get; private set; }
        public string LockSession { get; private set; }

        public void SignIn(string user, Services.UserInfo info)
        {
            UserName = user;
            AuthToken = info?.token;
            StoreId = info?.storeid;
            StoreCode = info?.storecode;
            LockSession = info == null ? null : Guid.NewGuid().ToString("N");
        }
    }

    public class jsonError { public string message { get; set; } }

    public class jsonRootobject : IDisposable
    {
        public bool success { get; set; }
        public jsonError error { get; set; }
        public object data { get; set; }
        public string raw { get; set; }

        public void Dispose() => (data as IDisposable)?.Dispose();
    }

    public class DynamicObject : System.Collections.Generic.Dictionary<string, JToken> { }

    public class jsonProcessView { public DynamicObject[] records { get; set; } }

    public static class DataExtensions
    {
        public static T[] ToArray<T>(this object data) => data is T[] array ? array : ((System.Collections.IEnumerable)data)?.Cast<T>().ToArray();
    }
}
