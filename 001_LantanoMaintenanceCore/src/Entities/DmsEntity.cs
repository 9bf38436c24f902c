/*
 * Models a document-management file read from an XML element and tracks its transfer state for
 * data binding through PropertyChanged notifications. DownloadFile first asks IDownloader whether
 * a copy with the same timestamped local name and size exists; if not, it prepares the file on the
 * web service and downloads it while registered with WorkInfo under parentId. UploadFile builds a
 * new item keyed by a fresh GUID, uploads the bytes, registers the file under parentId and copies
 * the server's timestamp and download flag back. Both start async local functions without awaiting
 * them and report outcomes only through their callbacks.
 */
using System;
using System.IO;
using System.Xml.Linq;
using MvvmCross.Platform;
using Lantano.Maintenance.Core.Services;

namespace Lantano.Maintenance.Core.Entities
{
    public class DmsEntity : BaseEntity
    {
        private bool showProgress;
        private int progressValue;
        private DateTime lastUpdate;
        private bool allowDownload;

        /// <summary>
        /// Used only by UploadFile, which fills the properties through their private setters before
        /// any transfer starts.
        /// </summary>
        private DmsEntity() { }

        /// <summary>
        /// Backing fields are set directly here, so no PropertyChanged fires while the entity is
        /// being built.
        /// </summary>
        public DmsEntity(XElement elem)
        {
            this.Id = elem.AttributeAsString("ID");
            this.Name = elem.AttributeAsString("Name");
            this.GroupName = elem.AttributeAsString("GroupName");
            this.Flag = elem.AttributeAsString("Flag");
            this.Size = elem.AttributeAsInt("Size");
            this.FileExt = elem.AttributeAsString("FileExt");

            this.lastUpdate = elem.AttributeAsDateTime("LastUpdated");
            this.allowDownload = elem.AttributeAsBool("AllowDownload");
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public DateTime LastUpdate
        {
            get => this.lastUpdate;
            private set
            {
                this.lastUpdate = value;
                // Only the formatted text is announced; LastUpdate itself raises no notification
                // of its own name.
                OnPropertyChanged(nameof(LastUpdateText));
            }
        }
        public string LastUpdateText => this.LastUpdate.ToString("d.M.yyyy HH:mm");

        public int Size { get; private set; }
        public string GroupName { get; private set; }
        public string Flag { get; private set; }
        public string FileExt { get; private set; }

        /// <summary>
        /// True only when no transfer is in progress and downloading is allowed.
        /// </summary>
        public bool ShowDownloadButton => !(this.showProgress || !this.allowDownload);

        public bool ShowProgress
        {
            get => this.showProgress;
            private set
            {
                this.showProgress = value;
                OnPropertyChanged(nameof(ShowProgress));
                // ShowDownloadButton is also announced because its value depends on showProgress.
                OnPropertyChanged(nameof(ShowDownloadButton));
            }
        }

        public int ProgressValue
        {
            get => this.progressValue;
            private set
            {
                this.progressValue = value;
                this.OnPropertyChanged(nameof(ProgressValue));
            }
        }

        /// <summary>
        /// Converts bytes to kilobytes before formatting with two decimals, e.g. a Size of 2048
        /// gives 2.
        /// </summary>
        public string SizeText => ((Convert.ToDouble(this.Size)) / 1024d).ToString("# ##0.00") + " Kb";

        public string FileName => this.Name + "." + this.FileExt;
        /// <summary>
        /// Embeds the timestamp in year, day, month, hour, minute, second order, so a newer
        /// LastUpdate produces a different local name and an older cached copy is not matched.
        /// </summary>
        public string LocalFileName => this.Name + "." + this.LastUpdate.ToString("yyyyddMMHHmmss") + "." + this.FileExt;

        public bool AllowDownload
        {
            get => this.allowDownload;
            private set
            {
                this.allowDownload = value;
                OnPropertyChanged(nameof(ShowDownloadButton));
            }
        }

        /// <summary>
        /// Returns at once; success gets true when a cached copy of matching name and size was
        /// found and nothing was transferred, false after a completed download; any exception goes
        /// to fail.
        /// </summary>
        public void DownloadFile(string parentId, Action<bool> success, Action<Exception> fail)
        {
            async void doAsync()
            {
                try
                {
                    var downloader = Mvx.Resolve<IDownloader>();
                    var fileExists = await downloader.IsFileAlreadyDownloaded(this.LocalFileName, this.Size);
                    if (!fileExists)
                    {
                        IMmsWebService service = Mvx.Resolve<IMmsWebService>();
                        await service.CheckAccessibility();
                        await service.PrepareDmsFile(this.Id, this.LocalFileName);
                        // Reset before showing progress so the bar starts at zero instead of a
                        // previous transfer's value.
                        this.ProgressValue = 0;
                        try
                        {
                            this.ShowProgress = true;
                            WorkInfo.Instance.Register(parentId, this);
                            await downloader.Download(Path.Combine(Settings.ServiceSite, "files"), this.LocalFileName, p => this.ProgressValue = p);
                        }
                        finally
                        {
                            // Runs even when the download throws, so the progress bar is hidden
                            // and the entry removed from WorkInfo before fail is called.
                            this.ShowProgress = false;
                            WorkInfo.Instance.Unregister(this);
                        }
                    }
                    success(fileExists);
                }
                catch (Exception ex)
                {
                    fail(ex);
                }
            }

            doAsync();
        }

        /// <summary>
        /// Returns the new item immediately, before the upload finishes, so the caller can show it
        /// and bind to its progress; the GUID Id keys both the upload and the registration under
        /// parentId.
        /// </summary>
        public static DmsEntity UploadFile(string parentId, string fileName, string fileExt, byte[] fileData, Action<DmsEntity> successed, Action<string, DmsEntity> failed)
        {
            var item = new DmsEntity() { Id = Guid.NewGuid().ToString(), Name = fileName, FileExt = fileExt, Size = fileData.Length, LastUpdate = DateTime.Now };
            async void doAsync()
            {
                try
                {
                    IMmsWebService service = Mvx.Resolve<IMmsWebService>();
                    await service.CheckAccessibility();
                    item.ProgressValue = 0;
                    item.ShowProgress = true;
                    WorkInfo.Instance.Register(parentId, item);
                    try
                    {
                        await service.UploadFile(item.Id, fileData, p => item.ProgressValue = p);
                        var res = await service.RegisterDmsFile(parentId, item.Id, fileName, fileExt);
                        // The server response replaces the provisional local timestamp and sets
                        // the download flag, which refreshes ShowDownloadButton.
                        item.LastUpdate = res.AttributeAsDateTime("LastUpdated");
                        item.AllowDownload = res.AttributeAsBool("AllowDownload");
                    }
                    finally
                    {
                        WorkInfo.Instance.Unregister(item);
                        item.ShowProgress = false;
                    }
                    successed(item);
                }
                catch (Exception ex)
                {
                    // The string produced by CoreUtils.HandleException is forwarded to failed
                    // together with the item.
                    CoreUtils.HandleException(ex, s => failed(s, item));
                }
            }
            doAsync();

            return item;
        }
    }
}
