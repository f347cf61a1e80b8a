/*
 * Records invitations and point transactions through stored procedures, reads them back for a
 * user's email, clears a user's invitations, and sends invitation emails. Every data method opens
 * and disposes its own SqlConnection, built from the one connection string the instance keeps, so
 * the methods share no other state and need no call order. Insert methods turn SQL errors into a
 * false result and a console message. The read methods let every exception through. SendInvite
 * fills an HTML template from the "EmailSettings" section and sends it over SMTP. A template
 * failure only stops it quietly, while a send failure is logged and rethrown.
 */
using jalroNor.PeerReview.InviteAndReffer.Domain.Model;
using jalroNor.PeerReview.InviteAndReffer.Infrastructure.Database;
using jalroNor.PeerReview.InviteAndReffer.Infrastructure.DataBase;
using jalroNor.PeerReview.InviteAndReffer.Infrastructure.Interface;
using log4net;
using log4net.Config;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;

namespace jalroNor.PeerReview.InviteAndReffer.Infrastructure.Repositories
{
    public class Inviterepository : Iinvite
    {
        /// <summary>
        /// Read from MailConfig when the repository is constructed, so a later reload of
        /// appsettings.json only reaches repositories created after it.
        /// </summary>
        string connection = MailConfig.connection;

        /// <summary>
        /// Returns false on any SQL error, but connection failures thrown by Open escape as
        /// exceptions.
        /// </summary>
        public bool AddInviteAndRefereDetails(DtoInvite_Reffer dto)
        {

            using (SqlConnection conn = new SqlConnection(connection))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("spInsertInviteReferDetails", conn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    // AddWithValue infers each SQL type from the runtime value. A null string
                    // property goes as a plain null rather than DBNull, which SqlClient treats as
                    // an unsupplied parameter, so the procedure's default applies, or the call
                    // fails and returns false.
                    cmd.Parameters.AddWithValue("@UserId", dto.UserId);
                    cmd.Parameters.AddWithValue("@UserEmail", dto.UserEmail);
                    cmd.Parameters.AddWithValue("@Email", dto.Email);
                    cmd.Parameters.AddWithValue("@DateInvited", dto.DateInvited);
                    cmd.Parameters.AddWithValue("@DateJoined", dto.DateJoined);
                    cmd.Parameters.AddWithValue("@Status", dto.Status);
                    cmd.Parameters.AddWithValue("@PointEarned", dto.PointEarned);
                    try
                    {
                        // The affected-row count is ignored, so true only means no exception was
                        // raised, not that a row was written.
                        cmd.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// PointsBalance is stored exactly as the caller supplies it. Nothing here derives it from
        /// Points or from earlier transactions.
        /// </summary>
        public bool AddTransactionDetails(DtoPointTransaction dto)
        {
            using (SqlConnection conn = new SqlConnection(connection))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("spInsertPointsTransaction", conn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@UserId", dto.UserId);
                    cmd.Parameters.AddWithValue("@UserEmail", dto.UserEmail);
                    cmd.Parameters.AddWithValue("@Description", dto.Description);
                    cmd.Parameters.AddWithValue("@Date", dto.Date);
                    cmd.Parameters.AddWithValue("@Points", dto.Points);
                    cmd.Parameters.AddWithValue("@PointsBalance", dto.PointsBalance);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty list when the procedure yields no rows. Open, execution or conversion
        /// errors reach the caller as exceptions.
        /// </summary>
        public List<DtoPointTransaction> GetTransaction(string UserMail)
        {
            List<DtoPointTransaction> details = new List<DtoPointTransaction>();

            using (SqlConnection conn = new SqlConnection(connection))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("spGetPointsTransaction", conn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserEmail", UserMail);
                    // The reader is not disposed here; it closes when the connection is disposed.
                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        // A null UserId becomes 0 and a null Date becomes DateTime.MinValue,
                        // because Convert.ToInt32 and Convert.ToDateTime return those for a null
                        // string. Points and PointsBalance stay strings, so a database value of 25
                        // arrives as "25".
                        details.Add(new DtoPointTransaction
                        {
                            UserId = Convert.ToInt32(reader["UserId"] != DBNull.Value ? reader["UserId"].ToString() : null),
                            Date = Convert.ToDateTime(reader["Date"] != DBNull.Value ? reader["Date"].ToString() : null),
                            Description=reader["Description"] != DBNull.Value ? reader["Description"].ToString() : null,
                            Points= reader["Points"] != DBNull.Value ? reader["Points"].ToString() : null,
                            PointsBalance= reader["PointsBalance"] != DBNull.Value ? reader["PointsBalance"].ToString() : null


                        });
                    }

                }
            }
            return details;
        }

        public List<DtoInvite_Reffer> GetInviteandRefer(string UserMail)
        {
            List<DtoInvite_Reffer> details = new List<DtoInvite_Reffer>();

            using (SqlConnection conn = new SqlConnection(connection))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("spGetInviteReferDetails", conn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserEmail", UserMail);
                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        // A null DateJoined, such as an invitee who has not joined, becomes
                        // DateTime.MinValue rather than a missing value, so callers must test for
                        // MinValue. PointEarned and Status are kept as strings.
                        details.Add(new DtoInvite_Reffer
                        {
                            UserId=Convert.ToInt32(reader["UserId"] != DBNull.Value ? reader["UserId"].ToString() : null),
                            DateInvited=Convert.ToDateTime(reader ["DateInvited"] != DBNull.Value ? reader["DateInvited"].ToString() : null),
                            DateJoined=Convert.ToDateTime(reader ["DateJoined"] != DBNull.Value ? reader["DateJoined"].ToString() : null),
                            Email=reader["Email"] != DBNull.Value ? reader["Email"].ToString() : null,
                            PointEarned= reader["PointEarned"] != DBNull.Value ? reader["PointEarned"].ToString() : null,
                            Status= reader["Status"] != DBNull.Value ? reader["Status"].ToString() : null,
                        });
                    }

                }
            }
            return details;
        }

        /// <summary>
        /// Uses the "EmailSettings" section, and the message has no sender display name.
        /// </summary>
        public void SendInvite(string emailId, string link,string message,string UserName)
        {
            
            // The addresses are built outside any try, so a malformed emailId or a missing sender
            // setting throws straight to the caller before the template is read.
            var from = new MailAddress(MailConfig.FromMail);
            var to = new MailAddress(emailId);
            string subject = MailConfig.Subject;
            string templatePath = MailConfig.TemplatePath;

            string htmlBody;

            try
            {
                // If the template path is missing or unreadable, the method logs to the console
                // and returns normally. The caller cannot tell that no mail was sent.
                htmlBody = System.IO.File.ReadAllText(templatePath);
                // Replace substitutes every occurrence of a placeholder, and placeholders absent
                // from the template are simply skipped. A null value encodes to null, and Replace
                // then removes that placeholder entirely.
                htmlBody = htmlBody.Replace("{{UserName}}", WebUtility.HtmlEncode(UserName));
                // The link is HTML-encoded too, so an ampersand in a query string becomes &amp; in
                // the href, which browsers decode back.
                htmlBody = htmlBody.Replace("{{Link}}", WebUtility.HtmlEncode(link));
                htmlBody = htmlBody.Replace("{{Message}}", WebUtility.HtmlEncode(message));
                htmlBody = htmlBody.Replace("{{EmailId}}", WebUtility.HtmlEncode(emailId));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Template loading failed: " + ex.Message);
                return;
            }

            // SmtpPort and EnableSsl are parsed here, outside the try blocks, so a missing or
            // malformed setting throws to the caller without being logged.
            using var smtp = new SmtpClient
            {
                Host = MailConfig.SmtpHost,
                Port = MailConfig.SmtpPort,
                EnableSsl = MailConfig.EnableSsl,
                UseDefaultCredentials = false,
                Credentials = new NetworkCredential(MailConfig.FromMail, MailConfig.Password)
            };

            using var mail = new MailMessage(from, to)
            {
                Subject = subject,
                Body = htmlBody,
                IsBodyHtml = true
            };

            // Success is logged to both WriteLogs and the console. On failure the error is logged
            // the same way and rethrown, so the caller still sees the exception.
            try
            {
                smtp.Send(mail);
                WriteLogs.LogInfo("Invite Send Succesfully");
                Console.WriteLine("Email sent successfully.");
            }
            catch (Exception ex)
            {
                WriteLogs.LogError("Error Occur " + ex.Message);
                Console.WriteLine("Email sending failed: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Records an invitation row for emailId, stamped with the current UTC day. For example, a
        /// call at 23:30 UTC stores that day at 00:00, not the next day.
        /// </summary>
        public bool SendInviteDetails(string emailId,int UserId,string UserEmail)
        {
            // The round trip through "dd-MM-yyyy" drops the time part, keeping only the UTC date
            // at midnight.
            DateTime dateTime = DateTime.ParseExact(DateTime.UtcNow.ToString("dd-MM-yyyy"), "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture);
            using (SqlConnection conn = new SqlConnection(connection))
            {
                conn.Open();
                // Same procedure as AddInviteAndRefereDetails, but only four parameters are sent,
                // so the procedure must give the rest defaults or the call fails and returns
                // false.
                using (SqlCommand cmd = new SqlCommand("spInsertInviteReferDetails", conn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Email", emailId);
                    cmd.Parameters.AddWithValue("@DateInvited", dateTime);
                    cmd.Parameters.AddWithValue("@UserEmail", UserEmail);
                    // Stored procedure parameters are bound by name, so the order in which they
                    // are added does not matter.
                    cmd.Parameters.AddWithValue("@UserId", UserId);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        // The info log is written only after ExecuteNonQuery succeeds. A failure
                        // logs an error instead and returns false.
                        WriteLogs.LogInfo("Send Invite Details Inserted Succesfully");
                        return true;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        WriteLogs.LogError("Error Occur  at SendInviteDetails" + e.Message);
                        return false;
                    }

                }
            }

        }

        /// <summary>
        /// The try covers Open as well, so any failure returns false.
        /// </summary>
        public bool TruncateInviteAndRefer(int userId)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connection))
                {
                    // The connection is opened only after the command is prepared, and both sit
                    // inside the try, so a bad connection string also ends in false.
                    using (SqlCommand cmd = new SqlCommand("spTruncateInviteAndRefer", conn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@UserId", userId);

                        conn.Open();
                        // True only when at least one row was affected; a user with no invitations
                        // also yields false.
                        return cmd.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return false;
            }
        }
    }
}
