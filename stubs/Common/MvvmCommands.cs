// Stand-in for the MVVM helper library's command: the same command as VM.Utility.DelegateCommand.
using System;

namespace Mvvm.Commands
{
    public class DelegateCommand : VM.Utility.DelegateCommand
    {
        public DelegateCommand(Action action) : base(action)
        {
        }
    }
}
