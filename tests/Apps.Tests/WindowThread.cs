using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// The one thread on which the tests open their windows, one test at a time. Mono's
/// WindowsFormsSynchronizationContext posts every asynchronous answer (such as the activation
/// service's) to the thread that made the first control of the process, so windows made on other
/// threads would wait for them in vain.
/// </summary>
static class WindowThread
{
    static readonly object Gate = new object();
    static Control _invoker;

    static WindowThread()
    {
        // The thread sets a local: touching this class's fields would wait for this constructor.
        ManualResetEvent ready = new ManualResetEvent(false);
        Control invoker = null;
        Thread thread = new Thread(() =>
        {
            invoker = new Control();
            invoker.CreateControl();
            ready.Set();
            Application.Run();
        });
        thread.IsBackground = true;
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.WaitOne();
        _invoker = invoker;
    }

    /// <summary>Runs body on the window thread and throws what it threw.</summary>
    public static void Run(Action body)
    {
        Exception error = null;
        lock (Gate)
            _invoker.Invoke(new Action(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
            }));
        if (error != null)
            ExceptionDispatchInfo.Capture(error).Throw();
    }
}
