/*
 * Declares operations for invite and referral records, point transactions and invitation emails,
 * keyed by user email or user id. The add, send-details and truncate operations return a bool, and
 * the two lookups return lists.
 */
using jalroNor.PeerReview.InviteAndReffer.Domain.Model;
using System.Collections.Generic;

namespace jalroNor.PeerReview.InviteAndReffer.Infrastructure.Interface
{
    public interface Iinvite
    {
        List<DtoPointTransaction> GetTransaction(string UserMail);
        bool AddInviteAndRefereDetails(DtoInvite_Reffer dto);
        bool AddTransactionDetails(DtoPointTransaction dto);
        List<DtoInvite_Reffer> GetInviteandRefer(string UserMail);
        void SendInvite(string emailId, string link, string message,string UserName);
        bool SendInviteDetails(string emailId, int UserId, string UserEmail);

        bool TruncateInviteAndRefer(int userId);
    }
}
