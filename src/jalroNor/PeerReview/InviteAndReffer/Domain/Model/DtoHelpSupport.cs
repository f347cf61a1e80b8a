/*
 * Carries one help request: the JSON body that POST /api/HelpSupport binds, and the item the tests
 * read back from GET /api/HelpSupport/{userId}, with QueryId holding the new id as text.
 */
using System;

namespace jalroNor.PeerReview.InviteAndReffer.Domain.Model
{
    public class DtoHelpSupport
    {
        public string QueryId { get; set; }
        public int UserId { get; set; }
        public string ManuScriptId { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string PriorityLevel { get; set; }
        public string Attachments { get; set; }
        public DateTime CreatedOn { get; set; }
        public string QueryAbout { get; set; }
    }
}
