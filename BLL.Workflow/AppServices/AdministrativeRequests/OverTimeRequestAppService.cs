using BLL.Workflow.AppServices.Common;
using BLL.Workflow.AppServices.Planning;
using BLL.Workflow._IAppServices;
using BLL.Workflow._IAppServices.AdministrativeRequests;
using BLL.Workflow._IAppServices.Common;
using BLL.Workflow._IAppServices.Payroll;
using DAL.BasicData;  
using DAL.Workflow;
using DAL.Workflow.CommonRequests;
using MailSender;
using Microsoft.Extensions.Configuration;
using Models.BasicData;
using Models.Workflow;
using Models.Workflow.Attachments;
using Models.Workflow.AdministrativeRequests;
using Models.Workflow.AdministrativeRequests.Dto;
using Models.Workflow.AdministrativeRequests.Enums;
using Models.Workflow.AdministrativeRequests.RequestTypes;
using Models.Workflow.Common;
using Models.Workflow.Common.Dto;
using Models.Workflow.Common.Dto.Configurations;
using Models.Workflow.Common.Dto.ExcelReports;
using Models.Workflow.Common.Enums;
using Models.Workflow.Common.Enums.Attachments;
using Models.Workflow.Common.Enums.Configurations;
using Models.Workflow.Common.Enums.Configurations.ConfigurationAttributeEnums;
using Models.Workflow.Common.Enums.Configurations.MainEntityRelationConfigurationAttributeValueEnums;
using Models.Workflow.Common.Enums.Workflow;
using Models.Workflow.Common.Enums.Workflow.ConfigurationAttributeEnums;
using Models.Workflow.Common.Enums.Workflow.Configurations;
using Models.Workflow.Common.Enums.Workflow.Configurations.Workflow;
using Models.Workflow.Common.Enums.Workflow.DelegationStatusEnums;
using Models.Workflow.Common.Enums.Workflow.WorkFlowStatusEnums;
using Models.Workflow.Configurations;
using Models.Workflow.Configurations.AdministrativeRequestsConfigurationAttributeValueEnums;
using Models.Workflow.Configurations.WorkflowConfigurationAttributeValueEnums;
using Models.Workflow.MainEntities;
using Newtonsoft.Json;
using SST.Dapper;
using SST.Encryptions;
using SST.ExtensionMethods.ObjectAssignment;
using SST.ExtensionMethods.Paging;
using SST.NplusOneHandling;
using SST.UnitOfWork.Repository.UnitOfWork;
using System;
using System.Data;  
using System.Linq;
using System.Threading.Tasks;
using static Dapper.SqlMapper;

namespace BLL.Workflow.AppServices.AdministrativeRequests
{
    public partial class OverTimeRequestAppService : WFCommonRequestFunctions, IOverTimeRequestAppService, ILogData, ISendMailData
    {
        public async Task<PagingResult<OverTimeRequestGridDto>> OverTimeRequestGrid(RequestSearchDto search)
        {
            using var uow = new UnitOfWork(new WorkflowDbContext(_configuration));

            par.Add("workflowlevels_rn", r => r.rn());
            par.Add("firstworkflowlevel_requestid", r => r.Table<int?>("wl1").rn("rn = 1", "requestid"), attribute: Attr.New(alias: "wl1"));
            par.Add("workflowlevels_maximum_requestid", r => r.Table<int?>("w3").rn("rn = max", "requestid"), attribute: Attr.New(alias: "w3"));
            par.Add("currentworkflowstatuses_rn", r => r.rn());
			// Each request's levels are numbered by level number, so rn = 1 is its first level and
			// the highest rn its last. A null finish date is replaced by 9999-12-31, so an
			// unfinished level always wins the max finish date.
			par.Add("with_workflowlevels", r =>
				r.From<WorkflowLevel>().Select(" distinct requestid, max(isnull(finishdate, '9999-12-31')) over(partition by requestid) as finishdate, row_number() over(partition by requestid order by levelnumber) as rn", false).Sql<byte>(" ", " "));

			// Only in-progress levels are read, numbered newest level date first, so rn = 1 is the
			// latest holder. The holder's plain user text is shown when there is no active
			// delegation or the delegatee is someone else; otherwise the delegator's text is added
			// on a new line in parentheses.
			par.Add("with_currentworkflowstatuses", r =>
				r.From<WorkflowLevel>()
				.Left.Join<UserDelegation>(j => j.Join("ud.delegationstatusid", r.Col<byte>(nameof(UserDelegationView.DelegationStatusId)), Oper.In, DelegationStatus.Active), "ud")
				.Where(r.Col<byte>(nameof(WorkflowLevelView.WorkFlowLevelStatusId)), Oper.In, WorkFlowLevelStatus.InProgress)
				.Select(" distinct requestid, iif(ud.DelegatorUserId is null or ud.DelegateeUserId <> '{currentuserid}', u.UserText, u.UserText + ' ' + char(13) + '(بواسطة: ' + d.UserText + ')' ) as currentworkflowstatus, row_number() over(partition by requestid order by workflowleveldate desc)", false).Sql<byte>(" ", " "));

			par.Add("engroups_file", r => r.Table<FileView>(nameof(FileView.GroupNameEn)).GroupConcatDistinct(nameof(FileView.GroupNameEn), "@crlf"), attribute: Attr.New(ModelAttrConfig.GroupConcat));


			var employeeId = uow.CurrentCompany()?.EmployeeId ?? 0;
			// A file counts for the employee either when they created it, or when they have no
			// closed or withdrawn file level as its receiver. An employee id of 0 from a missing
			// company still runs the filter and matches no real employee.
			par.Add("with_files", r =>
				r.From<FileView>()
				.Where<RequestFileView>(f => f.Where(r.Col<int>(nameof(FileView.RequestId)), Oper.Equal, BuiltInCol.Unknown("requestid"), "rf"))
				.Where("employeeid", Oper.Equal, employeeId)
				.WhereAnd(f => f.Where(r.Col<int>(nameof(FileView.CreatorEmployeeId)), Oper.Equal, employeeId)
					   .Where<FileReceiverView>(fr => fr.Join<FileLevel>(l => l
									.Where("filelevelstatusid", Oper.In, FileLevelStatus.Closed, FileLevelStatus.Withdrawn)
									.Where("receiveremployeeid", Oper.Equal, employeeId), "fl")
						, Oper.NotExists)).IncludeFields(false, nameof(FileView.GroupNameEn)));

            // A null search.me means the viewer's own requests, newest id first. Any other value
            // switches to employees in position, and its true/false value is passed on.
            var isCurrentUserCreator = search.me == null;

            var query = Repository.Total().Select(par);
            if (isCurrentUserCreator)
                query.Where(x.RequestCreatorUserId.Equal(uow.CurrentCompany()?.UserViewId))
                       .OrderByDesc(x.Id);
            else
            {
                var employeesIds = await Repository.Context.EmployeesInPosition(search.me == true);
                
                query.Join<RequestSearchDto>(r => r.Where(x.Id, Oper.Equal, r.Id).WhereEmployeeId(employeesIds, table: r.Table));
            }

            // Explicit categories win. Otherwise LORVIRA employees see Absences and Official, and
            // everyone else sees only Generals.
            if (BuiltInEnum.HasWFCategories(search.ValidWorkFlowCategory))
                query.Where(x.ValidWorkFlowCategory, Oper.In, search.ValidWorkFlowCategory);
            else if (uow.CurrentCompany()?.IsLORVIRAEmployee == true)
                query.Where(x.ValidWorkFlowCategory, Oper.In, ValidWorkFlowCategory.Absences, ValidWorkFlowCategory.Official);
            else
                query.Where(x.ValidWorkFlowCategory, Oper.Equal, ValidWorkFlowCategory.Generals);

            // Only one search shape applies. A department or status id of 0 or less adds no
            // filter.
            if (search is RequestSearchDto.RequestSearch_ByAdministrationId s)
                query.WhereAdministrationId(s.AdministrationId);
            else if (search is RequestSearchDto.RequestSearch_ByDepartmentId s2 && s2.DepartmentId > 0)
                query.Where(x.DepartmentId, Oper.Equal, s2.DepartmentId);
            else if (search is RequestSearchDto.RequestSearch_ByCurrentWorkflowStatusId s3 && s3.currentworkflowstatusid > 0)
					query.Join<WorkflowLevel>(j => j.Where(WorkflowLevelView.Request(x.Id)).Where(WorkflowLevelView.WorkFlowLevelStatus(), s3.currentworkflowstatusid).Select<WorkflowLevel>(l => l.Id));

            // Request type ids outside the enum are ignored instead of cast, so they do not
            // filter.
            if (Enum.IsDefined(typeof(AdministrativeRequestTypeEnum), search.RequestTypeId))
                query.WhereRequestType((AdministrativeRequestTypeEnum)search.RequestTypeId);
            if (search.CreatorUserIdSession > 0)
                query.Where(x.RequestCreatorUserId, Oper.Equal, search.CreatorUserIdSession);
            // Default order: requests created less than 60 minutes ago, or with workflow status 3,
            // get sort key 1; others sort by APPROVED, then by id.
            return await query.Where(search.AutoWhere(uow.Context)).PaginationKendoList(search, async (r, s, b) =>
            {
                // Loads the WITH clauses defined above so the aliases wl1, w3 and the rn columns
                // resolve.
                await r.With(c => c.SetWithSQL(info: Query.FullInfo, async: true));
                // The overtime details and their JSON are loaded only for the detailed view,
                // without tracking.
                if (search.isdetailscar)
                    await r.IncludeProperties(a => a.R(x => x.RequestOverTime)
                       .R(x => x.RequestOverTimeJson), asNoTracking: true);
                // Whether the placeholder stands for the viewer: 1 is yes, 2 is no. It is worked out
                // for each record carrying the placeholder, as each has its own holder.
                r.AsyncEvents.OnRecord(async item => {

                    if (item.CurrentWorkFlowStatus != null && item.CurrentWorkFlowStatus.Contains("{current_user_name}"))
                    {
                        // The viewer matches when they hold the record, or when their user text
                        // appears in the current user text. The trailing space on both sides stops
                        // a name matching as the prefix of a longer one.
                        var displayUserName = uow.Context.CurrentEmployeeId == item.CurrentWorkflowStatusEmployeeId || ((await uow.CurrentUserText()) + " ").Contains((await uow.GetRepository<UserView>().TopAsync(1).Select(nameof(UserView.UserText)).ByIdAsync(uow.Context.UserId)) + " ") ? (byte)1 : (byte)2;
                        if (displayUserName == 1)
                            item.CurrentWorkFlowStatus= item.CurrentWorkFlowStatus.Replace("{current_user_name}", Repository.Context.CurrentUserText);
                        else
                        {
                            // Records that are not in progress get a fixed waiting label; in-progress
                            // ones drop the placeholder, and are null when nothing is left. The
                            // warning is cleared so no stale message shows for another user's holding.
                            if (item.CurrentWorkFlowStatusId != (byte)WorkFlowLevelStatus.InProgress)
                                item.CurrentWorkFlowStatus = uow.CurrentCompany()?.Gender == Gender.Male ? "بانتظار" : "بانتظار"; 
                            else if (string.IsNullOrEmpty(item.CurrentWorkFlowStatus = item.CurrentWorkFlowStatus.Replace("{current_user_name}", "")))
                                item.CurrentWorkFlowStatus = null;
                            item.CurrentWorkFlowStatusWarning = "";
                        }
                    }


                    // Owner types 2 and 3 prefix the sender's name with a label; other values
                    // leave it unchanged.
                    if (search is RequestSearchDto.RequestSearch_ByOwnerType s1)
                    {
                        if (s1.ownertypeid == 2)
                            item.FromEmployeeArabicName = "(خارج التسلسل)" + item.FromEmployeeArabicName;
                        else if (s1.ownertypeid == 3)
                            item.FromEmployeeArabicName = "(تحت التعميد)" + item.FromEmployeeArabicName;
                    }


                    if (!string.IsNullOrEmpty(item.DirectorsGroups))
                    {
                        if (item.DirectorsGroups.Contains("<div"))
                        {
                            // Colours every div in the directors' groups markup green.
                            item.DirectorsGroups = item.DirectorsGroups.Replace("<div", "<div style='color:#25B943;'");// green color
                        }
                    }



                    // Transfer and withdraw are set only in an owner-type search, for unfinished
                    // requests held by the viewer. Otherwise they keep their mapped values.
                    if (item.CurrentWorkFlowStatusId > 0 &&
                        search is RequestSearchDto.RequestSearch_ByOwnerType &&
                        item.RequestWorkFlowStatusId != RequestWorkFlowStatus.Finished.AsByte() &&
                        uow.Context.CurrentEmployeeId == item.CurrentWorkflowStatusEmployeeId) //المدير
                    {
                        //InProgress
                        item.CanTransfer = item.CurrentWorkFlowStatusId == ((byte)WorkFlowLevelStatus.InProgress) || (await uow.GetRepository<UserView>().TopAsync(1).Select(x => x.UserText).ByIdAsync(uow.Context.UserId) + " ").Contains(item.CurrentWorkFlowStatus + " ");
                        item.CanWithdraw = item.CurrentWorkFlowStatusId == ((byte)WorkFlowLevelStatus.InProgress) || (await uow.GetRepository<UserView>().TopAsync(1).Select(x => x.UserText).ByIdAsync(uow.Context.UserId) + " ").Contains(item.CurrentWorkFlowStatus + " ");
                    }
               
                    // First() throws when the record's request type is missing from
                    // AdministrativeRequestTypes, so every stored type must be listed there.
                    item.CanViewGridEdit = AdministrativeRequestTools.AdministrativeRequestTypes.Where(rt => rt.RequestTypeId == (AdministrativeRequestTypeEnum)item.RequestTypeId).First().CanViewGridEdit;
                    // Editing is offered only in the rejected-requests search.
                    item.CanEdit = search is RequestSearchDto.RequestSearch_ByRejected;
                    item.CanView = AdministrativeRequestTools.AdministrativeRequestTypes.Where(rt => rt.RequestTypeId == (AdministrativeRequestTypeEnum)item.RequestTypeId).First().CanView;
                    item.CanAction = false;




                });

            }, defaultOrderBy: new[] { BuiltInCol.Query("IIF(DATEDIFF(MINUTE, CreationDate, GETDATE()) < 60 OR RequestWorkFlowStatusId=3, 1, APPROVED)"), x.Id }, contextNulabeHandler: false, autoOrderBy: p => p.nameof(search.IncludeCreatorInData, nameof(RequestSearchDto.IncludeCreatorInData)));
        }
    }
}
