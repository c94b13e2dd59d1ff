// Stand-in for the vendor's undo/redo service: keeps the recorded operations in two stacks and lists them.
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Threading;

namespace VM.UnRedo
{
    public class UnRedoUserOperation
    {
        public enum OperationType
        {
            ImportProcedure
        }

        public OperationType Type { get; set; }

        public string Text { get; set; }
    }

    public class UnRedoHelp
    {
        public static UnRedoHelp Instance { get; } = new UnRedoHelp();

        public bool IsShow { get; set; }

        // The last item of each collection is the top of its stack.
        public ObservableCollection<UnRedoUserOperation> UndoOperations { get; } = new ObservableCollection<UnRedoUserOperation>();

        public ObservableCollection<UnRedoUserOperation> RedoOperations { get; } = new ObservableCollection<UnRedoUserOperation>();

        public void AddOperation(UnRedoUserOperation.OperationType type, string text)
        {
            UndoOperations.Add(new UnRedoUserOperation { Type = type, Text = text });
        }

        // Drops the last recorded operation when it has no text.
        public void DeleteEmptyOperation()
        {
            if (UndoOperations.Count > 0 && string.IsNullOrEmpty(UndoOperations[UndoOperations.Count - 1].Text))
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

        private static void Move(ObservableCollection<UnRedoUserOperation> from, ObservableCollection<UnRedoUserOperation> to)
        {
            if (from.Count == 0)
            {
                return;
            }
            UnRedoUserOperation op = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            to.Add(op);
        }
    }

    public class UnRedoView : UserControl
    {
        public UnRedoView()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "Undo" });
            panel.Children.Add(new ListBox { ItemsSource = UnRedoHelp.Instance.UndoOperations, DisplayMemberPath = nameof(UnRedoUserOperation.Text), Height = 160 });
            panel.Children.Add(new TextBlock { Text = "Redo" });
            panel.Children.Add(new ListBox { ItemsSource = UnRedoHelp.Instance.RedoOperations, DisplayMemberPath = nameof(UnRedoUserOperation.Text), Height = 160 });
            Content = panel;
        }
    }
}
