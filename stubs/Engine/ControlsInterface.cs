// Stand-in for the vision engine's control interfaces: the two interfaces the program calls.
namespace VMControls.Interface
{
    public interface IDecorate
    {
        object DecorateSource { get; set; }
    }

    public interface IVMRun
    {
        bool ContinuousRunEnable { get; set; }
    }
}
