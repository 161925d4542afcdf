/*
 * Generic data access for entity type T over a SqlSugar client, covering inserts, updates, soft
 * and hard deletes, queries, paging, sequence numbers and transactions. The constructor picks the
 * client once, from a database key and optionally a tenant id, and every method then runs against
 * it through Context. TParams inputs are either mapped to T (add) or handed straight to Updateable
 * (the modify methods). TenantId is read only when the sequence-number stored procedure is called.
 * A transaction is opened with BeginTran and ended with CommitTran or RollbackTran on the same
 * client.
 */
using System.Linq.Expressions;
using BelteLin.Core;
using BelteLin.Core.sqlSugarCore;
using BelteLin.DbContext.SqlSugar;
using System.Data;
using SqlSugar;

namespace BelteLin.OrmFoundation.Service;



public abstract class MultiTenantService<T, TParams> : IService<T, TParams> where T : class, new() where TParams :class,new()
{

    private readonly ISqlSugarDbContextMultiTenantFactory _sqlSugarDbContextMultiTenantFactory;
    private readonly JySqlSugarClient _DbContext;
    public JySqlSugarClient Context { get => _DbContext; }
    /// <summary>
    /// Stays null when the two-argument constructor is used, so TenantId falls back to the shared
    /// bridge.
    /// </summary>
    private string? tenant_id;

    public string TenantId
    {
        get
        {
            // An empty string falls back as well, so a tenant id of "" picks the client with ""
            // but reports the bridge's tenant here.
            if (!string.IsNullOrEmpty(tenant_id))
            {
                return tenant_id;
            }

            // The bridge is read on every access; the result is not cached.
            return TenantSharedBridge.Instance.Get();
        }
    }

    public MultiTenantService(ISqlSugarDbContextMultiTenantFactory sqlSugarDbContextMultiTenantFactory, string db_key)
    {
        _sqlSugarDbContextMultiTenantFactory = sqlSugarDbContextMultiTenantFactory;

        // The client is chosen by database key alone, with no tenant.
        _DbContext = _sqlSugarDbContextMultiTenantFactory.Get(db_key);
    }

    public MultiTenantService(ISqlSugarDbContextMultiTenantFactory sqlSugarDbContextMultiTenantFactory, string tenant_id, string db_key)
    {
        _sqlSugarDbContextMultiTenantFactory = sqlSugarDbContextMultiTenantFactory;

        this.tenant_id = tenant_id;

        // The client is resolved per key and tenant, and the stored tenant_id is also what
        // generate_sequence_number passes to the stored procedure.
        _DbContext = _sqlSugarDbContextMultiTenantFactory.GetByTeantId(db_key, tenant_id);
    }

    #region 增
    public T add(TParams input)
    {


        // The insert and the return value use the mapped entity, not input.
        T entity = AutoMapperHelper.MapToNullSubstitute<T>(input);

        Context.Insertable(entity).ExecuteCommand();

        return entity;
    }

    public int Insert(T input)
    {

        // Returns the affected row count from ExecuteCommand.
        return Context.Insertable(input).ExecuteCommand();
    }
    #endregion

    #region 改
    /// <summary>
    /// columns names the columns to skip through IgnoreColumns; when it is null, nothing is
    /// excluded.
    /// </summary>
    public void modify(TParams input, Expression<Func<T, object>>? columns = null)
    {
        if (columns == null)
        {
            Context.Updateable<T>(input).ExecuteCommand();
        }
        else
        {
            Context.Updateable<T>(input).IgnoreColumns(columns).ExecuteCommand();
        }
    }

    /// <summary>
    /// Same as the overload above, with expression added as the WHERE filter for the update.
    /// </summary>
    public void modify(TParams input, Expression<Func<T, bool>> expression, Expression<Func<T, object>>? columns = null)
    {
        if (columns == null)
        {
            Context.Updateable<T>(input).Where(expression).ExecuteCommand();
        }
        else
        {
            Context.Updateable<T>(input).Where(expression).IgnoreColumns(columns).ExecuteCommand();
        }
    }

    /// <summary>
    /// 修改指定字段
    /// </summary>
    /// <param name="input">更新实体数据</param>
    /// <param name="expression">更新条件：input实体自身存在这个属性，就不需要加这个参数了</param>
    /// <param name="columns">更新字段：指定需要跟新的字段</param>
    [Obsolete("勿用，即将删除")]
    public void modifyCol(TParams input, Expression<Func<T, bool>> expression, Expression<Func<T, object>>? columns = null)
    {
        // Unlike modify, columns here is passed to UpdateColumns, so only the listed columns are
        // written.
        if (columns == null)
        {
            Context.Updateable<T>(input).Where(expression).ExecuteCommand();
        }
        else
        {
            Context.Updateable<T>(input).Where(expression).UpdateColumns(columns).ExecuteCommand();
        }
    }
    #endregion

    #region 删
 

    /// <summary>
    /// A soft delete that sets IsDeleted to 1 on the matching rows. A caller-supplied input
    /// replaces this default entirely, so IsDeleted changes only if input includes it.
    /// </summary>
    public void remove(Expression<Func<T, bool>> expression, dynamic input = null)
    {
        if (input == null) input = new { IsDeleted = 1 };

        Context.Updateable<T>(input).Where(expression).ExecuteCommand();
    }

    public void recovery(Expression<Func<T, bool>> expression, dynamic input = null)
    {
        // Undoes remove by setting IsDeleted back to 0; a supplied input again replaces the
        // default.
        if (input == null) input = new { IsDeleted = 0 };

        Context.Updateable<T>(input).Where(expression).ExecuteCommand();
    }

    public void delete(Expression<Func<T, bool>> expression)
    {
        // Physically removes the matching rows, unlike remove.
        Context.Deleteable<T>(expression).ExecuteCommand();
    }


    public void delete(object id)
    {
        Context.Deleteable<T>(id).ExecuteCommand();
    }

    public void delete(List<object> ids)
    {
        Context.Deleteable<T>(ids).ExecuteCommand();
    }

    #endregion

    #region 查

    public T getById(string id)
    {
        // InSingle looks the row up by primary key.
        return Context.Queryable<T>().InSingle(id);
    }


    public TResult querySingle<TResult>(Expression<Func<T, bool>> expression)
    {
        // Filters, projects the columns onto TResult, and takes the first row.
        return Context.Queryable<T>().Where(expression).Select<TResult>().First();
    }

    public T QueryFirst(Expression<Func<T, bool>> expression)
    {
        return Context.Queryable<T>().First(expression);
    }

    /// <summary>
    /// Queries a different entity type, T1, through the same client, so it is not limited to T.
    /// </summary>
    public T1 QueryFirst<T1>(Expression<Func<T1, bool>> expression)
    {
        return Context.Queryable<T1>().First(expression);
    }


    /// <summary>
    /// 获取单条数据（带排序字段）
    /// </summary>
    public TResult querySingle<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, object>> orderExpression, OrderByType orderByType = OrderByType.Asc)
    {
        // Ordering is applied before First, so the result is the lowest or highest row by
        // orderExpression, depending on orderByType.
        return Context.Queryable<T>().Where(expression).OrderBy(orderExpression, orderByType).Select<TResult>().First();
    }

    /// <summary>
    /// 获取单条数据
    /// </summary>
    public TResult querySingle<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, TResult>>? result)
    {
        return Context.Queryable<T>().Where(expression).Select(result).First();
    }

    /// <summary>
    /// 获取单条数据
    /// </summary>
    public TResult querySingle<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, object>> orderExpression, Expression<Func<T, TResult>>? result, OrderByType orderByType = OrderByType.Asc)
    {

        return Context.Queryable<T>().Where(expression).OrderBy(orderExpression, orderByType).Select(result).First();
    }


    /// <summary>
    /// 获取数据列表
    /// </summary>
    public List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression)
    {
        return Context.Queryable<T>().Where(expression).Select<TResult>().ToList();
    }

    /// <summary>
    /// 获取数据列表
    /// </summary>
    public List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression, string orderBy)
    {
        // orderBy is a raw ordering string handed to SqlSugar as written.
        return Context.Queryable<T>().Where(expression).OrderBy(orderBy).Select<TResult>().ToList();
    }

    /// <summary>
    /// 获取数据列表
    /// </summary>
    public List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, object>> orderExpression, OrderByType orderByType = OrderByType.Asc)
    {
        return Context.Queryable<T>().Where(expression).OrderBy(orderExpression, orderByType).Select<TResult>().ToList();
    }

    /// <summary>
    /// 获取数据列表
    /// </summary>
    public List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, TResult>>? result)
    {
        return Context.Queryable<T>().Where(expression).Select(result).ToList();
    }

    /// <summary>
    /// 获取数据列表
    /// </summary>
    public List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression, string orderBy, Expression<Func<T, TResult>>? result)
    {
        return Context.Queryable<T>().Where(expression).OrderBy(orderBy).Select(result).ToList();
    }

    /// <summary>
    /// 获取数据列表
    /// </summary>
    public List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, object>> orderExpression, Expression<Func<T, TResult>>? result, OrderByType orderByType = OrderByType.Asc)
    {
        return Context.Queryable<T>().Where(expression).OrderBy(orderExpression, orderByType).Select(result).ToList();
    }


    /// <summary>
    /// 列表数据
    /// </summary>
    /// <param name="pageIndex">第几页</param>
    /// <param name="pageSize">每页总行数</param>
    /// <param name="whereExpression">Lamdba;支持多. 示例： it=>it.Field==Value OR true/false</param>
    /// <param name="orderExpression">排序字段，示例: it =>it.Field,(it =>it.Field)</param>
    /// <param name="type">排序方式 asc升序 desc降序</param>
    public virtual PageResult queryPage(int pageIndex, int pageSize, Expression<Func<T, bool>>? whereExpression = null, Expression<Func<T, object>>? orderExpression = null, OrderByType type = OrderByType.Desc)
    {
        // A missing filter becomes always-true, so the whole table is paged.
        if (whereExpression == null)
        {
            whereExpression = (it => true);
        }
        PageResult page_result = new PageResult();

        // ToPageList fills this through ref with the total of all matching rows, not just the rows
        // on the page.
        int totalNumber = 0;

        if (orderExpression == null)
        {
            // With no order expression, row order is whatever the database returns. Rows are boxed
            // to object to fit PageResult.rows.
            page_result.rows = Context.Queryable<T>().Where(whereExpression).ToPageList(pageIndex, pageSize, ref totalNumber).ToList<object>();
        }
        else
        {
            page_result.rows = Context.Queryable<T>().Where(whereExpression).OrderBy(orderExpression, type).ToPageList(pageIndex, pageSize, ref totalNumber).ToList<object>();
        }

        // The ref value filled by ToPageList is the total row count; it is stored as total.
        page_result.total = totalNumber;

        return page_result;
    }



    /// <summary>
    /// 判断是否存在
    /// </summary>
    public bool exists(Expression<Func<T, bool>> expression)
    {
        // Counts every match instead of stopping at the first.
        return Context.Queryable<T>().Where(expression).Count() > 0;

    }
    #endregion

    #region 工具

    /// <summary>
    /// Passes no table name, so the stored procedure receives T's mapped table name.
    /// </summary>
    public string get_sequence_number()
    {
        return generate_sequence_number();
    }

    public string get_sequence_number(string tableName)
    {
        return generate_sequence_number(tableName);
    }

    public int GetTimeStampSequence()
    {
        // DateTime subtraction ignores Kind, so this counts seconds from the epoch using the local
        // clock. The int cast holds until the value passes 2,147,483,647.
        return (int)(DateTime.Now - DateTime.UnixEpoch).TotalSeconds;
    }
    public int GetTotalCountSequence()
    {
        // The next number is derived from the row count, not from any stored maximum; with 41 rows
        // it returns 42.
        return Context.Queryable<T>().Count()+1;
    }
    public int GetTotalCountSequence(Expression<Func<T, bool>> expression)
    {
        // Same as above, but only rows matching expression are counted.
        return Context.Queryable<T>().Where(expression).Count()+1;
    }
    string generate_sequence_number(string tableName = "")
    {
        // An empty name is replaced with the table that SqlSugar maps T to.
        if (tableName == "") tableName = Context.EntityMaintenance.GetEntityInfo<T>().DbTableName;

        var tableNameValue = new SugarParameter("@tableNameValue", tableName);

        var tenantIdValue = new SugarParameter("@tenantIdValue", TenantId);

        // The true flag marks this as an output parameter, which the stored procedure fills.
        var returnValue = new SugarParameter("@returnValue", null, true);
        Context.Ado.UseStoredProcedure().ExecuteCommand("sp_S_SystemCode_Create", tableNameValue, tenantIdValue, returnValue);

        // The generated code is read back from the output parameter after the call.
        return returnValue.Value.ToString();

    }

    #endregion


    #region 事务

    /// <summary>
    /// All BeginTran overloads open the transaction on the shared client, so every call on this
    /// service until CommitTran or RollbackTran runs inside it.
    /// </summary>
    public void BeginTran(IsolationLevel iso, string transactionName)
    {
        Context.Ado.BeginTran(iso, transactionName);
    }

    public void BeginTran(string transactionName)
    {
        Context.Ado.BeginTran(transactionName);
    }

    public void BeginTran(IsolationLevel iso)
    {
        Context.Ado.BeginTran(iso);
    }

    public void BeginTran()
    {
        Context.Ado.BeginTran();
    }

    public void CommitTran()
    {
        Context.Ado.CommitTran();
    }

    public void RollbackTran()
    {
        Context.Ado.RollbackTran();
    }


    #endregion
}
