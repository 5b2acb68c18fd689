/*
 * Changes the JobOfferRequests table in the workflow database and can undo the change. Up removes
 * the link from JobOfferRequests to JobOffers and lets ReasonForAssigningId hold null. Down
 * rebuilds the link in the reverse order. The attributes bind the migration to WorkflowContext and
 * give it the identifier that orders it among the other migrations.
 */
using DAL.Workflow.ApplicationContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Migrations.Workflow.Migrations
{
    [DbContext(typeof(WorkflowContext))]
    [Migration("20230731122602_updateJobOfferRequest")]
    public partial class updateJobOfferRequest : Migration
    {
        #region Migration

        /// <summary>
        /// Configura los cambios necesarios cuando se aplique la migración.
        /// </summary>
        /// <param name="migrationBuilder">Constructor de la migración.</param>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key is dropped first because it depends on the JobOfferId column.
            migrationBuilder.DropForeignKey(
                name: "FK_JobOfferRequests_JobOffers_JobOfferId",
                table: "JobOfferRequests");

            // The index is dropped before the column, since SQL Server refuses to drop a column
            // that an index still covers.
            migrationBuilder.DropIndex(
                name: "IX_JobOfferRequests_JobOfferId",
                table: "JobOfferRequests");

            // Any JobOfferId values stored in existing rows are lost.
            migrationBuilder.DropColumn(
                name: "JobOfferId",
                table: "JobOfferRequests");

            // The column stays int but becomes nullable, so a request can exist without a reason.
            migrationBuilder.AlterColumn<int>(
                name: "ReasonForAssigningId",
                table: "JobOfferRequests",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");
        }

        /// <summary>
        /// Configura la reversión de los cambios realizados en el método Up.
        /// </summary>
        /// <param name="migrationBuilder">Constructor de la migración.</param>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Making the column non-nullable again gives it a default of 0.
            migrationBuilder.AlterColumn<int>(
                name: "ReasonForAssigningId",
                table: "JobOfferRequests",
                type: "int",
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(int),
                oldNullable: true);

            // Existing rows get JobOfferId 0 through the default.
            migrationBuilder.AddColumn<int>(
                name: "JobOfferId",
                table: "JobOfferRequests",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // The index comes back before the foreign key that relies on it.
            migrationBuilder.CreateIndex(
                name: "IX_JobOfferRequests_JobOfferId",
                table: "JobOfferRequests",
                column: "JobOfferId");

            // Restrict blocks deleting a JobOffer while any request still refers to it.
            migrationBuilder.AddForeignKey(
                name: "FK_JobOfferRequests_JobOffers_JobOfferId",
                table: "JobOfferRequests",
                column: "JobOfferId",
                principalTable: "JobOffers",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        #endregion
    }
}
