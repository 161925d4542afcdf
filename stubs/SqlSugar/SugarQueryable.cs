// Stand-in for the SqlSugar ORM, which the NuGet registry here does not serve: queries, as linq2db
// LINQ, with order strings through System.Linq.Dynamic.Core.
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using LinqToDB.Async;

namespace SqlSugar;

public class SugarQueryable<T>
{
    private IQueryable<T> _query;
    private readonly SqlSugarClient _client;

    internal SugarQueryable(IQueryable<T> query, SqlSugarClient client)
    {
        _query = query;
        _client = client;
    }

    public SugarQueryable<T> Where(Expression<Func<T, bool>> expression)
    {
        _query = _query.Where(expression);
        return this;
    }

    public SugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc)
    {
        _query = type == OrderByType.Asc ? _query.OrderBy(expression) : _query.OrderByDescending(expression);
        return this;
    }

    /// <summary>Orders by a string of property names, such as "Id desc,Sort asc".</summary>
    public SugarQueryable<T> OrderBy(string orderBy)
    {
        _query = _query.OrderBy(orderBy);
        return this;
    }

    /// <summary>Maps each row to TResult, filling TResult's properties from T's of the same name.</summary>
    public SugarQueryable<TResult> Select<TResult>()
    {
        if (_query is IQueryable<TResult> same) return new(same, _client);
        var it = Expression.Parameter(typeof(T), "it");
        var bindings = typeof(TResult).GetProperties().Where(p => p.CanWrite)
            .Select(p => (target: p, source: typeof(T).GetProperty(p.Name)))
            .Where(m => m.source != null)
            .Select(m => Expression.Bind(m.target, Expression.Convert(Expression.Property(it, m.source!), m.target.PropertyType)));
        var selector = Expression.Lambda<Func<T, TResult>>(Expression.MemberInit(Expression.New(typeof(TResult)), bindings), it);
        return new(_query.Select(selector), _client);
    }

    public SugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression) => new(_query.Select(expression), _client);

    public T First() => _query.FirstOrDefault()!;

    public T First(Expression<Func<T, bool>> expression) => _query.FirstOrDefault(expression)!;

    public Task<T> FirstAsync(CancellationToken cancellationToken = default) => _query.FirstOrDefaultAsync(cancellationToken)!;

    public Task<T> FirstAsync(Expression<Func<T, bool>> expression, CancellationToken cancellationToken = default) =>
        _query.FirstOrDefaultAsync(expression, cancellationToken)!;

    public List<T> ToList() => _query.ToList();

    /// <summary>One page, pageIndex counted from 1; totalNumber receives the count of all matching rows.</summary>
    public List<T> ToPageList(int pageIndex, int pageSize, ref int totalNumber)
    {
        totalNumber = _query.Count();
        return _query.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
    }

    public int Count() => _query.Count();

    /// <summary>The row whose primary key is key, converted to the key's type; null when none.</summary>
    public T InSingle(object key) => _query.FirstOrDefault(_client.KeyIn<T>([key]))!;
}
