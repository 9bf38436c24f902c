/*
 * Describes one downloadable new version read from an XML element and runs its download with
 * progress reporting. The constructor resolves the downloader and reads the version and size.
 * FileName is built from the version by the downloader, and the same name is used both to ask
 * whether the file is already present and to fetch it. DownloadNewVersion first has the web
 * service prepare the file, then downloads it while ProgressValue and ShowProgress raise change
 * notifications for a bound view.
 */
namespace Lantano.Maintenance.Core.Entities
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using Services;
    using MvvmCross.Platform;

    public class NewVersionEntity : BaseEntity
    {
        private readonly IDownloader downloader;
        private readonly string version;
        private bool showProgress;
        private int progressValue;

        private NewVersionEntity()
            : base()
        {
        }

        public NewVersionEntity(XElement elem)
            : base()
        {
            downloader = Mvx.Resolve<IDownloader>();
            version = elem.AttributeAsString("Version");
            Size = elem.AttributeAsInt("Size");
        }

        public int Size { get; private set; }

        public string SizeText
        {
            // Size is divided by 1024 and formatted with "# ##0", in which the space is a literal;
            // for example 2097152 gives 2048, shown as "2 048 Kb".
            get { return $"{(Convert.ToDouble(Size) / 1024.0).ToString("# ##0")} Kb"; }
        }

        public bool ShowProgress
        {
            get
            {
                return showProgress;
            }

            private set
            {
                showProgress = value;
                OnPropertyChanged("ShowProgress");
            }
        }

        public int ProgressValue
        {
            get
            {
                return progressValue;
            }

            private set
            {
                progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        public string FileName => downloader.ComposeVersionFileName(version);

        public string VersionText => string.Format(CoreUtils.LocalizedStrings.NewVersion, SizeText);

        public async Task<bool> IsFileAlreadyDownloaded()
        {
            // The downloader receives the expected Size as well as the composed file name.
            return await downloader.IsFileAlreadyDownloaded(FileName, Size);
        }

        public async Task DownloadNewVersion()
        {
            // The file is prepared on the service before any progress is shown, so if this call
            // throws, ShowProgress is never turned on.
            var service = Mvx.Resolve<IMmsWebService>();
            await service.PrepareNewVersionFile(FileName);

            // Progress is reset to 0 before the indicator appears, so an earlier run's value is
            // not shown at the start.
            ProgressValue = 0;
            ShowProgress = true;
            try
            {
                // The callback is invoked by the downloader with each progress value, and every
                // value raises ProgressValue's change notification.
                await downloader.Download(Path.Combine(Settings.ServiceSite, "files"), FileName, value =>
                {
                    ProgressValue = value;
                });
            }
            finally
            {
                // Runs even when Download throws, so the indicator is always hidden; the exception
                // still reaches the caller.
                ShowProgress = false;
            }
        }
    }
}
