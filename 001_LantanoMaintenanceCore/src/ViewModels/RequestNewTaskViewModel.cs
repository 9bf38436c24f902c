/*
 * Backs a form that files a new maintenance request: the user picks a task, priority, work type,
 * optional reason, part, variant, downtime flag, note and an attached file, then sends it through
 * Service. Pickers read and write the form through GetValue/SetValue and get their choice lists
 * from GetItemsSource and GetDisplayMemberPath. Choosing a task triggers LoadTaskInfo, which
 * reloads work types and variants and resets what depends on them. Each loader wraps its work in
 * an async lambda run as a fire-and-forget Action, sets IsBusy or IsLoading before starting and
 * clears it in finally. RequestMaintenance sends the request, uploads the file against the
 * request's generated id, then resets the form to its defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Lantano.Maintenance.Core.Services;
using Lantano.Maintenance.Core.Entities;
using System.IO;

namespace Lantano.Maintenance.Core.ViewModels
{
	public class RequestNewTaskViewModel
		: BaseViewModel, IValuePickerSource, IListValuePickerSource
	{
		/// <summary>
		/// These four lists are handed out by GetItemsSource as the same instances, so pickers see
		/// them fill and clear; they are filled only by the loaders below.
		/// </summary>
		private readonly List<Item> priorityList = new List<Item>();
		private readonly List<Item> workTypeList = new List<Item>();
		private readonly List<Item> workReasonList = new List<Item>();
		private readonly List<VariantItem> variantList = new List<VariantItem>();

		/// <summary>
		/// Set from the task's IsVariant attribute in LoadTaskInfo and cleared after a request is
		/// sent; CanUseVariant also needs variantList to be non-empty.
		/// </summary>
		private bool isVariant;
		/// <summary>
		/// Passed as the last argument of the service request and, when non-empty, makes
		/// MeasureInfo show the measure text with reportDocNo.
		/// </summary>
		private string reportTrId;
		private string reportDocNo;

		/// <summary>
		/// Установит параметры.
		/// </summary>
		/// <param name="trId">Идентификатор замера, по которому создается заявка.</param>
		/// <param name="taskParentPartId">Идентификатор родительской детали задания, с которым должна связаться заявка.</param>
		public void Init(string trId, string docNo, string taskParentPartId)
		{
			reportTrId = trId;
			reportDocNo = docNo;
			// Init only stores the values; they take effect when MeasureInfo is read and when
			// RequestMaintenance sends reportTrId.
			ReportTaskParentPartId = taskParentPartId;
		}

		public override void Refresh(bool isNew)
		{
			// Only a newly opened screen loads priorities; any other refresh keeps the current
			// state.
			if (!isNew)
				return;
			
			// An async lambda stored as Action runs synchronously up to its first await and is
			// never awaited by the caller, so every exception must be caught inside it and handed
			// to HandleException.
			Action action = new Action(async () =>
			{
				try
				{
					await Service.CheckAccessibility();
					
					//priorityList
					var list = await Service.GetPriorityList();
					foreach (var el in list)
					{
						var entity = new Item(el);
						priorityList.Add(entity);
						// The priority with ID "1" becomes the default selection;
						// RequestMaintenance resets to the same ID.
						if (entity.ID == "1")
							Priority = entity;
					}
					RaisePropertyChanged("Priority");
				}
				catch (Exception ex)
				{
					HandleException(ex, isNew);
				}
				finally
				{
					IsLoading = false;
				}
			});
			// Set before the call, because the lambda may yield at its first await and clear the
			// flag in finally later.
			IsLoading = true;
			action();
		}

		/// <summary>
		/// Выбранное задание.
		/// </summary>
		public TaskItem Task { get; private set; }

		/// <summary>
		/// Приоритет заявки.
		/// </summary>
		public Item Priority { get; private set; }

		/// <summary>
		/// Вид работы.
		/// </summary>
		public Item WorkType { get; private set; }

		/// <summary>
		/// Причина работы.
		/// </summary>
		public Item WorkReason { get; private set; }

		/// <summary>
		/// Заметка.
		/// </summary>
		public string Note { get; private set; }

		/// <summary>
		/// Неопределенная деталь (пользовательская).
		/// </summary>
		public DefinedPartEntity DefinedPart { get; private set; }

		/// <summary>
		/// Информация о замере.
		/// </summary>
		public string MeasureInfo
		{
			get
			{
				if (!string.IsNullOrEmpty(reportTrId))
					return CoreUtils.LocalizedStrings.RepMeasures + reportDocNo;
				return string.Empty;
			}
		}

		/// <summary>
		/// Идентификатор детализации замера, которой была присоединена эта заявка.
		/// </summary>
		public string ReportTaskParentPartId { get; private set; }

		/// <summary>
		/// Возможность использовать для замера конкретную деталь.
		/// </summary>
		public bool CanUseVariant
		{
			// False until a task with IsVariant has loaded at least one variant.
			get { return isVariant && variantList.Count > 0; }
		}

		/// <summary>
		/// Конкретная деталь.
		/// </summary>
		public VariantItem SelectedVariant { get; set; }

		/// <summary>
		/// Признак готовности задания к формированию.
		/// </summary>
		public bool IsReady
		{
			// Priority is not checked here; it holds the ID "1" default once Refresh has loaded
			// priorities.
			get { return Task != null && WorkType != null; }
		}

		/// <summary>
		/// Признак возможности выбора причины работы.
		/// </summary>
		public bool IsTask
		{
			get { return Task != null; }
		}

		/// <summary>
		/// Признак возможности определения неопределенной детали.
		/// </summary>
		public bool IsUndefPart { get; private set; }

		/// <summary>
		/// Признак возможности определения причины работы.
		/// </summary>
		public bool IsWorkType
		{
			get { return WorkType != null; }
		}

		/// <summary>
		/// Признак простоя.
		/// </summary>
		public bool IsDowntime { get; set; }

		/// <summary>
		/// Признак возможности определения простоя.
		/// </summary>
		public bool AllowDowntime { get; private set; }

		#region данные по загружаемому файлу
		private string fileName;
		private byte[] fileData;

		/// <summary>
		/// Имя прикрепленного файла и его размер.
		/// </summary>
		public string FileNameAndSize
		{
			get
			{
				if (!string.IsNullOrEmpty(fileName))
					return fileName + " (" + (Convert.ToDouble(fileData.Length) / 1024).ToString("# ##0.00") + " Kb)"; 
				return "";
			}
		}

		/// <summary>
		/// Загрузить файл для прикрепления к заявке.
		/// </summary>
		public void SetFile(string fileName, byte[] fileData)
		{
			this.fileName = fileName;
			this.fileData = fileData;
			// SetFile does not upload anything; the bytes are kept until RequestMaintenance sends
			// them.
			RaisePropertyChanged("FileNameAndSize");
		}

		#region загрузка файла с прогрессом
		private bool showProgress = false;
		private int progressValue = 0;

		public bool ShowProgress
		{
			get { return showProgress; }
			private set
			{
				showProgress = value;
				RaisePropertyChanged("ShowProgress");
			}
		}

		public int ProgressValue
		{
			get { return progressValue; }
			private set
			{
				progressValue = value;
				RaisePropertyChanged("ProgressValue");
			}
		}
		#endregion
		#endregion
		#region Блокировка кнопок

		/// <summary>
		/// These read IsBusy, so every loader re-raises them by name in its finally block after
		/// changing IsBusy.
		/// </summary>
		public bool EnableButton { get { return !IsBusy; } }

		public bool EnableWorkTypeButton
		{
			get { return !IsBusy && IsTask; }
		}
		public bool EnableWorkReasonButton
		{
			get { return !IsBusy && IsWorkType; }
		}

		#endregion

		#region private
		/// <summary>
		/// Загрузит данные по заданию: дополнительную информацию о задании, подходящие виды работы.
		/// </summary>
		/// <param name="taskId">Идентификатор задания.</param>
		private void LoadTaskInfo(string taskId)
		{
			// Task-dependent state is cleared synchronously, before the service calls, so nothing
			// from the previous task remains while the new one loads.
			WorkType = null;
			SelectedVariant = null;
			DefinedPart = null;
			workTypeList.Clear();
			variantList.Clear();
			Action action = new Action(async () =>
			{
				try
				{
					await Service.CheckAccessibility();
					
					// Загружаем информацию по заданию
					XElement xTask = await Service.GetTaskExtInfo(taskId);
					IsUndefPart = xTask.AttributeAsBool("IsUndefPart"); // Признак неопределенности детали задания
					isVariant = xTask.AttributeAsBool("IsVariant"); // Признак замены детали
					string partCirId = xTask.AttributeAsString("PartCirID"); // Идентификатор соответствующей детали задания
					AllowDowntime = xTask.AttributeAsBool("AllowDowntime"); // Разрешение использовать простой в заявке

					// Загружаем виды работ, доступные для задания
					workReasonList.Clear();
					WorkReason = null;
					var list = await Service.GetWorkTypeList(taskId);
					foreach (var el in list)
					{
						var entity = new Item(el);
						workTypeList.Add(entity);
						// The first work type flagged Def becomes the default; if none is flagged,
						// WorkType stays null and IsReady stays false.
						if (WorkType == null && el.AttributeAsBool("Def"))
							WorkType = entity;
					}

					if (isVariant)
					{
						// Загружаем список деталей замера для соответствующей детали задания
						var variants = await Service.GetVariantList(partCirId);
						foreach (var el in variants)
						{
							var entity = new VariantItem(el);
							variantList.Add(entity);
						}
					}
					
					// Notifications are raised only after every call succeeded; on failure the
					// lists stay cleared and the UI keeps its earlier values.
					RaisePropertyChanged("Task");
					RaisePropertyChanged("WorkType");
					RaisePropertyChanged("WorkReason");
					RaisePropertyChanged("IsReady");
					RaisePropertyChanged("IsTask");
					RaisePropertyChanged("IsWorkType");
					RaisePropertyChanged("IsUndefPart");
					RaisePropertyChanged("CanUseVariant");
					RaisePropertyChanged("AllowDowntime");
				}
				catch (Exception ex)
				{
					HandleException(ex, false);
				}
				finally
				{
					IsBusy = false;
					RaisePropertyChanged("EnableButton");
					RaisePropertyChanged("EnableWorkReasonButton");
					RaisePropertyChanged("EnableWorkTypeButton");
				}
			});
			IsBusy = true;
			action();
		}

		/// <summary>
		/// Загрузит список возможных причин для выбранного типа работы и выполнит их обработку (через параметр).
		/// </summary>
		/// <param name="successed"></param>
		public void LoadWorkReasonList(Action successed)
		{
			if (WorkType == null)
				return;
			// Reasons already loaded for the current work type are reused and successed runs
			// synchronously, without touching IsBusy.
			if (workReasonList.Count > 0)
			{
				successed();
				return;
			}

			Action action = new Action(async () =>
			{
				try
				{
					await Service.CheckAccessibility();
					
					// Needs Task to be set as well as WorkType; the work type picker is enabled
					// only once a task exists.
					var list = await Service.GetWorkReasonList(WorkType.ID, Task.ID);
					foreach (var el in list)
					{
						var entity = new Item(el);
						workReasonList.Add(entity);
					}
					// successed runs only after the list is filled; on an error it is not called.
					successed();
				}
				catch (Exception ex)
				{
					HandleException(ex, false);
				}
				finally
				{
					IsBusy = false;
					RaisePropertyChanged("EnableButton");
					RaisePropertyChanged("EnableWorkReasonButton");
					RaisePropertyChanged("EnableWorkTypeButton");
				}
			});
			IsBusy = true;
			action();
		}

		/// <summary>
		/// Создание новой заявки.
		/// </summary>
		/// <param name="successed">Выполнится при завершении без ошибок.</param>
		public void RequestMaintenance(Action successed)
		{
			Action action = new Action(async () =>
			{
				try
				{
					// The request id is made here so the attached file can be registered against
					// the same id after the request is sent.
					var reportID = Guid.NewGuid().ToString();
					await Service.CheckAccessibility();

					// Optional values go as null: no reason, no defined part, or no variant;
					// DefinedPart?.Quantity.ToString() yields null when no part is set.
					await Service.RequestMaintenance(reportID, Task.ID, Priority.ID, WorkType.ID, WorkReason?.ID, Note, DefinedPart?.ID, DefinedPart?.Quantity.ToString(), SelectedVariant?.ID, IsDowntime, reportTrId);
					
					#region регистрация привязанных файлов
					// The file is sent only after the request succeeded; the upload gets its own
					// id, and the progress callback updates ProgressValue.
					if (fileData != null)
					{
						try
						{
							ProgressValue = 0;
							ShowProgress = true;
							var uid = Guid.NewGuid().ToString();
							await Service.UploadFile(uid, fileData, p => ProgressValue = p);
							// The extension is passed without its leading dot; a file name with no
							// extension gives an empty one.
							await Service.RegisterDmsFile(reportID, uid, Path.GetFileNameWithoutExtension(fileName), Path.GetExtension(fileName).TrimStart('.'));
						}
						finally
						{
							// Hides the progress bar even when upload or registration throws; the
							// exception then reaches the outer catch and the form is not reset.
							ShowProgress = false;
						}
					}
					#endregion
					// Сбрасываем состояние вью модели
					Task = null;
					// Single needs exactly one priority with ID "1"; otherwise it throws into the
					// catch below, after the request was already sent.
					Priority = priorityList.Single(i => i.ID == "1");
					WorkType = null;
					WorkReason = null;
					Note = null;
					DefinedPart = null;
					SelectedVariant = null;
					IsUndefPart = false;
					isVariant = false;
					IsDowntime = false;
					workReasonList.Clear();
					fileName = null;
					fileData = null;

					RaisePropertyChanged("Task");
					RaisePropertyChanged("DefinedPart");
					RaisePropertyChanged("WorkType");
					RaisePropertyChanged("WorkReason");
					RaisePropertyChanged("Priority");
					RaisePropertyChanged("Note");
					RaisePropertyChanged("IsReady");
					RaisePropertyChanged("IsTask");
					RaisePropertyChanged("IsWorkType");
					RaisePropertyChanged("IsUndefPart");
					RaisePropertyChanged("SelectedVariant");
					RaisePropertyChanged("CanUseVariant");
					RaisePropertyChanged("IsDowntime");
					RaisePropertyChanged("FileNameAndSize");
					
					// Runs only on full success, after the reset notifications.
					successed();
				}
				catch (Exception ex)
				{
					HandleException(ex, false);
				}
				finally
				{
					IsBusy = false;
					RaisePropertyChanged("EnableButton");
					RaisePropertyChanged("EnableWorkReasonButton");
					RaisePropertyChanged("EnableWorkTypeButton");
				}
			});
			IsBusy = true;
			action();
		}
		#endregion

		#region IValuePickerSource
		public object GetValue(string valueName)
		{
			if (string.Compare(valueName, "Note", StringComparison.InvariantCultureIgnoreCase) == 0)
				return Note;
			// Reading CatQty needs a DefinedPart to be chosen first.
			if (string.Compare(valueName, "CatQty", StringComparison.InvariantCultureIgnoreCase) == 0)
				return DefinedPart.Quantity;
			if (string.Compare(valueName, "TaskID", StringComparison.InvariantCultureIgnoreCase) == 0)
				return Task?.ID;
			return null;
		}

		public ValuePickerResult SetValue(string valueName, object value)
		{
			if (string.Compare(valueName, "Note", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				Note = (string) value;
				RaisePropertyChanged("Note");
			}
			else if (string.Compare(valueName, "Priority", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				Priority = (Item) value;
				RaisePropertyChanged("Priority");
			}
			else if (string.Compare(valueName, "DefinedPart", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				DefinedPart = value as DefinedPartEntity;
				RaisePropertyChanged("DefinedPart");
			}
			else if (string.Compare(valueName, "CatQty", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				double qty;
				// A dot is swapped for the culture's decimal separator so that "1.5" also
				// parses where the comma is the separator. Negative values and text that does not
				// parse are rejected with a message, and nothing is stored.
				if (!double.TryParse(((string)value).Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out qty) || qty < 0)
				{
					return new ValuePickerResult(false, CoreUtils.LocalizedStrings.NaN);
				}
				DefinedPart.Quantity = qty;
				RaisePropertyChanged("DefinedPart");
			}
			else if (string.Compare(valueName, "WorkType", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				WorkType = (Item)value;
				// A new work type invalidates the cached reasons, so LoadWorkReasonList fetches
				// them again on the next request.
				workReasonList.Clear();
				WorkReason = null;
				RaisePropertyChanged("WorkReason");
				RaisePropertyChanged("WorkType");
				RaisePropertyChanged("IsWorkType");
			}
			else if (string.Compare(valueName, "WorkReason", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				WorkReason = (Item)value;
				RaisePropertyChanged("WorkReason");
			}
			else if (string.Compare(valueName, "Task", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				Task = (TaskItem) value;
				// LoadTaskInfo returns at once and loads in the background, so the success result
				// below comes before the task data is ready.
				LoadTaskInfo(Task.ID);
			}
			else if (string.Compare(valueName, "VariantList", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				SelectedVariant = value as VariantItem;
				RaisePropertyChanged("SelectedVariant");
			}

			// Every name other than an invalid CatQty reports success, including names that match
			// no branch.
			return new ValuePickerResult(true, "");
		}

		public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done) { }
		#endregion

		#region IListValuePickerSource
		/// <summary>
		/// Names are compared ignoring case, and each name here matches one in
		/// GetDisplayMemberPath; an unknown name gives null.
		/// </summary>
		public System.Collections.IList GetItemsSource(string valueName)
		{
			if (string.Compare(valueName, "VariantList", StringComparison.InvariantCultureIgnoreCase) == 0)
				return variantList;
			if (string.Compare(valueName, "Priority", StringComparison.InvariantCultureIgnoreCase) == 0)
				return priorityList;
			if (string.Compare(valueName, "WorkType", StringComparison.InvariantCultureIgnoreCase) == 0)
				return workTypeList;
			if (string.Compare(valueName, "WorkReason", StringComparison.InvariantCultureIgnoreCase) == 0)
				return workReasonList;
			return null;
		}

		public string GetDisplayMemberPath(string valueName)
		{
			// Variants are shown by LongName, the other lists by Name; an unknown name gives an
			// empty path.
			if (string.Compare(valueName, "VariantList", StringComparison.InvariantCultureIgnoreCase) == 0)
				return "LongName";
			if (string.Compare(valueName, "Priority", StringComparison.InvariantCultureIgnoreCase) == 0)
				return "Name";
			if (string.Compare(valueName, "WorkType", StringComparison.InvariantCultureIgnoreCase) == 0)
				return "Name";
			if (string.Compare(valueName, "WorkReason", StringComparison.InvariantCultureIgnoreCase) == 0)
				return "Name";
			return string.Empty;
		}
		#endregion
	}
}
