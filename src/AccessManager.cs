/*
 * Holds the state of the access button that a view can bind to: whether it is shown and which
 * localized role name it displays. One shared instance is created lazily under a lock. Its
 * constructor registers SetAccessMenuItemVisible with the CodeManager callback, so the code
 * manager sets visibility and header whenever access control is switched on or off. A command
 * opens the login window modally so the user can change accounts.
 */
using System.Windows;
using System.Windows.Input;
using Apps.Data;
using Apps.Localization;
using VM.User;
using VM.Utility;

namespace VisionMaster
{
    public class AccessManager : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Lock object that serialises GetInstance, so two threads cannot both see a null instance
        /// and each create a manager.
        /// </summary>
        static object syncObj = new object();
        public static AccessManager instance = null;
        public AccessManager()
        {
            // Registers only when no handler is attached yet, so constructing a further instance
            // does not add a second handler to the callback.
            if (CodeManager.GetInstance().OnAccessEnableCallBack == null)
            {
                CodeManager.GetInstance().OnAccessEnableCallBack += SetAccessMenuItemVisible;
            }

        }
        ~AccessManager()
        {
            if (CodeManager.GetInstance().OnAccessEnableCallBack == null)
            {
                CodeManager.GetInstance().OnAccessEnableCallBack -= SetAccessMenuItemVisible;
            }
        }
        public static AccessManager GetInstance()
        {
            lock (syncObj)
            {
                if (instance == null)
                {
                    instance = new AccessManager();
                }
                return instance;
            }
        }


        public static AccessManager Instance
        {
            get { return GetInstance();}            
        }
        /// <summary>
        /// Starts collapsed and stays so until SetAccessMenuItemVisible is called with bEnable
        /// true.
        /// </summary>
        private Visibility _accessButtonVisibility = Visibility.Collapsed; 
        public Visibility AccessButtonVisibility
        {
            get { return _accessButtonVisibility; }
            set
            {
                if (_accessButtonVisibility != value)
                {
                    _accessButtonVisibility = value;
                    OnPropertyChanged("AccessButtonVisibility");
                }
            }
        }
        private object _accessButtonHeader = string.Empty;
        public object AccessButtonHeader
        {
            get { return _accessButtonHeader; }
            set
            {
                if (_accessButtonHeader != value)
                {
                    _accessButtonHeader = value;
                    OnPropertyChanged("AccessButtonHeader");
                }
            }
        }
        private DelegateCommand _ChangeLoginUserCommand = null;
        public ICommand ChangeLoginUserCommand
        {
            // Created on first read and reused afterwards, so every binding gets the same command
            // object.
            get { return _ChangeLoginUserCommand ?? (_ChangeLoginUserCommand = new DelegateCommand(ChangeLoginUserCommandExecute)); }
        }
        private void ChangeLoginUserCommandExecute()
        {
            VisionMasterMain.LoginWindow loginWnd = new VisionMasterMain.LoginWindow();
            // SetUserStatus receives false before the dialog opens; ShowDialog blocks the caller
            // until the login window closes.
            loginWnd.SetUserStatus(false);
            loginWnd.ShowDialog();
        }
        /// <summary>
        /// 设置权限按钮显示的内容
        /// </summary>
        /// <param name="bEnable"></param>
        public bool SetAccessMenuItemVisible(bool bEnable, AccessUser curLoginUser)
        {
            if (bEnable)
            {
                AccessButtonVisibility = Visibility.Visible;

                // Fallback key kept for AccessUser.None and for any value outside the listed
                // roles; it goes through the same localization lookup as the role names below.
                string AccessUserStr = "未命名";
                switch (curLoginUser)
                {
                    case AccessUser.None:
                        break;
                    case AccessUser.Administrator:
                        AccessUserStr = "管理员";
                        break;
                    case AccessUser.Developer:
                        AccessUserStr = "技术员";
                        break;
                    case AccessUser.Operator:
                        AccessUserStr = "操作员";
                        break;
                    default:
                        break;
                }


                AccessButtonHeader = AppLocalizationService.GetLang(AccessUserStr);

            }
            else
            {
                // Disabling only hides the button; the header keeps whatever text it last had.
                AccessButtonVisibility = Visibility.Collapsed;
            }
            // Returns true in both branches, so the result never reports a failure.
            return true;
        }
    }
}
