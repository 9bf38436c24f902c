/*
 * Declares the asynchronous contract for a maintenance web service. Every member returns a Task.
 * Most results come back as raw XElement trees or sequences of them, and a few come back as typed
 * entities from the Entities namespace. The members cover access and login checks, detail and list
 * queries, file transfer, and operations that start, order, change, finish or cancel maintenance
 * and record critical events and downtime. The interface has no access modifier, so it is internal
 * to its assembly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.Services
{
	interface IMmsWebService
	{
		/// <summary>
		/// Yields no value, so a caller can tell the outcome only from whether the task completes
		/// or faults.
		/// </summary>
		Task CheckAccessibility();

		/// <summary>
		/// This is one of two login routes; the other uses a scan code instead of credentials, and
		/// both return the same VerificationResult type.
		/// </summary>
		Task<VerificationResult> Verify(string serviceSite, string serviceID, string userLogin, string userPassword);
		Task<VerificationResult> VerifyByID(string serviceSite, string serviceID, string scanCode);
		/// <summary>
		/// Returns no data, so whatever it loads has to be kept by the implementing class.
		/// </summary>
		Task LoadConfig();

		Task<XElement> GetStartInfo();

		Task<XElement> GetOrderDetail(string id);
		Task<XElement> GetRequestDetail(string id);
		Task<XElement> GetHistoryDetail(string id);
		Task<XElement> GetStartedMaintenanceDetail(string id);
		/// <summary>
		/// The two DateTime values are read through Item1 and Item2, and the signature does not say
		/// which bound each one holds.
		/// </summary>
		Task<Tuple<DateTime, DateTime>> GetStartedMaintenanceDuration();
		Task<double> GetLastMetrics(string taskId);
		Task<XElement> GetTaskExtInfo(string taskId);

		Task<string> GetTreeRoot();
		Task<string> GetItemPath(string parentId);

		Task<CanStartTaskResult> CanStartMaintenance(string id);
		Task<CanStartTaskResult> CanStartMaintenanceByCir(string id);
		Task<CanOrderRequestResult> CanOrderRequest(string id);
		Task<CanRelateTaskResult> CanRelateTask(string newTaskId, string taskId);
		Task<XElement> IsCirValid(string id);
		Task<LocationItem> GetDefaultLocation(string catId, string serialNo);
		Task<Item> GetMaterialItem(string cirId);
		Task<string> GetPersonBarCode(string id);
		Task<XElement> GetCriticalDetail(string id);
		Task<XElement> GetCriticalNew();
		Task<XElement> GetDowntimeDetail(string id);
		Task<XElement> GetDowntimeNew();
		Task<string> GetNodePath(string nodeId, string subnodeId);
		Task<Item> GetCirPartByComponentsParam(string taskId);

		Task<NewVersionEntity> GetNewVersionInfo();

		Task<XElement> GetStockDetail(string id);
		Task<XElement> GetLocationByID(string id);

		/// <summary>
		/// These four list queries return a single XElement root, so callers walk its children
		/// themselves, unlike the list queries below that already return sequences.
		/// </summary>
		Task<XElement> GetOrderList(string filter);
		Task<XElement> GetCoactionList(string filter);
		Task<XElement> GetRequestList(bool myOnly, string filter);
		Task<XElement> GetHistoryList(bool myOnly, string filter);

		Task<IEnumerable<XElement>> GetStartedMaintenanceList();
		Task<IEnumerable<XElement>> GetMaintenanceFinishList();
		Task<IEnumerable<XElement>> GetMaintenanceStornoList();
		Task<IEnumerable<XElement>> GetRelatedTaskList(string taskId);
		Task<IEnumerable<XElement>> GetVariantList(string parentId);
		Task<IEnumerable<XElement>> GetWorkTypeList(string taskId);
		Task<IEnumerable<XElement>> GetWorkReasonList(string wrtId, string taskId);
		Task<IEnumerable<XElement>> GetPriorityList();
		/// <summary>
		/// The filter is the nested Person.FilterFlag type, combined with a free-text search
		/// pattern.
		/// </summary>
		Task<IEnumerable<XElement>> GetResourceList(Person.FilterFlag flag, string searchPattern);
		Task<IEnumerable<XElement>> GetChildItemList(string parentId);
		Task<IEnumerable<XElement>> GetChildTaskList(string parentId);
		Task<IEnumerable<XElement>> GetCirParentList(string id);
		Task<IEnumerable<XElement>> GetCirParentListWithTop(string id, string topId);
		Task<IEnumerable<XElement>> GetApprovingPersonList(string taskId, bool start);
		Task<IEnumerable<XElement>> GetSerialNoList(string id);
		Task<IEnumerable<XElement>> GetTaskPartList(string taskId, string id, bool bindOnly);
		/// <summary>
		/// The flag is a plain int rather than an enum, so its accepted values are not checked by
		/// the type system.
		/// </summary>
		Task<IEnumerable<XElement>> GetLocationList(int flag, string id, string serno);
		Task<IEnumerable<XElement>> SearchCatalog(string pattern, string locId, string cirId, bool onStockOnly);
		Task<IEnumerable<XElement>> SearchCir(string pattern);

		Task<IEnumerable<XElement>> GetDMSList(string id);

		Task<IEnumerable<XElement>> GetCriticalList();
		Task<IEnumerable<XElement>> GetMachineList();
		Task<IEnumerable<XElement>> GetShiftList(string machineId, string currentShiftId);
		Task<IEnumerable<XElement>> GetErrorTypeList();
		Task<IEnumerable<XElement>> GetDowntimeList();
		Task<IEnumerable<XElement>> GetDowntimeReasonList();
		Task<IEnumerable<XElement>> GetClassifyByList();

		Task<XElement> GetNotifList(string lastCheck);
		Task<IEnumerable<XElement>> GetStockList(string filter);
		Task<IEnumerable<XElement>> GetStockLocations(string id);

		Task PrepareNewVersionFile(string fileName);
		Task PrepareDmsFile(string id, string fileName);
		/// <summary>
		/// The whole file is passed in memory as one byte array, and progress is reported through
		/// an int callback supplied by the caller.
		/// </summary>
		Task UploadFile(string id, byte[] fileData, Action<int> setProgress);
		Task<XElement> RegisterDmsFile(string parentId, string id, string fileName, string fileExt);

		Task StartMaintenance(string id, string approvedBy, string variant);
		/// <summary>
		/// catQuantity is nullable, so a caller can leave the quantity unset instead of passing
		/// zero.
		/// </summary>
		Task StartMaintenanceByCir(string id, string approvedBy, string variantID, string definedPartID, double? catQuantity, string serialNo, string locationID, string newLocationID, string note, bool isDowntime);
		Task StartCoaction(string id, string approvedBy);

		/// <summary>
		/// OrderRequest and ChangeOrder take identical parameter lists in the same order.
		/// </summary>
		Task OrderRequest(string id, string deadline, string priority, string whom, string variant, string note, bool isResExternal, string coordinator, double? tolerance, string workType, string workReason);
		Task ChangeOrder(string id, string deadline, string priority, string whom, string variant, string note, bool isResExternal, string coordinator, double? tolerance, string workType, string workReason);
		Task SaveHistoryDetail(string id, string note, DateTime duration);
		Task StornoMaintenance(string id);
		/// <summary>
		/// Several parameters are typed object, so the compiler does not check the type of the
		/// part, variant, quantity, metric or work values passed here.
		/// </summary>
		Task FinishMaintenance(string id, int quantity, object definedPartID, object variantID, string note,
							   object catQuantity, TimeSpan duration, object metricsReadingValue, bool metricsReadingReset, object workType, object workReason,
							   int? price, string approvedBy, string serialNo, string location, string newLocation, bool endDowntime, string taskParts);

		/// <summary>
		/// Shares most values with FinishMaintenance but in a different order, with quantity last,
		/// so positional calls must be checked against this signature.
		/// </summary>
		Task FinishMaintenanceRelated(string mainId, string cirId, object variantID, object definedPartID, object catQuantity,
									  TimeSpan duration, object metricsReadingValue, bool metricsReadingReset,
									  int? price, string approvedBy, string serialNo, string location, string note,
									  object workType, object workReason, string taskParts, int quantity);

		/// <summary>
		/// The catalogue quantity is a string here, whereas the start and finish operations take it
		/// as double? or object.
		/// </summary>
		Task RequestMaintenance(string newId, string taskId, string priorityId, string workTypeId, string workReasonId,
									string note, string definedPartId, string catQty, string variantId, bool isDowntime,
									string reportTrId);

		Task ChangeCritical(string id, string machineId, string shiftId, DateTime errorTime, string errorTypeId, string comment);
		/// <summary>
		/// Creating a critical event takes a reporting person, which ChangeCritical does not, and
		/// it returns no identifier of the new record.
		/// </summary>
		Task CreateNewCritical(string machineId, string shiftId, DateTime errorTime, string reportedById, string errorTypeId, string comment);
		Task ChangeDowntime(string id, DateTime fromTime, DateTime tillTime, string node, string subnode, string reason, string classifyBy, string note, string user);
		/// <summary>
		/// Matches ChangeDowntime without the id, and likewise returns nothing about the created
		/// record.
		/// </summary>
		Task CreateNewDowntime(DateTime fromTime, DateTime tillTime, string node, string subnode, string reason, string classifyBy, string note, string user);
	}
}
