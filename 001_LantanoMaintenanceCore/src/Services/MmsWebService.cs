/*
 * Turns each IMmsWebService call into an HTTP POST. CallAt matches the arguments to the interface
 * method's parameter names by reflection, formats them culture-independently, adds the session
 * fields and hands the form to Send. Send posts with one shared HttpClient and maps transport
 * failures to localized exceptions. It returns the parsed XML root on status 200, and otherwise
 * turns the error element into an Exception or a FatalException. Row, Rows, Value and Make then
 * shape the root for the public members, where a root named none means no result. All members but
 * Verify and VerifyByID take the site and session id from Settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using MvvmCross.Platform;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.Services
{
	/// <summary>
	/// Client of the MMS server. Each member posts its arguments as form fields named as its
	/// parameters to {site}/{member name} and reads the XML answer: a row, a list of rows, a
	/// value or none. Failures arrive as exceptions carrying the localized text.
	/// </summary>
	class MmsWebService : IMmsWebService
	{
		/// <summary>
		/// One client shared by all instances and calls.
		/// </summary>
		static readonly HttpClient http = new HttpClient();

		/// <summary>
		/// Error codes after which the session cannot go on.
		/// </summary>
		static readonly string[] fatalCodes = { "WrongSID", "InvalidSID", "ObsoleteAppVer", "ObsoleteServerVer", "ServerMaintenance", "DbMaintenance" };

		/// <summary>
		/// May be null. CommonFields guards with ?., but the error paths in Send read it directly.
		/// </summary>
		static ILocalizedStrings Strings => CoreUtils.LocalizedStrings;

		#region Transport
		/// <summary>
		/// sid, user, lang, app and ver go with every call; empty ones are left out.
		/// </summary>
		static IEnumerable<KeyValuePair<string, string>> CommonFields(string sid)
		{
			// Resolved on each call, so the platform context must be registered before the first
			// request.
			var platform = Mvx.Resolve<IPlatformContext>();
			// lang is sent as the number in Lang, formatted culture-independently. A null Strings
			// or a null platform Version leaves its field out.
			var fields = new Dictionary<string, string>
			{
				["sid"] = sid,
				["user"] = Settings.UserID,
				["lang"] = Strings?.Lang.ToString(CultureInfo.InvariantCulture),
				["app"] = platform.AppCode,
				["ver"] = platform.Version?.ToString(),
			};
			// Only entries whose value is null are dropped here.
			return fields.Where(f => f.Value != null);
		}

		/// <summary>
		/// The case order matters. DateTime, TimeSpan and enums are also IFormattable, so they must
		/// come before the general case; an enum is sent as its number, not its name. A double 1.5
		/// goes as "1.5" on any device culture, and a TimeSpan of 90 minutes goes as "01:30:00".
		/// </summary>
		static string Format(object value)
		{
			switch (value)
			{
				case string s: return s;
				case bool b: return b ? "1" : "0";
				case DateTime d: return d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
				case TimeSpan t: return t.ToString("c", CultureInfo.InvariantCulture);
				case Enum e: return Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture);
				case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
				default: return value.ToString();
			}
		}

		/// <summary>
		/// The site and session id come from Settings.
		/// </summary>
		Task<XElement> Call(string method, params object[] args) => CallAt(Settings.ServiceSite, Settings.ServiceID, method, args);

		/// <summary>
		/// Each non-null argument becomes a field named as the interface method's parameter.
		/// </summary>
		async Task<XElement> CallAt(string site, string sid, string method, params object[] args)
		{
			// The method name must match exactly one IMmsWebService member, since GetMethod by
			// name throws on overloads. args must also follow that member's parameter order,
			// because they are matched by position.
			var parameters = typeof(IMmsWebService).GetMethod(method).GetParameters();
			var fields = new List<KeyValuePair<string, string>>();
			// A null argument is left out entirely. For example, StartMaintenance with a null
			// approvedBy sends only id and variant.
			for (int i = 0; i < args.Length; i++)
				if (args[i] != null)
					fields.Add(new KeyValuePair<string, string>(parameters[i].Name, Format(args[i])));
			// A parameter named as a common field (ChangeDowntime's user) keeps its own value.
			fields.AddRange(CommonFields(sid).Where(f => !parameters.Any(p => p.Name == f.Key)));
			// Sent as an application/x-www-form-urlencoded body to site/method.
			return await Send(site + "/" + method, new FormUrlEncodedContent(fields));
		}

		/// <summary>
		/// Posts and parses the answer. A non-200 answer carries &lt;error code=".." message=".."/&gt;;
		/// a code that names an ILocalizedStrings text gives that text, else the message is used.
		/// </summary>
		static async Task<XElement> Send(string url, HttpContent content)
		{
			HttpResponseMessage response;
			XElement root;
			try
			{
				// A status other than 200 does not throw here. Its body is still parsed, because
				// it carries the error element.
				response = await http.PostAsync(url, content);
				root = XElement.Parse(await response.Content.ReadAsStringAsync());
			}
			catch (HttpRequestException x) when (x.HttpRequestError == HttpRequestError.NameResolutionError || x.HttpRequestError == HttpRequestError.ConnectionError)
			{
				throw new Exception(Strings.NoInternetConnection);
			}
			catch (TaskCanceledException x) when (x.InnerException is TimeoutException)
			{
				throw new Exception(Strings.SlowResponse);
			}
			catch (Exception)
			{
				// Any other failure, including a body that is not XML, becomes
				// CommunicationFailed.
				throw new Exception(Strings.CommunicationFailed);
			}

			// Only status 200 counts as success. Any other status, even another 2xx, takes the
			// error path.
			if (response.StatusCode == HttpStatusCode.OK)
				return root;

			// A missing code becomes an empty string, which names no property, so the message
			// attribute is used.
			string code = (string)root.Attribute("code") ?? string.Empty;
			// Reflection looks for an ILocalizedStrings property named as the code. The `as
			// string` yields null for a property that is not a string, so the message is used
			// instead.
			string text = typeof(ILocalizedStrings).GetProperty(code)?.GetValue(Strings) as string
				?? (string)root.Attribute("message") ?? Strings.CommunicationFailed;
			// Codes in fatalCodes give a FatalException. Every other code gives a plain Exception.
			throw fatalCodes.Contains(code) ? new FatalException(text) : new Exception(text);
		}

		/// <summary>
		/// A root named none stands for no result and maps to null.
		/// </summary>
		static XElement Row(XElement root) => root.Name == "none" ? null : root;

		/// <summary>
		/// The children are copied into a list, so the result can be enumerated more than once.
		/// </summary>
		static IEnumerable<XElement> Rows(XElement root) => root.Elements().ToList();

		/// <summary>
		/// The root's text. It is null when the root is none.
		/// </summary>
		static string Value(XElement root) => root.Name == "none" ? null : root.Value;

		/// <summary>
		/// create runs only when there is a row, so the entity constructors never see a none root.
		/// </summary>
		static T Make<T>(XElement root, Func<XElement, T> create) where T : class => Row(root) == null ? null : create(root);

		/// <summary>
		/// Sends the bytes in pieces and reports the percent sent after each piece.
		/// </summary>
		class UploadContent : HttpContent
		{
			readonly byte[] data;
			readonly IProgress<int> progress;

			public UploadContent(byte[] data, IProgress<int> progress)
			{
				this.data = data;
				this.progress = progress;
				Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
			}

			/// <summary>
			/// Sent in pieces of at most 64 KiB. For 200,000 bytes the pieces are 65,536 ×3 and
			/// 3,392, and the reports are 32, 65, 98 and 100. Empty data sends nothing and reports
			/// nothing.
			/// </summary>
			protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
			{
				for (int sent = 0; sent < data.Length;)
				{
					int count = Math.Min(64 * 1024, data.Length - sent);
					await stream.WriteAsync(data, sent, count);
					sent += count;
					// The product is computed as a long, because sent * 100 as an int overflows
					// for uploads above about 21 MB.
					progress.Report((int)(sent * 100L / data.Length));
				}
			}

			protected override bool TryComputeLength(out long length)
			{
				// A known length lets the request carry a Content-Length header.
				length = data.Length;
				return true;
			}
		}
		#endregion

		#region Session
		/// <summary>
		/// Only the failure matters: on success the root is discarded. Otherwise it throws as Send
		/// does. RelatedTaskEntity.Load calls it before each load.
		/// </summary>
		public async Task CheckAccessibility() => await Call(nameof(CheckAccessibility));

		/// <summary>
		/// Uses the given site and service id in place of Settings, and also sends both as form
		/// fields.
		/// </summary>
		public async Task<VerificationResult> Verify(string serviceSite, string serviceID, string userLogin, string userPassword)
			=> new VerificationResult(await CallAt(serviceSite, serviceID, nameof(Verify), serviceSite, serviceID, userLogin, userPassword));

		public async Task<VerificationResult> VerifyByID(string serviceSite, string serviceID, string scanCode)
			=> new VerificationResult(await CallAt(serviceSite, serviceID, nameof(VerifyByID), serviceSite, serviceID, scanCode));

		/// <summary>
		/// The config row carries one attribute per server flag, named as the Settings property.
		/// </summary>
		public async Task LoadConfig()
		{
			// Must run after a session is stored. Settings.IsStockEnabled read here decides
			// DefinedPartEntity.ShowLocation and RelatedTaskEntity.IsNegativeQty.
			XElement row = await Call(nameof(LoadConfig));
			Settings.IsStockEnabled = row.AttributeAsBool("IsStockEnabled");
			Settings.AllowNegativeStock = row.AttributeAsBool("AllowNegativeStock");
			Settings.IsPriceEditable = row.AttributeAsBool("IsPriceEditable");
			Settings.AllowTranRequest = row.AttributeAsBool("AllowTranRequest");
			Settings.AllowTranStart = row.AttributeAsBool("AllowTranStart");
			Settings.AllowStartedTran = row.AttributeAsBool("AllowStartedTran");
			Settings.AllowHistory = row.AttributeAsBool("AllowHistory");
			Settings.AllowTranOrder = row.AttributeAsBool("AllowTranOrder");
			Settings.AllowOrdTranChange = row.AttributeAsBool("AllowOrdTranChange");
			Settings.AllowLineStructNFC = row.AttributeAsBool("AllowLineStructNFC");
			Settings.AllowCatLocationNFC = row.AttributeAsBool("AllowCatLocationNFC");
			Settings.AllowPersonNFC = row.AttributeAsBool("AllowPersonNFC");
			Settings.ShowSectionOthers = row.AttributeAsBool("ShowSectionOthers");
			Settings.AttendanceByQRCode = row.AttributeAsBool("AttendanceByQRCode");
			Settings.AllowHistoryChange = row.AttributeAsBool("AllowHistoryChange");
			Settings.AllowQRLogin = row.AttributeAsBool("AllowQRLogin");
		}

		/// <summary>
		/// Null when the server answers none.
		/// </summary>
		public async Task<XElement> GetStartInfo() => Row(await Call(nameof(GetStartInfo)));

		/// <summary>
		/// Null when no newer version is offered.
		/// </summary>
		public async Task<NewVersionEntity> GetNewVersionInfo() => Make(await Call(nameof(GetNewVersionInfo)), r => new NewVersionEntity(r));
		#endregion

		#region Details and values
		public async Task<XElement> GetOrderDetail(string id) => Row(await Call(nameof(GetOrderDetail), id));

		public async Task<XElement> GetRequestDetail(string id) => Row(await Call(nameof(GetRequestDetail), id));

		public async Task<XElement> GetHistoryDetail(string id) => Row(await Call(nameof(GetHistoryDetail), id));

		public async Task<XElement> GetStartedMaintenanceDetail(string id) => Row(await Call(nameof(GetStartedMaintenanceDetail), id));

		/// <summary>
		/// Item1 is the start of the worked period, Item2 its end; the row names them so.
		/// </summary>
		public async Task<Tuple<DateTime, DateTime>> GetStartedMaintenanceDuration()
		{
			XElement row = await Call(nameof(GetStartedMaintenanceDuration));
			return Tuple.Create(row.AttributeAsDateTime("Item1"), row.AttributeAsDateTime("Item2"));
		}

		/// <summary>
		/// Used by RelatedTaskEntity to fill MetricsReading.PrevValue.
		/// </summary>
		public async Task<double> GetLastMetrics(string taskId) => CoreUtils.StringToDouble(Value(await Call(nameof(GetLastMetrics), taskId)));

		public async Task<XElement> GetTaskExtInfo(string taskId) => Row(await Call(nameof(GetTaskExtInfo), taskId));

		public async Task<string> GetTreeRoot() => Value(await Call(nameof(GetTreeRoot)));

		public async Task<string> GetItemPath(string parentId) => Value(await Call(nameof(GetItemPath), parentId));

		public async Task<CanStartTaskResult> CanStartMaintenance(string id) => new CanStartTaskResult(await Call(nameof(CanStartMaintenance), id));

		public async Task<CanStartTaskResult> CanStartMaintenanceByCir(string id) => new CanStartTaskResult(await Call(nameof(CanStartMaintenanceByCir), id));

		public async Task<CanOrderRequestResult> CanOrderRequest(string id) => new CanOrderRequestResult(await Call(nameof(CanOrderRequest), id));

		public async Task<CanRelateTaskResult> CanRelateTask(string newTaskId, string taskId) => new CanRelateTaskResult(await Call(nameof(CanRelateTask), newTaskId, taskId));

		public async Task<XElement> IsCirValid(string id) => Row(await Call(nameof(IsCirValid), id));

		/// <summary>
		/// Null when the server has no default location. A null serialNo is left out of the
		/// request.
		/// </summary>
		public async Task<LocationItem> GetDefaultLocation(string catId, string serialNo) => Make(await Call(nameof(GetDefaultLocation), catId, serialNo), r => new LocationItem(r));

		public async Task<Item> GetMaterialItem(string cirId) => Make(await Call(nameof(GetMaterialItem), cirId), r => new Item(r));

		public async Task<string> GetPersonBarCode(string id) => Value(await Call(nameof(GetPersonBarCode), id));

		public async Task<XElement> GetCriticalDetail(string id) => Row(await Call(nameof(GetCriticalDetail), id));

		public async Task<XElement> GetCriticalNew() => Row(await Call(nameof(GetCriticalNew)));

		public async Task<XElement> GetDowntimeDetail(string id) => Row(await Call(nameof(GetDowntimeDetail), id));

		public async Task<XElement> GetDowntimeNew() => Row(await Call(nameof(GetDowntimeNew)));

		public async Task<string> GetNodePath(string nodeId, string subnodeId) => Value(await Call(nameof(GetNodePath), nodeId, subnodeId));

		public async Task<Item> GetCirPartByComponentsParam(string taskId) => Make(await Call(nameof(GetCirPartByComponentsParam), taskId), r => new Item(r));

		public async Task<XElement> GetStockDetail(string id) => Row(await Call(nameof(GetStockDetail), id));

		public async Task<XElement> GetLocationByID(string id) => Row(await Call(nameof(GetLocationByID), id));
		#endregion

		#region Lists
		/// <summary>
		/// These list calls return the whole root, so callers read its children themselves.
		/// </summary>
		public async Task<XElement> GetOrderList(string filter) => await Call(nameof(GetOrderList), filter);

		public async Task<XElement> GetCoactionList(string filter) => await Call(nameof(GetCoactionList), filter);

		/// <summary>
		/// myOnly goes as "1" or "0".
		/// </summary>
		public async Task<XElement> GetRequestList(bool myOnly, string filter) => await Call(nameof(GetRequestList), myOnly, filter);

		public async Task<XElement> GetHistoryList(bool myOnly, string filter) => await Call(nameof(GetHistoryList), myOnly, filter);

		public async Task<XElement> GetNotifList(string lastCheck) => await Call(nameof(GetNotifList), lastCheck);

		public async Task<IEnumerable<XElement>> GetStartedMaintenanceList() => Rows(await Call(nameof(GetStartedMaintenanceList)));

		public async Task<IEnumerable<XElement>> GetMaintenanceFinishList() => Rows(await Call(nameof(GetMaintenanceFinishList)));

		public async Task<IEnumerable<XElement>> GetMaintenanceStornoList() => Rows(await Call(nameof(GetMaintenanceStornoList)));

		public async Task<IEnumerable<XElement>> GetRelatedTaskList(string taskId) => Rows(await Call(nameof(GetRelatedTaskList), taskId));

		public async Task<IEnumerable<XElement>> GetVariantList(string parentId) => Rows(await Call(nameof(GetVariantList), parentId));

		public async Task<IEnumerable<XElement>> GetWorkTypeList(string taskId) => Rows(await Call(nameof(GetWorkTypeList), taskId));

		public async Task<IEnumerable<XElement>> GetWorkReasonList(string wrtId, string taskId) => Rows(await Call(nameof(GetWorkReasonList), wrtId, taskId));

		public async Task<IEnumerable<XElement>> GetPriorityList() => Rows(await Call(nameof(GetPriorityList)));

		/// <summary>
		/// The flag enum is sent as its number.
		/// </summary>
		public async Task<IEnumerable<XElement>> GetResourceList(Person.FilterFlag flag, string searchPattern) => Rows(await Call(nameof(GetResourceList), flag, searchPattern));

		public async Task<IEnumerable<XElement>> GetChildItemList(string parentId) => Rows(await Call(nameof(GetChildItemList), parentId));

		public async Task<IEnumerable<XElement>> GetChildTaskList(string parentId) => Rows(await Call(nameof(GetChildTaskList), parentId));

		public async Task<IEnumerable<XElement>> GetCirParentList(string id) => Rows(await Call(nameof(GetCirParentList), id));

		public async Task<IEnumerable<XElement>> GetCirParentListWithTop(string id, string topId) => Rows(await Call(nameof(GetCirParentListWithTop), id, topId));

		public async Task<IEnumerable<XElement>> GetApprovingPersonList(string taskId, bool start) => Rows(await Call(nameof(GetApprovingPersonList), taskId, start));

		public async Task<IEnumerable<XElement>> GetSerialNoList(string id) => Rows(await Call(nameof(GetSerialNoList), id));

		public async Task<IEnumerable<XElement>> GetTaskPartList(string taskId, string id, bool bindOnly) => Rows(await Call(nameof(GetTaskPartList), taskId, id, bindOnly));

		/// <summary>
		/// RelatedTaskEntity sends flag 0, 1 or 2. A null serno is left out.
		/// </summary>
		public async Task<IEnumerable<XElement>> GetLocationList(int flag, string id, string serno) => Rows(await Call(nameof(GetLocationList), flag, id, serno));

		public async Task<IEnumerable<XElement>> SearchCatalog(string pattern, string locId, string cirId, bool onStockOnly) => Rows(await Call(nameof(SearchCatalog), pattern, locId, cirId, onStockOnly));

		public async Task<IEnumerable<XElement>> SearchCir(string pattern) => Rows(await Call(nameof(SearchCir), pattern));

		public async Task<IEnumerable<XElement>> GetDMSList(string id) => Rows(await Call(nameof(GetDMSList), id));

		public async Task<IEnumerable<XElement>> GetCriticalList() => Rows(await Call(nameof(GetCriticalList)));

		public async Task<IEnumerable<XElement>> GetMachineList() => Rows(await Call(nameof(GetMachineList)));

		public async Task<IEnumerable<XElement>> GetShiftList(string machineId, string currentShiftId) => Rows(await Call(nameof(GetShiftList), machineId, currentShiftId));

		public async Task<IEnumerable<XElement>> GetErrorTypeList() => Rows(await Call(nameof(GetErrorTypeList)));

		public async Task<IEnumerable<XElement>> GetDowntimeList() => Rows(await Call(nameof(GetDowntimeList)));

		public async Task<IEnumerable<XElement>> GetDowntimeReasonList() => Rows(await Call(nameof(GetDowntimeReasonList)));

		public async Task<IEnumerable<XElement>> GetClassifyByList() => Rows(await Call(nameof(GetClassifyByList)));

		public async Task<IEnumerable<XElement>> GetStockList(string filter) => Rows(await Call(nameof(GetStockList), filter));

		public async Task<IEnumerable<XElement>> GetStockLocations(string id) => Rows(await Call(nameof(GetStockLocations), id));
		#endregion

		#region Files
		public async Task PrepareNewVersionFile(string fileName) => await Call(nameof(PrepareNewVersionFile), fileName);

		public async Task PrepareDmsFile(string id, string fileName) => await Call(nameof(PrepareDmsFile), id, fileName);

		/// <summary>
		/// The bytes go as the body; id and the common fields go in the query string. Progress is
		/// reported on the caller's context.
		/// </summary>
		public async Task UploadFile(string id, byte[] fileData, Action<int> setProgress)
		{
			// The fields go in the query string and are escaped with Uri.EscapeDataString, which
			// throws on null, so id must not be null.
			var query = new[] { new KeyValuePair<string, string>("id", id) }.Concat(CommonFields(Settings.ServiceID))
				.Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value));
			// setProgress receives 0 to 100 once per 64 KiB piece.
			await Send(Settings.ServiceSite + "/" + nameof(UploadFile) + "?" + string.Join("&", query), new UploadContent(fileData, new Progress<int>(setProgress)));
		}

		public async Task<XElement> RegisterDmsFile(string parentId, string id, string fileName, string fileExt) => Row(await Call(nameof(RegisterDmsFile), parentId, id, fileName, fileExt));
		#endregion

		#region Changes
		public async Task StartMaintenance(string id, string approvedBy, string variant) => await Call(nameof(StartMaintenance), id, approvedBy, variant);

		/// <summary>
		/// Null optional arguments, such as a missing catQuantity, are left out of the form.
		/// </summary>
		public async Task StartMaintenanceByCir(string id, string approvedBy, string variantID, string definedPartID, double? catQuantity, string serialNo, string locationID, string newLocationID, string note, bool isDowntime)
			=> await Call(nameof(StartMaintenanceByCir), id, approvedBy, variantID, definedPartID, catQuantity, serialNo, locationID, newLocationID, note, isDowntime);

		public async Task StartCoaction(string id, string approvedBy) => await Call(nameof(StartCoaction), id, approvedBy);

		public async Task OrderRequest(string id, string deadline, string priority, string whom, string variant, string note, bool isResExternal, string coordinator, double? tolerance, string workType, string workReason)
			=> await Call(nameof(OrderRequest), id, deadline, priority, whom, variant, note, isResExternal, coordinator, tolerance, workType, workReason);

		public async Task ChangeOrder(string id, string deadline, string priority, string whom, string variant, string note, bool isResExternal, string coordinator, double? tolerance, string workType, string workReason)
			=> await Call(nameof(ChangeOrder), id, deadline, priority, whom, variant, note, isResExternal, coordinator, tolerance, workType, workReason);

		/// <summary>
		/// duration is a DateTime, so it is sent in the yyyy-MM-ddTHH:mm:ss form, not as a
		/// TimeSpan.
		/// </summary>
		public async Task SaveHistoryDetail(string id, string note, DateTime duration) => await Call(nameof(SaveHistoryDetail), id, note, duration);

		public async Task StornoMaintenance(string id) => await Call(nameof(StornoMaintenance), id);

		/// <summary>
		/// The object parameters take values such as VariantID and MetricsReadingValue, and a null
		/// one is left out. duration goes in TimeSpan "c" form, and metricsReadingReset and
		/// endDowntime always go as "1" or "0".
		/// </summary>
		public async Task FinishMaintenance(string id, int quantity, object definedPartID, object variantID, string note,
							   object catQuantity, TimeSpan duration, object metricsReadingValue, bool metricsReadingReset, object workType, object workReason,
							   int? price, string approvedBy, string serialNo, string location, string newLocation, bool endDowntime, string taskParts)
			=> await Call(nameof(FinishMaintenance), id, quantity, definedPartID, variantID, note, catQuantity, duration, metricsReadingValue, metricsReadingReset,
				workType, workReason, price, approvedBy, serialNo, location, newLocation, endDowntime, taskParts);

		/// <summary>
		/// The fields are named after these parameters, so RelatedTaskEntity values reach the
		/// server under names like cirId and taskParts.
		/// </summary>
		public async Task FinishMaintenanceRelated(string mainId, string cirId, object variantID, object definedPartID, object catQuantity,
									  TimeSpan duration, object metricsReadingValue, bool metricsReadingReset,
									  int? price, string approvedBy, string serialNo, string location, string note,
									  object workType, object workReason, string taskParts, int quantity)
			=> await Call(nameof(FinishMaintenanceRelated), mainId, cirId, variantID, definedPartID, catQuantity, duration, metricsReadingValue, metricsReadingReset,
				price, approvedBy, serialNo, location, note, workType, workReason, taskParts, quantity);

		/// <summary>
		/// catQty is already a string and is sent unchanged.
		/// </summary>
		public async Task RequestMaintenance(string newId, string taskId, string priorityId, string workTypeId, string workReasonId,
									string note, string definedPartId, string catQty, string variantId, bool isDowntime,
									string reportTrId)
			=> await Call(nameof(RequestMaintenance), newId, taskId, priorityId, workTypeId, workReasonId, note, definedPartId, catQty, variantId, isDowntime, reportTrId);

		public async Task ChangeCritical(string id, string machineId, string shiftId, DateTime errorTime, string errorTypeId, string comment)
			=> await Call(nameof(ChangeCritical), id, machineId, shiftId, errorTime, errorTypeId, comment);

		public async Task CreateNewCritical(string machineId, string shiftId, DateTime errorTime, string reportedById, string errorTypeId, string comment)
			=> await Call(nameof(CreateNewCritical), machineId, shiftId, errorTime, reportedById, errorTypeId, comment);

		/// <summary>
		/// Its user parameter replaces the common user field instead of adding a second one.
		/// </summary>
		public async Task ChangeDowntime(string id, DateTime fromTime, DateTime tillTime, string node, string subnode, string reason, string classifyBy, string note, string user)
			=> await Call(nameof(ChangeDowntime), id, fromTime, tillTime, node, subnode, reason, classifyBy, note, user);

		/// <summary>
		/// Its user parameter also replaces the common user field.
		/// </summary>
		public async Task CreateNewDowntime(DateTime fromTime, DateTime tillTime, string node, string subnode, string reason, string classifyBy, string note, string user)
			=> await Call(nameof(CreateNewDowntime), fromTime, tillTime, node, subnode, reason, classifyBy, note, user);
		#endregion
	}
}
