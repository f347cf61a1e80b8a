/*
 * Builds the web host. Four interfaces are each bound to a class with scoped lifetime, so every
 * HTTP request gets its own instances. Nine routes are mapped, and each resolves one service from
 * the request's scope, passes its bound arguments to a single method and sends back that method's
 * return value as the response.
 */
using jalroNor.PeerReview.InviteAndReffer.Applications.Interface;
using jalroNor.PeerReview.InviteAndReffer.Applications.Service;
using jalroNor.PeerReview.InviteAndReffer.Domain.Model;
using jalroNor.PeerReview.InviteAndReffer.Infrastructure.Interface;
using jalroNor.PeerReview.InviteAndReffer.Infrastructure.Repositories;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddScoped<IHelpSupport, HelpSupportRepository>();
builder.Services.AddScoped<Iinvite, Inviterepository>();
builder.Services.AddScoped<IHelp_Support, Help_Support>();
builder.Services.AddScoped<IinviteServices, InviteServices>();
var app = builder.Build();

// A DTO-typed parameter is read from the JSON request body. Plain parameters that are not in the
// route template, as in the SendEmail, Send and Details routes and both GET /api/Invite routes,
// are read from the query string.
app.MapPost("/api/HelpSupport", (IHelp_Support service, DtoHelpSupport dto) => service.AddHelpSupport(dto));
// userId must parse as int: a segment such as "abc" is answered with 400 and the service is never
// called.
app.MapGet("/api/HelpSupport/{userId}", (IHelp_Support service, int userId) => service.GetHelpSupport(userId));
app.MapPost("/api/HelpSupport/SendEmail", (IHelp_Support service, string emailId, string userName) => service.SendEmail(emailId, userName));

app.MapPost("/api/Invite", (IinviteServices service, DtoInvite_Reffer dto) => service.AddInviteAndRefereDetails(dto));
app.MapGet("/api/Invite", (IinviteServices service, string userMail) => service.GetInviteandRefer(userMail));
app.MapPost("/api/Invite/Transaction", (IinviteServices service, DtoPointTransaction dto) => service.AddTransactionDetails(dto));
app.MapGet("/api/Invite/Transaction", (IinviteServices service, string userMail) => service.GetTransaction(userMail));
app.MapPost("/api/Invite/Send", (IinviteServices service, string emailId, string link, string message, string userName) => service.SendInvite(emailId, link, message, userName));
app.MapPost("/api/Invite/Details", (IinviteServices service, string emailId, int userId, string userEmail) => service.SendInviteDetails(emailId, userId, userEmail));

app.Run();
