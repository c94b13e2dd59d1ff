using Apps.Data;

namespace VisionMaster.AppMainWindow
{
    /// <summary>
    /// The main window's data: the three settings objects and the window states that the menu and
    /// App bind to.
    /// </summary>
    public class MainWindowData : NotifyPropertyChangedBase
    {
        public SoftWareData SoftWareData { get; } = new SoftWareData();

        public SolutionItemsData SolutionData { get; } = new SolutionItemsData();

        public ProcedureRunData ProcRunPolicyData { get; } = new ProcedureRunData();

        private bool _isOpenParams;
        /// <summary>
        /// True while a module's parameter configuration is open.
        /// </summary>
        public bool IsOpenParams
        {
            get { return _isOpenParams; }
            set
            {
                if (_isOpenParams != value)
                {
                    _isOpenParams = value;
                    OnPropertyChanged("IsOpenParams");
                }
            }
        }

        private bool _isNotifyLock;
        /// <summary>
        /// True once the user chose not to be asked again before the work area is locked.
        /// </summary>
        public bool IsNotifyLock
        {
            get { return _isNotifyLock; }
            set
            {
                if (_isNotifyLock != value)
                {
                    _isNotifyLock = value;
                    OnPropertyChanged("IsNotifyLock");
                }
            }
        }

        private bool _isWorkAreaLocking;
        public bool IsWorkAreaLocking
        {
            get { return _isWorkAreaLocking; }
            set
            {
                if (_isWorkAreaLocking != value)
                {
                    _isWorkAreaLocking = value;
                    OnPropertyChanged("IsWorkAreaLocking");
                }
            }
        }

        private bool _isShowProgressMask;
        public bool IsShowProgressMask
        {
            get { return _isShowProgressMask; }
            set
            {
                if (_isShowProgressMask != value)
                {
                    _isShowProgressMask = value;
                    OnPropertyChanged("IsShowProgressMask");
                }
            }
        }

        private string _maskMessage = "";
        public string MaskMessage
        {
            get { return _maskMessage; }
            set
            {
                if (_maskMessage != value)
                {
                    _maskMessage = value;
                    OnPropertyChanged("MaskMessage");
                }
            }
        }
    }
}
