/*
 * Carries one invite record for the /api/Invite routes; Status and PointEarned are held as text,
 * while UserId and both dates are typed.
 */
using System;

namespace jalroNor.PeerReview.InviteAndReffer.Domain.Model
{
    public class DtoInvite_Reffer
    {
        public int UserId { get; set; }
        public string UserEmail { get; set; }
        public string Email { get; set; }
        public DateTime DateInvited { get; set; }
        public DateTime DateJoined { get; set; }
        public string Status { get; set; }
        public string PointEarned { get; set; }
    }
}
