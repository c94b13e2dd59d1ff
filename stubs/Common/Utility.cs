// Stand-in for the shared utility library: commands, settings files, strings, events, exceptions, dumps.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;
using System.Xml.Linq;

namespace VM.Utility
{
    public class DelegateCommand : ICommand
    {
        private Action _action;

        public DelegateCommand()
        {
        }

        public DelegateCommand(Action action)
        {
            _action = action;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public void SetAction(Action action)
        {
            _action = action;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _action?.Invoke();
        }
    }

    public static class ConfigurationHelper
    {
        private static string ConfigPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App.exe.config"); }
        }

        private static string IniPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config.ini"); }
        }

        private static XElement FindSetting(XDocument doc, string key)
        {
            XElement settings = doc.Root.Element("appSettings");
            return settings?.Elements("add").FirstOrDefault(e => (string)e.Attribute("key") == key);
        }

        public static string GetConfig(string key)
        {
            if (!File.Exists(ConfigPath))
                return null;
            return (string)FindSetting(XDocument.Load(ConfigPath), key)?.Attribute("value");
        }

        public static void SaveConfig(string key, string value)
        {
            XDocument doc = XDocument.Load(ConfigPath);
            XElement add = FindSetting(doc, key);
            if (add == null)
            {
                XElement settings = doc.Root.Element("appSettings");
                if (settings == null)
                {
                    settings = new XElement("appSettings");
                    doc.Root.Add(settings);
                }
                add = new XElement("add", new XAttribute("key", key));
                settings.Add(add);
            }
            add.SetAttributeValue("value", value ?? "");
            doc.Save(ConfigPath);
        }

        public static string INIGetStringValue(string key, string section = null)
        {
            section = section ?? "Setting";
            if (!File.Exists(IniPath))
                return "";
            string current = null;
            foreach (string raw in File.ReadAllLines(IniPath))
            {
                string line = raw.Trim();
                int i = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2).Trim();
                else if (current == section && i > 0 && line.Substring(0, i).Trim() == key)
                    return line.Substring(i + 1).Trim();
            }
            return "";
        }

        public static void INISetStringValue(string key, string value, string section = null)
        {
            section = section ?? "Setting";
            List<string> lines = File.Exists(IniPath) ? File.ReadAllLines(IniPath).ToList() : new List<string>();
            string current = null;
            int sectionEnd = -1;
            for (int n = 0; n < lines.Count; n++)
            {
                string line = lines[n].Trim();
                int i = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    if (current == section)
                        sectionEnd = n + 1;
                }
                else if (current == section)
                {
                    if (i > 0 && line.Substring(0, i).Trim() == key)
                    {
                        lines[n] = key + "=" + value;
                        File.WriteAllLines(IniPath, lines);
                        return;
                    }
                    if (line.Length > 0)
                        sectionEnd = n + 1;
                }
            }
            if (sectionEnd < 0)
            {
                lines.Add("[" + section + "]");
                sectionEnd = lines.Count;
            }
            lines.Insert(sectionEnd, key + "=" + value);
            File.WriteAllLines(IniPath, lines);
        }
    }

    public static class StringUtil
    {
        public static string UTF8GetString(byte[] data)
        {
            if (data == null)
                return null;
            int len = Array.IndexOf(data, (byte)0);
            return Encoding.UTF8.GetString(data, 0, len < 0 ? data.Length : len);
        }

        public static byte[] UTF8GetFixLenBytes(string text, int len)
        {
            byte[] result = new byte[len];
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            Array.Copy(bytes, result, Math.Min(bytes.Length, len));
            return result;
        }
    }

    public static class ReleaseHelper
    {
        // Clears every event and delegate field of the object, in its class and its base classes.
        public static void RemoveEvents(object obj)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(obj, null);
                }
            }
        }
    }

    public static class CommonHelper
    {
        public static string GetExceptionString(Exception ex, object obj)
        {
            StringBuilder sb = new StringBuilder();
            for (; ex != null; ex = ex.InnerException)
            {
                sb.AppendLine(ex.GetType().FullName + ": " + ex.Message);
                sb.AppendLine(ex.StackTrace);
            }
            return sb.ToString();
        }
    }

    public enum MiniDumpType
    {
        Normal = 0
    }

    public static class MiniDumpUtil
    {
        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, IntPtr hFile, MiniDumpType dumpType,
            IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        // Writes a dump of this process into <program folder>/log/; any failure is ignored
        // (and the unfinished file removed).
        public static void TryWriteMiniDump(MiniDumpType type)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
            string path = Path.Combine(dir, DateTime.Now.ToString("yyyyMMddHHmmss") + ".dmp");
            bool written = false;
            try
            {
                Directory.CreateDirectory(dir);
                using (FileStream fs = new FileStream(path, FileMode.Create))
                using (Process p = Process.GetCurrentProcess())
                {
                    written = MiniDumpWriteDump(p.Handle, (uint)p.Id, fs.SafeFileHandle.DangerousGetHandle(), type,
                        IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                }
            }
            catch
            {
            }
            try
            {
                if (!written)
                    File.Delete(path);
            }
            catch
            {
            }
        }
    }
}
