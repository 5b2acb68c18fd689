// Stand-in for the maker's SST framework, which no registry serves. It builds no SQL: the rows come
// from the JSON file that stands in for SQL Server (see DbContext), raw SQL pieces are taken and left
// unused, and plain conditions are tested on the rows.
using System.Collections;
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SST.Dapper;
using SST.ExtensionMethods.Paging;
using SST.NplusOneHandling;

namespace SST.Dapper
{
    public enum Oper { Equal, In, Exists, NotExists }
    public enum ModelAttrConfig { None, GroupConcat }

    public class Col
    {
        public string Name, Table;
        public Col(string name, string table = null) { Name = name; Table = table; }
        public Cond Equal(object value) => new(this, Oper.Equal, value);
    }

    public class Cond
    {
        public Col Col; public object[] Values;
        // Equal and In both hold when the column matches one of the values.
        public Cond(Col col, Oper oper, params object[] values) { Col = col; Values = values; }
    }

    public class Attr { public static Attr New(ModelAttrConfig config = ModelAttrConfig.None, string alias = null) => new(); }

    public static class BuiltInCol
    {
        public static Col Unknown(string name) => new(name);
        public static Col Query(string sql) => new(sql);
    }

    public class AutoOrderBy { public object nameof(object value, string name) => value; }

    public class ColumnParams<T>
    {
        public Dictionary<string, Func<ColumnQuery<T>, object>> Columns = new();
        public void Add(string name, Func<ColumnQuery<T>, object> column, Attr attribute = null) => Columns[name] = column;
    }

    public class ColumnQuery<T>
    {
        readonly DbContext context;
        public ColumnQuery(DbContext context) => this.context = context;
        public Query<TF> From<TF>() => new(context, typeof(TF).Name);
        public ColumnQuery<T> Table<TT>(string alias) => this;
        public Col Col<TV>(string name) => new(name);
        public ColumnQuery<T> rn(string where = null, string column = null) => this;
        public ColumnQuery<T> GroupConcatDistinct(string column, string separator) => this;
    }

    public class Query
    {
        public const int FullInfo = 1;
        public void SetWithSQL(int info, bool async) { }
        internal static string Name(LambdaExpression e) => ((MemberExpression)(e.Body is UnaryExpression u ? u.Operand : e.Body)).Member.Name;
    }

    public class Query<T> : Query
    {
        readonly DbContext context;
        readonly List<Func<JObject, JObject, bool>> tests = new();
        readonly List<Func<T, Task>> events = new();
        List<string> includes = new();
        Col order;
        string selected;
        internal int top = int.MaxValue;

        public Query(DbContext context, string table) { this.context = context; Table = table; }
        public string Table { get; }
        public Col Id => new("Id", Table);
        public Query<T> Left => this;
        public Query<T> AsyncEvents => this;
        public void OnRecord(Func<T, Task> handler) => events.Add(handler);

        // A column of another table than this query's own is read from the outer row.
        JToken Read(Col c, JObject row, JObject outer) =>
            (c.Table == null || c.Table == Table || outer == null ? row : outer).GetValue(c.Name, StringComparison.OrdinalIgnoreCase);
        static string Text(object v) => v is Enum ? Convert.ToInt64(v).ToString() : Convert.ToString(v is JValue j ? j.Value : v, CultureInfo.InvariantCulture);

        public Query<T> Where(params Cond[] conditions)
        {
            foreach (var c in conditions)
                tests.Add((row, outer) => c.Values.SelectMany(v => v is IList l ? l.Cast<object>() : new[] { v })
                    .Any(v => Text(v is Col k ? Read(k, row, outer) : v) == Text(Read(c.Col, row, outer))));
            return this;
        }
        public Query<T> Where(Col column, object value) => Where(new Cond(column, Oper.Equal, value));
        public Query<T> Where(Col column, Oper oper, params object[] values) => Where(new Cond(column, oper, values));
        public Query<T> Where(string column, Oper oper, params object[] values) => Where(new Col(column), oper, values);
        public Query<T> Join(string on, Col column, Oper oper, params object[] values) => Where(column, oper, values);
        public Query<T> WhereAnd(Func<Query<T>, Query<T>> conditions) => conditions(this);
        public Query<T> Where<TS>(Func<Query<TS>, Query<TS>> subQuery, Oper oper = Oper.Exists, string alias = null)
        {
            var q = subQuery(new Query<TS>(context, alias ?? typeof(TS).Name));
            tests.Add((row, outer) => q.Rows(row).Any() != (oper == Oper.NotExists));
            return this;
        }
        public Query<T> Join<TJ>(Func<Query<TJ>, Query<TJ>> subQuery, string alias = null) => Where(subQuery, Oper.Exists, alias);
        public Query<T> OrderByDesc(Col column) { order = column; return this; }

        public Query<T> Select(ColumnParams<T> columns)
        {
            foreach (var column in columns.Columns.Values) column(new ColumnQuery<T>(context));
            return this;
        }
        public Query<T> Select(string column, bool distinct = false) { selected = column; return this; }
        public Query<T> Select(Expression<Func<T, object>> column) => Select(Name(column));
        public Query<T> Select<TS>(Expression<Func<TS, object>> column) => Select(Name(column));
        public Query<T> Sql<TV>(string sql, string alias) => this;
        public Query<T> IncludeFields(bool include, params string[] fields) => this;
        public Task With(Action<Query> with) { with(this); return Task.CompletedTask; }
        public Task IncludeProperties(Func<Includes<T>, Includes<T>> properties, bool asNoTracking)
        {
            includes = properties(new Includes<T>()).Names;
            return Task.CompletedTask;
        }

        IEnumerable<JObject> Rows(JObject outer) => context.Rows(typeof(T).Name).Where(r => tests.All(t => t(r, outer))).Take(top);
        // An object-valued field is kept only when IncludeProperties named it.
        T ToItem(JObject row)
        {
            var item = row.ToObject<T>();
            foreach (var p in typeof(T).GetProperties().Where(p => p.PropertyType == typeof(object) && !includes.Contains(p.Name)))
                p.SetValue(item, null);
            return item;
        }

        public Task<object> ByIdAsync(object id) =>
            Task.FromResult((Where(Id, id).Rows(null).FirstOrDefault()?.GetValue(selected, StringComparison.OrdinalIgnoreCase) as JValue)?.Value);
        public Task<List<T>> ToListAsync() => Task.FromResult(Rows(null).Select(ToItem).ToList());

        public async Task<PagingResult<T>> PaginationKendoList(KendoSearch search,
            Func<Query<T>, KendoSearch, bool, Task> handler, Col[] defaultOrderBy = null,
            bool contextNulabeHandler = true, Func<AutoOrderBy, object> autoOrderBy = null)
        {
            await handler(this, search, contextNulabeHandler);
            var rows = Rows(null).ToList();
            var sorted = rows.OrderBy(r => 0);
            foreach (var c in defaultOrderBy ?? new Col[0]) sorted = sorted.ThenBy(r => Read(c, r, null));
            if (order != null) sorted = rows.OrderByDescending(r => Read(order, r, null));
            var data = sorted.Skip((search.Page - 1) * search.PageSize).Take(search.PageSize).Select(ToItem).ToList();
            foreach (var item in data)
                foreach (var e in events) await e(item);
            return new() { Data = data, Total = rows.Count };
        }
    }

    // Stands in for the SQL Server database: a JSON file (the connection string "Workflow" names it)
    // with one array of rows per class and the logged-in user under "Session".
    public class DbContext
    {
        readonly JObject data;
        public DbContext(IConfiguration configuration)
        {
            data = JObject.Parse(File.ReadAllText(configuration.GetConnectionString("Workflow")));
            JsonConvert.PopulateObject(data["Session"].ToString(), this);
        }
        public int UserId { get; set; }
        public int CurrentEmployeeId { get; set; }
        public string CurrentUserText { get; set; }
        public IEnumerable<JObject> Rows(string table) => data[table]?.Children<JObject>() ?? Enumerable.Empty<JObject>();
    }

    public class Repository<T>
    {
        public Repository(DbContext context) => Context = context;
        public DbContext Context { get; }
        public Query<T> Total() => new(Context, "x");
        public Query<T> TopAsync(int count) => new(Context, "x") { top = count };
    }
}

namespace SST.NplusOneHandling
{
    public class Includes<T>
    {
        public List<string> Names = new();
        public Includes<T> R(Expression<Func<T, object>> property) { Names.Add(Query.Name(property)); return this; }
    }
}

namespace SST.ExtensionMethods.Paging
{
    public class KendoSearch
    {
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 20;
        public Dictionary<string, object> Filter { get; set; } = new();
        public Cond[] AutoWhere(DbContext context) => Filter.Select(f => new Col(f.Key).Equal(f.Value)).ToArray();
    }

    public class PagingResult<T>
    {
        public List<T> Data { get; set; }
        public int Total { get; set; }
    }
}

namespace SST.ExtensionMethods.ObjectAssignment
{
    public static class ObjectAssignmentExtensions { public static byte AsByte(this Enum value) => Convert.ToByte(value); }
}

namespace SST.UnitOfWork.Repository.UnitOfWork
{
    public class UnitOfWork : IDisposable
    {
        public UnitOfWork(DbContext context) => Context = context;
        public DbContext Context { get; }
        public Repository<T> GetRepository<T>() => new(Context);
        public Task<string> CurrentUserText() => Task.FromResult(Context.CurrentUserText);
        public void Dispose() { }
    }
}

namespace SST.Encryptions { }
