/*
 * Splits a model name into pieces and marks the parts that match keywords so they can be
 * emphasized. The constructor splits the keyword string on spaces and hyphens and keeps a
 * distinct, sorted keyword list. ParseModelName then searches the name, ignoring case, for each
 * keyword in list order. The first keyword found becomes an emphasized piece, and the text before
 * and after it is parsed the same way by recursion.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EasySetup.App.Model.ModelNameParsing
{
    public class ModelNameParsingService
    {
        #region property

        public List<string> KeywordList { get; }

        #endregion

        #region public

        public ModelNameParsingService(string keywordString)
        {
            if (string.IsNullOrEmpty(keywordString))
            {
                this.KeywordList = new List<string>();
                return;
            }

            var keywords = ParseKeywordString(keywordString);
            this.KeywordList = GetSortedKeywords(keywords);
        }

        public List<ModelNameParsedStringData> ParseModelName(string modelName)
        {
            if (string.IsNullOrEmpty(modelName))
            {
                throw new ArgumentException("modelName must not be null or empty.");
            }

            var parseResult = ParseStringWithKeywords(modelName, this.KeywordList);
            return parseResult;
        }

        #endregion

        #region internal

        internal List<string> ParseKeywordString(string keywordString)
        {
            var sepalators = new char[] { ' ', '-' };
            var keywords = keywordString.Split(sepalators).ToList();
            // The hyphen separates keywords but is also kept as a keyword itself, so hyphens in a
            // model name are emphasized too.
            if (keywordString.IndexOf("-", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                keywords.Add("-");
            }
            // Split leaves empty strings for leading, trailing or repeated separators. An empty
            // keyword would match at index 0 and produce an empty piece, which the piece
            // constructor rejects.
            keywords.RemoveAll(p => string.IsNullOrEmpty(p));

            return keywords;
        }

        internal List<string> GetSortedKeywords(List<string> keywords)
        {
            var lengthComparer = new LengthComparer();

            var resultKeywords = new List<string>(keywords.Distinct());
            resultKeywords.Sort(lengthComparer);
            resultKeywords.Reverse();

            return resultKeywords;
        }

        internal List<ModelNameParsedStringData> ParseStringWithKeywords(string value, List<string> keywords)
        {
            var nameParts = new List<ModelNameParsedStringData>();

            if (string.IsNullOrEmpty(value))
            {
                return nameParts;
            }

            // Example: with keywords ["AB", "-"] and "xAB-1", "AB" is found at 1. The head "x" has
            // no match, and the tail "-1" splits at "-", giving x, AB (emphasized), -
            // (emphasized), 1.
            foreach (var keyword in keywords)
            {
                var index = value.IndexOf(keyword, StringComparison.OrdinalIgnoreCase);
                if (index >= 0)
                {
                    var headStr = value.Substring(0, index);
                    var headData = ParseStringWithKeywords(headStr, keywords);

                    var tailStr = value.Substring(index + keyword.Length);
                    var tailData = ParseStringWithKeywords(tailStr, keywords);

                    // The piece is cut from the value rather than copied from the keyword, so it
                    // keeps the model name's own letter case.
                    var emphasizedStr = value.Substring(index, keyword.Length);

                    nameParts.AddRange(headData);
                    nameParts.Add(new ModelNameParsedStringData(emphasizedStr, true));
                    nameParts.AddRange(tailData);

                    return nameParts;
                }
            }

            nameParts.Add(new ModelNameParsedStringData(value));
            return nameParts;
        }

        #endregion
    }
}
