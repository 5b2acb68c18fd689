using BLL.Workflow.AppServices.AdministrativeRequests;
using Newtonsoft.Json.Linq;
using Xunit;

public class GridTests
{
    /// <summary>
    /// Each caller closes this with a shape suffix and the ", BLL.Workflow" assembly name.
    /// </summary>
    const string Shape = "\"$type\": \"Models.Workflow.Common.Dto.RequestSearchDto+RequestSearch_";

    // Runs the start on a copy of stubs/workflow.json, changed by edit, and reads the page it prints.
    static JObject Grid(string search, Action<JObject> edit = null)
    {
        var db = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/workflow.json")));
        // The edit runs on the parsed copy, so the shared file on disk never changes.
        edit?.Invoke(db);
        var file = Path.GetTempFileName();
        File.WriteAllText(file, db.ToString());
        var output = new StringWriter();
        // Console output stays redirected after this call returns.
        Console.SetOut(output);
        // The array is wrapped in an object array so it reaches the start as its single args
        // parameter.
        typeof(OverTimeRequestAppService).Assembly.EntryPoint.Invoke(null, new object[] { new[] { file, search } });
        return JObject.Parse(output.ToString());
    }

    /// <summary>
    /// Ids are joined in page order, so these strings also check the sort.
    /// </summary>
    static string Ids(JObject page) => string.Join(",", page["Data"].Select(r => r["Id"]));
    static string Ids(string search, Action<JObject> edit = null) => Ids(Grid(search, edit));

    [Fact]
    public void OwnRequestsNewestFirstWithTheViewerInThePlaceholder()
    {
        var page = Grid("{}");
        Assert.Equal("2,1", Ids(page));
        Assert.Equal(2, (int)page["Total"]);
        Assert.Equal("Ahmed Ali", (string)page["Data"][1]["CurrentWorkFlowStatus"]);
        Assert.Equal(JTokenType.Null, page["Data"][1]["RequestOverTime"].Type);
        Assert.True((bool)page["Data"][1]["CanView"]);
    }

    [Fact]
    public void SearchShapesFilterAndPage()
    {
        Assert.Equal("1,2,3", Ids("{\"me\": true}"));
        Assert.Equal("3", Ids("{\"me\": false}"));
        Assert.Equal("1,3", Ids("{" + Shape + "ByCurrentWorkflowStatusId, BLL.Workflow\", \"me\": true, \"currentworkflowstatusid\": 1}"));
        // A status id of 0 gives the same three rows as no status filter.
        Assert.Equal("1,2,3", Ids("{" + Shape + "ByCurrentWorkflowStatusId, BLL.Workflow\", \"me\": true, \"currentworkflowstatusid\": 0}"));
        Assert.Equal("1,3", Ids("{" + Shape + "ByDepartmentId, BLL.Workflow\", \"me\": true, \"DepartmentId\": 5}"));
        Assert.Equal("2", Ids("{" + Shape + "ByAdministrationId, BLL.Workflow\", \"me\": true, \"AdministrationId\": 8}"));
        Assert.All(Grid("{" + Shape + "ByRejected, BLL.Workflow\"}")["Data"], r => Assert.True((bool)r["CanEdit"]));
        Assert.Equal(3, (int)Grid("{\"isdetailscar\": true}")["Data"][1]["RequestOverTime"]["Hours"]);
        // Page 2 with size 2 holds only the third of three rows. Total still counts all matching
        // rows, not just the page.
        var page = Grid("{\"me\": true, \"Page\": 2, \"PageSize\": 2}");
        Assert.Equal("3", Ids(page));
        Assert.Equal(3, (int)page["Total"]);
    }

    [Fact]
    public void OwnerTypeLabelsTheSenderAndLetsTheHolderTransfer()
    {
        var page = Grid("{" + Shape + "ByOwnerType, BLL.Workflow\", \"me\": true, \"ownertypeid\": 2}");
        Assert.Equal("(خارج التسلسل)أحمد علي", (string)page["Data"][0]["FromEmployeeArabicName"]);
        // These lists follow the row order, so the check is per row.
        Assert.Equal("True,False,True", string.Join(",", page["Data"].Select(r => r["CanTransfer"])));
        Assert.Equal("True,False,True", string.Join(",", page["Data"].Select(r => r["CanWithdraw"])));
        page = Grid("{" + Shape + "ByOwnerType, BLL.Workflow\", \"ownertypeid\": 3}");
        Assert.Equal("(تحت التعميد)أحمد علي", (string)page["Data"][0]["FromEmployeeArabicName"]);
    }

    [Fact]
    public void PlaceholderIsDecidedForEachHolder()
    {
        var page = Grid("{\"ValidWorkFlowCategory\": [1, 3]}", db =>
        {
            db["Session"]["CurrentUserText"] = "Guest";
            // Only the second row gets the placeholder, which shows it is filled in per row.
            db["OverTimeRequestGridDto"][1]["CurrentWorkFlowStatus"] = "{current_user_name}";
        })["Data"];
        Assert.Equal("بانتظار,,Guest", string.Join(",", page.Select(r => r["CurrentWorkFlowStatus"])));
        Assert.Equal(JTokenType.Null, page[1]["CurrentWorkFlowStatus"].Type);
        Assert.Equal("", (string)page[0]["CurrentWorkFlowStatusWarning"]);
    }

    [Fact]
    public void CategoriesGivenElseByViewer()
    {
        Assert.Equal("4,5", Ids("{\"me\": true, \"ValidWorkFlowCategory\": [2, 3]}"));
        Assert.Equal("4,5", Ids("{\"me\": true}", db => db["EmployeeView"][0]["IsLORVIRAEmployee"] = true));
    }
}
