// Stands in for the Java bindings of Mono.Android (Java.Lang, Java.IO, Java.Net) that the Droid code calls.
using System;
using System.IO;
using System.Net.Http;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { }
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message) { }

        public void PrintStackTrace() => Console.Error.WriteLine(this);
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }
}

namespace Java.Net
{
    public class MalformedURLException : Java.IO.IOException
    {
        public MalformedURLException(string message) : base(message) { }
    }

    public class URL : Java.Lang.Object
    {
        readonly Uri uri;

        public URL(string spec)
        {
            if (!Uri.TryCreate(spec, UriKind.Absolute, out uri))
                throw new MalformedURLException("no protocol: " + spec);
        }

        public URLConnection OpenConnection() => new URLConnection(uri);
    }

    public class URLConnection : Java.Lang.Object
    {
        static readonly HttpClient http = new HttpClient();
        readonly Uri uri;

        internal URLConnection(Uri uri) { this.uri = uri; }

        /// <summary>
        /// Reads the whole answer of a GET, as Android's connection does when its stream is read; an error answer or
        /// no connection throws an IOException, as there.
        /// </summary>
        public Stream InputStream
        {
            get
            {
                try { return new MemoryStream(http.GetByteArrayAsync(uri).GetAwaiter().GetResult()); }
                catch (HttpRequestException e) { throw new Java.IO.IOException(e.Message); }
            }
        }
    }
}
