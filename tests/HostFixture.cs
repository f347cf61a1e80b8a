using jalroNor.PeerReview.InviteAndReffer.Infrastructure.Database.Configuration;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.SqlClient;
using SqlServerStandIn;
using Xunit;

// The host as Program.cs joins it, against the SQL Server stand-in started in this process on the port of
// ConnectionStrings:DbConnection.
public class HostFixture : WebApplicationFactory<Program>
{
    public HostFixture()
    {
        TdsServer.Start(int.Parse(new SqlConnectionStringBuilder(Config.connection).DataSource.Split(',')[1]));
    }
}

[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture> { }
