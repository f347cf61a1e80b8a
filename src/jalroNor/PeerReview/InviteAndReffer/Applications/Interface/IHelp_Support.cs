/*
 * Declares the help-and-support operations: saving a request, listing one user's requests, and
 * emailing a user.
 */
using jalroNor.PeerReview.InviteAndReffer.Domain.Model;
using System.Collections.Generic;

namespace jalroNor.PeerReview.InviteAndReffer.Applications.Interface
{
    public interface IHelp_Support
    {
       
        string AddHelpSupport(DtoHelpSupport dto);
        List<DtoHelpSupport> GetHelpSupport(int userId);
        void SendEmail(string EmailId, string UserName);

    }
}
