/*
 * Looks up the Windows service named QX700_InstrumentController on each access and lets callers
 * stop it or read its status. When no such service is installed, stopping does nothing and the
 * status reads as Stopped.
 */
using System.Linq;
using System.ServiceProcess;

namespace CommonData.Machine
{
    public static class MachineManager
    {
        private static ServiceController? ServiceQX700Controller => ServiceController.GetServices().SingleOrDefault(s => s.ServiceName == "QX700_InstrumentController");
        public static void StopQX700Controller()
        {
            ServiceQX700Controller?.Stop();
        }

        public static ServiceControllerStatus GetQX700ControllerStatus()
        {
            return ServiceQX700Controller?.Status ?? ServiceControllerStatus.Stopped;
        }
    }
}
