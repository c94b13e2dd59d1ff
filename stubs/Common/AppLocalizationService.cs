// Stand-in for the localization library: key=text files from <program folder>/Data/Language/<lang>.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using VM.Utility;

namespace Apps.Localization
{
    public static class AppLocalizationService
    {
        private static Dictionary<string, string> _texts = new Dictionary<string, string>();
        private static string _lang;

        static AppLocalizationService()
        {
            string lang = ConfigurationHelper.GetConfig("Language");
            if (string.IsNullOrEmpty(lang))
                lang = "zh-cn";
            CurLanguageDefine = CultureInfo.GetCultureInfo(lang);
            ChangeLanguage(lang);
        }

        public static CultureInfo CurLanguageDefine { get; set; }

        public static string GetLang(string key)
        {
            string text;
            if (key != null && _texts.TryGetValue(key, out text))
                return text;
            return key;
        }

        public static string GetLangParm()
        {
            return _lang;
        }

        public static void ChangeLanguage(string lang)
        {
            Dictionary<string, string> texts = new Dictionary<string, string>();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Language", lang + ".txt");
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int i = line.IndexOf('=');
                    if (i > 0)
                        texts[line.Substring(0, i)] = line.Substring(i + 1);
                }
            }
            _texts = texts;
            _lang = lang.ToLowerInvariant();
        }

        public static void LangSetSave(string lang)
        {
            ConfigurationHelper.SaveConfig("Language", lang);
        }
    }
}
