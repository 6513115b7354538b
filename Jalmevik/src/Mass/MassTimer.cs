/*
 * Wraps System.Threading.Timer to call a parameterless delegate on a schedule given in seconds.
 * Every started timer is kept in a static list, so StopTimers can dispose them all at once. Each
 * tick goes through TimerRouterWrapper. The wrapper skips the tick if the previous call is still
 * running, logs start and finish when allowed, and logs the innermost exception instead of letting
 * it escape the timer thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Jalmevik.Mass
{
    public class MassTimer
    {
        #region 类成员

        public delegate void TimerRouter();

        /// <summary>
        /// Shared by all instances; every access locks on the list itself.
        /// </summary>
        static List<MassTimer> __Timers = new List<MassTimer>();
        Timer __InnerTimer;
        TimerRouter __Router;
        /// <summary>
        /// True while __Router runs; a tick that arrives meanwhile returns at once.
        /// </summary>
        bool isRunning = false;
        bool allowLog = true;

        #endregion

        #region 构造函数

        private MassTimer(TimerRouter router, bool allowLog, int dueSecond, int periodSecond)
        {
            __Router = router;
            this.allowLog = allowLog;
            // Seconds are multiplied by 1000 for milliseconds. Due 0 and period 60 fire at once
            // and then every 60000 ms. A period of 0 makes the timer fire only once.
            __InnerTimer = new Timer(TimerRouterWrapper, null, dueSecond * 1000, periodSecond * 1000);
        }
        #endregion

        #region 停止方法

        private void Stop(bool remove)
        {
            __InnerTimer.Dispose();
            if (remove)
            {
                lock (__Timers) __Timers.Remove(this);
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        #endregion

        #region 静态方法及常量

        public static MassTimer StartTimer(TimerRouter router, int periodSecond)
        {
            // The public overloads take the period before the due time, the reverse of the
            // constructor's order.
            return StartTimer(router, periodSecond, 0, true);
        }

        public static MassTimer StartTimer(TimerRouter router, int periodSecond, int dueSecond)
        {
            return StartTimer(router, periodSecond, dueSecond, true);
        }

        public static MassTimer StartTimer(TimerRouter router, int periodSecond, int dueSecond, bool allowLog)
        {
            var timer = new MassTimer(router, allowLog, dueSecond, periodSecond);
            lock (__Timers) __Timers.Add(timer);
            return timer;
        }

        public static void StopTimers()
        {
            lock (__Timers)
            {
                foreach (var timer in __Timers)
                {
                    // Passes false because the list is being enumerated and removing inside the
                    // loop would throw; the list is cleared afterwards.
                    timer.Stop(false);
                }
                __Timers.Clear();
            }
        }
        #endregion

        #region 内部包装

        private void TimerRouterWrapper(Object state)
        {
            if (isRunning)
            {
                return;
            }
            isRunning = true;

            if (allowLog) Log.Write("timer started");
            try
            {
                __Router();
            }
            catch (Exception e) 
            {
                // Logs the type, message and stack trace of the innermost exception; the tick then
                // finishes normally.
                var mie = e.GetMostInnerException();
                Log.Write("ERROR [Timer]: ({0}) {1}\r\n{2}", mie.GetType().ToString(), mie.Message, mie.StackTrace);
            }
            if (allowLog) Log.Write("timer finished");
            isRunning = false;
        }

        #endregion
    }
}
