// Stand-in for the vision engine's procedure decorator: shows a procedure's run state.
using VM.Core;
using VMControls.Interface;

namespace VMControls.WPF.DataForUI
{
    public enum StatusBarSymbol
    {
        Red,
        Green
    }

    public class VmProcedureDecorator : IDecorate
    {
        public object DecorateSource { get; set; }

        public VmProcedure VMProcedure => DecorateSource as VmProcedure;

        // Red: idle, Green: running.
        public StatusBarSymbol WorkState => VMProcedure != null && VMProcedure.IsRunning ? StatusBarSymbol.Green : StatusBarSymbol.Red;

        public bool IsEnabled => VMProcedure != null && VMProcedure.IsEnabled;

        public string WorkStateInfo => WorkState == StatusBarSymbol.Green ? "Running" : "Idle";
    }
}
