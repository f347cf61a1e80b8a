using System.Net.Http.Json;
using jalroNor.PeerReview.InviteAndReffer.Domain.Model;
using jalroNor.PeerReview.InviteAndReffer.Infrastructure.Interface;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[Collection("host")]
public class DatabaseJobsTests(HostFixture host)
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh client for the same
    /// in-memory test server.
    /// </summary>
    readonly HttpClient client = host.CreateClient();

    /// <summary>
    /// Returns the raw response text without parsing it as JSON, so callers compare it with "true",
    /// "false", "" or the text of a new id.
    /// </summary>
    async Task<string> Post(string route, object body) =>
        await (await client.PostAsJsonAsync(route, body)).Content.ReadAsStringAsync();

    [Fact]
    public async Task HelpRequestsAreFiledAndListedByUserId()
    {
        var first = new DtoHelpSupport { UserId = 101, ManuScriptId = "MS-1", Subject = "Login", Description = "Cannot log in", PriorityLevel = "High", Attachments = "screen.png", QueryAbout = "Account" };
        var second = new DtoHelpSupport { UserId = 101, ManuScriptId = "MS-2", Subject = "Upload", Description = "Upload fails", PriorityLevel = "Low", QueryAbout = "Manuscript" };
        // Both posts answer with the new request's id as text. The two ids must differ, and
        // QueryId in the listing must echo them.
        string firstId = await Post("/api/HelpSupport", first), secondId = await Post("/api/HelpSupport", second);
        // A request for user 102, which must not appear in user 101's listing.
        await Post("/api/HelpSupport", new DtoHelpSupport { UserId = 102, ManuScriptId = "MS-3", Subject = "Other user", Description = "", PriorityLevel = "Low", QueryAbout = "Other" });

        Assert.NotEqual("", firstId);
        Assert.NotEqual(firstId, secondId);
        var listed = await client.GetFromJsonAsync<List<DtoHelpSupport>>("/api/HelpSupport/101");
        // The second request never set Attachments, so its listed value is expected to be null.
        // The two rows must come back in the order they were posted.
        Assert.Equal(new[] { (firstId, 101, "MS-1", "Login", "Cannot log in", "High", "screen.png", "Account"), (secondId, 101, "MS-2", "Upload", "Upload fails", "Low", null, "Manuscript") },
            listed.Select(h => (h.QueryId, h.UserId, h.ManuScriptId, h.Subject, h.Description, h.PriorityLevel, h.Attachments, h.QueryAbout)));
    }

    [Fact]
    public async Task InvitesAreRecordedAndListedByInviter()
    {
        // All times fall on whole minutes, so they survive SQL datetime's 1/300-second precision
        // exactly. For example, 9:30:00 is 32,400,000 ms, or 9,720,000 ticks, and converts back to
        // the same time.
        var first = new DtoInvite_Reffer { UserId = 201, UserEmail = "inviter201@example.org", Email = "ann@example.org", DateInvited = new DateTime(2026, 11, 2, 9, 30, 0), DateJoined = new DateTime(2026, 11, 5, 14, 0, 0), Status = "Joined", PointEarned = "10" };
        var second = new DtoInvite_Reffer { UserId = 201, UserEmail = "inviter201@example.org", Email = "bob@example.org", DateInvited = new DateTime(2026, 11, 3, 8, 0, 0), DateJoined = new DateTime(2026, 11, 9, 17, 45, 0), Status = "Pending", PointEarned = "0" };

        Assert.Equal("true", await Post("/api/Invite", first));
        Assert.Equal("true", await Post("/api/Invite", second));
        var listed = await client.GetFromJsonAsync<List<DtoInvite_Reffer>>("/api/Invite?userMail=inviter201@example.org");
        Assert.Equal(new[] { first, second }.Select(i => (i.UserId, i.Email, i.DateInvited, i.DateJoined, i.Status, i.PointEarned)),
            listed.Select(i => (i.UserId, i.Email, i.DateInvited, i.DateJoined, i.Status, i.PointEarned)));
    }

    [Fact]
    public async Task TransactionsAreRecordedAndListedByMember()
    {
        var first = new DtoPointTransaction { UserId = 301, UserEmail = "member301@example.org", Description = "Referral joined", Date = new DateTime(2026, 11, 5, 14, 0, 0), Points = "10", PointsBalance = "10" };
        var second = new DtoPointTransaction { UserId = 301, UserEmail = "member301@example.org", Description = "Review done", Date = new DateTime(2026, 11, 7, 10, 15, 0), Points = "5", PointsBalance = "15" };

        Assert.Equal("true", await Post("/api/Invite/Transaction", first));
        Assert.Equal("true", await Post("/api/Invite/Transaction", second));
        var listed = await client.GetFromJsonAsync<List<DtoPointTransaction>>("/api/Invite/Transaction?userMail=member301@example.org");
        Assert.Equal(new[] { first, second }.Select(t => (t.UserId, t.Description, t.Date, t.Points, t.PointsBalance)),
            listed.Select(t => (t.UserId, t.Description, t.Date, t.Points, t.PointsBalance)));
    }

    [Fact]
    public async Task SentInviteIsListedWithTodaysUtcDate()
    {
        // Every argument travels in the query string; the request has no body.
        var answer = await client.PostAsync("/api/Invite/Details?emailId=guest401@example.org&userId=401&userEmail=inviter401@example.org", null);

        Assert.Equal("true", await answer.Content.ReadAsStringAsync());
        var listed = Assert.Single(await client.GetFromJsonAsync<List<DtoInvite_Reffer>>("/api/Invite?userMail=inviter401@example.org"));
        // The service is expected to stamp DateInvited with today's UTC date and no time of day.
        Assert.Equal(("guest401@example.org", 401, DateTime.UtcNow.Date), (listed.Email, listed.UserId, listed.DateInvited));
    }

    [Fact]
    public void TruncateInviteAndReferDeletesTheUsersInvites()
    {
        // A scope from the host's root provider lets the scoped Iinvite be resolved outside any
        // request. Disposing the scope ends it.
        using var scope = host.Services.CreateScope();
        var invites = scope.ServiceProvider.GetRequiredService<Iinvite>();
        // The result is not checked here; the call only puts one invite row for user 501 in place.
        invites.SendInviteDetails("guest501@example.org", 501, "inviter501@example.org");

        // The first call removes that row and returns true. The listing is then empty, and a
        // second call finds no row for 501 and returns false. The return value therefore tells
        // whether anything was deleted.
        Assert.True(invites.TruncateInviteAndRefer(501));
        Assert.Empty(invites.GetInviteandRefer("inviter501@example.org"));
        Assert.False(invites.TruncateInviteAndRefer(501));
    }

    [Fact]
    public async Task FailedInsertsAnswerFalseOrEmpty()
    {
        using var scope = host.Services.CreateScope();

        // A DateTime left at its default is outside SQL Server's datetime range.
        Assert.Equal("false", await Post("/api/Invite", new DtoInvite_Reffer { UserId = 601, UserEmail = "inviter601@example.org", Email = "x@example.org", DateJoined = DateTime.UtcNow }));
        // Date is left at its default here too, so this insert also fails.
        Assert.Equal("false", await Post("/api/Invite/Transaction", new DtoPointTransaction { UserId = 601, UserEmail = "inviter601@example.org", Points = "1" }));
        // A missing value reaches the procedure as an absent parameter, which has no default.
        Assert.Equal("", await Post("/api/HelpSupport", new DtoHelpSupport { UserId = 601, ManuScriptId = "MS-6", Description = "No subject", PriorityLevel = "Low", QueryAbout = "Other" }));
        Assert.False(scope.ServiceProvider.GetRequiredService<Iinvite>().SendInviteDetails(null, 601, "inviter601@example.org"));
        // Neither the failed post above nor the null-address call may have left a row for this
        // inviter.
        Assert.Empty(await client.GetFromJsonAsync<List<DtoInvite_Reffer>>("/api/Invite?userMail=inviter601@example.org"));
    }
}
