// Replacement of Plugin.FilePicker: the platform (the device stand-in) chooses the file through
// CrossFilePicker.ChooseFile; the picker reads it into a FileData.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public interface IFilePicker
    {
        /// <summary>Null when the user cancels.</summary>
        Task<FileData> PickFile(string[] allowedTypes);
    }

    public class FileData
    {
        public FileData(string filePath, byte[] dataArray)
        {
            FilePath = filePath;
            FileName = Path.GetFileName(filePath);
            DataArray = dataArray;
        }

        public byte[] DataArray { get; }
        public string FileName { get; }
        public string FilePath { get; }
    }
}

namespace Plugin.FilePicker
{
    public class CrossFilePicker : IFilePicker
    {
        /// <summary>Set by the platform: given the allowed MIME types, returns the chosen file's path, or null on cancel.</summary>
        public static Func<string[], Task<string>> ChooseFile { get; set; }

        public static IFilePicker Current { get; } = new CrossFilePicker();

        public async Task<FileData> PickFile(string[] allowedTypes)
        {
            var path = ChooseFile == null ? null : await ChooseFile(allowedTypes);
            return path == null ? null : new FileData(path, await File.ReadAllBytesAsync(path));
        }
    }
}
