// Replacement of the MMS server, the maintenance system's back end that the app talks to and that cannot be had here.
// An ASP.NET Core minimal API: every IMmsWebService member is answered as POST /{MethodName} with form fields
// (urlencoded; bools 1/0, numbers with '.', dates yyyy-MM-ddTHH:mm:ss; the answer is UTF-8 XML: <row/>, <rows>, <value/>, <none/> or <error/>),
// from in-memory tables loaded at start from data.xml, which the calls change.
// Prepared files are served as GET /files/{name} with Content-Length.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace MmsServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int i = Array.IndexOf(args, "--urls");
			string url = i >= 0 && i + 1 < args.Length ? args[i + 1] : "http://127.0.0.1:5080";
			WebApplication app = MmsServerHost.Start(url);
			Console.WriteLine("MMS server listening on " + string.Join(", ", app.Urls));
			app.WaitForShutdown();
		}
	}

	/// <summary>
	/// Starts the server in-process (Program.Main and tests). Use "http://127.0.0.1:0" for a free port and read
	/// app.Urls afterwards; app.Plant() gives the live tables.
	/// </summary>
	public static class MmsServerHost
	{
		public static WebApplication Start(string url, string dataXmlPath = null)
		{
			var plant = new Plant(dataXmlPath ?? Path.Combine(AppContext.BaseDirectory, "data.xml"));
			WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
			builder.Logging.ClearProviders();
			builder.WebHost.UseUrls(url);
			builder.Services.AddSingleton(plant);
			WebApplication app = builder.Build();
			app.MapGet("/files/{name}", (string name) => plant.File(name) is byte[] b ? Results.Bytes(b, "application/octet-stream") : Results.NotFound());
			app.MapPost("/{method}", async (string method, HttpRequest req) =>
			{
				var f = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
				foreach (var q in req.Query) f[q.Key] = q.Value.ToArray();
				byte[] body = null;
				if (req.HasFormContentType)
					foreach (var kv in await req.ReadFormAsync()) f[kv.Key] = kv.Value.ToArray();
				else { var ms = new MemoryStream(); await req.Body.CopyToAsync(ms); body = ms.ToArray(); }
				int status = 200;
				XElement answer;
				try { answer = plant.Call(method, f, body); }
				catch (MmsError e) { status = e.Status; answer = new XElement("error", new XAttribute("code", e.Code), new XAttribute("message", e.Message)); }
				catch (Exception e) { status = 500; answer = new XElement("error", new XAttribute("code", "ServerError"), new XAttribute("message", e.Message)); }
				return Results.Content(answer.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8", Encoding.UTF8, status);
			});
			app.Start();
			return app;
		}

		public static Plant Plant(this WebApplication app) => app.Services.GetRequiredService<Plant>();
	}

	public sealed class MmsError : Exception
	{
		public MmsError(string code, int status, string message) : base(message) { Code = code; Status = status; }
		public string Code { get; }
		public int Status { get; }
	}

	/// <summary>The sample plant: one XElement per table (data.xml), every call answered from it or changing it.</summary>
	public sealed class Plant
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		static readonly string[] TaskFlags = ("StockTaskFlag IsCatQuantity IsUndefPart HasSerialNo ChangeLocation IsVariant AllowDowntime IsStockImpact "
			+ "ApproveStart ApproveFinish ApproveStorno IsReasonMandatory IsMetricsReading IsMeasurement IsRankMetricsReadings CanEndDowntime").Split(' ');

		public readonly XElement Db;
		readonly string filesDir;
		readonly Dictionary<string, byte[]> served = new Dictionary<string, byte[]>(), uploads = new Dictionary<string, byte[]>();
		readonly Dictionary<string, Func<Req, object>> calls;

		public Plant(string dataXmlPath)
		{
			Db = XElement.Load(dataXmlPath);
			filesDir = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(dataXmlPath)), "files");
			calls = Calls();
		}

		public IEnumerable<XElement> T(string table) => Db.Element(table).Elements();

		public byte[] File(string name) { lock (Db) return served.TryGetValue(name, out byte[] b) ? b : null; }

		public XElement Call(string method, IDictionary<string, string[]> fields, byte[] body)
		{
			lock (Db)
			{
				var r = new Req(fields, body);
				bool verify = method == "Verify" || method == "VerifyByID";
				string sid = ((verify ? r["serviceID"] ?? r["sid"] : r["sid"]) ?? "").Trim().ToUpperInvariant();
				if (sid.Length == 0) throw Err("InvalidSID", 403, "Neplatné ID služby.");
				r.Cfg = T("configs").FirstOrDefault(c => S(c, "SID") == sid) ?? throw Err("WrongSID", 403, "Neznámé ID služby.");
				if (!verify && !method.Contains("NewVersion"))
				{
					if (S(r.Cfg, "Maintenance") == "Server") throw Err("ServerMaintenance", 503, "Údržba serveru.");
					if (S(r.Cfg, "Maintenance") == "Db") throw Err("DbMaintenance", 503, "Údržba databáze.");
					if (Version.TryParse(r["ver"], out Version v) && Version.TryParse(S(r.Cfg, "MinAppVersion"), out Version min) && v < min)
						throw Err("ObsoleteAppVer", 409, "Zastaralá verze aplikace.");
				}
				r.Me = r.All("user").Select(u => Get("persons", u)).FirstOrDefault(p => p != null);
				if (!calls.TryGetValue(method, out Func<Req, object> call)) throw Err("UnknownMethod", 404, "Neznámá metoda " + method + ".");
				var backup = new XElement(Db);
				try
				{
					return call(r) switch
					{
						null => new XElement("none"), XElement x => x, IEnumerable<XElement> rows => Rows(rows), object o => new XElement("value", V(o))
					};
				}
				catch { Db.ReplaceAll(backup.Attributes(), backup.Nodes()); throw; }
			}
		}

		sealed class Req
		{
			readonly IDictionary<string, string[]> f;
			public Req(IDictionary<string, string[]> fields, byte[] body) { f = fields; Body = body; }
			public byte[] Body;
			public XElement Cfg, Me;
			public string U => Me == null ? throw Err("UnknownLogin", 401, "Neznámý uživatel.") : S(Me, "ID");
			public string this[string n] => All(n).LastOrDefault();
			public string[] All(string n) => f.TryGetValue(n, out string[] v) ? v : new string[0];
			/// <summary>The user name argument of the downtime calls, which shares its field name with the common user id.</summary>
			public string UserName => All("user").LastOrDefault(u => u != S(Me, "ID")) ?? S(Me, "Name");
			public bool Bool(string n) => this[n] == "1" || string.Equals(this[n], "true", StringComparison.OrdinalIgnoreCase);
			public int Int(string n) => string.IsNullOrEmpty(this[n]) ? 0 : int.Parse(this[n], Inv);
			public double? Num(string n) => string.IsNullOrEmpty(this[n]) ? null : Dbl(this[n]);
			public string Date(string n) => string.IsNullOrEmpty(this[n]) ? null : F(DateTime.Parse(this[n], Inv));
			public TimeSpan Span(string n) => string.IsNullOrEmpty(this[n]) ? TimeSpan.Zero : TimeSpan.Parse(this[n], Inv);
		}

		// ---- small helpers ----
		static MmsError Err(string code, int status, string message) => new MmsError(code, status, message);
		static string S(XElement e, string n) => (string)e?.Attribute(n) ?? "";
		static string N(string s) => string.IsNullOrEmpty(s) ? null : s;
		static bool B(XElement e, string n) => S(e, n) == "1";
		static double Dbl(string s) => string.IsNullOrEmpty(s) ? 0 : double.Parse(s.Replace(',', '.'), Inv);
		static DateTime P(string s) => DateTime.Parse(s, Inv);
		static string F(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", Inv);
		static string D(string s) => string.IsNullOrEmpty(s) ? null : F(P(s));
		static string Now => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", Inv);
		static string NewId() => Guid.NewGuid().ToString();
		static bool Has(string s, string part) => s.Contains(part, StringComparison.OrdinalIgnoreCase);
		static string V(object o) => o switch
		{
			null => null, bool b => b ? "1" : "0", double d => d.ToString(Inv), DateTime t => F(t), IFormattable x => x.ToString(null, Inv), _ => o.ToString()
		};
		static XElement Row(IEnumerable<(string N, object V)> a) => new XElement("row", a.Where(x => x.V != null).Select(x => new XAttribute(x.N, V(x.V))));
		static XElement Row(params (string N, object V)[] a) => Row(a.AsEnumerable());
		static XElement Rows(IEnumerable<XElement> rows)
		{
			var l = rows.ToList();
			return new XElement("rows", new XAttribute("TotalCount", l.Count), l.Take(50));
		}
		static XElement Item(XElement e) => e == null ? null : Row(("ID", S(e, "ID")), ("Name", S(e, "Name")));
		/// <summary>Sets the attributes given; a null value keeps the stored one.</summary>
		static void Set(XElement e, params (string N, object V)[] a) { foreach (var x in a) if (x.V != null) e.SetAttributeValue(x.N, V(x.V)); }
		XElement Add(string table, string tag, params (string N, object V)[] a) { var e = new XElement(tag); Set(e, a); Db.Element(table).Add(e); return e; }
		XElement Get(string table, string id) => string.IsNullOrEmpty(id) ? null : T(table).FirstOrDefault(e => S(e, "ID") == id);
		XElement Must(string table, string id) => Get(table, id) ?? throw Err("NotFound", 404, "Záznam nebyl nalezen.");
		string PName(string id) => S(Get("persons", id), "Name");
		string Named(string id) => S(Get("names", id), "Name");
		string NextNo(string prefix) => prefix + (T("jobs").Concat(T("started")).Concat(T("history")).Select(e => S(e, "DocNo"))
			.Where(d => d.StartsWith(prefix)).Select(d => int.TryParse(d.Substring(prefix.Length), out int n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString("0000");

		// ---- the tree ----
		IEnumerable<XElement> Up(string id) { for (var n = Get("nodes", id); n != null; n = Get("nodes", S(n, "ParentID"))) yield return n; }
		string Path(string id) => string.Join(" / ", Up(id).Reverse().Select(n => S(n, "Name")));
		bool Under(string id, string top) => Up(id).Any(n => S(n, "ID") == top);
		string NodePath(string node, string sub) => Get("nodes", N(sub) ?? node) == null ? null
			: sub == null ? Path(node) : string.Join(" / ", Up(sub).TakeWhile(n => S(n, "ID") != node).Reverse().Select(n => S(n, "Name")));
		IEnumerable<XElement> Children(string id) => T("nodes").Where(n => S(n, "ParentID") == id);

		IEnumerable<(string, object)> TaskAttrs(XElement t)
		{
			var att = Get("locations", S(t, "AttPlaceID"));
			foreach (string f in TaskFlags) yield return (f, N(S(t, f)) ?? "0");
			yield return ("TaskID", S(t, "ID")); yield return ("CirTask", S(t, "Name")); yield return ("CirPath", Path(S(t, "ParentID")));
			yield return ("ParentID", N(S(t, "PartCirID")) ?? S(t, "ParentID")); yield return ("PartCatID", S(t, "PartCatID"));
			yield return ("PartCirID", S(t, "PartCirID")); yield return ("MetricsUom", S(t, "MetricsUom")); yield return ("MeasureTo", S(t, "MeasureTo"));
			yield return ("AttPlaceID", S(att, "ID")); yield return ("AttPlaceName", S(att, "Name"));
			yield return ("HasTaskPart", T("taskParts").Any(p => S(p, "TaskID") == S(t, "ID")));
		}
		XElement TaskRow(XElement t) => Row(new (string, object)[] { ("ID", S(t, "ID")), ("Name", S(t, "Name")), ("Info", S(t, "Info")), ("IsRelated", false), ("Quantity", 100) }.Concat(TaskAttrs(t)));

		// ---- stock ----
		double Qty(string cat, string loc = null, string serial = null) => T("stock").Where(b => S(b, "CatID") == cat
			&& (loc == null || S(b, "LocationID") == loc) && (serial == null || S(b, "SerialNo") == serial)).Sum(b => Dbl(S(b, "Qty")));
		XElement LocRow(XElement l, string cat, string serial) => Row(("ID", S(l, "ID")), ("Name", S(l, "Name")),
			("AvailQty", cat == null ? 0 : Qty(cat, S(l, "ID"), N(serial))), ("IsPersonal", B(l, "IsPersonal")));
		string CatOf(XElement task, XElement rec) => N(S(rec, "DefinedPartID")) ?? N(S(Get("nodes", S(rec, "VariantID")), "CatID")) ?? N(S(task, "PartCatID"));
		/// <summary>The location holding the most of an item (of the serial number, when given); null when none is in stock.</summary>
		XElement DefaultLoc(string cat, string serial) => T("stock").Where(x => S(x, "CatID") == cat && (N(serial) == null || S(x, "SerialNo") == serial) && Dbl(S(x, "Qty")) > 0)
			.OrderByDescending(x => Dbl(S(x, "Qty"))).Select(x => Get("locations", S(x, "LocationID"))).FirstOrDefault();

		void Move(Req r, string cat, string serial, string loc, double qty)
		{
			if (loc == null || qty == 0) return;
			var b = T("stock").FirstOrDefault(x => S(x, "CatID") == cat && S(x, "LocationID") == loc && S(x, "SerialNo") == serial)
				?? Add("stock", "balance", ("LocationID", loc), ("CatID", cat), ("SerialNo", serial), ("Qty", "0"));
			double now = Dbl(S(b, "Qty")) + qty;
			if (now < 0 && !B(r.Cfg, "AllowNegativeStock")) throw Err("NotEnoughStock", 409, "Nedostatek zásob na skladovém místě.");
			b.SetAttributeValue("Qty", V(now));
		}

		/// <summary>Moves the stock of a work record by its task's StockTaskFlag (1 in, 2 move, 3 out); sign -1 undoes it.</summary>
		void Stock(Req r, XElement task, XElement rec, int sign)
		{
			string cat = CatOf(task, rec), flag = N(S(task, "StockTaskFlag")) ?? "0";
			if (!B(r.Cfg, "IsStockEnabled") || cat == null || (flag == "0" && !B(task, "IsStockImpact") && N(S(rec, "DefinedPartID")) == null)) return;
			string ser = S(rec, "SerialNo"), loc = N(S(rec, "LocationID")), to = N(S(rec, "NewLocationID"));
			double q = sign * (Dbl(S(rec, "CatQty")) is double d && d != 0 ? d : 1);
			if (flag == "1") Move(r, cat, ser, to ?? loc, q);
			else { Move(r, cat, ser, loc, -q); if (flag == "2") Move(r, cat, ser, to, q); }
		}

		// ---- records ----
		IEnumerable<XElement> Orders(Req r) => T("jobs").Where(j => S(j, "Status") == "O" && (S(j, "WhomID") == "" || S(j, "WhomID") == r.U));
		IEnumerable<XElement> Mine(Req r) => T("started").Where(w => S(w, "UserID") == r.U);
		List<XElement> Mates(XElement rec)
		{
			string main = N(S(rec, "MainID")) ?? S(rec, "ID");
			return T("started").Concat(T("history")).Where(x => x != rec && (S(x, "ID") == main || S(x, "MainID") == main)).ToList();
		}
		string DocNo(XElement rec) => N(S(Get("jobs", S(rec, "JobID")), "DocNo")) ?? S(rec, "DocNo");
		double LastMetrics(string taskId) => T("history").Where(h => S(h, "TaskID") == taskId && S(h, "MetricsValue") != "")
			.OrderBy(h => P(S(h, "FinishTime"))).Select(h => Dbl(S(h, "MetricsValue"))).LastOrDefault();

		/// <summary>
		/// One row for a request/order (job), a started record (work) or a history record (hist), with every attribute the
		/// app's entities read. priText: Priority as name (details) else level; coText: Coaction as co-worker names else 0/1/2.
		/// </summary>
		XElement Rec(XElement job, XElement work, XElement hist, bool priText, bool coText)
		{
			XElement rec = hist ?? work;
			job = job ?? Get("jobs", S(rec, "JobID"));
			string Of(string n) => N(S(rec, n)) ?? S(job, n);
			var task = Get("nodes", Of("TaskID"));
			var pri = Get("priorities", S(job, "PriorityID"));
			var wt = Get("workTypes", Of("WorkTypeID"));
			var wr = Get("workReasons", Of("WorkReasonID"));
			var part = Get("catalog", Of("DefinedPartID"));
			string cat = CatOf(task, rec ?? job), user = S(rec, "UserID"), creator = PName(N(S(job, "ReqWhoID")) ?? user);
			string st = hist != null ? "D" : work != null ? "S" : S(job, "Status");
			var mates = rec == null ? new List<XElement>() : Mates(rec);
			int coaction = rec == null ? 0 : N(S(rec, "MainID")) != null ? 2 : mates.Count > 0 ? 1 : 0;
			var loc = Get("locations", S(rec, "LocationID"));
			var nloc = Get("locations", S(rec, "NewLocationID"));
			string quantity = hist != null ? S(hist, "Quantity") : N(S(job, "Quantity")) ?? "100";
			var report = Get("history", S(job, "ReportTrID"));
			var state = Get("states", st);
			return Row(new (string, object)[]
			{
				("ID", S(rec ?? job, "ID")), ("IsOrder", rec == null), ("DocNo", rec != null ? DocNo(rec) : S(job, "DocNo")),
				("DocGroup", N(S(job, "DocGroup")) ?? Named("DirectStart")), ("Failure", N(S(job, "Failure")) ?? "0"),
				("Priority", priText ? S(pri, "Name") : N(S(pri, "Level")) ?? "0"), ("PriorityText", S(pri, "Name")), ("PriorityID", S(pri, "ID")),
				("Deadline", D(S(job, "Deadline"))), ("ReqDeadline", D(S(job, "ReqDeadline"))), ("StartDate", D(S(job, "StartDate"))),
				("StartTime", D(N(S(rec, "StartTime")) ?? S(job, "StartDate"))), ("Requested", D(N(S(job, "Requested")) ?? S(rec, "StartTime"))),
				("WhenCreated", D(N(S(job, "Requested")) ?? S(rec, "StartTime"))), ("WhoCreated", creator), ("Who", creator), ("ReqWho", creator),
				("Whom", PName(N(S(job, "WhomID")) ?? user)), ("IsResExternal", B(job, "IsResExternal")),
				("Coordinator", PName(S(job, "CoordinatorID"))), ("Coord", PName(S(job, "CoordinatorID"))),
				("OrderedBy", PName(S(job, "OrderedByID"))), ("DoneBy", PName(S(job, "DoneByID"))), ("DoneWhen", D(S(job, "DoneWhen"))),
				("WhenUpdated", D(N(S(hist, "WhenUpdated")) ?? S(job, "WhenUpdated"))), ("WhoUpdated", PName(N(S(hist, "WhoUpdatedID")) ?? S(job, "WhoUpdatedID"))),
				("State", hist != null && Dbl(quantity) < 100 ? Named("PartlyDone") : S(state, "Name")), ("IntState", st),
				("StateTextColor", S(state, "Color")), ("ExtState", S(state, "Ext")),
				("Info", N(S(job, "Info")) ?? S(task, "Info")), ("Note", Of("Note")),
				("WorkTypeID", S(wt, "ID")), ("WorkTypeName", S(wt, "Name")), ("WorkType", S(wt, "Name")), ("WorkTypeChar", S(wt, "FirstChar")),
				("WorkReasonID", S(wr, "ID")), ("WorkReasonName", S(wr, "Name")), ("WorkReason", S(wr, "Name")),
				("Downtime", B(rec, "IsDowntime") || B(job, "IsDowntime") ? "prostoj" : ""), ("Quantity", quantity),
				("CatQty", Of("CatQty")), ("CatQtyUom", S(Get("catalog", cat), "Uom")), ("LastVariant", Of("VariantID")),
				("UndefCat", S(part, "Name")), ("UndefCatName", S(part, "Name")), ("UndefCatID", S(part, "ID")),
				("UndefCatHasSerialNo", B(part, "HasSerialNo")), ("UndefCatChangeLocation", B(part, "ChangeLocation")),
				("Person", PName(N(user) ?? S(job, "ReqWhoID"))), ("GroupByWorker", PName(user)),
				("Coaction", coText ? string.Join(", ", mates.Select(m => PName(S(m, "UserID"))).Distinct()) : coaction),
				("HasCoaction", coaction == 1), ("IsCoaction", coaction == 2), ("FromOrder", job != null),
				("SerialNo", S(rec, "SerialNo")), ("LocationID", S(loc, "ID")), ("LocationName", S(loc, "Name")),
				("LocationAvailQty", loc == null || cat == null ? 0 : Qty(cat, S(loc, "ID"))), ("LocationIsPersonal", B(loc, "IsPersonal")),
				("NewLocationID", S(nloc, "ID")), ("NewLocationName", S(nloc, "Name")), ("NewLocationIsPersonal", B(nloc, "IsPersonal")),
				("StornoMinutesLeft", work == null ? 0 : (int)Math.Min(99999, (DateTime.Now - P(S(work, "StartTime"))).TotalMinutes)),
				("Duration", hist == null ? null : F(new DateTime(1900, 1, 1).AddMinutes(Dbl(S(hist, "Duration"))))),
				("MetricsReadings", Dbl(S(hist, "MetricsValue"))), ("MetricsReadingsPrev", Dbl(S(hist, "MetricsPrev"))),
				("IsTsitRestricted", B(hist, "IsTsitRestricted")), ("Price", S(hist, "Price")),
				("Tolerance", S(job, "Tolerance")), ("ToleranceUom", Named("ToleranceUom")), ("ReportDocNo", report == null ? "" : DocNo(report))
			}.Concat(TaskAttrs(task)));
		}

		IEnumerable<XElement> Filter(IEnumerable<XElement> rows, string filter)
		{
			string f = N(filter?.Trim());
			if (f == null) return rows;
			if (Get("nodes", f) != null) return rows.Where(x => Under(S(x, "TaskID"), f));
			return rows.Where(x => S(x, "ID") == f || new[] { "DocNo", "CirPath", "CirTask", "Who", "Person", "WorkType" }.Any(n => Has(S(x, n), f)));
		}

		XElement DocRow(XElement d) => Row(("ID", S(d, "ID")), ("Name", S(d, "Name")), ("GroupName", S(d, "GroupName")), ("Flag", S(d, "Flag")),
			("Size", DocBytes(d).Length), ("FileExt", S(d, "FileExt")), ("LastUpdated", D(S(d, "LastUpdated"))), ("AllowDownload", B(d, "AllowDownload")));
		byte[] DocBytes(XElement d) => uploads.TryGetValue(S(d, "ID"), out byte[] b) ? b : System.IO.File.ReadAllBytes(System.IO.Path.Combine(filesDir, S(d, "File")));

		XElement CritRow(XElement c) => Row(("ID", S(c, "ID")), ("MachineID", S(c, "MachineID")), ("Machine", S(Get("machines", S(c, "MachineID")), "Name")),
			("ShiftID", S(c, "ShiftID")), ("Shift", S(Get("shifts", S(c, "ShiftID")), "Name")), ("ErrorTime", D(S(c, "ErrorTime"))),
			("ReportedByID", S(c, "ReportedByID")), ("ReportedBy", PName(S(c, "ReportedByID"))), ("ErrorTypeID", S(c, "ErrorTypeID")),
			("ErrorType", S(Get("errorTypes", S(c, "ErrorTypeID")), "Name")), ("Comment", S(c, "Comment")));

		XElement DownRow(XElement d)
		{
			string node = S(d, "NodeID"), sub = N(S(d, "SubnodeID"));
			return Row(("ID", S(d, "ID")), ("NodeId", node), ("NodeName", NodePath(node, null) ?? ""), ("Node", NodePath(node, null) ?? ""),
				("SubnodeId", sub ?? ""), ("SubnodeName", sub == null ? "" : NodePath(node, sub) ?? ""), ("Subnode", sub == null ? "" : NodePath(node, sub) ?? ""),
				("FromTime", D(S(d, "FromTime"))), ("TillTime", D(S(d, "TillTime"))), ("Duration", (int)(P(S(d, "TillTime")) - P(S(d, "FromTime"))).TotalMinutes),
				("ReasonId", S(d, "ReasonID")), ("Reason", S(Get("downtimeReasons", S(d, "ReasonID")), "Name")),
				("ClassifyById", S(d, "ClassifyByID")), ("ClassifyBy", S(Get("classifyBy", S(d, "ClassifyByID")), "Name")),
				("Note", S(d, "Note")), ("User", S(d, "User")), ("Desc", Path(sub ?? node)));
		}

		/// <summary>Stock list rows are per catalogue item and serial number; the id of a serial row is "catId|serial".</summary>
		static string StockId(XElement b) => S(b, "SerialNo") == "" ? S(b, "CatID") : S(b, "CatID") + "|" + S(b, "SerialNo");
		IEnumerable<XElement> Balances(string stockId) => T("stock").Where(b => StockId(b) == stockId && Dbl(S(b, "Qty")) != 0);
		XElement StockRow(XElement item, string serial, double balance) => Row(("ID", serial == "" ? S(item, "ID") : S(item, "ID") + "|" + serial),
			("Name", S(item, "Name")), ("CodeIS", S(item, "CodeIS")), ("CodeSap", S(item, "CodeSap")), ("MarkLabel", S(item, "MarkLabel")),
			("SerialNo", serial), ("StockBalance", balance), ("Uom", S(item, "Uom")), ("GroupName", S(item, "GroupName")), ("CatDesc", S(item, "CatDesc")),
			("Note", S(item, "Note")), ("NameIS", S(item, "NameIS")), ("Producer", S(item, "Producer")), ("MinBalance", Dbl(S(item, "MinBalance"))));

		XElement VerifyRow(XElement p) => p == null ? Row(("Successed", false))
			: Row(("Successed", true), ("UserID", S(p, "ID")), ("UserName", S(p, "Name")), ("UserLogin", S(p, "Login")));
		static XElement Result(int code, params (string, object)[] more) => Row(new[] { ("Result", (object)code) }.Concat(more));

		/// <summary>Fields of OrderRequest and ChangeOrder; a null argument keeps the stored value (whom is cleared when the resource kind changes).</summary>
		void Order(Req r, XElement j)
		{
			bool ext = r.Bool("isResExternal");
			if (r["whom"] == null && ext != B(j, "IsResExternal")) j.SetAttributeValue("WhomID", "");
			Set(j, ("Deadline", r.Date("deadline")), ("PriorityID", r["priority"]), ("WhomID", r["whom"]), ("VariantID", r["variant"]), ("Note", r["note"]),
				("IsResExternal", ext), ("CoordinatorID", r["coordinator"]), ("Tolerance", r.Num("tolerance")), ("WorkTypeID", r["workType"]), ("WorkReasonID", r["workReason"]));
		}

		Dictionary<string, Func<Req, object>> Calls() => new Dictionary<string, Func<Req, object>>
		{
			["CheckAccessibility"] = r => null,
			["Verify"] = r => VerifyRow(T("persons").FirstOrDefault(p => string.Equals(S(p, "Login"), r["userLogin"]?.Trim(), StringComparison.OrdinalIgnoreCase)
				&& S(p, "Password") == (r["userPassword"] ?? ""))),
			["VerifyByID"] = r =>
			{
				string[] code = (r["scanCode"] ?? "").Split('\t');
				return VerifyRow(code.Length != 2 ? null : T("persons").FirstOrDefault(p => S(p, "ID") == code[0].Trim().ToLowerInvariant()
					&& string.Equals(S(p, "Login"), code[1].Trim(), StringComparison.OrdinalIgnoreCase)));
			},
			["LoadConfig"] = r => new XElement("row", r.Cfg.Attributes()),
			["GetStartInfo"] = r => Row(("OrderCount", Orders(r).Count()), ("ReportCount", Mine(r).Count()), ("StartedCount", T("started").Count()),
				("RequestCount", T("jobs").Count(j => S(j, "Status") != "D" && (B(r.Cfg, "ShowSectionOthers") || S(j, "ReqWhoID") == r.U))),
				("CriticalCount", T("criticals").Count()), ("DowntimeCount", T("downtimes").Count()), ("IsProduction", B(r.Cfg, "IsProduction"))),

			// details
			["GetOrderDetail"] = r => Get("jobs", r["id"]) is XElement j ? Rec(j, null, null, true, true) : Rec(null, Must("started", r["id"]), null, true, true),
			["GetRequestDetail"] = r => Rec(Must("jobs", r["id"]), null, null, true, true),
			["GetHistoryDetail"] = r => Rec(null, null, Must("history", r["id"]), true, true),
			["GetStartedMaintenanceDetail"] = r => Rec(null, Must("started", r["id"]), null, true, true),
			["GetStartedMaintenanceDuration"] = r =>
			{
				DateTime now = DateTime.Now, from = Mine(r).Select(w => P(S(w, "StartTime"))).DefaultIfEmpty(now).Min();
				from = T("history").Where(h => S(h, "UserID") == r.U).Select(h => P(S(h, "FinishTime"))).Where(t => t > from && t <= now).DefaultIfEmpty(from).Max();
				return Row(("Item1", from), ("Item2", now));
			},
			["GetLastMetrics"] = r => LastMetrics(r["taskId"]),
			["GetTaskExtInfo"] = r => TaskRow(Must("nodes", r["taskId"])),
			["GetTreeRoot"] = r => S(T("nodes").First(n => S(n, "ParentID") == ""), "ID"),
			["GetItemPath"] = r => Get("nodes", r["parentId"]) == null ? null : Path(r["parentId"]),

			// checks
			["CanStartMaintenance"] = r =>
			{
				var j = Must("jobs", r["id"]);
				if (S(j, "Status") != "O") return Result(T("started").Any(w => S(w, "JobID") == S(j, "ID") && S(w, "UserID") == r.U) ? 4 : 5);
				if (N(S(j, "StartDate")) is string sd && P(sd) > DateTime.Now) return Result(2, ("DocNo", S(j, "DocNo")), ("StartDate", D(sd)));
				return Result(Mine(r).Any(w => S(w, "TaskID") == S(j, "TaskID")) ? 4 : 0);
			},
			["CanStartMaintenanceByCir"] = r => Result(Mine(r).Any(w => S(w, "TaskID") == S(Must("nodes", r["id"]), "ID")) ? 4 : 0),
			["CanOrderRequest"] = r => S(Must("jobs", r["id"]), "Status") is var st && st == "R" ? Result(0) : Result(1, ("State", S(Get("states", st), "Name"))),
			["CanRelateTask"] = r =>
			{
				XElement t = Get("nodes", r["newTaskId"]), main = Must("nodes", r["taskId"]);
				if (t == null || !B(t, "IsTask")) return Result(6);
				if (Mine(r).Any(w => S(w, "TaskID") == S(t, "ID"))) return Result(4);
				if (S(t, "ComponentPartID") != S(main, "ComponentPartID") && S(t, "ComponentPartID") != "")
					return Result(1, ("Component", S(Get("nodes", S(t, "ComponentPartID")), "Name")));
				if (B(t, "ApproveFinish") != B(main, "ApproveFinish")) return Result(2);
				if (S(t, "AttPlaceID") != S(main, "AttPlaceID")) return Result(3);
				return Result(S(t, "StockTaskFlag") == "1" || S(t, "StockTaskFlag") == "2" ? 5 : 0);
			},
			["IsCirValid"] = r => Get("nodes", r["id"]) is XElement n
				? Row(("ID", S(n, "ID")), ("Name", S(n, "Name")), ("IsTask", B(n, "IsTask")), ("Path", Path(B(n, "IsTask") ? S(n, "ParentID") : S(n, "ID")))) : null,
			["GetDefaultLocation"] = r => DefaultLoc(r["catId"], r["serialNo"]) is XElement l ? LocRow(l, r["catId"], r["serialNo"]) : null,
			["GetMaterialItem"] = r => Item(Get("nodes", S(Get("nodes", r["cirId"]), "MaterialID"))),
			["GetPersonBarCode"] = r => N(S(Get("persons", r["id"]), "BarCode")),
			["GetCriticalDetail"] = r => CritRow(Must("criticals", r["id"])),
			["GetCriticalNew"] = r => B(r.Me, "CanReportCritical") ? Row(("ReportedByID", r.U), ("ReportedByName", S(r.Me, "Name"))) : null,
			["GetDowntimeDetail"] = r => DownRow(Must("downtimes", r["id"])),
			["GetDowntimeNew"] = r => Row(("FromTime", DateTime.Now), ("TillTime", DateTime.Now), ("User", S(r.Me, "Name"))),
			["GetNodePath"] = r => NodePath(r["nodeId"], N(r["subnodeId"])),
			["GetCirPartByComponentsParam"] = r => Item(Get("nodes", S(Get("nodes", r["taskId"]), "ComponentPartID"))),
			["GetNewVersionInfo"] = r =>
			{
				var v = T("versions").FirstOrDefault(x => S(x, "App") == (r["app"] ?? "DROID"));
				bool newer = v != null && (!Version.TryParse(r["ver"], out Version mine) || Version.Parse(S(v, "Version")) > mine);
				return newer ? Row(("Version", S(v, "Version")), ("Size", new FileInfo(System.IO.Path.Combine(filesDir, S(v, "File"))).Length)) : null;
			},
			["GetStockDetail"] = r =>
			{
				string[] id = (r["id"] ?? "").Split('|');
				return StockRow(Must("catalog", id[0]), id.Length > 1 ? id[1] : "", Balances(r["id"]).Sum(b => Dbl(S(b, "Qty"))));
			},
			["GetLocationByID"] = r => Get("locations", r["id"]) is XElement l ? LocRow(l, null, null) : null,

			// lists
			["GetOrderList"] = r => Rows(Filter(Orders(r).OrderBy(j => S(j, "Deadline")).Select(j => Rec(j, null, null, false, false)), r["filter"])),
			["GetCoactionList"] = r => Rows(Filter(T("started").Where(w => S(w, "MainID") == "" && S(w, "UserID") != r.U
				&& !Mine(r).Any(x => S(x, "MainID") == S(w, "ID"))).Select(w => Rec(null, w, null, false, false)), r["filter"])),
			["GetRequestList"] = r => Rows(Filter(T("jobs").Where(j => S(j, "Status") != "D" && (S(j, "ReqWhoID") == r.U) == r.Bool("myOnly"))
				.OrderByDescending(j => S(j, "Requested")).Select(j => Rec(j, null, null, false, false)), r["filter"])),
			["GetHistoryList"] = r => Rows(Filter(T("history").Where(h => (S(h, "UserID") == r.U) == r.Bool("myOnly"))
				.OrderByDescending(h => P(S(h, "FinishTime"))).Select(h => Rec(null, null, h, false, false)), r["filter"])),
			["GetStartedMaintenanceList"] = r => T("started").Select(w => Rec(null, w, null, false, false)),
			["GetMaintenanceFinishList"] = r => Mine(r).Select(w => Rec(null, w, null, false, true)),
			["GetMaintenanceStornoList"] = r => Mine(r).Select(w => Rec(null, w, null, false, true)),
			["GetRelatedTaskList"] = r => S(Get("nodes", r["taskId"]), "RelatedTaskIDs").Split(' ', StringSplitOptions.RemoveEmptyEntries)
				.Select(id => Get("nodes", id)).Where(t => t != null).Select(TaskRow),
			["GetVariantList"] = r => Children(r["parentId"]).Where(n => S(n, "CatID") != "").Select(n =>
			{
				var item = Get("catalog", S(n, "CatID"));
				return Row(("ID", S(n, "ID")), ("Name", S(n, "Name")), ("CatID", S(n, "CatID")), ("Balance", $" ({Qty(S(n, "CatID")).ToString("0.##", Inv)} {S(item, "Uom")})"),
					("HasSerialNo", B(item, "HasSerialNo")), ("ChangeLocation", B(item, "ChangeLocation")));
			}),
			["GetWorkTypeList"] = r => T("workTypes").Where(w => N(S(Get("nodes", r["taskId"]), "WorkTypeIDs")) is not string ids || ids.Contains(S(w, "ID")))
				.Select(w => Row(("ID", S(w, "ID")), ("Name", S(w, "Name")), ("FirstChar", S(w, "FirstChar")), ("Def", B(w, "Def")))),
			["GetWorkReasonList"] = r =>
			{
				var w = Get("started", r["wrtId"]);
				string wt = w == null ? r["wrtId"] : N(S(w, "WorkTypeID")) ?? S(Get("jobs", S(w, "JobID")), "WorkTypeID");
				return T("workReasons").Where(x => S(x, "WorkTypeID") == wt).Select(Item);
			},
			["GetPriorityList"] = r => T("priorities").Select(p => Row(("ID", S(p, "ID")), ("Name", S(p, "Name")), ("Level", S(p, "Level")))),
			["GetResourceList"] = r => T("persons").Where(p => r.Int("flag") switch
				{
					2 => Get("locations", S(p, "ID")) != null, 3 => B(p, "IsCoordinator"), 4 => B(p, "IsExternal"), _ => !B(p, "IsExternal")
				} && (N(r["searchPattern"]) is not string s || Has(S(p, "Name"), s) || Has(S(p, "Login"), s) || S(p, "BarCode") == s))
				.Select(p => Row(("ID", S(p, "ID")), ("Name", S(p, "Name")), ("BarCode", S(p, "BarCode")))),
			["GetChildItemList"] = r => Children(r["parentId"]).Where(n => !B(n, "IsTask")).Select(Item),
			["GetChildTaskList"] = r => Children(r["parentId"]).Where(n => B(n, "IsTask")).Select(n => Row(("ID", S(n, "ID")), ("Name", S(n, "Name")), ("Path", Path(S(n, "ParentID"))))),
			["GetCirParentList"] = r => Up(r["id"]).Skip(1).Reverse().Select(Item),
			["GetCirParentListWithTop"] = r =>
			{
				var l = Up(r["id"]).Skip(1).ToList();
				int k = l.FindIndex(n => S(n, "ID") == r["topId"]);
				return (k >= 0 ? l.Take(k + 1) : l).Reverse().Select(Item);
			},
			["GetApprovingPersonList"] = r => T("approvers").Where(a => S(a, "TaskID") == r["taskId"] && B(a, "Start") == r.Bool("start"))
				.Select(a => Get("persons", S(a, "PersonID"))).Select(p => Row(("ID", S(p, "ID")), ("Name", S(p, "Name")), ("BarCode", S(p, "BarCode")))),
			["GetSerialNoList"] = r => T("stock").Where(b => S(b, "CatID") == r["id"] && S(b, "SerialNo") != "" && Dbl(S(b, "Qty")) > 0)
				.Select(b => Row(("ID", S(b, "SerialNo")), ("Name", S(b, "SerialNo") + " (" + S(Get("locations", S(b, "LocationID")), "Name") + ")"))),
			["GetTaskPartList"] = r =>
			{
				var bound = S(Get("history", r["id"]) ?? Get("started", r["id"]), "TaskParts").Split(',', StringSplitOptions.RemoveEmptyEntries);
				return T("taskParts").Where(p => S(p, "TaskID") == r["taskId"] && (!r.Bool("bindOnly") || bound.Contains(S(p, "ID"))))
					.Select(p => Row(("ID", S(p, "ID")), ("Name", S(p, "Name")), ("IsMandatory", B(p, "IsMandatory")), ("IsSelected", bound.Contains(S(p, "ID")))));
			},
			["GetLocationList"] = r =>
			{
				int flag = r.Int("flag");
				string cat = N(r["id"]), ser = N(r["serno"]);
				var locs = T("locations").Where(l => flag == 4 || !B(l, "IsPersonal") || S(l, "ID") == r.U);
				if ((flag == 1 || flag == 2) && cat != null && !B(r.Cfg, "AllowNegativeStock")) locs = locs.Where(l => Qty(cat, S(l, "ID"), ser) > 0);
				if (flag == 6) locs = locs.Where(l => T("stock").Any(b => S(b, "LocationID") == S(l, "ID") && Dbl(S(b, "Qty")) > 0));
				return locs.Select(l => LocRow(l, cat, ser));
			},
			["SearchCatalog"] = r =>
			{
				string pat = N(r["pattern"]), loc = N(r["locId"]), cir = N(r["cirId"]);
				return T("catalog").Where(c => (pat == null || S(c, "ID") == pat || new[] { "Name", "CodeIS", "CodeSap", "MarkLabel", "NameIS" }.Any(n => Has(S(c, n), pat)))
						&& (cir == null || S(c, "CirIDs").Contains(cir)) && (loc == null || Qty(S(c, "ID"), loc) > 0) && (!r.Bool("onStockOnly") || Qty(S(c, "ID")) > 0))
					.Select(c => Row(("ID", S(c, "ID")), ("Name", S(c, "Name")), ("Balance", $" ({Qty(S(c, "ID"), loc).ToString("0.##", Inv)} {S(c, "Uom")})"),
						("HasSerialNo", B(c, "HasSerialNo")), ("ChangeLocation", B(c, "ChangeLocation")), ("Uom", S(c, "Uom"))));
			},
			["SearchCir"] = r => T("nodes").Where(n => Has(S(n, "Name"), (r["pattern"] ?? "").Trim()))
				.Select(n => Row(("ID", S(n, "ID")), ("Name", S(n, "Name")), ("IsTask", B(n, "IsTask")), ("Path", Path(S(n, "ParentID"))))),
			["GetDMSList"] = r =>
			{
				string job = S(Get("started", r["id"]) ?? Get("history", r["id"]), "JobID");
				return T("documents").Where(d => S(d, "ParentID") == r["id"] || (job != "" && S(d, "ParentID") == job)).Select(DocRow);
			},
			["GetCriticalList"] = r => T("criticals").OrderByDescending(c => S(c, "ErrorTime")).Select(CritRow),
			["GetMachineList"] = r => T("machines").Select(Item),
			["GetShiftList"] = r => T("shifts").Where(s => S(s, "MachineID") == r["machineId"] || S(s, "ID") == r["currentShiftId"]).Select(Item),
			["GetErrorTypeList"] = r => T("errorTypes").Select(Item),
			["GetDowntimeList"] = r => T("downtimes").OrderByDescending(d => S(d, "FromTime")).Select(DownRow),
			["GetDowntimeReasonList"] = r => T("downtimeReasons").Select(Item),
			["GetClassifyByList"] = r => T("classifyBy").Select(Item),
			["GetNotifList"] = r =>
			{
				DateTime? since = DateTime.TryParse(r["lastCheck"], Inv, DateTimeStyles.None, out DateTime t) ? t : null;
				var x = Rows(Orders(r).Where(j => since == null || P(N(S(j, "OrderedWhen")) ?? S(j, "Requested")) > since).Select(j => Rec(j, null, null, false, false)));
				x.SetAttributeValue("CheckTime", Now);
				return x;
			},
			["GetStockList"] = r =>
			{
				string f = N(r["filter"]?.Trim());
				bool atLoc = Get("locations", f) != null;
				return T("stock").Where(b => Dbl(S(b, "Qty")) != 0 && (!atLoc || S(b, "LocationID") == f)).GroupBy(StockId).Select(g =>
				{
					var item = Get("catalog", S(g.First(), "CatID"));
					return (item, row: StockRow(item, S(g.First(), "SerialNo"), g.Sum(b => Dbl(S(b, "Qty")))));
				}).Where(x => f == null || atLoc || S(x.item, "ID") == f || new[] { "Name", "CodeIS", "CodeSap", "MarkLabel", "SerialNo" }.Any(n => Has(S(x.row, n), f)))
				.Select(x => x.row);
			},
			["GetStockLocations"] = r => Balances(r["id"]).Select(b => LocRow(Get("locations", S(b, "LocationID")), S(b, "CatID"), S(b, "SerialNo"))),

			// files
			["PrepareNewVersionFile"] = r =>
			{
				var v = T("versions").FirstOrDefault(x => S(x, "File") == r["fileName"] || "MMSv" + S(x, "Version") + ".apk" == r["fileName"]) ?? throw Err("NotFound", 404, "Soubor nebyl nalezen.");
				served[r["fileName"]] = System.IO.File.ReadAllBytes(System.IO.Path.Combine(filesDir, S(v, "File")));
				return null;
			},
			["PrepareDmsFile"] = r => { served[r["fileName"]] = DocBytes(Must("documents", r["id"])); return null; },
			["UploadFile"] = r => { uploads[r["id"]] = r.Body ?? new byte[0]; return null; },
			["RegisterDmsFile"] = r =>
			{
				if (!uploads.ContainsKey(r["id"] ?? "")) throw Err("NotFound", 404, "Soubor nebyl nahrán.");
				return DocRow(Add("documents", "doc", ("ID", r["id"]), ("ParentID", r["parentId"]), ("Name", r["fileName"]), ("FileExt", r["fileExt"]),
					("GroupName", Named("AttachmentGroup")), ("Flag", ""), ("LastUpdated", F(DateTime.Now)), ("AllowDownload", "1"), ("WhoID", r.U)));
			},

			// work
			["StartMaintenance"] = r =>
			{
				var j = Must("jobs", r["id"]);
				if (S(j, "Status") != "O") throw Err("TaskAlreadyStarted", 409, "Zakázka již byla zahájena.");
				j.SetAttributeValue("Status", "S");
				var w = Add("started", "work", ("ID", NewId()), ("JobID", S(j, "ID")), ("TaskID", S(j, "TaskID")), ("UserID", r.U), ("StartTime", Now),
					("ApprovedByID", r["approvedBy"]), ("VariantID", N(r["variant"]) ?? S(j, "VariantID")), ("IsDowntime", S(j, "IsDowntime")));
				// Work whose part allows no location change takes its stock where the order says, else where the stock is.
				var task = Get("nodes", S(j, "TaskID"));
				string cat = N(S(j, "DefinedPartID")) ?? CatOf(task, w);
				if (!(B(task, "IsUndefPart") || B(task, "IsVariant") ? B(Get("catalog", cat), "ChangeLocation") : B(task, "ChangeLocation")))
					Set(w, ("LocationID", N(S(j, "LocationID")) ?? N(S(DefaultLoc(cat, null), "ID"))));
				return null;
			},
			["StartMaintenanceByCir"] = r =>
			{
				var task = Must("nodes", r["id"]);
				var w = Add("started", "work", ("ID", NewId()), ("JobID", ""), ("DocNo", NextNo("ZP-")), ("TaskID", S(task, "ID")), ("UserID", r.U), ("StartTime", Now),
					("ApprovedByID", r["approvedBy"]), ("VariantID", r["variantID"]), ("DefinedPartID", r["definedPartID"]), ("CatQty", r.Num("catQuantity")),
					("SerialNo", r["serialNo"]), ("LocationID", r["locationID"]), ("NewLocationID", r["newLocationID"]), ("Note", r["note"]), ("IsDowntime", r.Bool("isDowntime")));
				Stock(r, task, w, 1);
				w.SetAttributeValue("StockMoved", "1");
				return null;
			},
			["StartCoaction"] = r =>
			{
				var main = Must("started", r["id"]);
				Add("started", "work", ("ID", NewId()), ("JobID", S(main, "JobID")), ("DocNo", S(main, "DocNo")), ("MainID", S(main, "ID")), ("TaskID", S(main, "TaskID")),
					("UserID", r.U), ("StartTime", Now), ("ApprovedByID", r["approvedBy"]));
				return null;
			},
			["StornoMaintenance"] = r =>
			{
				var w = Must("started", r["id"]);
				if (T("started").Any(x => S(x, "MainID") == S(w, "ID"))) throw Err("HasCoaction", 409, "Práci nelze stornovat, probíhá spolupráce.");
				if (B(w, "StockMoved")) Stock(r, Get("nodes", S(w, "TaskID")), w, -1);
				w.Remove();
				if (Get("jobs", S(w, "JobID")) is XElement j && S(w, "MainID") == "") j.SetAttributeValue("Status", "O");
				return null;
			},
			["FinishMaintenance"] = r =>
			{
				var w = Must("started", r["id"]);
				var task = Get("nodes", S(w, "TaskID"));
				if (B(w, "StockMoved")) Stock(r, task, w, -1);
				var h = new XElement("hist", w.Attributes());
				h.SetAttributeValue("StockMoved", null);
				int quantity = r.Int("quantity");
				Set(h, ("FinishTime", Now), ("Duration", (int)Math.Max(1, r.Span("duration").TotalMinutes)), ("Quantity", quantity), ("DefinedPartID", r["definedPartID"]),
					("VariantID", r["variantID"]), ("Note", r["note"]), ("CatQty", r.Num("catQuantity")), ("WorkTypeID", r["workType"]), ("WorkReasonID", r["workReason"]),
					("Price", r["price"]), ("ApprovedByID", r["approvedBy"]), ("SerialNo", r["serialNo"]), ("LocationID", r["location"]), ("NewLocationID", r["newLocation"]),
					("TaskParts", r["taskParts"]), ("EndDowntime", r.Bool("endDowntime")), ("IsTsitRestricted", "0"));
				if (r.Num("metricsReadingValue") is double m)
					Set(h, ("MetricsValue", m), ("MetricsPrev", LastMetrics(S(task, "ID"))), ("MetricsReset", r.Bool("metricsReadingReset")));
				Stock(r, task, h, 1);
				w.Remove();
				Db.Element("history").Add(h);
				if (Get("jobs", S(w, "JobID")) is XElement j && S(w, "MainID") == "")
				{
					int left = Math.Max(0, (int)Dbl(N(S(j, "Quantity")) ?? "100") - quantity);
					Set(j, ("Status", left == 0 ? "D" : "O"), ("Quantity", left), ("IsDowntime", r.Bool("endDowntime") ? "0" : null));
					if (left == 0) Set(j, ("DoneByID", r.U), ("DoneWhen", Now));
				}
				return null;
			},
			["FinishMaintenanceRelated"] = r =>
			{
				var main = Get("history", r["mainId"]) ?? Must("started", r["mainId"]);
				var task = Must("nodes", r["cirId"]);
				var h = Add("history", "hist", ("ID", NewId()), ("JobID", ""), ("DocNo", DocNo(main)), ("MainHistoryID", S(main, "ID")), ("TaskID", S(task, "ID")),
					("UserID", r.U), ("StartTime", S(main, "StartTime")), ("FinishTime", Now), ("Duration", (int)Math.Max(1, r.Span("duration").TotalMinutes)),
					("Quantity", r.Int("quantity")), ("VariantID", r["variantID"]), ("DefinedPartID", r["definedPartID"]), ("CatQty", r.Num("catQuantity")),
					("Price", r["price"]), ("ApprovedByID", r["approvedBy"]), ("SerialNo", r["serialNo"]), ("LocationID", r["location"]), ("Note", r["note"]),
					("WorkTypeID", r["workType"]), ("WorkReasonID", r["workReason"]), ("TaskParts", r["taskParts"]), ("IsTsitRestricted", "0"));
				if (r.Num("metricsReadingValue") is double m)
					Set(h, ("MetricsValue", m), ("MetricsPrev", LastMetrics(S(task, "ID"))), ("MetricsReset", r.Bool("metricsReadingReset")));
				Stock(r, task, h, 1);
				return null;
			},
			["SaveHistoryDetail"] = r =>
			{
				var h = Must("history", r["id"]);
				if (S(h, "UserID") != r.U || B(h, "IsTsitRestricted")) throw Err("NotAllowed", 403, "Záznam nelze měnit.");
				Set(h, ("Note", r["note"] ?? ""), ("Duration", (int)P(r["duration"]).TimeOfDay.TotalMinutes), ("WhenUpdated", Now), ("WhoUpdatedID", r.U));
				return null;
			},

			// requests and orders
			["RequestMaintenance"] = r =>
			{
				Must("nodes", r["taskId"]);
				Add("jobs", "job", ("ID", N(r["newId"]) ?? NewId()), ("DocNo", NextNo("PZ-")), ("DocGroup", Named("RequestGroup")), ("TaskID", r["taskId"]), ("Status", "R"),
					("PriorityID", r["priorityId"] ?? "1"), ("Failure", "0"), ("Requested", Now), ("ReqWhoID", r.U), ("WhomID", ""), ("IsResExternal", "0"),
					("WorkTypeID", r["workTypeId"]), ("WorkReasonID", r["workReasonId"]), ("Note", r["note"]), ("DefinedPartID", r["definedPartId"]),
					("CatQty", r.Num("catQty")), ("VariantID", r["variantId"]), ("IsDowntime", r.Bool("isDowntime")), ("ReportTrID", r["reportTrId"]), ("Quantity", "100"));
				return null;
			},
			["OrderRequest"] = r =>
			{
				var j = Must("jobs", r["id"]);
				if (S(j, "Status") != "R") throw Err("CannotOrder", 409, "Požadavek je ve stavu " + S(Get("states", S(j, "Status")), "Name") + ".");
				Order(r, j);
				Set(j, ("Status", "O"), ("OrderedByID", r.U), ("OrderedWhen", Now));
				return null;
			},
			["ChangeOrder"] = r =>
			{
				var j = Must("jobs", r["id"]);
				Order(r, j);
				Set(j, ("WhenUpdated", Now), ("WhoUpdatedID", r.U));
				return null;
			},

			// critical faults and downtimes
			["ChangeCritical"] = r =>
			{
				Set(Must("criticals", r["id"]), ("MachineID", r["machineId"]), ("ShiftID", r["shiftId"]), ("ErrorTime", r.Date("errorTime")),
					("ErrorTypeID", r["errorTypeId"]), ("Comment", r["comment"] ?? ""));
				return null;
			},
			["CreateNewCritical"] = r =>
			{
				Add("criticals", "critical", ("ID", NewId()), ("MachineID", r["machineId"]), ("ShiftID", r["shiftId"]), ("ErrorTime", r.Date("errorTime")),
					("ReportedByID", r["reportedById"] ?? r.U), ("ErrorTypeID", r["errorTypeId"]), ("Comment", r["comment"] ?? ""));
				return null;
			},
			["ChangeDowntime"] = r =>
			{
				Set(Must("downtimes", r["id"]), ("FromTime", r.Date("fromTime")), ("TillTime", r.Date("tillTime")), ("NodeID", r["node"]), ("SubnodeID", r["subnode"] ?? ""),
					("ReasonID", r["reason"]), ("ClassifyByID", r["classifyBy"]), ("Note", r["note"] ?? ""), ("User", r.UserName));
				return null;
			},
			["CreateNewDowntime"] = r =>
			{
				Add("downtimes", "downtime", ("ID", NewId()), ("FromTime", r.Date("fromTime")), ("TillTime", r.Date("tillTime")), ("NodeID", r["node"] ?? ""),
					("SubnodeID", r["subnode"] ?? ""), ("ReasonID", r["reason"]), ("ClassifyByID", r["classifyBy"]), ("Note", r["note"] ?? ""), ("User", r.UserName));
				return null;
			},
		};
	}
}
