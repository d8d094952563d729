// The server stand-in: each answer is {"success", "error": {"message"}, "data"} computed from the store's data
// and the request; the commands that change the data queue the push messages that follow from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace LantaVel.Server
{
    public sealed class StoreServer : IDisposable
    {
        readonly string path;
        readonly bool save;
        readonly HttpListener listener = new HttpListener();
        readonly JObject data;
        readonly Dictionary<string, JObject> sessions = new Dictionary<string, JObject>();
        readonly Dictionary<string, int> devicesSeen = new Dictionary<string, int>();
        int version;
        DateTime written;

        public StoreServer(string dataPath, int port, bool save = false)
        {
            path = dataPath;
            this.save = save;
            data = JObject.Parse(File.ReadAllText(dataPath));
            version = data["pickinglists"].Max(p => (int?)p["changed"]) ?? 0;
            written = File.GetLastWriteTimeUtc(dataPath);
            Port = port;
            listener.Prefixes.Add(Url + "/");
        }

        public int Port { get; }
        public string Url => $"http://127.0.0.1:{Port}";
        public JObject Data => data;

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Serve(HttpListenerContext context)
        {
            if (context.Request.Url.AbsolutePath.StartsWith("/updates/"))
            {
                ServeFile(context);
                return;
            }
            JToken answer;
            try
            {
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (data)
                {
                    if (File.GetLastWriteTimeUtc(path) != written)
                        Reload();
                    answer = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Url.Query,
                        context.Request.Headers["Authorization"], body);
                    if (save)
                    {
                        File.WriteAllText(path, data.ToString());
                        written = File.GetLastWriteTimeUtc(path);
                    }
                }
            }
            catch (Exception e)
            {
                answer = Fail(e.Message);
            }
            var bytes = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>An app's update file, from the updates folder beside the data, to a signed-in device.</summary>
        void ServeFile(HttpListenerContext context)
        {
            var file = Path.Combine(Path.GetDirectoryName(path), context.Request.Url.AbsolutePath.TrimStart('/'));
            lock (data)
                context.Response.StatusCode = !sessions.ContainsKey(context.Request.QueryString["Authorization"] ?? "") ? 401 : File.Exists(file) ? 200 : 404;
            if (context.Response.StatusCode == 200)
            {
                var bytes = File.ReadAllBytes(file);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        static JObject Ok(JToken value) => new JObject { { "success", true }, { "data", value } };
        static JObject Fail(string message) => new JObject { { "success", false }, { "error", new JObject { { "message", message } } } };

        JToken Answer(string method, string resource, string query, string token, string body)
        {
            if (resource == "/login.vcmd")
                return Login(JObject.Parse(body));
            if (token == null || !sessions.TryGetValue(token, out var session))
                return Fail("Not signed in");
            if (resource.StartsWith("/rest/"))
                return Rest(method, resource.Substring(6), body, session);
            var text = Uri.UnescapeDataString(query.Substring(query.IndexOf("commands=") + 9)).Trim();
            var name = text.Split(' ')[0];
            var args = Regex.Matches(text, @"(\w+)\(([^)]*)\)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            return Command(name, args, session, string.IsNullOrEmpty(body) ? null : JObject.Parse(body));
        }

        JObject Login(JObject request)
        {
            var user = data["users"].FirstOrDefault(u => (string)u["user"] == (string)request["user"]);
            if (user == null || (string)user["password"] != (string)request["password"])
                return Fail("Wrong user or password");
            var store = Store((string)user["store"]);
            var token = Guid.NewGuid().ToString("N");
            sessions[token] = new JObject { { "user", user }, { "store", store }, { "device", request["device"] } };
            return Ok(new JObject
            {
                { "token", token }, { "usercode", user["usercode"] }, { "userid", user["userid"] },
                { "storeid", store["id"] }, { "storecode", store["code"] }, { "supervisor", user["supervisor"] },
            });
        }

        JToken Store(string id) => data["stores"].First(s => (string)s["id"] == id);

        JToken Command(string name, Dictionary<string, string> a, JObject session, JObject body)
        {
            string Arg(string key) => a.TryGetValue(key, out var v) ? v : null;
            switch (name)
            {
                case "GetServiceAttributes":
                    var service = data["services"].FirstOrDefault(s => (string)s["id"] == Arg("id"));
                    return service == null ? Fail("Unknown service " + Arg("id")) : Ok(new JObject { { "attributes", service["attributes"] }, { "polling", service["polling"] } });
                case "GetAppUpdate":
                    var app = data["apps"].FirstOrDefault(s => (string)s["name"] == Arg("app"));
                    return app == null ? Fail("Unknown app " + Arg("app")) : Ok(app);
                case "incrementalsearch":
                    return Arg("class") == "kOmniCommerceRASetup"
                        ? Ok(new JObject { { "records", new JArray(data["rasetups"].Select(s => new JObject { { "name", s["name"] }, { "description", s["description"] } })) } })
                        : Fail("Unknown class " + Arg("class"));
                case "OmniCommerce_GetRASetup2":
                    var setup = data["rasetups"].FirstOrDefault(s => (string)s["name"] == Arg("name"));
                    if (setup == null)
                        return Fail($"RA setup {Arg("name")} not found");
                    session["setup"] = Arg("name");
                    var answer = (JObject)setup.DeepClone();
                    answer["AuxProducts"] = new JArray(setup["AuxProducts"]?.Select(p => Line(new JObject { { "product", p }, { "quantityrequested", 0 } }, true)) ?? new JObject[0]);
                    return Ok(answer);
                case "OmniCommerce_GetPickingLists":
                    return Ok(new JObject { { "lists", PickingLists(Arg("store"), Arg("device"), Arg("all") == "true", (string)session["setup"]) } });
                case "OmniCommerce_GetPickingListInfo":
                    var pl = List(Arg("pl"));
                    return pl == null ? Fail($"Picking list {Arg("pl")} not found") : Ok(Info(pl));
                case "Lock":
                    pl = List(Arg("elementids"));
                    if (pl == null)
                        return Fail($"Picking list {Arg("elementids")} not found");
                    if (pl["locked_by"] is JValue v && v.Type == JTokenType.String && (string)v != Arg("lockid"))
                        return Fail($"The picking list {pl["plcode"]} is open on another device");
                    pl["locked_by"] = Arg("lockid");
                    return Ok(new JObject());
                case "UnLock":
                    pl = List(Arg("elementids"));
                    if (pl != null && (string)pl["locked_by"] == Arg("lockid"))
                        pl["locked_by"] = null;
                    return Ok(null);
                case "OmniCommerce_ConfirmPickingList":
                    return Confirm(body, session);
                case "OmniCommerce_UpdatePLStatus":
                    pl = List((string)body["confirmation_number"]);
                    if (pl == null || (string)pl["plcode"] != (string)body["external_ref"])
                        return Fail($"Picking list {body["external_ref"]} not found");
                    if ((string)body["status"] == "backtoshelf" && (int)pl["status"] != 10)
                        return Fail($"The picking list {pl["plcode"]} is not expired");
                    Change(pl, 5, session);
                    return Ok(null);
                case "OmniCommerce_GiftCardQuery":
                    pl = List(Arg("pl"));
                    var card = data["giftcards"].FirstOrDefault(g => (string)g["code"] == Arg("barcode")
                        && pl?["lines"].Any(l => (string)l["product"] == (string)g["product"]) == true);
                    if (card == null)
                        return Fail($"Gift card {Arg("barcode")} not valid");
                    return Ok(new JObject { { "barcode", Product((string)card["product"])["barcodes"][0]["code"] } });
                case "OmniCommerce_SaveTracking":
                    pl = data["pickinglists"].FirstOrDefault(p => (string)p["ordercode"] == Arg("doc_number") || (string)p["plcode"] == Arg("doc_number"));
                    if (pl == null)
                        return Fail($"Document {Arg("doc_number")} not found");
                    if (Arg("tracking_number") == null)
                        return Ok(new JObject { { "pickinglist", pl["pickinglist"] } });
                    pl["tracking_number"] = Arg("tracking_number");
                    return Ok(null);
                case "OmniCommerce_GetProductsNotFound":
                    return NotFounds(Arg("store"), Arg("barcode"));
                case "OmniCommerce_GetCheckStocks":
                    return CheckStocks(Arg("store"), Arg("code"), Arg("barcode"));
                case "OmniCommerce_TotemHelp":
                    if (string.IsNullOrEmpty(Arg("reference")))
                        return Fail("A reference is needed");
                    var id = Guid.NewGuid().ToString("N");
                    Queue("callme", Arg("storeid"), Call(id, false, Arg("reference"), Arg("user")), Arg("deviceid"));
                    ((JArray)data["helpcalls"]).Add(new JObject { { "id", id }, { "store", Arg("storeid") }, { "user", Arg("user") }, { "reference", Arg("reference") } });
                    return Ok(null);
                case "OmniCommerce_TotemHelpManaged":
                    var call = data["helpcalls"].FirstOrDefault(c => (string)c["id"] == Arg("messageid"));
                    if (call == null)
                        return Fail("Help call not found");
                    if (call["managed_by"] != null)
                        return Fail($"The call was taken by {call["managed_by"]}");
                    call["managed_by"] = Arg("user");
                    Queue("callme", (string)call["store"], Call((string)call["id"], true, (string)call["reference"], Arg("user")));
                    return Ok(null);
                case "WebSocketPoll":
                    var device = Arg("deviceid");
                    var messages = data["queue"].Where(m => (string)m["method"] == Arg("method") && (string)m["store"] == Arg("store")
                        && !m["delivered"].Any(d => (string)d == device)).ToList();
                    foreach (var m in messages)
                        ((JArray)m["delivered"]).Add(device);
                    return Ok(new JArray(messages.Select(m => m["payload"])));
                default:
                    return Fail("Unknown command " + name);
            }
        }

        JToken Product(string code) => data["products"].FirstOrDefault(p => (string)p["productcode"] == code);

        JToken List(string id) => data["pickinglists"].FirstOrDefault(p => (string)p["pickinglist"] == id);

        /// <summary>A picking-list line as the app reads it: the product's fields with the line's quantities.</summary>
        JObject Line(JToken line, bool aux = false)
        {
            var product = Product((string)line["product"]);
            var o = (JObject)product.DeepClone();
            o["product"] = product["productcode"];
            o["pickinglineid"] = line["pickinglineid"] ?? ("AUX-" + product["productcode"]);
            o["quantityrequested"] = line["quantityrequested"] ?? 1;
            o["quantityallocated"] = line["quantityallocated"] ?? 0;
            o["isgiftcard"] = product["isgiftcard"] ?? false;
            o["isauxproduct"] = aux;
            o.Remove("dimensions");
            return o;
        }

        static int TabOf(int status) => status <= 1 ? 0 : status == 4 || status == 10 ? 1 : 2;

        JObject Master(JToken pl, int seen)
        {
            var o = new JObject();
            foreach (var key in new[] { "pickinglist", "plcode", "ordercode", "heading", "overline", "customer", "cname", "csurname", "pldescription",
                "destinationstore", "dscode", "dscity", "priority", "status", "deliverymethod", "invoice", "date", "alert" })
                o[key] = pl[key];
            o["tab"] = TabOf((int)pl["status"]);
            o["to_remove"] = (int)pl["status"] == 5;
            o["to_engage"] = (int)pl["created"] > seen && (int)pl["status"] == 0;
            return o;
        }

        JArray PickingLists(string store, string device, bool all, string setup)
        {
            devicesSeen.TryGetValue(device ?? "", out var seen);
            devicesSeen[device ?? ""] = version;
            return new JArray(data["pickinglists"]
                .Where(p => (string)p["store"] == store && ((string)p["setup"] == null || (string)p["setup"] == setup))
                .Where(p => all ? (int)p["status"] != 5 : (int)p["changed"] > seen)
                .Select(p => Master(p, all ? int.MaxValue : seen)));
        }

        JObject Info(JToken pl)
        {
            var o = new JObject();
            foreach (var key in new[] { "pickinglist", "plcode", "isgift", "giftmessage", "deliverymethod", "destinationstore", "dscode", "dscity",
                "cname", "csurname", "paymentstatus", "status" })
                o[key] = pl[key];
            o["order"] = pl["ordercode"];
            if (pl["associated"] is JArray associated)
                o["associatedpls"] = new JArray(associated.Select((id, i) => List((string)id)).Select((a, i) => new JObject
                {
                    { "pickinglist", a["pickinglist"] }, { "plcode", a["plcode"] }, { "internal_sequence", i }, { "date", a["date"] },
                    { "dscode", a["dscode"] }, { "dscity", a["dscity"] }, { "is_open", i == 0 },
                    { "products", new JArray(a["lines"].Select(l => Line(l))) },
                }));
            else
                o["products"] = new JArray(pl["lines"].Select(l => Line(l)));
            return o;
        }

        /// <summary>A list's status changes: the other devices of the store are told to update.</summary>
        void Change(JToken pl, int status, JObject session)
        {
            pl["status"] = status;
            pl["changed"] = ++version;
            pl["locked_by"] = null;
            Queue("pickinglistupdate", (string)pl["store"], new JObject { { "pickinglistupdate", new JObject { { "update_all", false } } } });
        }

        /// <summary>A message for the store's devices, except the one it comes from.</summary>
        void Queue(string method, string store, JObject payload, string fromDevice = null) =>
            ((JArray)data["queue"]).Add(new JObject { { "method", method }, { "store", store }, { "payload", payload }, { "delivered", fromDevice == null ? new JArray() : new JArray(fromDevice) } });

        static JObject Call(string id, bool managed, string reference, string user) => new JObject
        {
            { "callme", new JObject { { "managed", managed }, { "reference", reference }, { "user", user } } },
            { "envelope", new JObject { { "messageid", id } } },
        };

        /// <summary>The data file edited while the server runs: the apps' versions are taken in, and the lists added, changed or removed in it, and the devices told.</summary>
        public void Reload()
        {
            lock (data)
            {
                var lists = (JArray)data["pickinglists"];
                var file = JObject.Parse(File.ReadAllText(path));
                data["apps"] = file["apps"];
                var edited = file["pickinglists"];
                var changed = new HashSet<string>();
                foreach (var e in edited)
                {
                    var current = lists.FirstOrDefault(p => (string)p["pickinglist"] == (string)e["pickinglist"]);
                    if (current != null && JToken.DeepEquals(current, e))
                        continue;
                    e["changed"] = ++version;
                    if (current == null)
                    {
                        e["created"] = version;
                        lists.Add(e);
                    }
                    else
                        current.Replace(e);
                    changed.Add((string)e["store"]);
                }
                foreach (var gone in lists.Where(p => !edited.Any(e => (string)e["pickinglist"] == (string)p["pickinglist"]) && (int)p["status"] != 5).ToList())
                {
                    gone["status"] = 5;
                    gone["changed"] = ++version;
                    changed.Add((string)gone["store"]);
                }
                foreach (var store in changed)
                    Queue("pickinglistupdate", store, new JObject { { "pickinglistupdate", new JObject { { "update_all", false } } } });
                written = File.GetLastWriteTimeUtc(path);
            }
        }

        JToken Confirm(JObject body, JObject session)
        {
            var pl = List((string)body["pickinglist"]);
            if (pl == null)
                return Fail($"Picking list {body["pickinglist"]} not found");
            if ((int)pl["status"] > 1)
                return Fail($"The picking list {pl["plcode"]} is already closed");
            foreach (var p in body["products"])
            {
                var line = pl["lines"].FirstOrDefault(l => (string)l["pickinglineid"] == (string)p["pickinglineid"]);
                if (line == null && (bool?)p["isauxproduct"] == true)
                    ((JArray)pl["lines"]).Add(line = new JObject { { "pickinglineid", p["pickinglineid"] }, { "product", p["product"] }, { "aux", true } });
                if (line == null)
                    return Fail($"Line {p["pickinglineid"]} is not in the picking list");
                line["quantityallocated"] = p["quantityallocated"];
                if (p["giftcardcodes"] != null)
                    line["giftcardcodes"] = p["giftcardcodes"];
            }
            pl["parcelsnumber"] = body["parcelsnumber"];
            Change(pl, (int)pl["deliverymethod"] == 1 && string.IsNullOrEmpty((string)pl["destinationstore"]) ? 4 : 2, session);
            return Ok(null);
        }

        JToken NotFounds(string store, string barcode)
        {
            var storeCode = (string)Store(store)["code"];
            JObject Record(JToken product, JToken record) => new JObject
            {
                { "id", record?["id"] }, { "productcode", product["productcode"] }, { "productdescription", product["productdescription"] },
                { "brand", product["brand"] }, { "color", product["color"] }, { "size", product["size"] }, { "image_url", product["image_url"] },
                { "active", (string)record?["active"] == "Yes" }, { "dt_not_found", record?["datetimenotfound"] }, { "extra_info", product["extra_info"] },
            };
            var records = data["notfound"].Where(r => (string)r["store_code"] == storeCode);
            if (string.IsNullOrEmpty(barcode))
                return Ok(new JArray(records.Select(r => Record(Product((string)r["product_code"]), r))));
            var product = data["products"].FirstOrDefault(p => p["barcodes"].Any(b => (string)b["code"] == barcode));
            if (product == null)
                return Fail($"Barcode {barcode} not found");
            return Ok(new JArray(Record(product, records.FirstOrDefault(r => (string)r["product_code"] == (string)product["productcode"]))));
        }

        JToken Rest(string method, string resource, string body, JObject session)
        {
            if (method != "PATCH" || resource != "kOmniCommerce_ProductNotFound")
                return new JObject { { "error", $"{method} {resource} is not served" } };
            foreach (var item in JArray.Parse(body))
                if (Product((string)item["product_code"]) == null)
                    return new JObject { { "error", $"Product {item["product_code"]} not found" } };
            foreach (JObject item in JArray.Parse(body))
            {
                var record = data["notfound"].FirstOrDefault(r => (string)r["id"] == (string)item["id"]);
                if (record == null)
                    ((JArray)data["notfound"]).Add(item);
                else
                    ((JObject)record).Merge(item);
            }
            return new JObject { { "result", "ok" } };
        }

        JToken CheckStocks(string store, string code, string barcode)
        {
            JToken product = null;
            JToken variant = null;
            if (!string.IsNullOrEmpty(code))
                product = Product(code);
            else
                foreach (var p in data["products"])
                    if ((variant = p["variants"]?.FirstOrDefault(v => (string)v["barcode"] == barcode)) != null)
                    {
                        product = p;
                        break;
                    }
            if (product?["variants"] == null)
                return Fail($"Product {code ?? barcode} not found");
            var variants = product["variants"];
            var d1 = variants.Select(v => (string)v["dimension1"] ?? "").Distinct().Where(d => d != "").ToArray();
            var d2 = variants.Select(v => (string)v["dimension2"] ?? "").Distinct().Where(d => d != "").ToArray();
            string Description(string kind, string value) => (string)product["dimensions"]?[kind]?[value]?["description"] ?? value;
            return Ok(new JObject
            {
                { "product", new JObject
                {
                    { "code", product["productcode"] }, { "description", product["productdescription"] }, { "image_url", product["image_url"] },
                    { "select_dimension1", product["select_dimension1"] },
                    { "dimension1_code", new JArray(d1) }, { "dimension1_description", new JArray(d1.Select(d => Description("dimension1", d))) },
                    { "dimension1_image", new JArray(d1.Select(d => product["dimensions"]?["dimension1"]?[d]?["image"])) },
                    { "input_dimension1", (string)variant?["dimension1"] ?? d1.FirstOrDefault() ?? "" },
                    { "dimension2_code", new JArray(d2) }, { "dimension2_description", new JArray(d2.Select(d => Description("dimension2", d))) },
                    { "input_dimension2", (string)variant?["dimension2"] ?? "" },
                } },
                { "stocks", new JArray(data["stocks"].Where(s => (string)s["product"] == (string)product["productcode"]).Select(s => new JObject
                {
                    { "local", (string)s["store"] == store }, { "store_description", Store((string)s["store"])["description"] },
                    { "dimension1_code", (string)s["dimension1"] ?? "" }, { "dimension2_code", (string)s["dimension2"] ?? "" },
                    { "stock", s["stock"] }, { "tosell", s["tosell"] },
                })) },
            });
        }
    }
}
