// Stand-in for the Java classes (Mono.Android's Java.IO, Java.Util, Java.Util.Zip) the app calls:
// writers write to the .NET stream under them, ZipInputStream hands on to System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Java.IO
{
    public class File
    {
        readonly string path;
        public File(string path) { this.path = path; }
        public override string ToString() => path;
    }

    /// <summary>Characters go out as UTF-8, Java's default charset.</summary>
    public abstract class Writer : IDisposable
    {
        internal TextWriter Out;
        public void Write(string str) => Out.Write(str);
        public void Flush() => Out.Flush();
        public void Close() => Out.Dispose();
        public void Dispose() => Close();
    }

    public class OutputStreamWriter : Writer
    {
        public OutputStreamWriter(Stream stream) { Out = new StreamWriter(stream, new UTF8Encoding(false)); }
    }

    /// <summary>The writer under it buffers already; this one only passes on.</summary>
    public class BufferedWriter : Writer
    {
        public BufferedWriter(Writer writer) { Out = writer.Out; }
    }
}

namespace Java.Util
{
    public sealed class UUID
    {
        readonly Guid guid;
        UUID(Guid guid) { this.guid = guid; }
        public static UUID FromString(string name) => new UUID(Guid.Parse(name));
        public override string ToString() => guid.ToString();
    }
}

namespace Java.Util.Zip
{
    public class ZipEntry
    {
        internal ZipEntry(string name) { Name = name; }
        public string Name { get; }
    }

    public class ZipInputStream : IDisposable
    {
        readonly ZipArchive zip;
        int next;
        Stream entry;

        public ZipInputStream(Stream input) { zip = new ZipArchive(input, ZipArchiveMode.Read); }

        /// <summary>Moves to the next entry; null after the last.</summary>
        public ZipEntry NextEntry
        {
            get
            {
                entry?.Dispose();
                entry = null;
                if (next >= zip.Entries.Count) return null;
                ZipArchiveEntry e = zip.Entries[next++];
                entry = e.Open();
                return new ZipEntry(e.FullName);
            }
        }

        /// <summary>Bytes of the current entry; -1 at its end.</summary>
        public int Read(byte[] buffer)
        {
            int n = entry == null ? 0 : entry.Read(buffer, 0, buffer.Length);
            return n == 0 ? -1 : n;
        }

        public void Close()
        {
            entry?.Dispose();
            zip.Dispose();
        }

        public void Dispose() => Close();
    }
}
