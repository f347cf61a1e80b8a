/*
 * Sets up one log4net rolling file logger in a static constructor, which runs once before the
 * first LogInfo or LogError call, and routes all messages through it. The log file path comes from
 * Config.LogPath, and both methods check the level flag before writing.
 */
using jalroNor.PeerReview.InviteAndReffer.Infrastructure.Database.Configuration;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;
using log4net.Layout;
using System;
using System.Reflection;

namespace jalroNor.PeerReview.InviteAndReffer.Infrastructure.Database
{
    public class WriteLogs
    {
        private static readonly ILog logger;

        static WriteLogs()
        {
            // Configures the repository of the entry assembly, so this setup applies to the
            // running application.
            var repository = LogManager.GetRepository(Assembly.GetEntryAssembly());

            PatternLayout pattern = new PatternLayout
            {
                ConversionPattern = "%date [%thread] %-5level %logger - %message%newline"
            };
            pattern.ActivateOptions();

            // Size-based rolling keeps the current file under one fixed name and up to five older
            // backups. MinimalLock holds the file only while each message is written, so other
            // processes can open the log between writes.
            RollingFileAppender appender = new RollingFileAppender
            {
                AppendToFile = true,
                File = Config.LogPath, 
                Layout = pattern,
                MaxSizeRollBackups = 5,
                RollingStyle = RollingFileAppender.RollingMode.Size, 
                StaticLogFileName = true,
                LockingModel = new FileAppender.MinimalLock()
            };
            // Must come after all property assignments, because the appender applies its options
            // here.
            appender.ActivateOptions();

            log4net.Config.BasicConfigurator.Configure(repository, appender);
            logger = LogManager.GetLogger(typeof(WriteLogs));
        }

        public static void LogInfo(string message)
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(message);
            }
        }

        public static void LogError(string message, Exception? ex=null)
        {
            if (logger.IsErrorEnabled)
            {
                if (ex != null)
                {
                    // Passing the exception makes the appender write the exception text, including
                    // its stack trace, after the formatted message.
                    logger.Error(message, ex);
                }
                else
                {
                    logger.Error(message);
                }
            }
        }
    }
}
