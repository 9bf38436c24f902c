/*
 * Wraps calls to the resolved IMmsWebService, turning the XElement rows it returns into entity
 * objects, and holds small parsing helpers. Two calling styles exist. The callback methods start
 * an async lambda, usually check accessibility first, and report through success or fail
 * callbacks, routing exceptions through HandleException. The Task-returning methods skip the
 * accessibility check and let exceptions reach the awaiting caller. HandleException records in the
 * shared IsReturningToRoot flag whether the last handled error was a FatalException, GetNotifList
 * keeps its polling state in Settings, and CheckLastMetrics needs LocalizedStrings assigned before
 * it runs.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using Plugin.Settings;
using MvvmCross.Platform;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.Services;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Lantano.Maintenance.Core
{
    public sealed class CoreUtils
    {

        /// <summary>
        /// Normalizes a GUID string to the lowercase dashed 36-character form. Null or empty gives
        /// an empty string. Any other length, or a 38-character value without both braces, comes
        /// back unchanged and not lowercased.
        /// </summary>
        public static string CheckGuid(string guid)
        {
            if (string.IsNullOrEmpty(guid))
                return string.Empty;
            // Dashes are inserted from the highest index down so each earlier index still points
            // into the unchanged prefix; for example "0123456789ABCDEF0123456789ABCDEF" becomes
            // "01234567-89ab-cdef-0123-456789abcdef".
            if (guid.Length == 32)
                return guid.ToLower().Insert(20, "-").Insert(16, "-").Insert(12, "-").Insert(8, "-");
            // A braced value keeps only the 36 characters between the braces, lowercased.
            if (guid.Length == 38 && guid.StartsWith("{") && guid.EndsWith("}"))
                return guid.Substring(1, 36).ToLower();
            return guid;
        }

        public static double StringToDouble(String value, Double def = 0)
        {
            if (String.IsNullOrWhiteSpace(value))
                return def;
            return Convert.ToDouble(value.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
        }

        #region Bussiness logic

        /// <summary>
        /// Returns at once because the lambda runs as an async void delegate, so success or fail is
        /// invoked later from its continuation. A null pattern stays null through the ?. call and
        /// is passed on as null.
        /// </summary>
        public static void SearchCatalog(string pattern, string locId, string cirId, bool onStockOnly, Action<List<DefinedPartEntity>> success, Action<string> fail)
        {
            new Action(async () =>
            {
                try
                {
                    IMmsWebService service = Mvx.Resolve<IMmsWebService>();
                    await service.CheckAccessibility();
                    var children = await service.SearchCatalog(pattern?.Trim(), locId, cirId, onStockOnly);
                    List<DefinedPartEntity> list = new List<DefinedPartEntity>();
                    foreach (XElement el in children)
                    {
                        list.Add(new DefinedPartEntity(el));
                    }
                    success(list);
                }
                catch (Exception ex)
                {
                    HandleException(ex, fail);
                }
            })();
        }

        /// <summary>
        /// Same shape as SearchCatalog, but the service is resolved before the lambda starts.
        /// Because pattern.Trim() runs inside the try, a null pattern ends in the fail callback
        /// rather than reaching the service.
        /// </summary>
        public static void SearchCir(string pattern, Action<List<Item>> success, Action<string> fail)
        {
            List<Item> result = new List<Item>();
            IMmsWebService service = Mvx.Resolve<IMmsWebService>();
            new Action(async () =>
            {
                try
                {
                    await service.CheckAccessibility();
                    var children = await service.SearchCir(pattern.Trim());
                    foreach (XElement el in children)
                    {                        
                        result.Add(new Item(el));
                    }

                    success(result);
                }
                catch (Exception ex )
                {
                    HandleException(ex, fail);
                }
            })();
        }

        /// <summary>
        /// Validates a typed meter value synchronously and calls exactly one of success or fail
        /// before returning. The checks run in order: empty text, then unparsable text, then the
        /// no-decrease check, which applies only to readings that are not rank readings.
        /// </summary>
        public static void CheckLastMetrics(String value, MetricsReading reading, Action<double> success, Action<string> fail)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                fail(LocalizedStrings.ValueEmpty);
                return;
            }

            double numericValue;
            // The '.' is swapped for the culture's decimal separator before parsing.
            if (!Double.TryParse(value.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out numericValue))
            {
                fail(LocalizedStrings.NaN);
                return;
            }

            // Values that are not readings, and rank readings, skip the comparison with the
            // previous value.
            if (!reading.IsReading || reading.IsRankReading)
            {
                success(numericValue);
                return;
            }

            
            // Equal values pass; with PrevValue 120, "119.5" fails with a message containing 120,
            // while "120" succeeds.
            if (reading.PrevValue > numericValue)
            {
                fail(string.Format(LocalizedStrings.NumGreatherThan, reading.PrevValue));
                return;
            }

            success(numericValue);
        }
        #endregion
        #region Web service
        /// <summary>
        /// The Task-returning methods below call the service directly without CheckAccessibility,
        /// so any exception reaches whoever awaits them.
        /// </summary>
        public static async Task<string> GetTreeRoot()
        {
            IMmsWebService service = Mvx.Resolve<IMmsWebService>();
            return await service.GetTreeRoot();
        }

        public static async Task<IList<Item>> GetChildItemList(string parentId)
        {
            IMmsWebService service = Mvx.Resolve<IMmsWebService>();
            var children = await service.GetChildItemList(parentId);
            var list = new List<Item>();
            foreach (XElement el in children)
            {
                list.Add(new Item(el));
            }
            return list;
        }

        public static async Task<IList<TaskItem>> GetChildTaskList(string parentId)
        {
            IMmsWebService service = Mvx.Resolve<IMmsWebService>();
            var children = await service.GetChildTaskList(parentId);
            var list = new List<TaskItem>();
            foreach (XElement el in children)
            {
                list.Add(new TaskItem(el));
            }
            return list;
        }

        /// <summary>
        /// Returns the ID attribute of each returned element, in the order the service sends them.
        /// </summary>
        public static async Task<IList<string>> GetCirParentList(string id)
        {
            IMmsWebService service = Mvx.Resolve<IMmsWebService>();
            var children = await service.GetCirParentList(id);
            var list = new List<string>();
            foreach (XElement el in children)
            {
                list.Add(el.AttributeAsString("ID"));
            }
            return list;
        }

        public static async Task<IList<string>> GetCirParentListWithTop(string id, string topId)
        {
            IMmsWebService service = Mvx.Resolve<IMmsWebService>();
            var children = await service.GetCirParentListWithTop(id, topId);
            var list = new List<string>();
            foreach (XElement el in children)
            {
                list.Add(el.AttributeAsString("ID"));
            }
            return list;
        }

        public static async Task<string> GetItemPath(string parentId)
        {
            IMmsWebService service = Mvx.Resolve<IMmsWebService>();
            return await service.GetItemPath(parentId);
        }

        /// <summary>
        /// Only a 36-character id, the dashed form CheckGuid produces, is sent to the service; null
        /// or any other length returns null without a call.
        /// </summary>
        public static async Task<Item> VerifyCir(String id)
        {
            if(id?.Length != 36 )
                return null;

            IMmsWebService service = Mvx.Resolve<IMmsWebService>();
            XElement info = await service.IsCirValid(id);
            // The IsTask attribute selects TaskItem, which is returned typed as Item; a null reply
            // gives null.
            return info != null ? (info.AttributeAsBool("IsTask") ? new TaskItem(info) : new Item(info)) : null;
        }

        public static async Task<LocationItem> GetLocationByID(String id)
        {
            if (id?.Length != 36)
                return null;

            IMmsWebService service = Mvx.Resolve<IMmsWebService>();
            XElement info = await service.GetLocationByID(id);
            return info != null ? new LocationItem(info) : null;
        }

        public static async Task<IList<Person>> GetApprovingPersonList(string id, bool start)
        {
            IMmsWebService service = Mvx.Resolve<IMmsWebService>();
            var children = await service.GetApprovingPersonList(id, start);

            var list = new List<Person>();
            foreach (XElement el in children)
            {
                list.Add(new Person(el));
            }
            return list;

        }
        #endregion

        public static async Task CheckAccessibility()
        {
            IMmsWebService service = Mvx.Resolve<IMmsWebService>();
            await service.CheckAccessibility();
        }

        /// <summary>
        /// Failures are swallowed, so successed is not called when the accessibility check or the
        /// service throws.
        /// </summary>
        public static void LoadDefaultLocation(string catID, string serialNo, Action<LocationItem> successed)
        {
            new Action(async () =>
            {
                try
                {
                    IMmsWebService service = Mvx.Resolve<IMmsWebService>();
                    await service.CheckAccessibility();
                    LocationItem location = await service.GetDefaultLocation(catID, serialNo);
                    successed(location);
                }
                catch
                {
                    // do nothing
                }
            })();
        }

        public static void LoadLocationList(int flag, Action<List<LocationItem>> successed, Action<string> failed, string catID = null, string serialNo = null)
        {
            new Action(async () =>
            {
                try
                {
                    IMmsWebService service = Mvx.Resolve<IMmsWebService>();
                    await service.CheckAccessibility();
                    var children = await service.GetLocationList(flag, catID, serialNo);
                    List<LocationItem> list = new List<LocationItem>();
                    foreach (XElement el in children)
                    {
                        LocationItem location = new LocationItem(el);
                        list.Add(location);
                    }
                    successed(list);
                }
                catch (Exception ex)
                {
                    HandleException(ex, failed);
                }
            })();
        }


        /// <summary>
        /// Keeps or clears the caller's location without returning anything. With no current
        /// location it loads the default only when loadDefaultLocation is set. Otherwise it fetches
        /// the location list for flag, catID and serialNo, and if currentLocation.ID is not among
        /// the entries it calls setLocation(null). Errors during the fetch leave the location
        /// unchanged.
        /// </summary>
        public static void CheckLocation(string catID, LocationItem currentLocation, string serialNo
            , bool loadDefaultLocation, int flag, Action<LocationItem> setLocation)
        {
            if (currentLocation == null)
            {
                if (loadDefaultLocation)
                { 
                    LoadDefaultLocation(catID, serialNo, setLocation);
                }
            }
            else
            {
                new Action(async () =>
                {
                    try
                    {
                        IMmsWebService service = Mvx.Resolve<IMmsWebService>();
                        var children = await service.GetLocationList(flag, catID, serialNo);
                        foreach (XElement el in children)
                        {
                            LocationItem location = new LocationItem(el);
                            if (location.ID == currentLocation.ID)
                            {
                                // A match leaves the location as it is and skips the clear below.
                                return;
                            }
                        }
                        setLocation(null);
                    }
                    catch
                    {
                        // do nothing
                    }
                })();

            }
        }

        public static void LoadPersonBarCode(string resID, Action<string> successed, Action<string> failed)
        {
            new Action(async () =>
            {
                try
                {
                    IMmsWebService service = Mvx.Resolve<IMmsWebService>();
                    await service.CheckAccessibility();
                    string barCode = await service.GetPersonBarCode(resID);
                    successed(barCode);
                }
                catch (Exception ex)
                {
                    HandleException(ex, failed);
                }
            })();
        }

        public static void LoadPersonList(string searchPattern, Action<List<Person>> successed, Action<string> failed)
        {
            new Action(async () =>
            {
                try
                {
                    IMmsWebService service = Mvx.Resolve<IMmsWebService>();
                    await service.CheckAccessibility();
                    var children = await service.GetResourceList(Person.FilterFlag.WithLocationOnly, searchPattern);
                    List<Person> list = new List<Person>();
                    foreach (XElement el in children)
                    {
                        Person person = new Person(el);
                        list.Add(person);
                    }
                    successed(list);
                }
                catch (Exception ex)
                {
                    HandleException(ex, failed);
                }
            })();
        }

        public static void FindMaterialItem(string cirID, Action<Item> successed, Action<string> failed)
        {
            new Action(async () =>
            {
                try
                {
                    IMmsWebService service = Mvx.Resolve<IMmsWebService>();
                    await service.CheckAccessibility();
                    Item item = await service.GetMaterialItem(cirID);
                    successed(item);
                }
                catch (Exception ex)
                {
                    HandleException(ex, failed);
                }
            })();
        }

        /// <summary>
        /// Polls for notifications at most once per 1.5 minutes of local time; inside that window
        /// it returns an empty list without calling the service. LastNotifyCheckLocal reads as
        /// DateTime.MinValue when nothing is stored, so the first call always queries.
        /// </summary>
        public static async Task<IList<StartTaskEntity>> GetNotifList()
        {
            List<StartTaskEntity> list = new List<StartTaskEntity>();
            // For example, after a check at 10:00:00, a call at 10:01:00 sees 1.0 minute and skips
            // the query, while a call at 10:01:40 sees about 1.67 minutes and queries.
            if (DateTime.Now.Subtract(Settings.LastNotifyCheckLocal).TotalMinutes > 1.5 )
            {
                IMmsWebService service = Mvx.Resolve<IMmsWebService>();
                string lastNotifyCheck = Settings.LastNotifyCheck;
                // The stored server-side marker is sent back; it is empty after DoNotification is
                // switched on, since that setter clears it.
                XElement works = await service.GetNotifList(lastNotifyCheck);
                foreach (XElement el in works.Elements("row"))
                {
                    // Each row becomes a StartTaskEntity with a no-op callback.
                    list.Add(new StartTaskEntity(el, false, (msg, ok) => { }, null));
                }

                // Both markers are updated only after a successful reply, so if the service throws
                // they keep their old values and the next call retries.
                Settings.LastNotifyCheck = works.AttributeAsString("CheckTime");
                Settings.LastNotifyCheckLocal = DateTime.Now;
            }            
            return list;
        }


        /// <summary>
        /// Static and shared by every caller; HandleException overwrites it on each handled error.
        /// </summary>
        public static bool IsReturningToRoot { get; set; }

        /// <summary>
        /// Must be assigned before CheckLastMetrics runs, since that method reads its message texts
        /// from here.
        /// </summary>
        public static ILocalizedStrings LocalizedStrings { get; set; }

        /// <summary>
        /// Sets IsReturningToRoot to true for a FatalException and to false for any other
        /// exception. It then shows the inner exception's message when there is one, and otherwise
        /// the exception's own message.
        /// </summary>
        internal static void HandleException(Exception x, Action<string> showMessage)
        {
            IsReturningToRoot = x is FatalException;
            showMessage(x.InnerException?.Message ?? x.Message);
        }
    }
}
