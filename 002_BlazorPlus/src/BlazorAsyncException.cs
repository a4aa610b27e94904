/*
 * Wraps an exception, taking its message and inner exception from the first non-AggregateException
 * found by following InnerException, e.g. Aggregate(Aggregate(IOException)) gives the IOException.
 */
using System;

namespace BlazorPlus
{
    public class BlazorAsyncException : Exception
    {
        public BlazorAsyncException(Exception inner)
            : this(getInner(inner), 0)
        {
        }
        private BlazorAsyncException(Exception inner,int code)
            : base(inner.Message, inner)
        {
        }
        static Exception getInner(Exception ex)
        {
            if (ex is AggregateException)
                return getInner(ex.InnerException);
            return ex;
        }
    }
}
