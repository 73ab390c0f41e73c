/*
 * Returns the last count elements of a sequence by counting it first and then skipping the leading
 * surplus.
 */
namespace Norvirex.AppDevKit.Query2.ETC.LinqExtension
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class LinqExtensions
    {
        public static IEnumerable<T> TakeLastEx<T>(this IEnumerable<T> self, int count)
        {
            var total = self.Count();

            // For example, with 5 items and count 2, Skip(3) then Take(2) gives the last two. When
            // count is at least the total, the source itself is returned.
            if (total <= count)
            {
                return self;
            }

            return self.Skip<T>(total - count).Take(count);
        }
    }
}
