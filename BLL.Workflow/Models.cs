/*
 * Declares the data shapes the workflow services read and return: employee and user views,
 * workflow level and delegation views, attachment views, the overtime grid row and the search
 * criteria that filter it. Most are plain property bags. The few with logic build query pieces
 * through the SST.Dapper column types: columns tied to the main query alias, and an equality
 * condition on a request. The enums fix the numeric codes those rows carry, and a static table
 * sets, per request type, whether viewing and grid editing are allowed.
 */
using Models.Workflow.AdministrativeRequests.Enums;
using Models.Workflow.Common.Enums;
using SST.Dapper;
using SST.ExtensionMethods.Paging;

namespace Models.BasicData
{
    /// <summary>
    /// Values start at 1, so an unset Gender field holds 0, which matches no named member.
    /// </summary>
    public enum Gender { Male = 1, Female = 2 }

    public class UserView
    {
        public int Id { get; set; }
        public string UserText { get; set; }
    }

    public class EmployeeView
    {
        public int EmployeeId { get; set; }
        public int? ManagerEmployeeId { get; set; }
        public int UserViewId { get; set; }
        public bool IsLORVIRAEmployee { get; set; }
        public Gender Gender { get; set; }
    }
}

namespace Models.Workflow
{
    public class WorkflowLevel
    {
        public int Id { get; set; }
    }

    public class WorkflowLevelView
    {
        public byte WorkFlowLevelStatusId { get; set; }
        /// <summary>
        /// Compares the unqualified RequestId column with another column rather than with a
        /// constant, so it suits a join or correlated condition.
        /// </summary>
        public static Cond Request(Col requestId) => new Col("RequestId").Equal(requestId);
        /// <summary>
        /// Built with nameof, so the column name follows the WorkFlowLevelStatusId property if that
        /// is renamed.
        /// </summary>
        public static Col WorkFlowLevelStatus() => new(nameof(WorkFlowLevelStatusId));
    }

    public class UserDelegation { }

    public class UserDelegationView
    {
        public byte DelegationStatusId { get; set; }
    }
}

namespace Models.Workflow.Attachments
{
    public class FileView
    {
        public int RequestId { get; set; }
        public int CreatorEmployeeId { get; set; }
        public string GroupNameEn { get; set; }
    }

    public class RequestFileView { }
    public class FileReceiverView { }
    public class FileLevel { }
}

namespace Models.Workflow.AdministrativeRequests
{
    public static class AdministrativeRequestTools
    {
        /// <summary>
        /// One tuple per request type, with both flags fixed here rather than computed; only
        /// OverTime is listed, so a lookup for any other type finds no entry.
        /// </summary>
        public static readonly (AdministrativeRequestTypeEnum RequestTypeId, bool CanView, bool CanViewGridEdit)[] AdministrativeRequestTypes =
        {
            (AdministrativeRequestTypeEnum.OverTime, true, true)
        };
    }
}

namespace Models.Workflow.AdministrativeRequests.Dto
{
    public class OverTimeRequestGridDto
    {
        public int Id { get; set; }
        public int RequestTypeId { get; set; }
        public string FromEmployeeArabicName { get; set; }
        public string DirectorsGroups { get; set; }
        public string CurrentWorkFlowStatus { get; set; }
        public string CurrentWorkFlowStatusWarning { get; set; }
        public byte CurrentWorkFlowStatusId { get; set; }
        public int? CurrentWorkflowStatusEmployeeId { get; set; }
        public byte RequestWorkFlowStatusId { get; set; }
        public bool CanTransfer { get; set; }
        public bool CanWithdraw { get; set; }
        public bool CanViewGridEdit { get; set; }
        public bool CanEdit { get; set; }
        public bool CanView { get; set; }
        public bool CanAction { get; set; }
        public object RequestOverTime { get; set; }
        public object RequestOverTimeJson { get; set; }
    }
}

namespace Models.Workflow.AdministrativeRequests.Enums
{
    public enum AdministrativeRequestTypeEnum { OverTime = 1 }
}

namespace Models.Workflow.Common
{
    // The request columns of the main query, whose alias is x.
    public class RequestColumns
    {
        /// <summary>
        /// All four fields must keep the same alias string, or a condition built from one would
        /// point at a different source than the others.
        /// </summary>
        public Col Id = new("Id", "x"), RequestCreatorUserId = new("RequestCreatorUserId", "x"),
            ValidWorkFlowCategory = new("ValidWorkFlowCategory", "x"), DepartmentId = new("DepartmentId", "x");
    }

    public static class BuiltInEnum
    {
        /// <summary>
        /// The null-conditional turns a null array into a null length, and the lifted comparison
        /// null &gt; 0 is false, so null and empty arrays both give false while { Generals } gives
        /// true.
        /// </summary>
        public static bool HasWFCategories(ValidWorkFlowCategory[] categories) => categories?.Length > 0;
    }
}

namespace Models.Workflow.Common.Dto
{
    public class RequestSearchDto : KendoSearch
    {
        public bool? me { get; set; }
        public bool isdetailscar { get; set; }
        public bool IncludeCreatorInData { get; set; }
        public int RequestTypeId { get; set; }
        public int CreatorUserIdSession { get; set; }
        public ValidWorkFlowCategory[] ValidWorkFlowCategory { get; set; }

        /// <summary>
        /// Each nested search type derives from the outer DTO, so it keeps every shared filter and
        /// paging field and adds one criterion of its own.
        /// </summary>
        public class RequestSearch_ByAdministrationId : RequestSearchDto { public int AdministrationId { get; set; } }
        public class RequestSearch_ByDepartmentId : RequestSearchDto { public int DepartmentId { get; set; } }
        public class RequestSearch_ByCurrentWorkflowStatusId : RequestSearchDto { public int currentworkflowstatusid { get; set; } }
        public class RequestSearch_ByOwnerType : RequestSearchDto { public int ownertypeid { get; set; } }
        public class RequestSearch_ByRejected : RequestSearchDto { }
    }
}

namespace Models.Workflow.Common.Enums
{
    /// <summary>
    /// Starts at 1, so a zero value names no category.
    /// </summary>
    public enum ValidWorkFlowCategory { Generals = 1, Absences = 2, Official = 3 }
}

namespace Models.Workflow.Common.Enums.Attachments
{
    /// <summary>
    /// Only codes 2 and 3 are named; any other stored code still casts to this enum but shows as a
    /// bare number.
    /// </summary>
    public enum FileLevelStatus { Closed = 2, Withdrawn = 3 }
}

namespace Models.Workflow.Common.Enums.Workflow
{
    public enum WorkFlowLevelStatus { InProgress = 1 }
}

namespace Models.Workflow.Common.Enums.Workflow.DelegationStatusEnums
{
    public enum DelegationStatus { Active = 1 }
}

namespace Models.Workflow.Common.Enums.Workflow.WorkFlowStatusEnums
{
    public enum RequestWorkFlowStatus { Finished = 2 }
}

namespace Models.Workflow.AdministrativeRequests.RequestTypes { }
namespace Models.Workflow.Common.Dto.Configurations { }
namespace Models.Workflow.Common.Dto.ExcelReports { }
namespace Models.Workflow.Common.Enums.Configurations.ConfigurationAttributeEnums { }
namespace Models.Workflow.Common.Enums.Configurations.MainEntityRelationConfigurationAttributeValueEnums { }
namespace Models.Workflow.Common.Enums.Workflow.ConfigurationAttributeEnums { }
namespace Models.Workflow.Common.Enums.Workflow.Configurations.Workflow { }
namespace Models.Workflow.Configurations.AdministrativeRequestsConfigurationAttributeValueEnums { }
namespace Models.Workflow.Configurations.WorkflowConfigurationAttributeValueEnums { }
namespace Models.Workflow.MainEntities { }
