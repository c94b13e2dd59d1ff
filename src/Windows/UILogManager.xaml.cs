using System;
using System.Collections.ObjectModel;
using System.Windows;
using Apps.Localization;
using Apps.Log;

namespace VisionMasterMain
{
    /// <summary>
    /// The log of the user's actions in this session, and the window that lists it.
    /// </summary>
    public partial class UILogManager : Window
    {
        /// <summary>
        /// Changed on the UI thread only: the callers write through the dispatcher or run there.
        /// </summary>
        public static ObservableCollection<UILogEntry> Entries { get; } = new ObservableCollection<UILogEntry>();

        public UILogManager()
        {
            InitializeComponent();
            Title = AppLocalizationService.GetLang("日志");
            timeColumn.Header = AppLocalizationService.GetLang("时间");
            typeColumn.Header = AppLocalizationService.GetLang("类型");
            messageColumn.Header = AppLocalizationService.GetLang("信息");
            logGrid.ItemsSource = Entries;
        }

        /// <summary>
        /// Keeps an entry and writes it to the log file. Every caller passes false for the last
        /// argument, whose meaning is not known; it is not used.
        /// </summary>
        public static void logCreate(string type, string msg, bool flag)
        {
            UILogEntry entry = new UILogEntry { Time = DateTime.Now, Type = AppLocalizationService.GetLang(type), Message = msg };
            Entries.Add(entry);
            LogHelper.Info(entry.Type + ": " + msg);
        }
    }

    public class UILogEntry
    {
        public DateTime Time { get; set; }

        public string Type { get; set; }

        public string Message { get; set; }
    }
}
