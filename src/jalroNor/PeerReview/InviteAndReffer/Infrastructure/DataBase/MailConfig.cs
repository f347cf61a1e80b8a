/*
 * Exposes mail, database and file settings from a static configuration built once from
 * appsettings.json. The file must exist, or the type initializer throws. Each property reads the
 * configuration again on every access, so with reloadOnChange, edits to the file take effect
 * without a restart.
 */
using Microsoft.Extensions.Configuration;

namespace jalroNor.PeerReview.InviteAndReffer.Infrastructure.DataBase
{
    public class MailConfig
    {
        public static readonly IConfiguration config = new ConfigurationBuilder()
       .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)

       .Build();
        public static string connection { get { return config["ConnectionStrings:DbConnection"]; } }
        public static string FromMail { get { return config["EmailSettings:SenderEmail"]; } }
        public static string Password { get { return config["EmailSettings:SenderPassword"]; } }
        public static string SmtpHost { get { return config["EmailSettings:SmtpHost"]; } }
        /// <summary>
        /// int.Parse throws if the key is missing (null) or is not a whole number. bool.Parse below
        /// accepts only true or false, in any case, with surrounding whitespace allowed.
        /// </summary>
        public static int SmtpPort { get { return int.Parse(config["EmailSettings:SmtpPort"]); } }
        public static bool EnableSsl { get { return bool.Parse(config["EmailSettings:EnableSsl"]); } }
        public static string TemplatePath { get { return config["EmailSettings:TemplatePath"]; } }
        public static string Subject { get { return config["EmailSettings:Subject"]; } }
        public static string filepath { get { return config["EmailSettings:FilePath"]; } }

        /// <summary>
        /// These read the singular EmailSetting section, a different key from EmailSettings above,
        /// so the support sender, server, subject and template are configured independently of the
        /// other mail settings.
        /// </summary>
        public static string SupportFromMail { get { return config["EmailSetting:SenderEmail"]; } }
        public static string SupportPassword { get { return config["EmailSetting:SenderPassword"]; } }
        public static string SupportSmtpHost { get { return config["EmailSetting:SmtpHost"]; } }
        public static int SupportSmtpPort { get { return int.Parse(config["EmailSetting:SmtpPort"]); } }
        public static bool SupportEnableSsl { get { return bool.Parse(config["EmailSetting:EnableSsl"]); } }
        public static string SupportTemplatePath { get { return config["EmailSetting:TemplatePath"]; } }
        public static string SupportSubject { get { return config["EmailSetting:Subject"]; } }

        public static string SupportSenderDisplay { get { return config["EmailSetting:SenderDisplay"]; } }
        /// <summary>
        /// Reads a top-level File key, not a nested section.
        /// </summary>
        public static string BasePath { get { return config["File"]; } }


    }
}
