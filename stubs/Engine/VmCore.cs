// Stand-in for the vision engine's solution model: modules and procedures in memory, saved as plain XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using VM.PlatformSDKCS;
using VMControls.Interface;

namespace VM.Core
{
    public interface IVmModule
    {
    }

    public class ObjectEventArgs : EventArgs
    {
        public object Param { get; set; }
    }

    public class VmModule
    {
        public uint ID { get; set; }
        public string Name { get; set; }
        public string StrModuleName { get; set; }
        public bool ConfigAvailable { get; set; }
    }

    public class VmProcedure : VmModule
    {
        public bool IsEnabled { get; set; } = true;
        public bool IsRunning { get; internal set; }

        // Lets the user pick a procedure file and adds it to the current solution; "" when cancelled.
        public static string AsynImportFile(object arg1, object arg2, object arg3, bool ignoreGlobal, string startDir, int arg6, bool arg7)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "*.prc|*.prc";
            dialog.InitialDirectory = startDir;
            if (dialog.ShowDialog() != true)
            {
                return "";
            }
            VmSolution solution = VmSolution.Instance;
            solution.Modules.Add(new VmProcedure { ID = solution.NextFreeId(), Name = Path.GetFileNameWithoutExtension(dialog.FileName) });
            return dialog.FileName;
        }
    }

    public class VmSolution : IVMRun
    {
        // Error code for a solution file that cannot be read or written.
        public const int ErrSolutionFile = unchecked((int)0xE0000100);

        private static VmSolution _instance = NewSolution();
        private volatile bool _continuousRun;
        private Task _runLoop;

        public static VmSolution Instance => _instance;
        public static bool IsLoading { get; private set; }
        public static event EventHandler InstanceChanged;
        public static event EventHandler<ObjectEventArgs> OnGlobalSciptReportData;

        public string SolutionPath { get; private set; } = "";
        public List<VmModule> Modules { get; } = new List<VmModule>();
        public bool IsSaving { get; private set; }
        public bool IsIgnoreGlobalModule { get; set; }
        public bool GloalScriptContinusRunEnable { get; set; }

        // Raises OnGlobalSciptReportData with the engine's JSON report.
        internal static void ReportGlobalScript(string report)
        {
            OnGlobalSciptReportData?.Invoke(Instance, new ObjectEventArgs { Param = report });
        }

        public static void CreateSolution()
        {
            SetInstance(NewSolution());
        }

        public static void Load(string path)
        {
            VmSolution solution = new VmSolution();
            IsLoading = true;
            try
            {
                if (!File.Exists(path))
                {
                    throw new VmException(ErrSolutionFile, "Solution file not found: " + path);
                }
                foreach (XElement e in XDocument.Load(path).Root.Elements())
                {
                    VmModule module = e.Name == "Procedure"
                        ? new VmProcedure { IsEnabled = (bool)e.Attribute("IsEnabled") }
                        : new VmModule();
                    module.ID = (uint)e.Attribute("ID");
                    module.Name = (string)e.Attribute("Name");
                    module.StrModuleName = (string)e.Attribute("StrModuleName");
                    solution.Modules.Add(module);
                }
                solution.SolutionPath = path;
            }
            catch (VmException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new VmException(ErrSolutionFile, ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
            SetInstance(solution);
        }

        public void Save(string path)
        {
            IsSaving = true;
            try
            {
                XElement root = new XElement("Solution");
                foreach (VmModule module in Modules)
                {
                    XElement e = new XElement(module is VmProcedure ? "Procedure" : "Module",
                        new XAttribute("ID", module.ID),
                        new XAttribute("Name", module.Name ?? ""),
                        new XAttribute("StrModuleName", module.StrModuleName ?? ""));
                    if (module is VmProcedure procedure)
                    {
                        e.Add(new XAttribute("IsEnabled", procedure.IsEnabled));
                    }
                    root.Add(e);
                }
                new XDocument(root).Save(path);
                SolutionPath = path;
            }
            catch (Exception ex)
            {
                throw new VmException(ErrSolutionFile, ex.Message);
            }
            finally
            {
                IsSaving = false;
            }
        }

        // Runs each enabled procedure once.
        public void Run()
        {
            foreach (VmProcedure procedure in EnabledProcedures())
            {
                procedure.IsRunning = true;
                procedure.IsRunning = false;
            }
        }

        // True starts a loop that runs the enabled procedures every 100 ms; false stops it.
        public bool ContinuousRunEnable
        {
            get { return _continuousRun; }
            set
            {
                if (value == _continuousRun)
                {
                    return;
                }
                _continuousRun = value;
                if (value)
                {
                    _runLoop = Task.Run(RunLoop);
                }
                else
                {
                    _runLoop.Wait();
                }
            }
        }

        // Lets the user pick a group file and adds a module for it.
        public static void ImportFile()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "*.gp|*.gp";
            if (dialog.ShowDialog() == true)
            {
                Instance.Modules.Add(new VmModule { ID = Instance.NextFreeId(), Name = Path.GetFileNameWithoutExtension(dialog.FileName), StrModuleName = "Group" });
            }
        }

        // The lowest unused ID from 10000 up.
        internal uint NextFreeId()
        {
            uint id = 10000;
            while (Modules.Any(m => m.ID == id))
            {
                id++;
            }
            return id;
        }

        private void RunLoop()
        {
            while (_continuousRun)
            {
                foreach (VmProcedure procedure in EnabledProcedures())
                {
                    procedure.IsRunning = true;
                }
                Thread.Sleep(100);
            }
            foreach (VmProcedure procedure in Modules.ToArray().OfType<VmProcedure>())
            {
                procedure.IsRunning = false;
            }
        }

        private List<VmProcedure> EnabledProcedures()
        {
            // ToArray does not fail when the list changes meanwhile.
            return Modules.ToArray().OfType<VmProcedure>().Where(p => p.IsEnabled).ToList();
        }

        private static VmSolution NewSolution()
        {
            VmSolution solution = new VmSolution();
            solution.Modules.Add(new VmModule { ID = 11000, Name = "GlobalCommunication", StrModuleName = "GlobalCommunicationModule" });
            solution.Modules.Add(new VmModule { ID = 12000, Name = "GlobalCamera", StrModuleName = "GlobalCameraModule" });
            solution.Modules.Add(new VmModule { ID = 13000, Name = "GlobalVariable", StrModuleName = "GlobalVariableModule" });
            solution.Modules.Add(new VmModule { ID = 14000, Name = "LightSource", StrModuleName = "LightSourceModule" });
            solution.Modules.Add(new VmModule { ID = 14200, Name = "GlobalTrigger", StrModuleName = "GlobalTriggerModule" });
            return solution;
        }

        // The old solution stops running when it is replaced.
        private static void SetInstance(VmSolution solution)
        {
            _instance.ContinuousRunEnable = false;
            _instance = solution;
            InstanceChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
