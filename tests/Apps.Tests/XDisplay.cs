using System;
using System.Runtime.InteropServices;

// Xvfb resets itself when its last client disconnects and drops connections made during the
// reset. libgdiplus opens and closes the display once just before WinForms connects, so under
// `xvfb-run` a test's first window failed now and then ("Could not open display"). Holding one
// connection open for the whole test run keeps the server from resetting: call Hold() before the
// first window.
static class XDisplay
{
    [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
    static IntPtr display;

    public static void Hold()
    {
        try
        {
            if (display == IntPtr.Zero)
                display = XOpenDisplay(IntPtr.Zero);
        }
        catch (DllNotFoundException) { }
    }
}
