/*
 * Checks the mail routes against a netDumbster SMTP server started fresh in each test. The tests
 * check what arrives (the recipient, the From header, and body text with HTML escaping), that a
 * success line is appended to the log file, and that nothing is sent for a malformed address or a
 * missing template.
 */
using jalroNor.PeerReview.InviteAndReffer.Infrastructure.Database.Configuration;
using jalroNor.PeerReview.InviteAndReffer.Infrastructure.DataBase;
using netDumbster.smtp;
using Xunit;

// Each test starts a real SMTP server on the port that appsettings.json gives.
[Collection("host")]
public class MailJobsTests(HostFixture host)
{
    readonly HttpClient client = host.CreateClient();

    [Fact]
    public async Task InvitationIsMailedFilledInAndLogged()
    {
        using var smtp = SimpleSmtpServer.Start(MailConfig.SmtpPort);
        string log = Path.Combine(AppContext.BaseDirectory, Config.LogPath);
        // Counts earlier success lines by splitting the log: n occurrences give n+1 pieces, and a
        // missing log counts as 1 (no occurrences). With two lines already logged, 3 pieces are
        // expected to become 4.
        int logged = File.Exists(log) ? File.ReadAllText(log).Split("Invite Send Succesfully").Length : 1;

        // The link and user name are URL-escaped so that "&", "<" and ">" reach the service
        // intact. The assertions below then expect them HTML-encoded in the body as &amp;, &lt;
        // and &gt;.
        var answer = await client.PostAsync("/api/Invite/Send?emailId=guest@example.org&link=" + Uri.EscapeDataString("https://peerreview.example/join?ref=7&src=mail")
            + "&message=Come%20review%20with%20us&userName=" + Uri.EscapeDataString("Ann <Lee>"), null);

        answer.EnsureSuccessStatusCode();
        var mail = Assert.Single(smtp.ReceivedEmail);
        Assert.Equal("guest@example.org", Assert.Single(mail.ToAddresses).Address);
        string body = mail.MessageParts[0].BodyData;
        Assert.Contains("Ann &lt;Lee&gt;", body);
        Assert.Contains("Come review with us", body);
        Assert.Contains("https://peerreview.example/join?ref=7&amp;src=mail", body);
        Assert.Equal(logged + 1, File.ReadAllText(log).Split("Invite Send Succesfully").Length);
    }

    [Fact]
    public async Task HelpSupportMailComesFromTheDisplayName()
    {
        using var smtp = SimpleSmtpServer.Start(MailConfig.SmtpPort);
        // Only the singular "EmailSetting" section is needed for this mail.
        string invitesSsl = MailConfig.config["EmailSettings:EnableSsl"];
        MailConfig.config["EmailSettings:EnableSsl"] = null;

        var answer = await client.PostAsync("/api/HelpSupport/SendEmail?emailId=author@example.org&userName=Ann%20Lee", null);
        MailConfig.config["EmailSettings:EnableSsl"] = invitesSsl;

        answer.EnsureSuccessStatusCode();
        var mail = Assert.Single(smtp.ReceivedEmail);
        Assert.Equal("\"Peer Review Support\" <support@peerreview.local>", mail.Headers["From"]);
        Assert.Contains("Ann Lee", mail.MessageParts[0].BodyData);
    }

    [Fact]
    public async Task NothingIsSentForAMalformedAddressOrAnUnreadableTemplate()
    {
        using var smtp = SimpleSmtpServer.Start(MailConfig.SmtpPort);

        Assert.False((await client.PostAsync("/api/HelpSupport/SendEmail?emailId=not-an-address&userName=Ann", null)).IsSuccessStatusCode);
        Assert.False((await client.PostAsync("/api/Invite/Send?emailId=not-an-address&link=l&message=m&userName=Ann", null)).IsSuccessStatusCode);
        // Moving the template away makes reading it fail. The send must still answer with success,
        // and the finally block restores the file for the other tests.
        File.Move(MailConfig.TemplatePath, MailConfig.TemplatePath + ".away");
        try
        {
            (await client.PostAsync("/api/Invite/Send?emailId=guest@example.org&link=l&message=m&userName=Ann", null)).EnsureSuccessStatusCode();
        }
        finally
        {
            File.Move(MailConfig.TemplatePath + ".away", MailConfig.TemplatePath);
        }
        // None of the three calls above may have delivered a message.
        Assert.Equal(0, smtp.ReceivedEmailCount);
    }
}
