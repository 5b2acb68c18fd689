// The start: Program <database file> <search JSON>. Prints one page of the overtime request grid as JSON;
// a "$type" in the search picks a search shape.
using BLL.Workflow.AppServices.AdministrativeRequests;
using Microsoft.Extensions.Configuration;
using Models.Workflow.Common.Dto;
using Newtonsoft.Json;

var configuration = new ConfigurationBuilder()
    .AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:Workflow"] = args[0] }).Build();
var search = JsonConvert.DeserializeObject<RequestSearchDto>(args[1], new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
Console.WriteLine(JsonConvert.SerializeObject(await new OverTimeRequestAppService(configuration).OverTimeRequestGrid(search), Formatting.Indented));
