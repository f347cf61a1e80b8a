using Microsoft.AspNetCore.Mvc.Testing;
using SqlServerStandIn;
using Xunit;

// The host as Program.cs joins it, against the SQL Server stand-in started in this process on the port of
// ConnectionStrings:DbConnection.
public class HostFixture : WebApplicationFactory<Program>
{
    public HostFixture()
    {
        TdsServer.Start(1433);
    }
}

[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture> { }
