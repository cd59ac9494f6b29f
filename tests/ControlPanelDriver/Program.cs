using System;
using System.IO;
using System.Linq;
using System.Reflection;

/// <summary>
/// ControlPanelDriver Assembly Type Method [arguments]: calls the static method with the string
/// arguments given and writes PASSED, or the failure, to the standard error stream.
/// </summary>
static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        try
        {
            Assembly tests = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, args[0]));
            tests.GetType(args[1]).GetMethod(args[2], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args.Skip(3).ToArray<object>());
            Console.Error.WriteLine("PASSED");
        }
        catch (TargetInvocationException e)
        {
            Console.Error.WriteLine("FAILED " + e.InnerException);
        }
    }
}
