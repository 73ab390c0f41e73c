/*
 * Holds one piece of a parsed model name: its text, which the constructor rejects if null or
 * empty, and whether the piece should be shown emphasized.
 */
using System;

namespace EasySetup.App.Model.ModelNameParsing
{
    public class ModelNameParsedStringData
    {
        #region property

        public string StringValue { get; }

        public bool ShouldEmphasize { get; }

        #endregion

        #region public

        public ModelNameParsedStringData(string str, bool shouldEmphasize = false)
        {
            if (string.IsNullOrEmpty(str))
            {
                throw new ArgumentException("str must not be null or empty.");
            }

            this.StringValue = str;
            this.ShouldEmphasize = shouldEmphasize;
        }

        #endregion
    }
}
