// Stand-in for the SqlSugar ORM, which the NuGet registry here does not serve: insert, update and
// delete commands, through linq2db.
using System.Linq.Expressions;
using System.Reflection;
using LinqToDB;
using LinqToDB.Mapping;

namespace SqlSugar;

public class SugarInsertable<T> where T : class
{
    private readonly IDataContext _db;
    private readonly T _entity;

    internal SugarInsertable(IDataContext db, T entity)
    {
        _db = db;
        _entity = entity;
    }

    public int ExecuteCommand() => _db.Insert(_entity);
}

/// <summary>
/// Writes the input's properties that share a name with a column of T (primary key and identity
/// columns aside): on the rows matching Where, else on the row whose primary key the input carries.
/// </summary>
public class SugarUpdateable<T> where T : class
{
    private readonly SqlSugarClient _client;
    private readonly object _input;
    private Expression<Func<T, bool>>? _where;
    private Func<string, bool> _writes = _ => true;

    internal SugarUpdateable(SqlSugarClient client, object input)
    {
        _client = client;
        _input = input;
    }

    public SugarUpdateable<T> Where(Expression<Func<T, bool>> expression)
    {
        _where = expression;
        return this;
    }

    public SugarUpdateable<T> IgnoreColumns(Expression<Func<T, object>> columns)
    {
        var names = MemberNames(columns);
        _writes = name => !names.Contains(name);
        return this;
    }

    public SugarUpdateable<T> UpdateColumns(Expression<Func<T, object>> columns)
    {
        _writes = MemberNames(columns).Contains;
        return this;
    }

    public int ExecuteCommand()
    {
        var entity = _client.Entity<T>();
        var inputProperties = _input.GetType().GetProperties();
        PropertyInfo? InputProperty(ColumnDescriptor c) => inputProperties.FirstOrDefault(p =>
            p.Name.Equals(c.MemberName, StringComparison.OrdinalIgnoreCase) || p.Name.Equals(c.ColumnName, StringComparison.OrdinalIgnoreCase));

        var bindings = entity.Columns
            .Where(c => !c.IsPrimaryKey && !c.IsIdentity && _writes(c.MemberName))
            .Select(c => (column: c, property: InputProperty(c)))
            .Where(m => m.property != null)
            .Select(m => Expression.Bind(m.column.MemberInfo,
                SqlSugarClient.Parameter(m.property!.GetValue(_input), m.column.MemberType)))
            .ToList();
        var setter = Expression.Lambda<Func<T, T>>(Expression.MemberInit(Expression.New(typeof(T)), bindings), Expression.Parameter(typeof(T), "it"));

        var where = _where ?? _client.KeyIn<T>([InputProperty(entity.Columns.Single(c => c.IsPrimaryKey))?.GetValue(_input)]);
        return _client.Db.GetTable<T>().Where(where).Update(setter);
    }

    /// <summary>The members named by it => it.A or it => new { it.A, it.B }.</summary>
    private static HashSet<string> MemberNames(Expression<Func<T, object>> columns)
    {
        var body = columns.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : columns.Body;
        var members = body is NewExpression anonymous ? anonymous.Arguments : [body];
        return members.OfType<MemberExpression>().Select(m => m.Member.Name).ToHashSet();
    }
}

public class SugarDeleteable<T> where T : class
{
    private readonly IQueryable<T> _rows;

    internal SugarDeleteable(IQueryable<T> rows) => _rows = rows;

    public int ExecuteCommand() => _rows.Delete();
}
