/*
 * Provides a TCP request/response client, a gzip-plus-base64 string encoder and a file logger that
 * starts a new file each day. CommsSpare opens one connection per call: ExecuteTextCommand
 * connects, SendString writes a framed ASCII request, and RecvString reads a framed reply through
 * GetString, GetInteger and GetData. A finally block then closes the stream. LastError is shared
 * by these steps and holds the reason for the latest failure. UpdateStatus reports connection
 * attempts and ProgressPercent reports read progress to subscribers. Logger instances that are
 * handed the same lock object take turns when appending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace LanvaTix.Data
{
    internal class CommsSpare
    {
        public delegate void UpdateStatusEventHandler(string message);
        public event UpdateStatusEventHandler UpdateStatus;

        public delegate void ProgressPercentEventHandler(int percent);
        public event ProgressPercentEventHandler ProgressPercent;

        private string hostURL;
        public string HostURL
        {
            get { return hostURL; }
            set
            {
                if (value != hostURL)
                {
                    hostURL = value;
                }
            }
        }

        private int hostPort;
        public int HostPort
        {
            get { return hostPort; }
            set
            {
                hostPort = value;
            }
        }

        /// <summary>
        /// SendString and RecvString reset this at the start of each call, and failures in
        /// SendString, GetInteger and Close overwrite it, so it describes only the most recent
        /// failing step.
        /// </summary>
        public string LastError = "";

        /// <summary>
        /// Rejects an empty URL or port 0 up front; a null URL passes this check because only
        /// string.Empty is compared.
        /// </summary>
        public CommsSpare(string url, int port)
        {
            if (url == string.Empty)
                throw new Exception("Comms: blank URL is illegal.");
            if (port == 0)
                throw new Exception("Comms: port 0 is illegal.");

            hostURL = url;
            hostPort = port;
        }

        /// <summary>
        /// Returns the reply body, or an empty string when the reply length is zero, unparsable, or
        /// 50000 or more. It returns "Failed: " plus LastError when the request could not be
        /// written. If the connection fails, GetStream returns null, ns.Write throws inside
        /// SendString's try block, and the result is "Failed: " with that exception's message. Read
        /// timeouts from GetData are not caught here and reach the caller after the finally block
        /// has closed the stream.
        /// </summary>
        public async Task<string> ExecuteTextCommand(string commandString, string value)
        {
            var stream = await GetStream(hostURL);

            try
            {
                if (SendString(stream, commandString, value))
                {
                    return await RecvString(stream);
                }
                else
                {
                    return "Failed: " + LastError;
                }
            }
            finally
            {
                // Runs whether the exchange succeeded or threw, so each command gets a connection
                // of its own.
                Close(stream);
            }
        }

        public void Close(NetworkStream stream)
        {
            try
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (Exception e)
            {
                LastError = e.ToString();
            }
        }


        private bool SendString(NetworkStream ns, string prefix, string messageObject)
        {
            LastError = "";
            if (prefix == null)
            {
                LastError = "null prefix";
                return false;
            }

            if (prefix.Length < 1)
            {
                LastError = "Blank prefix";
                return false;
            }

            if (prefix.Length > 10)
            {
                LastError = "Prefix must be 10 or fewer characters";
                return false;
            }

            if (messageObject == null)
            {
                LastError = "null message";
                return false;
            }

            if (messageObject.Length < 1)
            {
                LastError = "blank message";
                return false;
            }

            try
            {
                // The frame is the prefix padded with spaces to 10 characters, then the message
                // length as six zero-padded digits, then the message. For example, prefix "PING"
                // and message "hello" give "PING      000005hello". The length counts characters,
                // and ASCII encoding writes one byte per character, so it matches the byte count
                // the peer reads.
                var encodedLength = messageObject.Length.ToString().PadLeft(6, '0');
                var sendBuffer = prefix.PadRight(10) + encodedLength + messageObject;

                var bytes = Encoding.ASCII.GetBytes(sendBuffer);
                ns.Write(bytes, 0, bytes.Length);
                return true;
            }
            catch (Exception e)
            {
                LastError = e.Message;
            }
            return false;
        }

        private async Task<string> RecvString(NetworkStream ns)
        {
            LastError = "";

            // The reply uses the same framing: a 10-byte command field, which is read and
            // normalized here but not used further, then a six-digit length.
            string command = await GetString(ns, 10); // Get 'prefix'
            command = command.Trim().ToLower();

            int prefixsize = 6;
            int packetsize = await GetInteger(ns, prefixsize);

            string value = "";
            if (packetsize > 0)
            {
                // A body of 50000 bytes or more is not read: the method returns an empty string
                // with LastError set, and those bytes stay unread on the stream.
                if (packetsize < 50000)
                {
                    value = await GetString(ns, packetsize);
                }
                else
                {
                    LastError = "Databuffer larger than 50000:" + packetsize;
                }
            }
            return value;
        }

        public async Task<Int32> GetInteger(NetworkStream stream, int buffersize)
        {
            Int32 result = 0;

            byte[] readBuffer = await GetData(stream, buffersize, 2500);

            var allstrings = Encoding.ASCII.GetString(readBuffer, 0, buffersize);
            var sub = allstrings.Trim();
            try
            {
                // A length field that is not a number, such as all spaces, makes Parse throw. The
                // error goes into LastError and 0 is returned, which RecvString treats as an empty
                // body.
                result = Int32.Parse(sub);
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return 0;
            }
            return result;
        }

        public async Task<string> GetString(NetworkStream stream, int buffersize)
        {
            byte[] readBuffer = await GetData(stream, buffersize, 2500);

            return Encoding.ASCII.GetString(readBuffer, 0, buffersize).Trim();
        }

        /// <summary>
        /// Polls DataAvailable until exactly objectsize bytes have been read. Both deadlines start
        /// at timeoutMilliseconds from now. Each successful read pushes the short deadline to 10
        /// seconds after that read, but the overall deadline never moves. So with the 2500 ms the
        /// callers pass, a read not finished 2.5 seconds after it started throws "Timeout" even
        /// while data keeps arriving.
        /// </summary>
        public async Task<byte[]> GetData(NetworkStream stream, int objectsize, int timeoutMilliseconds)
        {
            byte[] readBuffer = new byte[objectsize];
            int pointer = 0;

            DateTime timeoutTime = DateTime.Now.AddMilliseconds(timeoutMilliseconds);
            DateTime shortTimeoutTime = DateTime.Now.AddMilliseconds(timeoutMilliseconds);

            int incoming = 0;
            while (pointer < objectsize)
            {
                if (stream.DataAvailable)
                {
                    incoming = await stream.ReadAsync(readBuffer, pointer, (objectsize - pointer));
                    pointer += incoming;
                    shortTimeoutTime = DateTime.Now.AddMilliseconds(10000);
                    if (pointer < objectsize)
                    {
                        // Progress is reported only for partial reads, as pointer * 100 /
                        // objectsize; for example, 3 of 6 bytes gives 50. The 0 sent after the
                        // loop resets any progress display.
                        ProgressPercent?.Invoke((pointer * 100 / objectsize));
                    }
                }
                else
                {
                    if (DateTime.Now > timeoutTime)
                    {
                        throw new Exception("Timeout");
                    }

                    if (DateTime.Now > shortTimeoutTime)
                    {
                        throw new Exception("Short Timeout");
                    }
                }
            }
            ProgressPercent?.Invoke(0);
            return readBuffer;
        }




        /// <summary>
        /// Resolves the host name synchronously, then races ConnectAsync against a 12 second delay.
        /// Awaiting the winner rethrows a connection failure, and a finished delay counts as a
        /// timeout. Any error is reported through UpdateStatus and null is returned instead of an
        /// exception.
        /// </summary>
        private async Task<NetworkStream> GetStream(string url)
        {
            try
            {
                UpdateStatusMessage("Attempting connection to " + url);

                TcpClient client = new TcpClient();
                var dns = Dns.GetHostEntry(url);

                var cancelTask = Task.Delay(12000);
                var task = client.ConnectAsync(dns.AddressList, hostPort);
                var firstTask = await Task.WhenAny(task, cancelTask);
                await firstTask;

                if (cancelTask.IsCompleted)
                {
                    throw new Exception("Timed out");
                }

                return client.GetStream();
            }
            catch (Exception ex)
            {
                UpdateStatusMessage("GetStream Err: " + ex.Message);
            }
            return null;
        }




        // Getstream from LAN Device
        private async Task<NetworkStream> GetStreamFromDevice(Models.LanDevice device)
        {
            UpdateStatusMessage("Checking " + device.Address);
            return await GetStreamViaIP(device.Address);
        }

        /// <summary>
        /// Connects directly to an address string with no timeout of its own, and returns null
        /// after reporting any failure.
        /// </summary>
        private async Task<NetworkStream> GetStreamViaIP(string IP)
        {
            try
            {
                TcpClient client = new TcpClient();
                await client.ConnectAsync(IP, hostPort);
                return client.GetStream();
            }
            catch (Exception ex)
            {
                UpdateStatusMessage("GetStream Error:" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Exceptions thrown by a subscriber are swallowed, so status reporting cannot break a
        /// connection attempt.
        /// </summary>
        private void UpdateStatusMessage(string message)
        {
            try
            {
                UpdateStatus?.Invoke(message);
            }
            catch (Exception)
            {
            }
        }
    }




    public static class Compression
    {
        /// <summary>
        /// Encodes the text as UTF-16 little-endian (Encoding.Unicode), compresses it with gzip at
        /// the fastest level and returns base64. A reader must reverse these steps using the same
        /// text encoding.
        /// </summary>
        public static async Task<string> ToGZip(string value)
        {
            var compressionLevel = CompressionLevel.Fastest;


            var bytes = System.Text.Encoding.Unicode.GetBytes(value);

            using (MemoryStream inputStream = new MemoryStream(bytes))
            using (MemoryStream outputStream = new MemoryStream())
            {
                // The GZipStream is disposed before ToArray so that it flushes its final block and
                // trailer into outputStream; reading the bytes earlier would give a truncated
                // archive.
                using (GZipStream gZipStream = new GZipStream(outputStream, compressionLevel))
                {
                    await inputStream.CopyToAsync(gZipStream);

                }
                bytes = outputStream.ToArray();

                return Convert.ToBase64String(bytes);   
            }
        }
    }
    public class Logger
    {
        private DateTime _LastWriteTime = new DateTime(2001, 1, 1);
        public string _lastLogFilename;
        private string _logdirectory;
        private string _logName;
        private object _auditLock = new object();

        /// <summary>
        /// The path is recomputed on every access from the current date, as the log name followed
        /// by yyMMdd and ".log", so writes move to a new file when the day changes.
        /// </summary>
        public string Logfile
        {
            get
            {
                return Path.Combine(_logdirectory, _logName + Suffix);
            }
        }

        string Suffix
        {
            get { return DateTime.Now.ToString("yyMMdd") + ".log"; }
        }

        /// <summary>
        /// The caller's lock object replaces the default one, so Logger instances given the same
        /// object never append at the same time. The log directory is created if it does not exist.
        /// </summary>
        public Logger(string logDir, string logFilename, object auditLock)
        {
            _auditLock = auditLock;
            _logdirectory = logDir;
            _logName = logFilename;

            if (!Directory.Exists(_logdirectory))
            {
                System.IO.Directory.CreateDirectory(_logdirectory);
            }
        }

        /// <summary>
        /// Null and empty input are logged as the words "Null" and "Empty String", so a line is
        /// written in both cases. The file is opened in append mode for each call and closed
        /// straight after.
        /// </summary>
        public void Write(string strValue)
        {
            if (strValue == null)
                strValue = "Null";
            if (strValue.Length == 0)
                strValue = "Empty String";

            try
            {
                lock (_auditLock)
                {
                    var writer = new StreamWriter(Logfile, true);
                    writer.WriteLine(DateTime.Now.ToString("HH:mm:ss:ff") + " > " + strValue);
                    writer.Close();
                    _LastWriteTime = DateTime.Now;
                }
            }
            catch (Exception)
            {
                // Logging should be an output like Console, not a serious error communicated to the user.
            }
        }


        public List<FileInfo> LogFileInfos(bool unsent = false)
        {
            return LogFilenames(unsent).Select(s => new FileInfo(s)).ToList();
        }

        /// <summary>
        /// With unsent false, the list holds the matching .sent files followed by the .log files;
        /// with unsent true, only .log files are returned. A file matches when its name is the log
        /// name followed by any characters.
        /// </summary>
        public List<string> LogFilenames(bool unsent = false)
        {
            var sent = new List<string>();
            if (!unsent)
                sent = Directory.GetFiles(_logdirectory, _logName + "*.sent").ToList();

            sent.AddRange(Directory.GetFiles(_logdirectory, _logName + "*.log").ToList());

            return sent;
        }

        /// <summary>
        /// Deletes each listed .sent and .log file last written before purgeDate. It logs every
        /// attempt through Write and carries on past files that cannot be deleted. It contains no
        /// await, so it runs synchronously and always returns true.
        /// </summary>
        public async Task<bool> PurgeOldFiles(DateTime purgeDate)
        {
            foreach (var f in LogFileInfos(false).Where(w => w.LastWriteTime < purgeDate))
            {
                try
                {
                    Write("Purging log file: " + f.FullName);
                    System.IO.File.Delete(f.FullName);
                }
                catch (Exception e)
                {
                    Write($"Unable to purge log file: {f.FullName}: {e.ToString()}");
                }
            }
            return true;
        }

    }
}
