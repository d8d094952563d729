// Stand-in for the vendor's web-socket service: each registration is answered by polling the server
// every PollingTime milliseconds; each message is handed to the registration's Engage on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Syvatec.Forms.Models;
using Syvatec.Forms.Services.WebSocket.Objects;

namespace Syvatec.Forms.Services.WebSocket
{
    public class WebSocketRegisterClass
    {
        public string Id { get; set; }
        public string MessageMethod { get; set; }
        public Action<object> Engage { get; set; }
        public Dictionary<string, string[]> Attributes { get; set; }
    }

    public class WebSocketService
    {
        static readonly Dictionary<string, Type> payloads = new Dictionary<string, Type>
        {
            { "pickinglistupdate", typeof(jsonWsPickingListUpdate) },
            { "callme", typeof(jsonWsCallme) },
        };

        readonly List<Func<Task<WebSocketRegisterClass>>> factories = new List<Func<Task<WebSocketRegisterClass>>>();
        CancellationTokenSource running;

        public int PollingTime { get; set; } = 5000;

        /// <summary>Every message received, with its method.</summary>
        public List<KeyValuePair<string, string>> Received { get; } = new List<KeyValuePair<string, string>>();

        public void Register(Func<Task<WebSocketRegisterClass>> factory) => factories.Add(factory);

        /// <summary>While a user is signed in: builds the registrations (a module's factory may give none) and polls for them.</summary>
        public void Start()
        {
            Stop();
            if (SyvatecService.UserInfo == null)
                return;
            var cancel = running = new CancellationTokenSource();
            Task.Run(async () =>
            {
                var registrations = new List<WebSocketRegisterClass>();
                foreach (var factory in factories)
                    if (await factory() is WebSocketRegisterClass r)
                        registrations.Add(r);
                while (!cancel.IsCancellationRequested)
                {
                    foreach (var r in registrations)
                        await Poll(r);
                    try { await Task.Delay(PollingTime, cancel.Token); } catch (TaskCanceledException) { }
                }
            });
        }

        public void Stop() => running?.Cancel();

        /// <summary>Asks the server for the messages queued for one registration and engages each.</summary>
        public static async Task Poll(WebSocketRegisterClass registration)
        {
            var attributes = string.Concat(registration.Attributes.Select(a => $" {a.Key}({string.Join(",", a.Value)})"));
            await SyvatecService.RestService.MakeRequest<jsonRootobject, JArray>(SyvatecService.Connection,
                $"/execservice.vcmd?commands=WebSocketPoll id({registration.Id}) method({registration.MessageMethod}){attributes}", null,
                async r =>
                {
                    if (r.success && r.data is JArray messages)
                        foreach (var m in messages)
                        {
                            SyvatecService.WebSocketService.Received.Add(new KeyValuePair<string, string>(registration.MessageMethod, m.ToString(Newtonsoft.Json.Formatting.None)));
                            var payload = payloads.TryGetValue(registration.MessageMethod, out var type) ? m.ToObject(type) : m;
                            Forms.Syvatec.InvokeOnMainThread(() => registration.Engage(payload));
                        }
                }, e => { });
        }
    }
}

namespace Syvatec.Forms.Services.WebSocket.Objects
{
    public class jsonWsPickingListUpdate
    {
        public class Update { public bool update_all { get; set; } }
        public Update pickinglistupdate { get; set; }
    }

    public class jsonWsCallme
    {
        public class CallMe
        {
            public bool managed { get; set; }
            public string reference { get; set; }
            public string user { get; set; }
        }
        public class Envelope { public string messageid { get; set; } }
        public CallMe callme { get; set; }
        public Envelope envelope { get; set; }
    }
}
