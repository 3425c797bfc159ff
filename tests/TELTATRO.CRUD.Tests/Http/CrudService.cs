/*
 * Starts the CRUD service host inside the test process on a port the OS picks, with one data
 * store, named by Store, pointing at the MariaDB test database. BaseUrl starts a single shared
 * host on first use, and Start can be called again with extra settings to get a separate host.
 * Seed drops and recreates http_items and http_owners, replaces only the HttpColour rows of the
 * shared DefinedList table, and recreates a procedure that returns rows and an output total. Every
 * test that seeds therefore starts from the same three items.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.CRUD.Service;
using TELTATRO.CRUD.Tests.MySql;

namespace TELTATRO.CRUD.Tests.Http;

/// <summary>The CRUD service stand-in, started in this process on a free port of 127.0.0.1 over the test database.</summary>
public static class CrudService
{
    /// <summary>
    /// Store is both the data store name given to the host and the store name the tests send in
    /// their requests.
    /// </summary>
    public const string Store = "crud";

    /// <summary>
    /// Lazy starts the shared host only once, on the first read of BaseUrl, and keeps it for the
    /// rest of the run.
    /// </summary>
    private static readonly Lazy<string> Open = new(() => Start());

    public static string BaseUrl => Open.Value;

    public static string Start(params string[] settings)
    {
        // Port 0 lets the server pick a free port, and the extra settings are appended after the
        // defaults in the same command-line form.
        var app = CrudServiceHost.Build(new[] { "--urls=http://127.0.0.1:0", $"--DataStores:{Store}={MariaDb.ConnectionString}" }.Concat(settings).ToArray());
        app.StartAsync().GetAwaiter().GetResult();
        // The actual address is only known after StartAsync, so it is read from the server's
        // address feature. The trailing slash lets relative request paths be appended to it.
        return app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First() + "/";
    }

    /// <summary>Creates the tables and procedure the HTTP tests read and write.</summary>
    public static void Seed() => MariaDb.Execute(@"
        DROP TABLE IF EXISTS http_items; DROP TABLE IF EXISTS http_owners;
        CREATE TABLE http_owners (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), FriendlyName varchar(64));
        INSERT INTO http_owners VALUES ('7d3c1c7e-0000-4000-8000-000000000001','ann','Ann Smith'),('7d3c1c7e-0000-4000-8000-000000000002','bob',NULL);
        CREATE TABLE http_items (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), Name varchar(64), Qty int, `Owner[http_owners]` varchar(64), Email varchar(100), UNIQUE INDEX UX_Items_Email (Email));
        INSERT INTO http_items VALUES
          ('9a1f0c2e-0000-4000-8000-000000000001','I-1','Bolt',5,'7d3c1c7e-0000-4000-8000-000000000001','bolt@x.org'),
          ('9a1f0c2e-0000-4000-8000-000000000002','I-2','Nut',2,NULL,'nut@x.org'),
          ('9a1f0c2e-0000-4000-8000-000000000003','I-3','Gear',9,'7d3c1c7e-0000-4000-8000-000000000002',NULL);
        CREATE TABLE IF NOT EXISTS DefinedList (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), DefinedListType varchar(64), DefinedListValue varchar(64), DefinedListDescription varchar(256), DefinedListDefault bit, DefinedListSort int, DateUpdated datetime, IsArchived bit);
        ALTER TABLE DefinedList ADD COLUMN IF NOT EXISTS IsArchived bit;
        DELETE FROM DefinedList WHERE DefinedListType = 'HttpColour';
        INSERT INTO DefinedList (`_id`, FriendlyID, DefinedListType, DefinedListValue, DefinedListSort) VALUES
          (UUID(),'red','HttpColour','Red',1),(UUID(),'blue','HttpColour','Blue',2);
        DROP PROCEDURE IF EXISTS http_items_from;
        CREATE PROCEDURE http_items_from(IN minQty INT, OUT total INT)
        BEGIN
          SELECT Name, Qty FROM http_items WHERE Qty >= minQty ORDER BY Qty;
          SELECT SUM(Qty) INTO total FROM http_items;
        END;");
}
