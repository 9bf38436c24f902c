/*
 * Downloads a file from a base URI into the public Downloads folder on a background thread and
 * reports percent progress. It also checks whether a file of the expected size is already there,
 * deleting a file of any other size.
 */
using Android.OS;
using Lantano.Maintenance.Core.Services;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Lantano.Maintenance.Droid
{
    internal class Downloader : IDownloader
    {
        public string ComposeVersionFileName(string minorVerNo)
        {
            // For example, minor version "28" gives "MMSv28.apk".
            return "MMSv" + minorVerNo + ".apk";
        }

        public async Task Download(string uri, string fileName, Action<int> setProgress)
        {
            await Task.Run(() =>
            {
                Java.IO.File SDCardRoot = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
                _ = SDCardRoot.Mkdirs();
                int bytesRead;
                int progress = 0;

                // Only the file name is escaped; Path.Combine appends it to the base URI, adding a
                // separator if the URI lacks one.
                Java.Net.URL url = new(Path.Combine(uri, Uri.EscapeDataString(fileName)));
                Java.Net.URLConnection urlConnection = url.OpenConnection();
                urlConnection.Connect();

                // The length is -1 when the server does not send it; the stream then keeps its
                // default buffer and no progress is reported.
                int totalSize = urlConnection.ContentLength;
                // With a known length, the buffered stream's buffer is sized to the whole content.
                Java.IO.BufferedInputStream inStream = totalSize > 0 ? new(url.OpenStream(), totalSize) : new(url.OpenStream());

                Java.IO.FileOutputStream outStream = new(Path.Combine(SDCardRoot.AbsolutePath, fileName));
                byte[] buffer = new byte[1024];
                while ((bytesRead = inStream.Read(buffer)) != -1)
                {
                    progress += bytesRead;
                    if (totalSize > 0)
                        setProgress(Convert.ToInt32((Convert.ToDouble(progress) / totalSize) * 100));
                    outStream.Write(buffer, 0, bytesRead);
                }

                outStream.Flush();
                outStream.Close();
                inStream.Close();
            });
        }

        public async Task<bool> IsFileAlreadyDownloaded(string fileName, int size)
        {
            return await Task.Run(() =>
            {
                string SDCardRoot = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
                string filePath = Path.Combine(SDCardRoot, fileName);

                if (!File.Exists(filePath))
                {
                    return false;
                }
                // Only an exact byte-length match counts as already downloaded. A file of any
                // other size is deleted and false is returned.
                if (new FileInfo(filePath).Length == size)
                {
                    return true;
                }

                File.Delete(filePath);
                return false;
            });
        }
    }
}
