/*
 * Carries one points transaction for the /api/Invite/Transaction routes, with Points and
 * PointsBalance held as text, not numbers.
 */
using System;

namespace jalroNor.PeerReview.InviteAndReffer.Domain.Model
{
    public class DtoPointTransaction
    {
        public int UserId { get; set; }
        public string UserEmail { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
        public string Points { get; set; }
        public string PointsBalance { get; set; }
    }
}
