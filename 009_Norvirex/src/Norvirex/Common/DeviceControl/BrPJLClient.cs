/*
 * Sends PJL INFO questions to a device over a raw IBrConnection and turns the text replies into
 * typed results. Each request type names its category and parses the lines that follow the echoed
 * command, using two shared helpers: one for indented ENUMERATED lists and one for key=value
 * lines. GetInfo writes the wrapped command, reads until a form feed or until it gives up, and
 * reports Success, NotSupported or ConnectionError. The client closes its connection on Dispose.
 */
using Norvirex.Connection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Norvirex.Common.DeviceControl
{
    public enum BrPJLState { Success, NotSupported, ConnectionError }

    public class BrPJLResult<T>
    {
        public BrPJLState State { get; set; }
        public T Value { get; set; }
    }

    /// <summary>
    /// One "@PJL INFO &lt;category&gt;" question; Parse reads the reply lines after the echoed command.
    /// </summary>
    public abstract class BrPJLRequest<T>
    {
        public abstract string Category { get; }
        internal abstract T Parse(List<string> lines);

        /// <summary>The items listed under a "NAME [n ENUMERATED]" header (indented lines).</summary>
        protected static List<string> Enumerated(List<string> lines, string name)
        {
            // The header must be followed by a space, so "PAPERS [2 ENUMERATED]" matches PAPERS.
            // The items are the indented lines after it, up to the first unindented one, trimmed.
            // A missing header gives an empty list.
            int i = lines.FindIndex(l => l.StartsWith(name + " ", StringComparison.OrdinalIgnoreCase));
            return i < 0 ? new List<string>() : lines.Skip(i + 1).TakeWhile(l => l.StartsWith("\t") || l.StartsWith(" ")).Select(l => l.Trim()).ToList();
        }

        /// <summary>
        /// Splits each line at its first '=', matches the trimmed key ignoring case, and strips
        /// spaces and quotes from the value, so ENGINE="LED" gives LED. The first match wins, and
        /// no match gives null.
        /// </summary>
        protected static string Value(List<string> lines, string key) =>
            lines.Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2 && p[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                 .Select(p => p[1].Trim().Trim('"')).FirstOrDefault();
    }

    public class ConfigPJL : BrPJLRequest<ConfigPJL.Config>
    {
        public class Config
        {
            public List<string> Papers { get; set; }
            public IEnumerable<string> Languages { get; set; }
        }

        public override string Category => "CONFIG";
        internal override Config Parse(List<string> lines) => new Config { Papers = Enumerated(lines, "PAPERS"), Languages = Enumerated(lines, "LANGUAGES") };
    }

    public class BrModelInfoPJL : BrPJLRequest<BrModelInfoPJL.ModelInfo>
    {
        public class ModelInfo
        {
            public int NumberOfColors { get; set; }
            public string EngineType { get; set; }
        }

        public override string Category => "BRMODELINFO";
        /// <summary>
        /// A missing or non-numeric COLORS entry counts as one color, and a missing ENGINE as an
        /// empty string.
        /// </summary>
        internal override ModelInfo Parse(List<string> lines) =>
            new ModelInfo { NumberOfColors = int.TryParse(Value(lines, "COLORS"), out int n) ? n : 1, EngineType = Value(lines, "ENGINE") ?? "" };
    }

    public class DuplexConfigPJL : BrPJLRequest<DuplexConfigPJL.DuplexConfig>
    {
        public class DuplexConfig
        {
            public string[] Type { get; set; }
        }

        public override string Category => "DUPLEXCONFIG";
        internal override DuplexConfig Parse(List<string> lines) => new DuplexConfig { Type = Enumerated(lines, "DUPLEX").ToArray() };
    }

    /// <summary>
    /// Asks a device over PJL (RFC-less but common printer job language): each question is sent
    /// inside UEL, the reply runs to a form feed. "?" after the category means the device does not
    /// know it.
    /// </summary>
    public class BrPJLClient : IDisposable
    {
        private const string UEL = "\x1b%-12345X";
        private readonly IBrConnection _connection;

        public BrPJLClient(IBrConnection connection)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public BrPJLResult<T> GetInfo<T>(BrPJLRequest<T> request)
        {
            string command = "@PJL INFO " + request.Category;
            // The command sits between two UEL sequences with a bare @PJL line first, all encoded
            // as ASCII.
            byte[] data = Encoding.ASCII.GetBytes(UEL + "@PJL\r\n" + command + "\r\n" + UEL);
            // Write may move fewer bytes than asked, so the loop sends the rest from sent until
            // all are out. A negative count ends with ConnectionError.
            for (int sent = 0; sent < data.Length;)
            {
                int n = _connection.Write(data, sent, data.Length - sent);
                if (n < 0)
                    return new BrPJLResult<T> { State = BrPJLState.ConnectionError };
                sent += n;
            }
            var reply = new StringBuilder();
            var buffer = new byte[4096];
            // Reading stops once the text holds a form feed, or after 50 empty reads, each
            // followed by a 20 ms pause. idle is not reset when data arrives.
            for (int idle = 0; idle < 50 && reply.ToString().IndexOf('\f') < 0;)
            {
                int n = _connection.Read(buffer, 0, buffer.Length);
                if (n < 0)
                    return new BrPJLResult<T> { State = BrPJLState.ConnectionError };
                if (n == 0) { idle++; Thread.Sleep(20); continue; }
                reply.Append(Encoding.ASCII.GetString(buffer, 0, n));
            }
            // Only the text before the first form feed is used, split on CRLF or LF with blank
            // lines dropped.
            var lines = reply.ToString().Split('\f')[0].Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // The device echoes the command; with no echo, as when nothing arrived, the reply
            // counts as a connection error.
            int echo = lines.FindIndex(l => l.StartsWith(command, StringComparison.OrdinalIgnoreCase));
            if (echo < 0)
                return new BrPJLResult<T> { State = BrPJLState.ConnectionError };
            var body = lines.Skip(echo + 1).ToList();
            // Only the first line after the echo is checked for the lone "?" answer; any other
            // body goes to the request's Parse.
            if (body.Count > 0 && body[0].Trim() == "?")
                return new BrPJLResult<T> { State = BrPJLState.NotSupported };
            return new BrPJLResult<T> { State = BrPJLState.Success, Value = request.Parse(body) };
        }

        public void Dispose()
        {
            _connection.Close();
        }
    }
}
