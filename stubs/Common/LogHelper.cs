// Stand-in for the shared log helper: hands on to log4net, writing <program folder>/log/app.log.
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Apps.Log
{
    public static class LogHelper
    {
        public static ILog objLog;

        static LogHelper()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
            Directory.CreateDirectory(dir);
            PatternLayout layout = new PatternLayout("%date [%thread] %-5level %message%newline");
            layout.ActivateOptions();
            RollingFileAppender appender = new RollingFileAppender
            {
                File = Path.Combine(dir, "app.log"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "10MB",
                StaticLogFileName = true,
                Layout = layout
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(LogHelper).Assembly), appender);
            objLog = LogManager.GetLogger(typeof(LogHelper));
        }

        public static void Info(string msg)
        {
            objLog.Info(msg);
        }

        public static void Error(string msg)
        {
            objLog.Error(msg);
        }
    }
}
