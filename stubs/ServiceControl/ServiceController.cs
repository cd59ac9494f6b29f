// Stand-in for Windows service control (System.ServiceProcess.ServiceController), which Mono does
// not implement. The HL7 service and the DICOM server are Windows services that are not rebuilt
// here: each installed service is a small file named after the service in the folder that the
// environment variable SERVICE_CONTROL_DIR names (default: "services" beside the program), and the
// file holds its state (Stopped or Running). A service with no file is not installed.
using System;
using System.IO;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1, StartPending, StopPending, Running, ContinuePending, PausePending, Paused
    }

    /// <summary>
    /// Thrown by WaitForStatus when the time is up
    /// </summary>
    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message) { }
    }

    public class ServiceController : IDisposable
    {
        private readonly string _ServiceName;
        private ServiceControllerStatus? _Status;

        public ServiceController(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Invalid service name");
            _ServiceName = name;
        }

        private string StateFile
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("SERVICE_CONTROL_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "services");
                string file = Path.Combine(dir, _ServiceName);
                if (!File.Exists(file))
                    throw new InvalidOperationException("Service " + _ServiceName + " was not found on computer '.'.");
                return file;
            }
        }

        /// <summary>
        /// Read on first use and kept until Refresh
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (_Status == null)
                    _Status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(StateFile).Trim());
                return _Status.Value;
            }
        }

        public void Refresh()
        {
            _Status = null;
        }

        public void Stop()
        {
            File.WriteAllText(StateFile, ServiceControllerStatus.Stopped.ToString());
            _Status = null;
        }

        public void Start()
        {
            File.WriteAllText(StateFile, ServiceControllerStatus.Running.ToString());
            _Status = null;
        }

        /// <summary>
        /// Reads the state file again until it holds the state asked for, or the time is up
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            for (Refresh(); Status != desiredStatus; Refresh())
            {
                if (DateTime.Now >= end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                System.Threading.Thread.Sleep(250);
            }
        }

        /// <summary>
        /// A custom command reaches only a running service; there is no service here to act on it
        /// </summary>
        public void ExecuteCommand(int command)
        {
            Refresh();
            if (Status != ServiceControllerStatus.Running)
                throw new InvalidOperationException("Cannot control " + _ServiceName + " service on computer '.'.");
        }

        public void Close()
        {
            _Status = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
