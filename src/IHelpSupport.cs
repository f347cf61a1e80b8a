using jalroNor.PeerReview.InviteAndReffer.Domain.Model;
using System.Collections.Generic;

/// <summary>
/// Declared in the global namespace, so users need no namespace import.
/// </summary>
public interface IHelpSupport
{
    string AddHelpSupport(DtoHelpSupport dto);
    List<DtoHelpSupport>GetHelpSupport(int userId);
    /// <summary>
    /// Returns nothing; send failures are thrown to the caller.
    /// </summary>
    void SendEmail(string emailId, string UserName);

}
