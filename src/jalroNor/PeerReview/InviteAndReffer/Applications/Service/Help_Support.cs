/*
 * Help-and-support service that passes each call, with its arguments unchanged, to an injected
 * IHelpSupport and returns that result. It adds no logic or state of its own.
 */
using jalroNor.PeerReview.InviteAndReffer.Applications.Interface;
using jalroNor.PeerReview.InviteAndReffer.Domain.Model;
using System.Collections.Generic;

namespace jalroNor.PeerReview.InviteAndReffer.Applications.Service
{
    public class Help_Support:IHelp_Support
    {
        /// <summary>
        /// Set only in the constructor. Every method calls through it, so passing null to the
        /// constructor makes each later call throw NullReferenceException.
        /// </summary>
        public readonly IHelpSupport _IHelpSupport;
        public Help_Support(IHelpSupport helpSupport)
        {
            _IHelpSupport = helpSupport;
        }
        public string AddHelpSupport(DtoHelpSupport dto) 
        {
            return _IHelpSupport.AddHelpSupport(dto);
        }

        public List<DtoHelpSupport> GetHelpSupport(int userId)
        {
            return _IHelpSupport.GetHelpSupport(userId);
        }

        public void SendEmail(string EmailId, string UserName)
        {
            _IHelpSupport.SendEmail(EmailId, UserName);
        }
    }
}
