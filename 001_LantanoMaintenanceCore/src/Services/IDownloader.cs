/*
 * Downloads files with integer progress callbacks and checks whether a file of given name and size
 * already exists.
 */
using System;
using System.Threading.Tasks;

namespace Lantano.Maintenance.Core.Services
{
    public interface IDownloader
    {
        string ComposeVersionFileName(string minorVerNo);
        Task Download(string uri, string fileName, Action<int> setProgress);

        Task<bool> IsFileAlreadyDownloaded(string fileName, int size);
    }
}
