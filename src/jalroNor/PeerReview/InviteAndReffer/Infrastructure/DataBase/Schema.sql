-- Tables and stored procedures that HelpSupportRepository and Inviterepository call.

CREATE TABLE HelpAndSupport (
    QueryId INT IDENTITY(1,1) PRIMARY KEY,
    UserId INT,
    ManuScriptId NVARCHAR(100),
    Subject NVARCHAR(200),
    Description NVARCHAR(4000),
    PriorityLevel NVARCHAR(50),
    Attachments NVARCHAR(4000),
    CreatedOn DATETIME,
    QueryAbout NVARCHAR(200)
);
GO

CREATE TABLE InviteAndRefer (
    UserId INT,
    UserEmail NVARCHAR(256),
    Email NVARCHAR(256),
    DateInvited DATETIME,
    DateJoined DATETIME,
    Status NVARCHAR(50),
    PointEarned NVARCHAR(50)
);
GO

CREATE TABLE PointsTransaction (
    UserId INT,
    UserEmail NVARCHAR(256),
    Description NVARCHAR(4000),
    Date DATETIME,
    Points NVARCHAR(50),
    PointsBalance NVARCHAR(50)
);
GO

CREATE PROCEDURE spInsertHelpAndSupportDetails
    @UserId INT, @ManuScriptId NVARCHAR(100), @Subject NVARCHAR(200), @Description NVARCHAR(4000),
    @PriorityLevel NVARCHAR(50), @Attachments NVARCHAR(4000), @CreatedOn DATETIME, @QueryAbout NVARCHAR(200)
AS
BEGIN
    INSERT INTO HelpAndSupport (UserId, ManuScriptId, Subject, Description, PriorityLevel, Attachments, CreatedOn, QueryAbout)
    VALUES (@UserId, @ManuScriptId, @Subject, @Description, @PriorityLevel, @Attachments, @CreatedOn, @QueryAbout);
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS QueryId;
END
GO

CREATE PROCEDURE spGetHelpAndSupportDetails @UserId INT
AS
    SELECT QueryId, UserId, ManuScriptId, Subject, Description, PriorityLevel, Attachments, CreatedOn, QueryAbout
    FROM HelpAndSupport WHERE UserId = @UserId;
GO

CREATE PROCEDURE spInsertInviteReferDetails
    @UserId INT, @UserEmail NVARCHAR(256), @Email NVARCHAR(256), @DateInvited DATETIME,
    @DateJoined DATETIME = NULL, @Status NVARCHAR(50) = NULL, @PointEarned NVARCHAR(50) = NULL
AS
    INSERT INTO InviteAndRefer (UserId, UserEmail, Email, DateInvited, DateJoined, Status, PointEarned)
    VALUES (@UserId, @UserEmail, @Email, @DateInvited, @DateJoined, @Status, @PointEarned);
GO

CREATE PROCEDURE spGetInviteReferDetails @UserEmail NVARCHAR(256)
AS
    SELECT UserId, UserEmail, Email, DateInvited, DateJoined, Status, PointEarned
    FROM InviteAndRefer WHERE UserEmail = @UserEmail;
GO

CREATE PROCEDURE spInsertPointsTransaction
    @UserId INT, @UserEmail NVARCHAR(256), @Description NVARCHAR(4000), @Date DATETIME,
    @Points NVARCHAR(50), @PointsBalance NVARCHAR(50)
AS
    INSERT INTO PointsTransaction (UserId, UserEmail, Description, Date, Points, PointsBalance)
    VALUES (@UserId, @UserEmail, @Description, @Date, @Points, @PointsBalance);
GO

CREATE PROCEDURE spGetPointsTransaction @UserEmail NVARCHAR(256)
AS
    SELECT UserId, UserEmail, Description, Date, Points, PointsBalance
    FROM PointsTransaction WHERE UserEmail = @UserEmail;
GO

CREATE PROCEDURE spTruncateInviteAndRefer @UserId INT
AS
    DELETE FROM InviteAndRefer WHERE UserId = @UserId;
GO
