// PostgreSQL stands in for SQL Server. The connection string is given by dotnet ef's --connection,
// or by Database.SetConnectionString.
using Microsoft.EntityFrameworkCore;

namespace DAL.Workflow.ApplicationContext
{
    public class WorkflowContext : DbContext
    {
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) => optionsBuilder.UseNpgsql();
    }
}
