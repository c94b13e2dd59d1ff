/*
 * Keeps a list of solution entries, each pairing a .sol path, a password and a trigger string with
 * an enabled flag, and exposes it together with the commands the UI binds to. The entries live in
 * SolItems, and SolutionItemsData numbers them in order. Each SolItem asks its owner to remove it
 * by raising its delete event, so the owner must be subscribed to every item it holds. SaveSolInfo
 * writes the list to the "SolutionCommInfo" config key as Base64-encoded UTF-8 XML, and
 * LoadSolInfo reads it back and re-subscribes the loaded items. The auto-save flag is mirrored
 * from and pushed to the SDK solution manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO;
using VM.Controls;
using Apps.Localization;
using Microsoft.Win32;
using Apps.UIHelper.Extern;
using Hik.Xml;
using VM.Utility;
using VM.PlatformSDKCS;
using Apps.Log;
using System.Text;
namespace VisionMaster.AppMainWindow
{
    public class SolutionItemsData : BaseNode
    {
        public ObservableCollection<SolItem> _solItems = new ObservableCollection<SolItem>();
        public bool _saveSolTimerEnable;
        public event PropertyChangedEventHandler PropertyChanged;
        private DelegateCommand _addCommand = null;
        private DelegateCommand _setResultBackCommand = null;

        //通知UI，属性变化
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Setting a new collection raises the notification but subscribes none of the new items'
        /// delete events.
        /// </summary>
        public ObservableCollection<SolItem> SolItems
        {
            get
            {
                return _solItems;
            }
            set
            {
                _solItems = value;
                OnPropertyChanged("SolItems");
            }
        }

        /// <summary>
        /// The setter calls the SDK before storing the value. If the call fails, the field keeps
        /// its old value, but PropertyChanged is still raised, so a bound control rereads the
        /// getter and falls back to the old state.
        /// </summary>
        public bool SaveSolTimerEnable
        {
            get
            {
                return _saveSolTimerEnable;
            }
            set
            {
                if (_saveSolTimerEnable != value)
                {
                    if (SetAutoSaveSolState(value))
                    {
                        _saveSolTimerEnable = value;
                    }

                    OnPropertyChanged("SaveSolTimerEnable");
                }
            }
        }

        //获得自动保存工程状态
        private bool GetAutoSaveSolState()
        {
            try
            {
                // The SDK reports the state as a uint: 1 means enabled, and any other value reads
                // as disabled.
                uint ret = ServerSDKManager.serverSDKManager.mSolutionManager.GetAutoSaveSolState();
                return ret == 1;
            }
            catch (VmException ex)
            {
                LogHelper.Error("GetAutoSaveSolState" + ex.errorMessage);
                // A failure here is only logged and counts as disabled, with no dialog, because it
                // runs during LoadSolInfo.
                return false;
            }
        }

        //设置自动保存工程状态
        private bool SetAutoSaveSolState(bool flag)
        {
            try
            {
                // Maps true to 1 and false to 0, matching the encoding read back by
                // GetAutoSaveSolState.
                ServerSDKManager.serverSDKManager.mSolutionManager.SetAutoSaveSolState(flag ? (uint)1 : (uint)0);
                return true;
            }
            catch (VmException vex)
            {
                // Reports the failure to the user and returns false, so the SaveSolTimerEnable
                // setter keeps the previous value.
                HikMessageBox.Show("SetAutoSaveSolState" + vex.errorMessage);
                LogHelper.Error("SetAutoSaveSolState" + vex.errorMessage);
                return false;
            }
        }

        public ICommand AddCommand
        {
            get
            {
                if (_addCommand == null)
                    _addCommand = new DelegateCommand(AddItemCmdExecute);
                return _addCommand;
            }
        }

        private void AddItemCmdExecute()
        {
            // The list is capped at 1000 entries. When it already holds 1000, a warning appears
            // and nothing is added.
            if (SolItems.Count < 1000)
            {
                SolItem entity = new SolItem();
                // Subscribing lets the new item's Delete command remove it from this list; an
                // unsubscribed item could not be deleted.
                entity.DeleteEventHander += Item_DeleteEventHander;
                SolItems.Add(entity);
                // Renumbers the list so the new item shows its 1-based position; for example, a
                // third item gets "3".
                RefreshIndex();
            }
            else
            {
                HikMessageBox.Show(AppLocalizationService.GetLang("Lang_SolManagerMaxNum"), MessageIcons.Warning);
            }
        }

        /// <summary>
        /// Removes the item and then renumbers the rest; deleting the second of four entries turns
        /// "3" and "4" into "2" and "3".
        /// </summary>
        private void Item_DeleteEventHander(SolItem obj)
        {
            SolItems.Remove(obj);
            RefreshIndex();
        }

        private void RefreshIndex()
        {
            foreach (SolItem item in SolItems)
            {
                // Index is a 1-based position stored as a string, taken from where the item
                // currently sits in SolItems.
                item.Index = (SolItems.IndexOf(item) + 1).ToString();
            }
        }

        public ICommand SetResultBackCommand
        {
            get
            {
                if (_setResultBackCommand == null)
                    _setResultBackCommand = new DelegateCommand(SetResultCallBackCmdExecute);
                return _setResultBackCommand;
            }
        }

        private void SetResultCallBackCmdExecute()
        {
            // The value is passed to the SDK cast to uint.
            int nTimeOut = 30000;
            try
            {
                ServerSDKManager.serverSDKManager.mModuleManager.EnableCallBackModuResult((uint)nTimeOut);
                // The success message appears only if the SDK call threw no VmException; other
                // exception types are not caught here.
                VM.Controls.HikMessageBox.Show(AppLocalizationService.GetLang("Lang_callbackok"), MessageIcons.Success);
            }
            catch (VmException vex)
            {
                VM.Controls.HikMessageBox.Show(AppLocalizationService.GetLang("Lang_callbackerror") + vex.errorMessage);
            }
        }

        public void LoadSolInfo()
        {
            try
            {
                // The stored value is Base64 of the UTF-8 XML that SaveSolInfo writes. A missing
                // or empty value skips loading, but the auto-save state is still read.
                string strConfig = VM.Utility.ConfigurationHelper.GetConfig("SolutionCommInfo");
                if (!string.IsNullOrEmpty(strConfig))
                {
                    byte[] byParam = System.Convert.FromBase64String(strConfig);
                    base.loadXml(byParam, false);
                    foreach (SolItem item in SolItems)
                    {
                        // Items created by the XML load have no delete subscription yet; without
                        // this loop their Delete command would do nothing.
                        item.DeleteEventHander += Item_DeleteEventHander;
                    }
                }

                // Writes the field directly, bypassing the setter, so the SDK is not called back
                // and no PropertyChanged is raised.
                _saveSolTimerEnable = GetAutoSaveSolState();
            }
            catch (Exception ex)
            {
                // Any failure, such as invalid Base64, lands here before the auto-save state is
                // read, which leaves that field unchanged.
                HikMessageBox.Show(AppLocalizationService.GetLang("Lang_CfgErr"), ex.Message, MessageIcons.Error);
            }
        }

        public void SaveSolInfo()
        {
            try
            {
                // The XML is encoded as UTF-8 and then Base64 so it can be stored as a single
                // config string; LoadSolInfo reverses both steps in the opposite order.
                byte[] byParam = Encoding.UTF8.GetBytes(base.ToXmlStringWithHead(true));
                string strConfig = System.Convert.ToBase64String(byParam);
                VM.Utility.ConfigurationHelper.SaveConfig("SolutionCommInfo", strConfig);
            }
            catch (Exception ex)
            {
                HikMessageBox.Show(AppLocalizationService.GetLang("Lang_CfgSaveErr"), ex.Message, MessageIcons.Error);
            }
        }

        public SolItem GetSolItem(string command)
        {
            // Matches CommString exactly (ordinal, case-sensitive) and only among enabled items.
            // With duplicate strings the earliest entry wins, and it returns null when nothing
            // matches.
            return SolItems.FirstOrDefault(x => x.CommString == command && x.CommEnable == true);
        }
    }

    /// <summary>
    /// One row of the solution list, with its bindable fields and its own path-picker and delete
    /// commands.
    /// </summary>
    public class SolItem : BaseNode, INotifyPropertyChanged
    {
        public string _index;
        public string _solPath;
        public string _commString;
        public bool _commEnable;
        public string _solPasswordBox;
        private bool _ifShowSolCode;
        public string _solPassword = "";
        public bool _solcodeboxshow = true;
        public bool _solcodetextshow = false;

        /// <summary>
        /// Raised by DeleteCommand; the item does not remove itself and relies on its owner's
        /// handler.
        /// </summary>
        public event Action<SolItem> DeleteEventHander = null;
        public event PropertyChangedEventHandler PropertyChanged;

        //通知UI，属性变化
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private DelegateCommand _PathSelectCommand = null;

        public ICommand PathSelectCommand
        {
            get
            {
                if (_PathSelectCommand == null)
                    _PathSelectCommand = new DelegateCommand(PathSelectCmdExecute);
                return _PathSelectCommand;
            }
        }

        private void PathSelectCmdExecute()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // Only .sol files are offered in the dialog.
            openFileDialog.Filter = "Solution Files (*.sol)|*.sol";

            // The directory last remembered under "OpenSol" becomes the dialog's starting folder.
            string iniPath = VM.Utility.ConfigurationHelper.INIGetStringValue("OpenSol", null);
            UIHelper.CheckInitDirectory(openFileDialog, iniPath);

            if (openFileDialog.ShowDialog() == true)
            {
                // The chosen path is stored first. Its folder is remembered for the next dialog
                // only if the file exists.
                SolPath = openFileDialog.FileName;
                if (File.Exists(SolPath))
                    VM.Utility.ConfigurationHelper.INISetStringValue("OpenSol", Path.GetDirectoryName(SolPath), null);
            }
        }

        private DelegateCommand _deleteCommand = null;
        public ICommand DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                    _deleteCommand = new DelegateCommand(DeleteItemCmdExecute);
                return _deleteCommand;
            }
        }

        private void DeleteItemCmdExecute()
        {
            // With no subscriber, the null-conditional call makes deleting a no-op.
            DeleteEventHander?.Invoke(this);
        }

        public string Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
                OnPropertyChanged("Index");
            }
        }

        public string SolPath
        {
            get
            {
                return _solPath;
            }
            set
            {
                _solPath = value;
                OnPropertyChanged("SolPath");
            }
        }

        public string SolPassword
        {
            get
            {
                return _solPassword;
            }
            set
            {
                _solPassword = value;
                OnPropertyChanged("SolPassword");
            }
        }
        public string SolPasswordBox
        {
            get
            {
                return _solPasswordBox;
            }
            set
            {
                _solPasswordBox = value;
                OnPropertyChanged("SolPasswordBox");
            }
        }
        public string CommString
        {
            get
            {
                return _commString;
            }
            set
            {
                _commString = value;
                OnPropertyChanged("CommString");
            }
        }
        public bool CommEnable
        {
            get
            {
                return _commEnable;
            }
            set
            {
                _commEnable = value;
                OnPropertyChanged("CommEnable");
            }
        }


        /// <summary>
        /// The setter assigns the two display properties only to raise their notifications; their
        /// setters ignore the assigned value and their getters derive from _ifShowSolCode.
        /// IfShowSolCode raises no notification of its own.
        /// </summary>
        public bool IfShowSolCode
        {
            get
            {
                return _ifShowSolCode;
            }
            set
            {
                if (_ifShowSolCode != value)
                {
                    _ifShowSolCode = value;
                    if (value)
                    {
                        SolCodeBoxShow = false;
                        SolCodeTextShow = true;
                    }
                    else
                    {
                        SolCodeBoxShow = true;
                        SolCodeTextShow = false;
                    }
                }
            }
        }
        /// <summary>
        /// Always the inverse of _ifShowSolCode, so the masked box shows while the code is hidden.
        /// </summary>
        public bool SolCodeBoxShow
        {
            get
            {
                if (_ifShowSolCode)
                    return false;
                else
                    return true;
            }
            // The assigned value is discarded; setting this property only notifies bindings to
            // reread the derived getter.
            set
            {
                OnPropertyChanged("SolCodeBoxShow");
            }
        }
        /// <summary>
        /// 当不显示密码，则显示真实密码
        /// </summary>
        public bool SolCodeTextShow
        {
            // Mirrors _ifShowSolCode directly, so exactly one of the two display properties is
            // true at any time.
            get
            {
                if (_ifShowSolCode)
                    return true;
                else
                    return false;
            }
            set
            {
                OnPropertyChanged("SolCodeTextShow");
            }
        }
    }
}
