using System.Collections.Generic;

namespace Norvirex.AppDevKit.Query2.Communication.Common.Parser.Common
{
    /// <summary>
    /// Splits a PJL reply into its KEY=VALUE lines (key and value trimmed); lines without '=',
    /// such as the echoed "@PJL ..." line, are skipped.
    /// </summary>
    public class KeyAndValueParser
    {
        public List<KeyValuePair<string, string>> Parse(string response)
        {
            var ret = new List<KeyValuePair<string, string>>();
            foreach (var line in (response ?? string.Empty).Split('\r', '\n'))
            {
                var index = line.IndexOf('=');
                if (index < 0 || line.TrimStart().StartsWith("@PJL"))
                {
                    continue;
                }
                ret.Add(new KeyValuePair<string, string>(line.Substring(0, index).Trim(), line.Substring(index + 1).Trim()));
            }
            return ret;
        }
    }
}
