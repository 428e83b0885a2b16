// Stand-in for the Windows service control manager, which Mono lacks off Windows
// (its ServiceController.GetServices() throws NotImplementedException there).
// The services are the files of the folder that the SERVICE_DIR environment variable names:
// a file's name is the service's display name and its text the status (Running, Stopped).
// No variable or no folder: no services.
using System;
using System.IO;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController
    {
        private readonly string file;
        private ServiceControllerStatus status;

        private ServiceController(string file)
        {
            this.file = file;
            Refresh();
        }

        public string DisplayName
        {
            get { return Path.GetFileName(file); }
        }

        /// <summary>
        /// The status last read; it changes only on Refresh.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get { return status; }
        }

        public static ServiceController[] GetServices()
        {
            string folder = Environment.GetEnvironmentVariable("SERVICE_DIR");
            if (folder == null || !Directory.Exists(folder))
                return new ServiceController[0];
            return Array.ConvertAll(Directory.GetFiles(folder), f => new ServiceController(f));
        }

        public void Stop()
        {
            File.WriteAllText(file, ServiceControllerStatus.Stopped.ToString());
        }

        public void Refresh()
        {
            status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(file).Trim());
        }
    }
}
