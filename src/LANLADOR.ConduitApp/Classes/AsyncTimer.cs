/*
 * Runs an async callback on the thread pool after an initial delay and then over and over, until
 * this token source is cancelled or disposed. The next delay starts only after the callback
 * finishes, so runs never overlap, and the real interval is the callback's run time plus the
 * period.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ConduitApp;

namespace LANLADOR.ConduitApp.Classes
{
    /// <summary>
    /// Extending CancellationTokenSource to add Cancel action when Dispose of 
    /// </summary>
    public class AsyncTimer : CancellationTokenSource
    {
        public AsyncTimer(Func<Task> callback, int millisecondsDueTime, int millisecondsPeriod)
        {
            Task.Run(async () =>
            { 
                // Cancelling during either delay makes Task.Delay throw, which ends the background
                // task without running the callback again.
                await Task.Delay(millisecondsDueTime, Token);
                while (!IsCancellationRequested)
                {
                    // A run that throws is logged, and the timer keeps its period.
                    try
                    {
                        await callback.Invoke();
                    }
                    catch (Exception e)
                    {
                        App.Logger.Exception("AsyncTimer callback failed", e);
                    }
                    if (!IsCancellationRequested)
                        await Task.Delay(millisecondsPeriod, Token).ConfigureAwait(false);
                }
            });
        }

        /// <summary>
        /// Cancel must run before base disposal, because cancelling a source that is already
        /// disposed throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
                Cancel();
            
            base.Dispose(disposing);
        }
    }
}
