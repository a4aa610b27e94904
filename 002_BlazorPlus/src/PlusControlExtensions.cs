using BlazorPlus;
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;

//
// PlusControlExtensions
//
namespace BlazorPlus
{
     // some extention methods for control event handling using new BlazorSession object
    public static partial class PlusControlExtensions
    {
        #region System.Threading.Tasks.Task SessionWith

        /// <summary>
        /// Continues the given task on the same Session as the current SynchronizationContext.
        /// </summary>
        /// <param name="task">task</param>
        /// <param name="handler">handler</param>
        /// <returns></returns>
        public static System.Threading.Tasks.Task ContinueWithSession(this System.Threading.Tasks.Task task, Action<Task> handler)
        {
            // Captured here on the caller's thread, because the continuation runs later on a
            // thread-pool thread where the current session cannot be relied on.
            var bs = BlazorSession.Current;
            // The handler runs once the task finishes, whether it succeeded, faulted or was
            // canceled, and is posted to that session's render thread.
            task.ContinueWith(a => bs.PostToRenderThread(() => handler(task)));
            // Returns the original task, not the continuation, so awaiting the result does not
            // wait for the handler.
            return task;
        }
        
        /// <summary>
        /// Continues the task with a task on the same Session as the current SynchronizationContext.
        /// </summary>
        /// <param name="task">task</param>
        /// <param name="handler">handler</param>
        /// <returns></returns>
        public static System.Threading.Tasks.Task<T> ContinueWithSession<T>(this System.Threading.Tasks.Task<T> task, Action<Task<T>> handler)
        {
            var bs = BlazorSession.Current;
            task.ContinueWith(a => bs.PostToRenderThread(() =>  handler( task )));
            return task;
        }

        #endregion

        #region System.Threading.Tasks.Task SessionWith


        /// <summary>
        /// Reports the exception of the given task on the same Session as the current SynchronizationContext if the task throws an exception.
        /// </summary>
        /// <param name="task">task</param>
        /// <returns></returns>
        public static System.Threading.Tasks.Task ContinueWithSessionExceptionReport(this System.Threading.Tasks.Task task)
        {
            var bs = BlazorSession.Current;
            task.ContinueWith(a =>
            {
                // A canceled task has no Exception, so cancellation is not reported; only faults
                // are, passed on as the whole AggregateException.
                if (task.Exception != null )
                    bs.PostToRenderThread(() => bs.ExceptionReport(new BlazorAsyncException(task.Exception)));
            });
            return task;
        }

        /// <summary>
        /// Reports the exception of the given task on the same Session as the current SynchronizationContext if the task throws an exception.
        /// </summary>
        /// <param name="task">task</param>
        /// <returns></returns>
        public static System.Threading.Tasks.Task<T> ContinueWithSessionExceptionReport<T>(this System.Threading.Tasks.Task<T> task)
        {
            var bs = BlazorSession.Current;
            task.ContinueWith(a => {
                if (task.Exception != null)
                    bs.PostToRenderThread(() => bs.ExceptionReport(new BlazorAsyncException(task.Exception)));
            });
            return task;
        }

        #endregion
    }
}
