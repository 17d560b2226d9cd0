// Stands in for the parcel carrier service (its JSON API) that 012's BalikoBot.PostCommand calls: the calls 012 makes, answered from what they send and what the service keeps in memory (namespace Balikobot, the stand-in's own).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Balikobot
{
    /// <summary>
    /// The carrier service's state and its answers. Accounts, carriers, their service types, service
    /// options and manipulation units are what the service offers (AddAccount… or a data file, Read).
    /// A package added gets a package id and a consignment number (carrier_id, one for all packages of
    /// an eid); an order hands the listed packages over to the carrier; a package the carrier reports
    /// delivered (Deliver) has a proof of delivery. Track status follows that state. Labels, order and
    /// handover papers and proofs are PDF files made when they are fetched (GetFile).
    /// Calls: info/carriers, info/whoami, {carrier}/addserviceoptions, {carrier}/manipulationunits,
    /// {carrier}/add, {carrier}/drop, {carrier}/order, {carrier}/trackstatus, {carrier}/pod.
    /// Wrong credentials give status 401, an unknown carrier 404; a package not known, or no longer
    /// in the state a call needs, gets its own status 404 or 406 with a status_message.
    /// </summary>
    public class CarrierService
    {
        private sealed class Account
        {
            public string Password, Name;
            public bool Live;
        }

        private sealed class Carrier
        {
            public string Name;
            public readonly List<string[]> Services = new List<string[]>();
            public readonly List<string[]> Options = new List<string[]>();
            public readonly List<string[]> Units = new List<string[]>();
        }

        /// <summary>A package the service keeps.</summary>
        public sealed class Package
        {
            public string Carrier, Eid, CarrierId, PackageId, ServiceType, OrderId;
            public int OrderNumber;
            /// <summary>What the add call sent for it.</summary>
            public JObject Data;
            public PackageState State;
        }

        public enum PackageState { Added, HandedOver, Delivered }

        private static readonly string[] Required = { "eid", "service_type", "rec_name", "rec_street", "rec_city", "rec_zip", "weight" };

        private readonly object _Lock = new object();
        private readonly Dictionary<string, Account> _Accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Carrier> _Carriers = new Dictionary<string, Carrier>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Package> _Packages = new List<Package>();
        private int _LastPackage, _LastConsignment, _LastOrder;

        /// <summary>The address the service is reached at; the URLs of its files begin with it.</summary>
        public string BaseUrl { get; set; } = "http://127.0.0.1/";

        public List<Package> Packages { get { lock (_Lock) return _Packages.ToList(); } }

        public void AddAccount(string login, string password, bool live, string name) => _Accounts[login] = new Account { Password = password, Live = live, Name = name };

        public void AddCarrier(string slug, string name) => _Carriers[slug] = new Carrier { Name = name };

        public void AddService(string slug, string type, string name) => _Carriers[slug].Services.Add(new[] { type, name });

        public void AddServiceOption(string slug, string type, string code, string name) => _Carriers[slug].Options.Add(new[] { type, code, name });

        public void AddUnit(string slug, string code, string name) => _Carriers[slug].Units.Add(new[] { code, name });

        /// <summary>The carrier reports the package delivered.</summary>
        public void Deliver(string packageId)
        {
            lock (_Lock)
            {
                Package package = _Packages.FirstOrDefault(p => p.PackageId == packageId);
                if (package == null || package.State != PackageState.HandedOver)
                    throw new InvalidOperationException("Package " + packageId + " is not handed over to the carrier.");
                package.State = PackageState.Delivered;
            }
        }

        /// <summary>
        /// Reads the offer from lines: "account login password live|test name", "carrier slug name",
        /// "service slug type name", "option slug type code name", "unit slug code name".
        /// </summary>
        public void Read(IEnumerable<string> lines)
        {
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Func<int, string> rest = i => string.Join(" ", w.Skip(i));
                switch (w[0])
                {
                    case "account": AddAccount(w[1], w[2], w[3] == "live", rest(4)); break;
                    case "carrier": AddCarrier(w[1], rest(2)); break;
                    case "service": AddService(w[1], w[2], rest(3)); break;
                    case "option": AddServiceOption(w[1], w[2], w[3], rest(4)); break;
                    case "unit": AddUnit(w[1], w[2], rest(3)); break;
                    default: throw new FormatException("Unknown entry: " + line);
                }
            }
        }

        /// <summary>Answers one call (path relative to the service, JSON body); httpStatus is 401 for wrong credentials, else 200.</summary>
        public string Call(string login, string password, string path, string body, out int httpStatus)
        {
            lock (_Lock)
            {
                httpStatus = 200;
                if (login == null || !_Accounts.TryGetValue(login, out Account account) || account.Password != password)
                {
                    httpStatus = 401;
                    return Status("401", "Unauthorized").ToString(Formatting.None);
                }
                string[] segments = path.Trim('/').Split('/');
                JObject request = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
                return Answer(account, segments[0], segments.Length > 1 ? segments[1] : "", request).ToString(Formatting.None);
            }
        }

        private JObject Answer(Account account, string first, string call, JObject request)
        {
            if (first == "info" && call == "carriers")
                return new JObject { ["status"] = "200", ["carriers"] = CarrierList() };
            if (first == "info" && call == "whoami")
                return new JObject
                {
                    ["status"] = "200",
                    ["account"] = new JObject { ["name"] = account.Name },
                    ["live_account"] = account.Live,
                    ["carriers"] = CarrierList()
                };
            if (!_Carriers.TryGetValue(first, out Carrier carrier))
                return Status("404", "Unknown carrier " + first + ".");
            switch (call)
            {
                case "addserviceoptions":
                    return new JObject
                    {
                        ["status"] = "200",
                        ["service_types"] = new JArray(carrier.Services.Select(s => new JObject
                        {
                            ["service_type"] = s[0],
                            ["service_type_name"] = s[1],
                            ["services"] = new JArray(carrier.Options.Where(o => o[0] == s[0]).Select(o => new JObject { ["code"] = o[1], ["name"] = o[2] }))
                        }))
                    };
                case "manipulationunits":
                    return new JObject { ["status"] = "200", ["units"] = new JArray(carrier.Units.Select(u => new JObject { ["code"] = u[0], ["name"] = u[1] })) };
                case "add": return Add(first, carrier, request);
                case "drop": return Drop(first, Ids(request, "package_ids"));
                case "order": return Order(first, Ids(request, "package_ids"));
                case "trackstatus":
                    return new JObject
                    {
                        ["status"] = "200",
                        ["packages"] = new JArray(Ids(request, "package_ids").Select(id => Find(first, id)).Select(p => p == null ? new JObject { ["status"] = "404" } : new JObject
                        {
                            ["carrier_id"] = p.CarrierId,
                            ["status"] = "200",
                            ["status_id"] = ((int)p.State + 1).ToString(CultureInfo.InvariantCulture),
                            ["status_text"] = StateText(p.State)
                        }))
                    };
                case "pod":
                    return new JObject
                    {
                        ["status"] = "200",
                        ["packages"] = new JArray(Ids(request, "carrier_ids").Select(id =>
                        {
                            List<Package> packages = _Packages.Where(p => p.Carrier == first && p.CarrierId == id).ToList();
                            return packages.Count > 0 && packages.All(p => p.State == PackageState.Delivered)
                                ? new JObject { ["carrier_id"] = id, ["status"] = "200", ["file_url"] = BaseUrl + "files/pod/" + id + ".pdf" }
                                : new JObject { ["carrier_id"] = id, ["status"] = "404" };
                        }))
                    };
                default:
                    return Status("404", "Unknown call " + call + ".");
            }
        }

        /// <summary>Adds the packages, all or none: a package missing a required value, or of a service type the carrier does not offer, fails the call with status 400.</summary>
        private JObject Add(string slug, Carrier carrier, JObject request)
        {
            JArray packages = request["packages"] as JArray;
            if (packages == null || packages.Count == 0)
                return Status("406", "No packages were sent.");
            JArray answers = new JArray();
            List<Package> added = new List<Package>();
            bool failed = false, allKnown = true;
            foreach (JObject data in packages.OfType<JObject>())
            {
                JArray errors = new JArray();
                foreach (string attribute in Required.Where(a => string.IsNullOrWhiteSpace((string)data[a])))
                    errors.Add(Error("missing", attribute, "The value is required."));
                string type = (string)data["service_type"];
                if (!string.IsNullOrEmpty(type) && !carrier.Services.Any(s => s[0] == type))
                    errors.Add(Error("invalid", "service_type", "The carrier offers no service " + type + "."));
                if (errors.Count > 0)
                {
                    failed = true;
                    answers.Add(new JObject { ["eid"] = data["eid"], ["status"] = "400", ["errors"] = errors });
                    continue;
                }
                string eid = (string)data["eid"];
                int orderNumber = (int?)data["order_number"] ?? 1;
                Package package = _Packages.FirstOrDefault(p => p.Carrier == slug && p.Eid == eid && p.OrderNumber == orderNumber);
                string status = "208";
                if (package == null)
                {
                    allKnown = false;
                    status = "200";
                    package = new Package
                    {
                        Carrier = slug,
                        Eid = eid,
                        OrderNumber = orderNumber,
                        CarrierId = _Packages.Concat(added).FirstOrDefault(p => p.Carrier == slug && p.Eid == eid)?.CarrierId
                                    ?? slug.ToUpperInvariant() + (++_LastConsignment).ToString("D8", CultureInfo.InvariantCulture),
                        PackageId = (++_LastPackage).ToString(CultureInfo.InvariantCulture),
                        ServiceType = type,
                        Data = data
                    };
                    added.Add(package);
                }
                answers.Add(new JObject
                {
                    ["eid"] = eid,
                    ["order_number"] = orderNumber,
                    ["carrier_id"] = package.CarrierId,
                    ["package_id"] = package.PackageId,
                    ["label_url"] = BaseUrl + "files/label/" + package.PackageId + ".pdf",
                    ["track_url"] = BaseUrl + "files/track/" + package.PackageId + ".pdf",
                    ["status"] = status
                });
            }
            if (failed)
                return new JObject { ["status"] = "400", ["packages"] = answers };
            _Packages.AddRange(added);
            return new JObject { ["status"] = allKnown ? "208" : "200", ["packages"] = answers };
        }

        /// <summary>Removes the packages not yet handed over; each other one is an error of its own.</summary>
        private JObject Drop(string slug, List<string> ids)
        {
            JArray dropped = new JArray(), errors = new JArray();
            foreach (string id in ids)
            {
                Package package = Find(slug, id);
                if (package == null)
                    errors.Add(new JObject { ["package_id"] = id, ["status"] = "404", ["status_message"] = "Package not found." });
                else if (package.State != PackageState.Added)
                    errors.Add(new JObject { ["package_id"] = id, ["status"] = "406", ["status_message"] = "Package already handed over to the carrier." });
                else
                {
                    _Packages.Remove(package);
                    dropped.Add(new JObject { ["package_id"] = id, ["status"] = "200" });
                }
            }
            string status = ids.Count == 0 ? "406" : errors.Count == 0 ? "200" : (string)errors[0]["status"];
            return new JObject { ["status"] = status, ["packages"] = dropped, ["errors"] = errors };
        }

        /// <summary>Hands the packages over to the carrier as one order, all or none.</summary>
        private JObject Order(string slug, List<string> ids)
        {
            if (ids.Count == 0)
                return Status("406", "No packages were sent.");
            foreach (string id in ids)
            {
                Package package = Find(slug, id);
                if (package == null)
                    return Status("404", "Package " + id + " not found.");
                if (package.State != PackageState.Added)
                    return Status("406", "Package " + id + " is already handed over to the carrier.");
            }
            string orderId = (++_LastOrder).ToString(CultureInfo.InvariantCulture);
            foreach (string id in ids)
            {
                Package package = Find(slug, id);
                package.State = PackageState.HandedOver;
                package.OrderId = orderId;
            }
            return new JObject
            {
                ["status"] = "200",
                ["order_id"] = orderId,
                ["file_url"] = BaseUrl + "files/order/" + orderId + ".pdf",
                ["handover_url"] = BaseUrl + "files/handover/" + orderId + ".pdf",
                ["labels_url"] = BaseUrl + "files/labels/" + orderId + ".pdf"
            };
        }

        /// <summary>A PDF the service makes (path files/{label|track|labels|order|handover|pod}/{id}.pdf); null when there is no such paper.</summary>
        public byte[] GetFile(string path)
        {
            lock (_Lock)
            {
                string[] segments = path.Trim('/').Split('/');
                if (segments.Length != 3 || segments[0] != "files" || !segments[2].EndsWith(".pdf")) return null;
                string id = segments[2].Substring(0, segments[2].Length - 4);
                Package package = _Packages.FirstOrDefault(p => p.PackageId == id);
                List<Package> order = _Packages.Where(p => p.OrderId == id).ToList();
                List<Package> consignment = _Packages.Where(p => p.CarrierId == id).ToList();
                switch (segments[1])
                {
                    case "label": return package == null ? null : Pdf.Make("Label " + package.CarrierId, Label(package));
                    case "track": return package == null ? null : Pdf.Make("Tracking " + package.CarrierId, new[] { StateText(package.State) });
                    case "labels": return order.Count == 0 ? null : Pdf.Make("Labels of order " + id, order.SelectMany(Label));
                    case "order":
                    case "handover":
                        return order.Count == 0 ? null : Pdf.Make((segments[1] == "order" ? "Order " : "Handover protocol of order ") + id,
                            order.Select(p => p.CarrierId + " package " + p.PackageId + " " + p.ServiceType + " " + (string)p.Data["weight"] + " kg"));
                    case "pod":
                        return consignment.Count == 0 || consignment.Any(p => p.State != PackageState.Delivered) ? null
                            : Pdf.Make("Proof of delivery " + id, consignment.Select(p => "Package " + p.PackageId + " delivered to " + (string)p.Data["rec_name"]));
                    default: return null;
                }
            }
        }

        private static IEnumerable<string> Label(Package p) => new[]
        {
            p.Carrier + " " + p.ServiceType + ", package " + p.PackageId + " (" + p.OrderNumber + ")",
            (string)p.Data["rec_name"], (string)p.Data["rec_street"], (string)p.Data["rec_zip"] + " " + (string)p.Data["rec_city"] + " " + (string)p.Data["rec_country"],
            (string)p.Data["weight"] + " kg"
        };

        private static string StateText(PackageState state) =>
            state == PackageState.Added ? "Data received" : state == PackageState.HandedOver ? "Handed over to the carrier" : "Delivered";

        private Package Find(string slug, string packageId) => _Packages.FirstOrDefault(p => p.Carrier == slug && p.PackageId == packageId);

        private JArray CarrierList() => new JArray(_Carriers.Select(c => new JObject { ["name"] = c.Value.Name, ["slug"] = c.Key, ["endpoint"] = BaseUrl + c.Key }));

        private static List<string> Ids(JObject request, string name) => (request[name] as JArray)?.Select(t => (string)t).ToList() ?? new List<string>();

        private static JObject Status(string status, string message) => new JObject { ["status"] = status, ["status_message"] = message };

        private static JObject Error(string type, string attribute, string message) => new JObject { ["type"] = type, ["attribute"] = attribute, ["message"] = message };
    }
}
