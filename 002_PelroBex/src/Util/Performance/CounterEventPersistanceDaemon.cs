/*
 * Each Run logs the shared CounterEventBroker's current buffer size, then flushes its buffered
 * counter events and hands any exception to ExceptionHelper.NotifyException.
 */
using System;
using System.Diagnostics;
using PelroBex.Util.Performance;
using PelroBex.Util.Settings;

namespace PelroBex.Util.Performance
{
    /// <summary>
    /// Daemon performing persistance of counter events
    /// </summary>
    public class CounterEventPersistanceDaemon
        : Daemon.Daemon
    {

        /// <summary>
        /// See super.
        /// </summary>
        public override void Run(Object timerArgument)
        {

            Trace.WriteLine("CounterEventPersistanceDaemon about to flush buffers, standing at " + CounterEventBroker.Instance().BufferSize() + ".");

            // Any exception from the flush is caught here, so none escapes Run; it is reported
            // instead.
            try
            {

                // Flush counter events
                CounterEventBroker.Instance().Flush();

            }
            catch (Exception x)
            {
                ExceptionHelper.NotifyException(x);
            }
        }

    }

}
