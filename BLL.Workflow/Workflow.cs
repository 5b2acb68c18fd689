/*
 * Sets up the overtime request service with a repository bound to its own workflow database
 * context, and adds extension helpers that narrow queries. EmployeesInPosition loads employee rows
 * and returns the ids of those the session employee manages, a list that fits WhereEmployeeId's
 * filter. The other helpers add equality filters on administration and request type, and
 * CurrentCompany looks up the session employee's own row.
 */
using Microsoft.Extensions.Configuration;
using Models.BasicData;
using Models.Workflow.AdministrativeRequests.Dto;
using Models.Workflow.AdministrativeRequests.Enums;
using Models.Workflow.Common;
using Models.Workflow.Common.Dto;
using SST.Dapper;
using SST.ExtensionMethods.Paging;
using SST.UnitOfWork.Repository.UnitOfWork;

namespace BLL.Workflow.AppServices.AdministrativeRequests
{
    public partial class OverTimeRequestAppService
    {
        readonly ColumnParams<OverTimeRequestGridDto> par = new();
        /// <summary>
        /// Uses the request column set aliased x, so conditions built from it target the main
        /// query.
        /// </summary>
        readonly RequestColumns x = new();

        /// <summary>
        /// Each service instance builds a fresh WorkflowDbContext from configuration, so its
        /// repository never shares a context with another service instance.
        /// </summary>
        public OverTimeRequestAppService(IConfiguration configuration) : base(configuration) =>
            Repository = new(new DAL.Workflow.WorkflowDbContext(configuration));

        public Repository<OverTimeRequestGridDto> Repository { get; }
    }
}

namespace BLL.Workflow.AppServices.Common
{
    public class WFCommonRequestFunctions
    {
        protected readonly IConfiguration _configuration;
        /// <summary>
        /// Kept protected so derived request services can read settings without taking
        /// configuration again.
        /// </summary>
        public WFCommonRequestFunctions(IConfiguration configuration) => _configuration = configuration;
    }
}

namespace BLL.Workflow._IAppServices.AdministrativeRequests
{
    public interface IOverTimeRequestAppService
    {
        Task<PagingResult<OverTimeRequestGridDto>> OverTimeRequestGrid(RequestSearchDto search);
    }
}

namespace BLL.Workflow._IAppServices.Common
{
    public interface ILogData { }
}

namespace MailSender
{
    public interface ISendMailData { }
}

namespace BLL.Workflow.AppServices.Planning { }
namespace BLL.Workflow._IAppServices.Payroll { }

namespace DAL.Workflow
{
    public class WorkflowDbContext : DbContext
    {
        public WorkflowDbContext(IConfiguration configuration) : base(configuration) { }
    }
}

namespace DAL.BasicData
{
    /// <summary>
    /// CurrentCompany returns the first employee row whose EmployeeId equals the context's
    /// CurrentEmployeeId, or null when none matches, and waits on the load synchronously through
    /// Result.
    /// </summary>
    public static class BasicDataExtensions
    {
        // The session employee.
        public static EmployeeView CurrentCompany(this UnitOfWork uow) => uow.GetRepository<EmployeeView>().Total()
            .Where(new Col(nameof(EmployeeView.EmployeeId)).Equal(uow.Context.CurrentEmployeeId)).ToListAsync().Result.FirstOrDefault();
    }
}

namespace DAL.Workflow.CommonRequests
{
    /// <summary>
    /// In EmployeesInPosition, &amp;&amp; binds before ||, so a row qualifies when its manager is
    /// the session employee, or when me is true and it is that employee. With session employee 5
    /// and me false, only rows whose ManagerEmployeeId is 5 come back, and a null ManagerEmployeeId
    /// never matches.
    /// </summary>
    public static class CommonRequestsExtensions
    {
        // The employees whose manager is the session employee, and that employee too when me is true.
        public static async Task<List<int>> EmployeesInPosition(this DbContext context, bool me) =>
            (await new Repository<EmployeeView>(context).Total().ToListAsync())
            .Where(e => e.ManagerEmployeeId == context.CurrentEmployeeId || me && e.EmployeeId == context.CurrentEmployeeId)
            .Select(e => e.EmployeeId).ToList();

        /// <summary>
        /// Qualifies EmployeeId with the table name, so the filter stays unambiguous when several
        /// joined sources have that column.
        /// </summary>
        public static Query<T> WhereEmployeeId<T>(this Query<T> query, List<int> employeeIds, string table) =>
            query.Where(new Col("EmployeeId", table), Oper.In, employeeIds);

        public static Query<T> WhereAdministrationId<T>(this Query<T> query, int administrationId) =>
            query.Where("AdministrationId", Oper.Equal, administrationId);

        public static Query<T> WhereRequestType<T>(this Query<T> query, AdministrativeRequestTypeEnum requestType) =>
            query.Where("RequestTypeId", Oper.Equal, requestType);
    }
}
