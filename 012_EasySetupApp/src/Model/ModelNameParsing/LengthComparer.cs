/*
 * Orders strings by length alone, so two strings of the same length compare as equal whatever
 * their content. The object overload checks that both arguments are strings, then hands them to
 * the typed overload. Null or non-string input throws instead of being ordered.
 */
using System;
using System.Collections.Generic;

namespace EasySetup.App.Model.ModelNameParsing
{
    public class LengthComparer : IComparer<String>
    {
        public Int32 Compare(String x, String y)
        {
            if (x == null)
            {
                throw new ArgumentNullException("It must not be null.", "x");
            }
            if (y == null)
            {
                throw new ArgumentNullException("It must not be null.", "y");
            }
            // "abc" against "de" gives a positive result, and "ab" against "cd" gives zero.
            return x.Length.CompareTo(y.Length);
        }

        public Int32 Compare(Object x, Object y)
        {
            if (!(x is String))
            {
                throw new ArgumentException("It must be of type string.", "x");
            }
            if (!(y is String))
            {
                throw new ArgumentException("It must be of type string.", "y");
            }
            return Compare((String)x, (String)y);
        }
    }
}
