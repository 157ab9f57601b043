using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ThreadPool;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Cynotor.Ng
{
    #region Class: AsyncResultEventArgs
    /// <summary>
    /// Class AsyncResultEventArgs.
    /// Implements the <see cref="System.EventArgs" />
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class AsyncResultEventArgs : EventArgs
    {
        /// <summary>
        /// The description
        /// </summary>
        public String description;
        /// <summary>
        /// The success
        /// </summary>
        public bool success;
        
    }
    #endregion



    /// <summary>
    /// Class AsyncResult.
    /// </summary>
    public class AsyncResult
    {
        #region ---------- Properties ----------
        /// <summary>
        /// Get a description of the operation (set only when Successful is set to false)
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; private set; }
        /// <summary>
        /// Contains the final state of the operation
        /// </summary>
        /// <value>The is successful.</value>
        public bool IsSuccessful { get; private set; }
        #endregion

        #region ---------- Events ----------
        private event EventHandler<AsyncResultEventArgs> _Finished;
        /// <summary>
        /// Event that will be raised after the asynchronous operation has finished (either with success or in an error state)
        /// Note! If the operation has already finished when the handler is added, the EventHandler will be raised in a
        /// seperate thread from the ThreadPool to ensure the caller is still responsive
        /// </summary>
        public event EventHandler<AsyncResultEventArgs> Finished
        {
            add
            {
                using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, this))
                {
                    // A zero wait only tests whether Success or Failed has already set the event.
                    // If it has, the handler runs once on a pool thread, not on the caller's
                    // thread.
                    if (_WaitObject.WaitOne(0))
                    {
                        cynotor.ng.threadpool.StartThread("AsyncResult event handler", delegate()
                            {
                                // The late handler runs under Synchronization.Lock and is given
                                // real Description and IsSuccessful values.
                                using (Synchronization.Lock())
                                using (CLogTrace.FunctionEntry(0))
                                {
                                    var eventArgs = new AsyncResultEventArgs();
                                    eventArgs.description = this.Description;
                                    eventArgs.success = this.IsSuccessful;

                                    value(this, eventArgs);
                                }
                            });
                    }
                    else
                    {
                        this._Finished += value;
                    }
                }
            }
            remove
            {
                using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, this))
                {
                    // After completion, handlers added late were never stored, so removing one
                    // changes nothing.
                    if (_WaitObject.WaitOne(0))
                    {
                        cynotor.ng.guard.SendMailToProgrammer("Removing an eventhandler while the async operation is already done");
                    }
                    _Finished -= value;
                }
            }
        }
        #endregion




        #region ---------- Members ----------
        /// <summary>
        /// Object is set to 'Signal' when all async operations are done (no matter what state Successfull is in)!
        /// If you are planning on not using the end method, to just wait for the operation to finish, you should call
        /// Dispose() afterwards to release handle
        /// </summary>
        private ManualResetEvent _WaitObject = new ManualResetEvent(false);
        #endregion
        
        #region ---------- Constructor / Destructor ----------
        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncResult"/> class.
        /// </summary>
        public AsyncResult()
        {
            using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, this))
            { }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="AsyncResult"/> class.
        /// </summary>
        ~AsyncResult()
        {
            // End has already disposed the event and set it to null; this check avoids disposing
            // it twice.
            if (_WaitObject != null)
            {
                _WaitObject.Dispose();
                _WaitObject = null;
            }
        }
        #endregion

        #region ---------- Methods ----------
        /// <summary>
        /// Logic called right at the start of the End method.
        /// This method allows subclasses to setup things before
        /// the End method waits for the operation to finish.
        /// </summary>
        protected virtual void PreEnd() { }

        /// <summary>
        /// Logic called at the end of the End method.
        /// This method allows subclasses to expand the End
        /// method updating things like states and flags or
        /// releasing locks etc.
        /// </summary>
        protected virtual void PostEnd() { }

        /// <summary>
        /// Waits until the asynchronous operation has ended
        /// </summary>
        public void End()
        {
            using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, this))
            {
                // This method allows subclasses to do something
                // before the remaining code in this method is running.
                PreEnd();

                // If the operation is not done pass execution right
                // and wait until the operation is done.
                using (Synchronization.Unlock())
                {
                    // The wait happens inside Synchronization.Unlock, so other work can take the
                    // lock while this call blocks.
                    _WaitObject.WaitOne();
                }
                // End disposes the event, so a second End, or adding Finished after End, hits a
                // null field.
                _WaitObject.Dispose();
                _WaitObject = null;

                // Disable wild finalizer calls
                GC.SuppressFinalize(this);

                PostEnd();
            }
        }

        /// <summary>
        /// Invokes End and then returns whether the operation was successful or not
        /// </summary>
        /// <returns><c>true</c> if [is successful]; otherwise, <c>false</c>.</returns>
        public bool EndAndIsSuccessful()
        {
            using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, this))
            {
                this.End();
                return this.IsSuccessful;
            }
        }

        /// <summary>
        /// This function gets called by the subclass to indicate that the asynchronous operation has finished
        /// successfully.
        /// </summary>
        protected void Success()
        {
            using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, this))
            {
                Description = "Ok";
                IsSuccessful = true;
                _WaitObject.Set();
                // Handlers run on the caller's thread and are given the final Description and
                // IsSuccessful values.
                if (_Finished != null) _Finished(this, new AsyncResultEventArgs { description = Description, success = IsSuccessful });
            }
        }


        /// <summary>
        /// This function gets called by the subclass to indicate that the asynchronous operation has finished
        /// with an error.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        protected void Failed(String format, params object[] args)
        {
            // This overload always mails the description to the programmer.
            using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, this))
            {
                Failed(true, format, args);
            }
        }

        /// <summary>
        /// This function gets called by the subclass to indicate that the asynchronous operation has finished
        /// with an error.
        /// </summary>
        /// <param name="sendIcr">if set to <c>true</c> the description is mailed to the programmer.</param>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        protected void Failed(Boolean sendIcr, String format, params object[] args)
        {
            using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, this))
            {
                // With no args, format is used as it is, so braces in the text are not read as
                // format items.
                if ((args != null) && (args.Length > 0))
                    Description = string.Format(format, args);
                else
                    Description = format;

                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.AsyncResult, "Description", Description);

                if (sendIcr)
                {
                    cynotor.ng.guard.SendMailToProgrammer(Description);
                }
                
                // The outcome is stored before the event is set, so End and late handlers read the
                // final values.
                IsSuccessful = false;
                _WaitObject.Set();

                if (_Finished != null)
                    _Finished(this, new AsyncResultEventArgs { description = Description, success = IsSuccessful });
            }
        }
        #endregion

        #region ---------- Nested types ----------

        /// <summary>
        /// Class Multi.
        /// </summary>
        public static class Multi
        {
            /// <summary>
            /// Ends the specified async results.
            /// </summary>
            /// <param name="asyncResults">The async results.</param>
            public static void End(IEnumerable<AsyncResult> asyncResults)
            {
                using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, null))
                {
                    // Each result is waited on in turn; End disposes each one's event.
                    foreach (var item in asyncResults)
                    {
                        item.End();
                    }
                }
            }

            /// <summary>
            /// Determines whether the specified async results is success.
            /// </summary>
            /// <param name="asyncResults">The async results.</param>
            /// <returns><c>true</c> if the specified async results is success; otherwise, <c>false</c>.</returns>
            public static bool IsSuccess(IEnumerable<AsyncResult> asyncResults)
            {
                using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, null))
                {
                    // Only completed results report a real state; an unfinished one reads as not
                    // successful.
                    foreach (var item in asyncResults)
                    {
                        if (!item.IsSuccessful) return false;
                    }
                    return true;
                }
            }

            /// <summary>
            /// Descriptions the specified async results.
            /// </summary>
            /// <param name="asyncResults">The async results.</param>
            /// <returns>System.String.</returns>
            public static string Description(IEnumerable<AsyncResult> asyncResults)
            {
                using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, null))
                {
                    // Returns the first failure's description, or an empty string when none
                    // failed.
                    foreach (var item in asyncResults)
                    {
                        if (!item.IsSuccessful) return item.Description;
                    }
                    return "";
                }
            }
        }
        #endregion
    }
}
