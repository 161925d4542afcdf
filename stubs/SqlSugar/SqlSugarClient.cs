// Stand-in for the SqlSugar ORM, which the NuGet registry here does not serve: the client and the
// members the services call, on MariaDB through linq2db and MySqlConnector.
using System.Data;
using System.Linq.Expressions;
using System.Reflection;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.MySql;
using LinqToDB.Mapping;

namespace SqlSugar;

public enum OrderByType { Asc, Desc }

public class ConnectionConfig
{
    public string ConnectionString { get; set; } = "";
}

public class SugarParameter
{
    public SugarParameter(string name, object? value, bool isOutput = false)
    {
        ParameterName = name;
        Value = value;
        IsOutput = isOutput;
    }

    public string ParameterName { get; }
    public object? Value { get; set; }
    public bool IsOutput { get; }
}

/// <summary>
/// One linq2db context per client: a connection is opened for each command, and held from
/// BeginTran to CommitTran or RollbackTran so that every command in between takes part.
/// </summary>
public class SqlSugarClient
{
    private static readonly MethodInfo GetTableMethod =
        typeof(DataExtensions).GetMethod(nameof(DataExtensions.GetTable), 1, [typeof(IDataContext)])!;

    internal readonly DataContext Db;

    public SqlSugarClient(ConnectionConfig config)
    {
        Db = new DataContext(new DataOptions().UseMySql(config.ConnectionString, MySqlVersion.MariaDB10, MySqlProvider.MySqlConnector));
        Ado = new AdoProvider(Db);
        EntityMaintenance = new EntityMaintenance(this);
    }

    public AdoProvider Ado { get; }
    public EntityMaintenance EntityMaintenance { get; }

    // T is unconstrained here, as QueryFirst<T1> calls it, while linq2db's GetTable needs a class.
    public SugarQueryable<T> Queryable<T>() =>
        new((IQueryable<T>)GetTableMethod.MakeGenericMethod(typeof(T)).Invoke(null, [Db])!, this);

    public SugarInsertable<T> Insertable<T>(T entity) where T : class => new(Db, entity);

    public SugarUpdateable<T> Updateable<T>(object input) where T : class => new(this, input);

    public SugarDeleteable<T> Deleteable<T>(Expression<Func<T, bool>> expression) where T : class => new(Db.GetTable<T>().Where(expression));

    public SugarDeleteable<T> Deleteable<T>(object key) where T : class => Deleteable(KeyIn<T>([key]));

    public SugarDeleteable<T> Deleteable<T>(List<object> keys) where T : class => Deleteable(KeyIn<T>(keys));

    internal EntityDescriptor Entity<T>() => Db.MappingSchema.GetEntityDescriptor(typeof(T));

    /// <summary>A filter on T's primary key being one of the keys, each converted to the key's type.</summary>
    internal Expression<Func<T, bool>> KeyIn<T>(IEnumerable<object?> keys)
    {
        var key = Entity<T>().Columns.Single(c => c.IsPrimaryKey);
        var it = Expression.Parameter(typeof(T), "it");
        var member = Expression.MakeMemberAccess(it, key.MemberInfo);
        var body = keys.Aggregate((Expression)Expression.Constant(false),
            (any, k) => Expression.OrElse(any, Expression.Equal(member, Parameter(k, key.MemberType))));
        return Expression.Lambda<Func<T, bool>>(body, it);
    }

    /// <summary>The value, converted to type, as a SQL parameter rather than a literal.</summary>
    internal static Expression Parameter(object? value, Type type) =>
        Expression.Call(typeof(Sql), nameof(Sql.Parameter), [type], Expression.Constant(ChangeType(value, type), type));

    internal static object? ChangeType(object? value, Type type)
    {
        var target = Nullable.GetUnderlyingType(type) ?? type;
        return value == null || target.IsInstanceOfType(value) ? value : Convert.ChangeType(value, target);
    }
}

public class EntityInfo
{
    public string DbTableName { get; init; } = "";
}

public class EntityMaintenance
{
    private readonly SqlSugarClient _client;

    internal EntityMaintenance(SqlSugarClient client) => _client = client;

    public EntityInfo GetEntityInfo<T>() => new() { DbTableName = _client.Entity<T>().Name.Name };
}

public class AdoProvider
{
    private readonly DataContext _db;
    private DataContextTransaction? _transaction;

    internal AdoProvider(DataContext db) => _db = db;

    // MariaDB has no named transactions; the name is accepted and not used.
    public void BeginTran(IsolationLevel iso, string transactionName) => BeginTran(iso);
    public void BeginTran(string transactionName) => BeginTran();
    public void BeginTran(IsolationLevel iso) => _transaction = _db.BeginTransaction(iso);
    public void BeginTran() => _transaction = _db.BeginTransaction();

    public void CommitTran() => EndTran(t => t.CommitTransaction());
    public void RollbackTran() => EndTran(t => t.RollbackTransaction());

    private void EndTran(Action<DataContextTransaction> end)
    {
        end(_transaction!);
        _transaction!.Dispose();
        _transaction = null;
    }

    public AdoProvider UseStoredProcedure() => this;

    /// <summary>Calls the stored procedure and copies output values back into the parameters.</summary>
    public int ExecuteCommand(string procedureName, params SugarParameter[] parameters)
    {
        var dataParameters = parameters.Select(p => new DataParameter(p.ParameterName.TrimStart('@'), p.Value)
        {
            Direction = p.IsOutput ? ParameterDirection.Output : ParameterDirection.Input,
        }).ToArray();
        var rows = _db.ExecuteProc(procedureName, dataParameters);
        for (var i = 0; i < parameters.Length; i++)
        {
            if (parameters[i].IsOutput) parameters[i].Value = dataParameters[i].Value;
        }
        return rows;
    }
}
