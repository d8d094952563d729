// Stand-in for the vendor's Syvatec.Forms services: the connection to the vendor's server, its REST client,
// sign-in and sign-out, the message hub and the platform service contracts. Written from the LantaVel calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syvatec.Forms.Models;
using Syvatec.Forms.Services.WebSocket;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Syvatec.Forms.Services
{
    public interface INotificationService { void Show(string body); }
    public interface IMemoryService { Color GetMemoryStatus(); }
    public interface ITextMeterService { double MeasureTextSize(string text, double width, double fontSize, string fontName = null); }
    public interface IThemeChangerService { Page Splash { get; } void ApplyTheme(bool DarkMode); }
    public interface ICanCancelClosePage { Task<bool> CheckIfClose(); }
    public interface IBarcodeReaderService { void Scan(); }
    public interface ISoftKeyboard { void Hide(); }

    public interface IFileSystemService
    {
        string GetDocumentsFolder();
        bool CheckInstallNonMarketApps();
        bool DownloadAndInstall(string apk, bool is_upgrade);
        string GetDeviceId();
        void ShareCorrection();
    }

    public class UserInfo
    {
        public string token { get; set; }
        public string usercode { get; set; }
        public string userid { get; set; }
        public string storeid { get; set; }
        public string storecode { get; set; }
        public bool supervisor { get; set; }
    }

    public class StoreOperator { public bool IsSupervisor { get; set; } }
    public class CurrentUser { public StoreOperator StoreOperator { get; set; } }

    public class ServiceAttribute
    {
        public string name { get; set; }
        public string[] values { get; set; }
    }

    public class AppUpdate
    {
        public string version { get; set; }
        public string apk { get; set; }
    }

    public class ServiceAttributes
    {
        public ServiceAttribute[] attributes { get; set; }
        public int polling { get; set; }
    }

    /// <summary>REST over HTTP to the configured server; every answer is {success, error{message}, data}.</summary>
    public class RestService
    {
        static readonly HttpClient http = new HttpClient();

        /// <summary>One call to the server; the offline bar is orange while it runs, then green, or red when the server cannot be reached.</summary>
        static async Task<string> Send(Connection connection, HttpMethod method, string path, string body)
        {
            var request = new HttpRequestMessage(method, connection.BaseUrl + path);
            if (!string.IsNullOrEmpty(connection.AuthToken))
                request.Headers.TryAddWithoutValidation("Authorization", connection.AuthToken);
            if (body != null)
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            SetStatus(Color.Orange);
            try
            {
                using (var response = await http.SendAsync(request))
                {
                    var text = await response.Content.ReadAsStringAsync();
                    Forms.Syvatec.IsConnected = Forms.Syvatec.NetworkAccessEnum.Connected;
                    SetStatus(Color.Green);
                    return text;
                }
            }
            catch (HttpRequestException)
            {
                Forms.Syvatec.IsConnected = Forms.Syvatec.NetworkAccessEnum.Disconnected;
                SetStatus(Color.Red);
                throw;
            }
        }

        static void SetStatus(Color color) =>
            Forms.Syvatec.InvokeOnMainThread(() => MessagingCenter.Send(SyvatecService.MessageHub, "RefreshOfflineStatus", color));

        public Task MakeRequest<TRoot, TData>(Connection connection, string command, object headers, Func<TRoot, Task> success, Action<Exception> error)
            where TRoot : jsonRootobject, new() => MakeRequest<TRoot, TData>(connection, command, headers, success, error, null);

        public Task MakeRequest<TRoot, TData>(Connection connection, string command, object headers, Func<TRoot, Task> success, Action<Exception> error, object options, bool keepRaw)
            where TRoot : jsonRootobject, new() => MakeRequest<TRoot, TData>(connection, command, headers, success, error, null);

        public async Task MakeRequest<TRoot, TData>(Connection connection, string command, object headers, Func<TRoot, Task> success, Action<Exception> error, string body)
            where TRoot : jsonRootobject, new()
        {
            TRoot root;
            try
            {
                var raw = await Send(connection, body == null ? HttpMethod.Get : HttpMethod.Post, command, body);
                var json = JObject.Parse(raw);
                root = new TRoot
                {
                    raw = raw,
                    success = json.Value<bool?>("success") ?? false,
                    error = json["error"]?.Type == JTokenType.Object ? json["error"].ToObject<jsonError>() : null,
                };
                var data = json["data"];
                if (data != null && data.Type != JTokenType.Null)
                    root.data = data.ToObject<TData>();
            }
            catch (Exception e)
            {
                error(e);
                return;
            }
            await success(root);
        }

        public async Task MakeRestRequest(Connection connection, HttpMethod method, string resource, object headers, object query, object options,
            Func<JObject, Task> success, Action<Exception> error, int timeout, string body)
        {
            JObject answer;
            try
            {
                var raw = await Send(connection, method, "/rest/" + resource, body);
                answer = JObject.Parse(raw);
            }
            catch (Exception e)
            {
                error(e);
                return;
            }
            await success(answer);
        }
    }

    public static class SyvatecService
    {
        public static RestService RestService { get; } = new RestService();
        public static Connection Connection { get; } = new Connection();
        public static object MessageHub { get; } = new object();
        public static UserInfo UserInfo { get; private set; }
        public static CurrentUser CurrentUser { get; private set; }
        public static WebSocketService WebSocketService { get; } = new WebSocketService();

        public static string DeviceId => DependencyService.Get<IFileSystemService>()?.GetDeviceId() ?? Preferences.Get("DeviceId", Environment.MachineName);

        /// <summary>Signs in on the server; on success the connection carries the user's token and store.</summary>
        public static async Task<string> Login(string user, string password)
        {
            string message = null;
            var body = new JObject { { "user", user }, { "password", password }, { "device", DeviceId } };
            await RestService.MakeRequest<jsonRootobject, UserInfo>(Connection, "/login.vcmd", null, async r =>
            {
                if (!r.success)
                {
                    message = r.error?.message;
                    return;
                }
                var info = (UserInfo)r.data;
                Connection.SignIn(user, info);
                UserInfo = info;
                CurrentUser = new CurrentUser { StoreOperator = new StoreOperator { IsSupervisor = info.supervisor } };
            }, e => message = e.Message, body.ToString());
            if (message == null)
                await DefaultCalls(Connection, true);
            return message;
        }

        public static async Task Logout()
        {
            WebSocketService.Stop();
            UserInfo = null;
            CurrentUser = null;
            Connection.SignIn(null, null);
            MessagingCenter.Send(MessageHub, "IsLogged", false);
            if (Forms.Syvatec.HomePage != null)
                await Forms.Syvatec.HomePage.Show();
        }

        /// <summary>Tells the pages whether a user is signed in and registers the modules' web-socket services; at a start or a
        /// sign-in it also takes the app's version that the server offers: a newer one is installed, an older one downloaded.</summary>
        public static async Task DefaultCalls(Connection connection, bool start)
        {
            var logged = UserInfo != null;
            MessagingCenter.Send(MessageHub, "IsLogged", logged);
            if (!logged)
                return;
            WebSocketService.Start();
            if (!start)
                return;
            AppUpdate update = null;
            await RestService.MakeRequest<jsonRootobject, AppUpdate>(connection, $"/execservice.vcmd?commands=GetAppUpdate app({Forms.Syvatec.Name})", null,
                    async r => update = r.success ? (AppUpdate)r.data : null, e => { });
            var order = update == null ? 0 : Version.Parse(update.version).CompareTo(Version.Parse(Forms.Syvatec.Version));
            if (order == 0 || !(DependencyService.Get<IFileSystemService>() is IFileSystemService files))
                return;
            Forms.Syvatec.HomePage.Updating = true;
            if (!files.DownloadAndInstall(update.apk, order > 0))
                Forms.Syvatec.HomePage.Updating = false;
        }

        public static async Task<ServiceAttributes> GetServiceAttributes(string id, string usercode)
        {
            ServiceAttributes result = null;
            await RestService.MakeRequest<jsonRootobject, ServiceAttributes>(Connection,
                $"/execservice.vcmd?commands=GetServiceAttributes id({id}) user({usercode})", null,
                async r => { if (r.success) result = (ServiceAttributes)r.data; }, e => { });
            return result;
        }
    }
}
