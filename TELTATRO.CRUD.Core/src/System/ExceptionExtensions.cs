/*
 * Walks a chain of linked objects lazily from a start item, such as an exception and its inner
 * exceptions, and uses that walk to join every message in an exception chain into one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace System
{
    public static class ExceptionExtensions
    {
        public static IEnumerable<TSource> FromHierarchy<TSource>(this TSource source,
            Func<TSource, TSource> nextItem,
            Func<TSource, bool> canContinue)
        {
            // The source itself is yielded first, then nextItem is applied until canContinue
            // rejects the current item; an item that fails the test is never yielded.
            for (var current = source; canContinue(current); current = nextItem(current))
            {
                yield return current;
            }
        }

        public static IEnumerable<TSource> FromHierarchy<TSource>(this TSource source,
            Func<TSource, TSource> nextItem)
            where TSource : class
        {
            return FromHierarchy(source, nextItem, s => s != null);
        }

        public static string GetaAllMessages(this Exception exception)
        {
            // The outermost message comes first, e.g. an outer 'A' wrapping 'B' gives 'A' and 'B'
            // on separate lines.
            var messages = exception.FromHierarchy(ex => ex.InnerException)
                .Select(ex => ex.Message);

            return String.Join(Environment.NewLine, messages);
        }
    }
}
