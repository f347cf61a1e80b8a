/*
 * Invite-and-referral service that implements IinviteServices by passing each call, with its
 * arguments unchanged, to an injected Iinvite and returning that result. It holds no state beyond
 * that one dependency and does no checking of its own, so any validation, storage or emailing lies
 * behind Iinvite.
 */
using jalroNor.PeerReview.InviteAndReffer.Applications.Interface;
using jalroNor.PeerReview.InviteAndReffer.Domain.Model;

using jalroNor.PeerReview.InviteAndReffer.Infrastructure.Interface;
using System.Collections.Generic;

namespace jalroNor.PeerReview.InviteAndReffer.Applications.Service
{
    public class InviteServices:IinviteServices
    {
        /// <summary>
        /// Assigned once in the constructor and never replaced. A null here only shows up when a
        /// method is first called.
        /// </summary>
        public readonly Iinvite _invite;
        public InviteServices(Iinvite invite) 
        {
            _invite = invite;
        }

        public List<DtoPointTransaction> GetTransaction(string UserMail)
        {
            return _invite.GetTransaction(UserMail);
        }
        public bool AddInviteAndRefereDetails(DtoInvite_Reffer dto)
        {
            return _invite.AddInviteAndRefereDetails(dto);
        }

        public bool AddTransactionDetails(DtoPointTransaction dto)
        {
            return _invite.AddTransactionDetails(dto);
        }
        public List<DtoInvite_Reffer> GetInviteandRefer(string UserMail) 
        {
            return _invite.GetInviteandRefer(UserMail);
        }

        public void SendInvite(string emailId, string link, string message, string UserName) 
        {
            _invite.SendInvite(emailId, link, message, UserName);
        }
        /// <summary>
        /// Takes the invitee address and the inviter's id and email, whereas SendInvite takes the
        /// link and message text.
        /// </summary>
        public bool SendInviteDetails(string emailId,int UserId,string UserEmail) 
        {
            return _invite.SendInviteDetails(emailId, UserId, UserEmail);
        }
    }
}
