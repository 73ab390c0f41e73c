using System;

namespace Norvirex.AppDevKit.Query2.Communication.Common.Parser.Common
{
    /// <summary>
    /// A device reply that the named parser could not read.
    /// </summary>
    public class CommandResponceParseException : Exception
    {
        public Type ParserType { get; }

        public CommandResponceParseException(Type parserType) : base($"Could not parse the response ({parserType?.Name})")
        {
            ParserType = parserType;
        }
    }
}
