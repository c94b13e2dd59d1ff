// Stand-in for the Windows task scheduler's COM interop: tasks kept in memory, one store for all folders.
using System.Collections;
using System.Collections.Generic;

namespace TaskScheduler
{
    public enum _TASK_TRIGGER_TYPE2
    {
        TASK_TRIGGER_LOGON = 9
    }

    public enum _TASK_RUNLEVEL
    {
        TASK_RUNLEVEL_HIGHEST = 1
    }

    public enum _TASK_ACTION_TYPE
    {
        TASK_ACTION_EXEC = 0
    }

    public enum _TASK_CREATION
    {
        TASK_CREATE = 2
    }

    public enum _TASK_LOGON_TYPE
    {
        TASK_LOGON_INTERACTIVE_TOKEN = 3
    }

    public interface IRegistrationInfo
    {
        string Author { get; set; }
        string Description { get; set; }
    }

    public interface ITrigger
    {
    }

    public interface ILogonTrigger : ITrigger
    {
        string Delay { get; set; }
    }

    public interface ITriggerCollection
    {
        ITrigger this[int index] { get; }
        ITrigger Create(_TASK_TRIGGER_TYPE2 type);
    }

    public interface IPrincipal
    {
        _TASK_RUNLEVEL RunLevel { get; set; }
    }

    public interface IAction
    {
    }

    public interface IExecAction : IAction
    {
        string Path { get; set; }
        string WorkingDirectory { get; set; }
    }

    public interface IActionCollection
    {
        IAction Create(_TASK_ACTION_TYPE type);
    }

    public interface ITaskSettings
    {
        string ExecutionTimeLimit { get; set; }
        bool DisallowStartIfOnBatteries { get; set; }
        bool RunOnlyIfIdle { get; set; }
    }

    public interface ITaskDefinition
    {
        IRegistrationInfo RegistrationInfo { get; }
        ITriggerCollection Triggers { get; }
        IPrincipal Principal { get; }
        IActionCollection Actions { get; }
        ITaskSettings Settings { get; }
    }

    public interface IRegisteredTask
    {
        string Name { get; }
        ITaskDefinition Definition { get; }
    }

    public interface IRegisteredTaskCollection : IEnumerable
    {
    }

    public interface ITaskFolder
    {
        IRegisteredTaskCollection GetTasks(int flags);
        void DeleteTask(string name, int flags);
        IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId,
            object password, _TASK_LOGON_TYPE logonType, object sddl);
    }

    public class TaskSchedulerClass
    {
        // Registered tasks by name.
        internal static readonly Dictionary<string, IRegisteredTask> Tasks = new Dictionary<string, IRegisteredTask>();

        /// <summary>
        /// Does nothing here, unlike the Task Scheduler class, which connects to the scheduler
        /// service.
        /// </summary>
        public void Connect(object serverName, object user, object domain, object password)
        {
        }

        /// <summary>
        /// The path is ignored here, unlike the Task Scheduler, which returns the folder at that
        /// path and fails when it does not exist.
        /// </summary>
        public ITaskFolder GetFolder(string path)
        {
            return new TaskFolder();
        }

        public ITaskDefinition NewTask(int flags)
        {
            return new TaskDefinition();
        }
    }

    internal class TaskFolder : ITaskFolder
    {
        public IRegisteredTaskCollection GetTasks(int flags)
        {
            lock (TaskSchedulerClass.Tasks)
                return new RegisteredTaskCollection(new List<IRegisteredTask>(TaskSchedulerClass.Tasks.Values));
        }

        public void DeleteTask(string name, int flags)
        {
            lock (TaskSchedulerClass.Tasks)
                TaskSchedulerClass.Tasks.Remove(name);
        }

        /// <summary>
        /// Ignores the flags, account, logon type and security descriptor and replaces any task of
        /// the same path; the Task Scheduler instead fails under TASK_CREATE when the task already
        /// exists and checks the account.
        /// </summary>
        public IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId,
            object password, _TASK_LOGON_TYPE logonType, object sddl)
        {
            RegisteredTask task = new RegisteredTask { Name = path, Definition = definition };
            lock (TaskSchedulerClass.Tasks)
                TaskSchedulerClass.Tasks[path] = task;
            return task;
        }
    }

    internal class RegisteredTask : IRegisteredTask
    {
        public string Name { get; set; }
        public ITaskDefinition Definition { get; set; }
    }

    internal class RegisteredTaskCollection : IRegisteredTaskCollection
    {
        private readonly List<IRegisteredTask> _tasks;

        public RegisteredTaskCollection(List<IRegisteredTask> tasks)
        {
            _tasks = tasks;
        }

        public IEnumerator GetEnumerator()
        {
            return _tasks.GetEnumerator();
        }
    }

    internal class TaskDefinition : ITaskDefinition
    {
        public IRegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public ITriggerCollection Triggers { get; } = new TriggerCollection();
        public IPrincipal Principal { get; } = new Principal();
        public IActionCollection Actions { get; } = new ActionCollection();
        public ITaskSettings Settings { get; } = new TaskSettings();
    }

    internal class RegistrationInfo : IRegistrationInfo
    {
        public string Author { get; set; }
        public string Description { get; set; }
    }

    internal class Principal : IPrincipal
    {
        public _TASK_RUNLEVEL RunLevel { get; set; }
    }

    internal class TaskSettings : ITaskSettings
    {
        public string ExecutionTimeLimit { get; set; }
        public bool DisallowStartIfOnBatteries { get; set; } = true;
        public bool RunOnlyIfIdle { get; set; }
    }

    internal class LogonTrigger : ILogonTrigger
    {
        public string Delay { get; set; }
    }

    // Indexes start at 1, as in the task scheduler.
    internal class TriggerCollection : ITriggerCollection
    {
        private readonly List<ITrigger> _triggers = new List<ITrigger>();

        public ITrigger this[int index]
        {
            get { return _triggers[index - 1]; }
        }

        /// <summary>
        /// Ignores the type and always makes a logon trigger, unlike the Task Scheduler, which
        /// makes a trigger of the given type.
        /// </summary>
        public ITrigger Create(_TASK_TRIGGER_TYPE2 type)
        {
            ITrigger trigger = new LogonTrigger();
            _triggers.Add(trigger);
            return trigger;
        }
    }

    internal class ExecAction : IExecAction
    {
        public string Path { get; set; }
        public string WorkingDirectory { get; set; }
    }

    internal class ActionCollection : IActionCollection
    {
        private readonly List<IAction> _actions = new List<IAction>();

        public IAction Create(_TASK_ACTION_TYPE type)
        {
            IAction action = new ExecAction();
            _actions.Add(action);
            return action;
        }
    }
}
