/*
 * Stores and reads help-and-support requests through two stored procedures and sends a templated
 * HTML mail to a given address. Each database method opens its own connection from the connection
 * string captured when the repository is created, so no open connection is shared between calls.
 * AddHelpSupport turns execution errors into an empty string, while GetHelpSupport lets database
 * errors propagate. SendEmail fills in the template, returns after a console message if the
 * template cannot be read, and rethrows SMTP failures.
 */
using jalroNor.PeerReview.InviteAndReffer.Domain.Model;
using jalroNor.PeerReview.InviteAndReffer.Infrastructure.DataBase;
using log4net;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Mail;

namespace jalroNor.PeerReview.InviteAndReffer.Infrastructure.Repositories
{
    public class HelpSupportRepository: IHelpSupport
    {
        /// <summary>
        /// Read once per instance, so a changed connection string reaches only repositories created
        /// after the change.
        /// </summary>
        string connection = MailConfig.connection; 
        public string AddHelpSupport(DtoHelpSupport dto)
        {
            using (var conn = new SqlConnection(connection))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("spInsertHelpAndSupportDetails", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@UserId", dto.UserId);
                    cmd.Parameters.AddWithValue("@ManuScriptId", dto.ManuScriptId);
                    cmd.Parameters.AddWithValue("@Subject", dto.Subject);
                    cmd.Parameters.AddWithValue("@Description", dto.Description);
                    cmd.Parameters.AddWithValue("@PriorityLevel", dto.PriorityLevel);
                    // A null attachment is sent as DBNull, because a parameter whose value is null
                    // counts as not supplied and the procedure call fails.
                    cmd.Parameters.AddWithValue("@Attachments", (object?)dto.Attachments ?? DBNull.Value);
                    // The timestamp comes from the application's local clock, not from the
                    // database server.
                    cmd.Parameters.AddWithValue("@CreatedOn", DateTime.Now);
                    cmd.Parameters.AddWithValue("@QueryAbout", dto.QueryAbout);

                    try
                    {
                        // ExecuteScalar yields the first column of the first row. It returns null
                        // when there is no row, and a DBNull value converts to an empty string, so
                        // the caller gets an empty string in both cases.
                        var result = cmd.ExecuteScalar();
                        return result?.ToString() ?? string.Empty;
                    }
                    catch (Exception e)
                    {
                        // Execution errors are only printed and reported as an empty string, just
                        // like a missing result. Failures from conn.Open above are outside this
                        // try and reach the caller.
                        Console.WriteLine(e.Message);
                        return string.Empty; 
                    }
                }
            }
        }

        /// <summary>
        /// Returns every row the procedure yields for the user, in reader order, or an empty list
        /// when there are none. Unlike AddHelpSupport, connection and query errors are thrown to
        /// the caller.
        /// </summary>
        public List<DtoHelpSupport> GetHelpSupport(int userId)
        {
            List<DtoHelpSupport> result = new List<DtoHelpSupport>();

            using (var conn = new SqlConnection(connection))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("spGetHelpAndSupportDetails", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", userId);

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each column is checked for DBNull: text fields become null, UserId
                            // becomes 0 and CreatedOn becomes DateTime.MinValue, so those values
                            // mean the column was empty.
                            result.Add(new DtoHelpSupport
                            {
                                QueryId = reader["QueryId"] != DBNull.Value ? reader["QueryId"].ToString() : null,
                                UserId = reader["UserId"] != DBNull.Value ? Convert.ToInt32(reader["UserId"]) : 0,
                                ManuScriptId = reader["ManuScriptId"] != DBNull.Value ? reader["ManuScriptId"].ToString() : null,
                                Subject = reader["Subject"] != DBNull.Value ? reader["Subject"].ToString() : null,
                                Description = reader["Description"] != DBNull.Value ? reader["Description"].ToString() : null,
                                PriorityLevel = reader["PriorityLevel"] != DBNull.Value ? reader["PriorityLevel"].ToString() : null,
                                Attachments = reader["Attachments"] != DBNull.Value ? reader["Attachments"].ToString() : null,
                                CreatedOn = reader["CreatedOn"] != DBNull.Value ? Convert.ToDateTime(reader["CreatedOn"]) : DateTime.MinValue,
                                QueryAbout = reader["QueryAbout"] != DBNull.Value ? reader["QueryAbout"].ToString() : null
                            });
                        }
                    }
                }
            }

            return result;
        }
        public void SendEmail(string EmailId, string UserName)
        {
            var from = new MailAddress(MailConfig.SupportFromMail, MailConfig.SupportSenderDisplay);
            // MailAddress throws on a null, empty or malformed address before any template or SMTP
            // work is done.
            var to = new MailAddress(EmailId);
            string subject = MailConfig.SupportSubject;
            string templatePath = MailConfig.SupportTemplatePath;

            string htmlBody;

            try
            {
                htmlBody = File.ReadAllText(templatePath);
                // User values are HTML-encoded, so a name such as <b>Ann</b> shows as text, not
                // markup. Replace swaps every occurrence of each placeholder.
                htmlBody = htmlBody.Replace("{{UserName}}", WebUtility.HtmlEncode(UserName));
                htmlBody = htmlBody.Replace("{{EmailId}}", WebUtility.HtmlEncode(EmailId));
            }
            catch (Exception ex)
            {
                // A missing or unreadable template ends the call without sending and without an
                // exception, unlike the send failures below.
                Console.WriteLine("Template loading failed: " + ex.Message);
                return;
            }

            // The using declarations dispose the client and the message when the method returns,
            // which closes the SMTP connection.
            using var smtp = new SmtpClient
            {
                Host = MailConfig.SupportSmtpHost,
                Port = MailConfig.SupportSmtpPort,
                EnableSsl = MailConfig.SupportEnableSsl,
                UseDefaultCredentials = false,
                Credentials = new NetworkCredential(MailConfig.SupportFromMail, MailConfig.SupportPassword,  MailConfig.SupportSenderDisplay)
            };

            using var mail = new MailMessage(from, to)
            {
                Subject = subject,
                Body = htmlBody,
                IsBodyHtml = true
            };

            try
            {
                // Send failures are written to the console and thrown on to the caller.
                smtp.Send(mail);
                Console.WriteLine("Email sent successfully.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Email sending failed: " + ex.Message);
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
        }
    }
}
