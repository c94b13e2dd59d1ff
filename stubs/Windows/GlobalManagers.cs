// Stand-in for the global tool managers of the vision engine (communication, camera, light): they keep flags only.
using System.Collections.ObjectModel;
using VM.Core;

namespace VMControls.WPF.GlobalUI
{
    public class GlobalCommunicationMgr
    {
        public static GlobalCommunicationMgr Instance { get; } = new GlobalCommunicationMgr();

        public bool IsGet { get; set; }

        public bool IsOpen { get; set; }

        public void CloseComm()
        {
            IsOpen = false;
        }

        // The device data lives in the communication host; there is none to fetch, clear or reset here.
        public void ClearAll()
        {
        }

        public void GetData()
        {
        }

        public void ResetParamStateFlag()
        {
        }
    }

    public class GlobalCameraManager
    {
        public static GlobalCameraManager Instance { get; } = new GlobalCameraManager();

        public ObservableCollection<VmModule> ItemsA { get; } = new ObservableCollection<VmModule>();

        public VmModule CurDeviceA { get; set; }

        // Rights are decided by the camera host; there is nothing to read here.
        public void GetAuthority()
        {
        }

        public void CloseCamera()
        {
            CurDeviceA = null;
        }
    }

    public class LightSourceManager
    {
        public static LightSourceManager Instance { get; } = new LightSourceManager();

        public int ModuleID { get; set; }

        // Rights, data and port numbers come from the light controller host; there is none here.
        public void GetAuthority()
        {
        }

        public void GetData()
        {
        }

        public void ReFreshComNum()
        {
        }
    }
}
