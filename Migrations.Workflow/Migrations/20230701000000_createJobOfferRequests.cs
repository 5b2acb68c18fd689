/*
 * Creates the JobOffers table, the JobOfferRequests table that points at it, and an index on that
 * link. Up builds the parent table first because the foreign key on JobOfferRequests.JobOfferId
 * needs JobOffers to exist.
 */
using DAL.Workflow.ApplicationContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Migrations.Workflow.Migrations
{
    // The schema that updateJobOfferRequest changes.
    [DbContext(typeof(WorkflowContext))]
    [Migration("20230701000000_createJobOfferRequests")]
    public partial class createJobOfferRequests : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // JobOffers holds only its key here, which is enough to serve as the principal of the
            // foreign key below.
            migrationBuilder.CreateTable(
                name: "JobOffers",
                columns: table => new { Id = table.Column<int>(type: "int", nullable: false) },
                constraints: table => table.PrimaryKey("PK_JobOffers", x => x.Id));

            migrationBuilder.CreateTable(
                name: "JobOfferRequests",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false),
                    JobOfferId = table.Column<int>(type: "int", nullable: false),
                    ReasonForAssigningId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_JobOfferRequests", x => x.Id);
                    // Restrict blocks deleting a JobOffers row while any request still references
                    // it, instead of cascading the delete.
                    table.ForeignKey(
                        name: "FK_JobOfferRequests_JobOffers_JobOfferId",
                        column: x => x.JobOfferId,
                        principalTable: "JobOffers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Indexes the foreign key column so finding or checking requests by their job offer
            // need not scan the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_JobOfferRequests_JobOfferId",
                table: "JobOfferRequests",
                column: "JobOfferId");
        }
    }
}
