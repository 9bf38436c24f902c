// Stands in for the Java runtime bindings of Mono.Android (Java.Lang, Java.IO, Java.Net, Java.Util, Java.Security):
// called members only. Java.Net.URL does real HTTP over System.Net.Http; Java.IO works on the local file system.
using System;
using System.IO;
using System.Net.Http;

namespace Java.Lang
{
    /// <summary>Root of the Java-bound types.</summary>
    public class Object
    {
        public Class Class => Class.FromType(GetType());
    }

    public sealed class Class : Object
    {
        Class(Type type) { Type = type; }

        /// <summary>The .NET type behind the Java class.</summary>
        public Type Type { get; }

        public static Class FromType(Type type) => new Class(type);
    }

    public sealed class Integer : Object
    {
        readonly int value;

        public Integer(int value) { this.value = value; }

        public int IntValue() => value;

        public override string ToString() => value.ToString();
    }

    public class IllegalStateException : System.Exception
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class IllegalArgumentException : System.Exception
    {
        public IllegalArgumentException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname) { AbsolutePath = System.IO.Path.GetFullPath(pathname); }

        public string AbsolutePath { get; }

        public bool Mkdirs()
        {
            if (Directory.Exists(AbsolutePath))
                return false;
            Directory.CreateDirectory(AbsolutePath);
            return true;
        }
    }

    public class IOException : System.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class BufferedInputStream : Java.Lang.Object
    {
        readonly Stream stream;

        public BufferedInputStream(Stream @in, int size) { stream = new BufferedStream(@in, Math.Max(size, 1)); }

        public BufferedInputStream(Stream @in) : this(@in, 8192) { }

        /// <summary>Bytes read, or -1 at the end of the stream.</summary>
        public int Read(byte[] buffer)
        {
            // An empty buffer also gives -1 here, unlike Java, where read returns 0 for a
            // zero-length array.
            int n = stream.Read(buffer, 0, buffer.Length);
            return n == 0 ? -1 : n;
        }

        public void Close() => stream.Dispose();
    }

    public class FileOutputStream : Java.Lang.Object
    {
        readonly FileStream stream;

        public FileOutputStream(string name) { stream = new FileStream(name, FileMode.Create, FileAccess.Write); }

        public void Write(byte[] buffer, int offset, int count) => stream.Write(buffer, offset, count);

        public void Flush() => stream.Flush();

        public void Close() => stream.Dispose();
    }
}

namespace Java.Net
{
    /// <summary>HTTP GET over System.Net.Http. A 404 answer throws Java.IO.FileNotFoundException as Java does.</summary>
    public class URL : Java.Lang.Object
    {
        static readonly HttpClient client = new HttpClient();
        readonly string spec;

        public URL(string spec) { this.spec = spec; }

        public URLConnection OpenConnection() => new HttpURLConnection(this);

        public Stream OpenStream() => Get().Content.ReadAsStream();

        internal HttpResponseMessage Get()
        {
            var response = client.Send(new HttpRequestMessage(HttpMethod.Get, spec), HttpCompletionOption.ResponseHeadersRead);
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                throw new Java.IO.FileNotFoundException(spec);
            if (!response.IsSuccessStatusCode)
                throw new Java.IO.IOException("HTTP " + (int)response.StatusCode + " " + spec);
            return response;
        }
    }

    public abstract class URLConnection : Java.Lang.Object
    {
        public abstract void Connect();

        public abstract int ContentLength { get; }
    }

    public class HttpURLConnection : URLConnection
    {
        readonly URL url;
        HttpResponseMessage response;

        internal HttpURLConnection(URL url) { this.url = url; }

        public override void Connect()
        {
            // A 404 or other error status throws as soon as the response is fetched, so Connect
            // and ContentLength throw too, while Java's HttpURLConnection leaves those errors to
            // the reading of the body.
            if (response == null)
                response = url.Get();
        }

        /// <summary>-1 when the server sends no length.</summary>
        public override int ContentLength
        {
            get
            {
                Connect();
                // A length above int.MaxValue wraps in this cast, unlike Java, whose
                // getContentLength gives -1 for it.
                return (int)(response.Content.Headers.ContentLength ?? -1);
            }
        }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language) { Language = language; }

        public string Language { get; }
    }
}

namespace Java.Security
{
    /// <summary>The app imports Java.Security without using a type from it.</summary>
    internal static class NamespaceMarker { }
}
