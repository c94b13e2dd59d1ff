// Stand-in for the vendor's undo/redo service: an operation records the solution's modules, Undo and Redo put
// recorded modules back; its list view shows the operations by type.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using VM.Core;

namespace VM.UnRedo
{
    public class UnRedoUserOperation
    {
        public enum OperationType
        {
            ImportProcedure
        }

        public OperationType Type { get; set; }

        // The solution's modules before the operation (on the undo stack) or before its undo (on the redo stack).
        internal List<VmModule> Modules { get; set; }
    }

    public class UnRedoHelp
    {
        public static UnRedoHelp Instance { get; } = new UnRedoHelp();

        public bool IsShow { get; set; }

        // The last item of each collection is the top of its stack.
        public ObservableCollection<UnRedoUserOperation> UndoOperations { get; } = new ObservableCollection<UnRedoUserOperation>();

        public ObservableCollection<UnRedoUserOperation> RedoOperations { get; } = new ObservableCollection<UnRedoUserOperation>();

        // Records the solution's modules as they are before the operation; a new operation ends what could be redone.
        public void AddOperation(UnRedoUserOperation.OperationType type, string text)
        {
            UndoOperations.Add(new UnRedoUserOperation { Type = type, Modules = VmSolution.Instance.Modules.ToList() });
            RedoOperations.Clear();
        }

        // Drops the last recorded operation when the solution's modules have not changed since.
        public void DeleteEmptyOperation()
        {
            if (UndoOperations.Count > 0 && UndoOperations[UndoOperations.Count - 1].Modules.SequenceEqual(VmSolution.Instance.Modules))
            {
                UndoOperations.RemoveAt(UndoOperations.Count - 1);
            }
        }

        public void Undo(Dispatcher dispatcher)
        {
            dispatcher.Invoke(new Action(() => Move(UndoOperations, RedoOperations)));
        }

        public void Redo(Dispatcher dispatcher)
        {
            dispatcher.Invoke(new Action(() => Move(RedoOperations, UndoOperations)));
        }

        // Puts the modules of the top operation back and keeps the current ones in the other stack.
        private static void Move(ObservableCollection<UnRedoUserOperation> from, ObservableCollection<UnRedoUserOperation> to)
        {
            if (from.Count == 0)
            {
                return;
            }
            UnRedoUserOperation op = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            List<VmModule> modules = VmSolution.Instance.Modules;
            to.Add(new UnRedoUserOperation { Type = op.Type, Modules = modules.ToList() });
            modules.Clear();
            modules.AddRange(op.Modules);
        }
    }

    public class UnRedoView : UserControl
    {
        public UnRedoView()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "Undo" });
            panel.Children.Add(new ListBox { ItemsSource = UnRedoHelp.Instance.UndoOperations, DisplayMemberPath = nameof(UnRedoUserOperation.Type), Height = 160 });
            panel.Children.Add(new TextBlock { Text = "Redo" });
            panel.Children.Add(new ListBox { ItemsSource = UnRedoHelp.Instance.RedoOperations, DisplayMemberPath = nameof(UnRedoUserOperation.Type), Height = 160 });
            Content = panel;
        }
    }
}
