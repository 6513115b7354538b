/*
 * Starts delegates on new threads through wrappers that catch any exception the delegate throws
 * and show it in a message box, so the exception does not escape the thread.
 */
using System;
using System.Threading;

namespace Elvatix
{
    public class MaxHelper
    {
        public static Thread StartThread(ThreadStart start)
        {
            // The ThreadStart is passed as the thread's start object and cast back inside
            // wrapperThread. The thread is started before it is returned.
            Thread thread = new Thread(new ParameterizedThreadStart(wrapperThread));
            thread.Start(start);
            return thread;
        }
        public static Thread StartThread(ParameterizedThreadStart start, object parameter)
        {
            Thread thread = new Thread(new ParameterizedThreadStart(wrapperParameterizedThread));
            // The delegate and its parameter travel as a two-element array.
            // wrapperParameterizedThread unpacks it by index in the same order.
            object[] args = new object[] { start, parameter };
            thread.Start(args);
            return thread;
        }

        private static void wrapperThread(object obj)
        {
            ThreadStart start = obj as ThreadStart;
            try
            {
                start();
            }
            catch (Exception e)
            {
                // The exception is reported here rather than rethrown, so the thread ends normally
                // after the message box.
                System.MsgBox.ShowException(e);
            }
        }
        private static void wrapperParameterizedThread(object obj)
        {
            object[] args = obj as object[];
            ParameterizedThreadStart start = args[0] as ParameterizedThreadStart;
            object parameter = args[1];
            try
            {
                start(parameter);
            }
            catch (Exception e)
            {
                System.MsgBox.ShowException(e);
            }
        }
    }
}
