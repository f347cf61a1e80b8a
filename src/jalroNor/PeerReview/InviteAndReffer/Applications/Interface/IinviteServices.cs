/*
 * Declares the invite-and-referral operations: reading and recording point transactions and invite
 * records for a user, and sending invite emails.
 */
using jalroNor.PeerReview.InviteAndReffer.Domain.Model;
using System.Collections.Generic;

namespace jalroNor.PeerReview.InviteAndReffer.Applications.Interface
{
    public interface IinviteServices
    {
        List<DtoPointTransaction> GetTransaction(string UserMail);
        /// <summary>
        /// The add methods and SendInviteDetails report success as a bool, while SendInvite returns
        /// nothing.
        /// </summary>
        bool AddInviteAndRefereDetails(DtoInvite_Reffer dto);
        bool AddTransactionDetails(DtoPointTransaction dto);
        List<DtoInvite_Reffer> GetInviteandRefer(string UserMail);
        void SendInvite(string emailId, string link, string message, string UserName);
        bool SendInviteDetails(string emailId,int UserId,string UserEmail);
    }
}
