using DAL.Workflow.ApplicationContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Xunit;

public class MigrationTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with a freshly migrated
    /// database.
    /// </summary>
    readonly WorkflowContext context = new();

    public MigrationTests()
    {
        // The double underscore is the environment form of ConnectionStrings:Workflow. Without it,
        // a local database is used.
        context.Database.SetConnectionString(Environment.GetEnvironmentVariable("ConnectionStrings__Workflow")
            ?? "Host=localhost;Database=workflow_tests;Username=postgres;Password=postgres");
        context.Database.EnsureDeleted();
        // Applies every migration, so the tests see the schema left by the latest one.
        context.GetService<IMigrator>().Migrate();
    }

    // The columns with their nullability, the indexes and the foreign keys of JobOfferRequests.
    string Schema() => string.Join(",", context.Database.SqlQuery<string>($@"
        select column_name || ' ' || is_nullable as ""Value"" from information_schema.columns where table_name = {"JobOfferRequests"}
        union all select indexname from pg_indexes where tablename = {"JobOfferRequests"}
        union all select constraint_name from information_schema.table_constraints
            where table_name = {"JobOfferRequests"} and constraint_type = {"FOREIGN KEY"}").ToList().Order());

    [Fact]
    public void ApplyDropsTheJobOfferAndMakesTheReasonOptional()
    {
        // Schema sorts the names, so this lists them in sorted order, not table order.
        Assert.Equal("Id NO,PK_JobOfferRequests,ReasonForAssigningId YES", Schema());
        // Inserting only Id succeeds only while JobOfferId is gone and ReasonForAssigningId
        // accepts null.
        context.Database.ExecuteSql($"insert into \"JobOfferRequests\" (\"Id\") values ({1})");
    }

    [Fact]
    public void RevertBringsBackTheJobOfferAndTheRequiredReason()
    {
        // JobOffer 0 exists so the foreign key restored by the revert holds for the request row.
        context.Database.ExecuteSql($"insert into \"JobOffers\" values ({0}); insert into \"JobOfferRequests\" (\"Id\") values ({1})");
        // Migrating to this name reverts every migration applied after it.
        context.GetService<IMigrator>().Migrate("createJobOfferRequests");
        Assert.Equal("FK_JobOfferRequests_JobOffers_JobOfferId,Id NO,IX_JobOfferRequests_JobOfferId,JobOfferId NO,PK_JobOfferRequests,ReasonForAssigningId NO", Schema());
        Assert.Equal("0 0", context.Database.SqlQuery<string>($"select \"JobOfferId\" || ' ' || \"ReasonForAssigningId\" as \"Value\" from \"JobOfferRequests\"").Single());
    }
}
