/*
 * Provides a generic data-access base over a SqlSugar client, where each public method builds an
 * insert, update, delete or query for entity type T and runs it at once. The client is fetched
 * once in the constructor from a factory by database key and kept for the life of the instance, so
 * every method, the transaction wrappers included, works through that one client. TParams objects
 * are either mapped to T before an insert or handed straight to SqlSugar's updateable builder,
 * whose properties then supply the values to set. Besides CRUD and paging, it reads codes from a
 * stored procedure and derives counters from row counts or the clock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using BelteLin.Core;
using BelteLin.Core.sqlSugarCore;
using BelteLin.DbContext.SqlSugar;
using SqlSugar;

namespace BelteLin.OrmFoundation.Service
{
    /// <summary>
    /// Base for per-entity services: T is the mapped table entity and TParams the input shape; both
    /// must be classes with a parameterless constructor so SqlSugar and the mapper can create them.
    /// </summary>
    public abstract class Service<T, TParams> : IService<T, TParams> where T : class, new() where TParams : class, new()
    {

        private readonly ISqlSugarDbContextFactory _sqlSugarDbContextFactory;

        /// <summary>
        /// Client resolved once by db_key in the constructor; all queries and transactions of this
        /// instance run on it.
        /// </summary>
        private readonly JySqlSugarClient _DbContext;
        public Service(ISqlSugarDbContextFactory sqlSugarDbContextFactory, string db_key)
        {
            this._sqlSugarDbContextFactory = sqlSugarDbContextFactory;
            // The key is used only here, so the database an instance talks to is fixed at
            // construction and cannot be switched later.
            this._DbContext = _sqlSugarDbContextFactory.Get(db_key);
        }

        public JySqlSugarClient Context => _DbContext;
        /// <summary>
        /// 插入事务
        /// </summary>
        /// <param name="input">实体类数据</param>
        public T add(TParams input)
        {
            // The TParams input is converted to a new T first, so the caller gets back the mapped
            // entity that was written rather than its own input object.
            var retVal = input.MapTo<T>();
            Context.Insertable<T>(retVal).ExecuteCommand();
            return retVal;
        }
        /// <summary>
        /// 插入事务
        /// </summary>
        /// <param name="input">实体类数据</param>
        public int Insert(T input)
        {
            // Returns SqlSugar's affected-row count, whereas add returns the entity itself.
            return Context.Insertable<T>(input).ExecuteCommand();
        }

        /// <summary>
        /// 主键查询
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns></returns>
        public T getById(string id)
        {
            // InSingle looks the row up by T's primary key; the string id is passed as given.
            return Context.Queryable<T>().InSingle(id);
        }

        /// <summary>
        /// 更新表（根据实体类，修改相应字段）
        /// </summary>
        /// <param name="input">实体类修改数据</param>
        public void modify(TParams input, Expression<Func<T, object>> columns = null)
        {
            // No condition is added in either branch, so which row is changed is left to how
            // SqlSugar reads the input object; columns, when given, are left out of the SET list.
            if (columns == null)
            {
                Context.Updateable<T>(input).ExecuteCommand();
            }
            else
            {
                // IgnoreColumns excludes the selected columns, so e.g. passing it =>
                // it.create_time keeps that stored value even if input carries one.
                Context.Updateable<T>(input).IgnoreColumns(columns).ExecuteCommand();
            }
        }

        /// <summary>
        /// 更新表（根据实体类，修改相应字段）
        /// </summary>
        /// <param name="input">实体类修改数据</param>
        /// <param name="columns">排除字段</param>
        /// <param name="expression">条件lambda表达式</param>
        public void modify(TParams input, Expression<Func<T, bool>> expression, Expression<Func<T, object>> columns = null)
        {
            if (columns == null)
            {
                // Every row matching expression receives the values from input, so a broad
                // condition updates many rows at once.
                Context.Updateable<T>(input).Where(expression).ExecuteCommand();
            }
            else
            {
                Context.Updateable<T>(input).Where(expression).IgnoreColumns(columns).ExecuteCommand();
            }
        }
        /// <summary>
        /// 勿用，即将删除
        /// </summary>
        /// <param name="input"></param>
        /// <param name="columns"></param>
        /// <param name="expression"></param>
        [Obsolete("勿用，即将删除")]
        public void modifyCol(TParams input, Expression<Func<T, bool>> expression, Expression<Func<T, object>> columns = null)
        {
            if (columns == null)
            {
                Context.Updateable<T>(input).Where(expression).ExecuteCommand();
            }
            else
            {
                // Unlike modify, this branch uses UpdateColumns, which writes only the selected
                // columns instead of excluding them.
                Context.Updateable<T>(input).Where(expression).UpdateColumns(columns).ExecuteCommand();
            }
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="expression">条件lambda表达式</param>
        public void remove(Expression<Func<T, bool>> expression, dynamic input = null)
        {
            // A soft delete: rows are not removed but flagged, and a caller can pass its own
            // object to set other columns instead of is_delete.
            if (input == null)
            {
                // The anonymous object makes SqlSugar update only the is_delete column, to 1, on
                // every row matching expression.
                input = new { is_delete = 1 };
            }
            Context.Updateable<T>(input).Where(expression).ExecuteCommand();
        }
        /// <summary>
        /// 恢复数据
        /// </summary>
        /// <param name="expression">条件lambda表达式</param>
        /// <param name="input"></param>
        public void recovery(Expression<Func<T, bool>> expression, dynamic input = null)
        {
            if (input == null)
            {
                // Mirror of remove, setting is_delete back to 0 on the matching rows.
                input = new { is_delete = 0 };
            }
            Context.Updateable<T>(input).Where(expression).ExecuteCommand();
        }

        /// <summary>
        /// 删除事务-根据条件删除
        /// </summary>
        /// <param name="expression">条件lambda表达式</param>
        public void delete(Expression<Func<T, bool>> expression)
        {
            // Hard delete of every row matching expression; the rows are gone, unlike remove.
            Context.Deleteable<T>(expression).ExecuteCommand();
        }

        public void delete(dynamic id)
        {
            // Because id is dynamic, the Deleteable overload is picked at run time from id's
            // actual type, e.g. a single key value or an entity object.
            Context.Deleteable<T>(id).ExecuteCommand();
        }

        /// <summary>
        /// 删除事务-根据主键删除
        /// </summary>
        /// <param name="ids">主键集合</param>
        public void delete(List<object> ids)
        {
            // Deletes by primary key, one key per list entry.
            Context.Deleteable<T>(ids).ExecuteCommand();
        }

        /// <summary>
        /// 查询针对一条数据（异常数据）
        /// </summary>
        /// <typeparam name="TResult">返回对象</typeparam>
        /// <param name="expression">条件lambda表达式</param>
        /// <returns></returns>
        public TResult querySingle<TResult>(Expression<Func<T, bool>> expression)
        {
            // Select<TResult>() maps the result columns to TResult by member name, and SqlSugar's
            // First yields null rather than throwing when no row matches.
            return Context.Queryable<T>().Where(expression).Select<TResult>().First();
        }

        /// <summary>
        /// 查询针对一条数据（异常数据）
        /// </summary>
        /// <typeparam name="TResult">返回对象</typeparam>
        /// <param name="expression">条件lambda表达式</param>
        /// <returns></returns>
        public Task<TResult> QuerySingleAsync<TResult>(Expression<Func<T, bool>> expression, CancellationToken cancellationToken = default)
        {
            // Same query as querySingle, but the returned task completes when the row is read and
            // the token can cancel it.
            return Context.Queryable<T>().Where(expression).Select<TResult>().FirstAsync(cancellationToken);
        }

        /// <summary>
        /// 查询针对一条数据（排序后）
        /// </summary>
        /// <typeparam name="TResult">返回对象</typeparam>
        /// <param name="expression">条件lambda表达式</param>
        /// <param name="orderExpression">排序lambda表达式</param>
        /// <param name="orderByType">排序方式：正序、倒序</param>
        /// <returns></returns>
        public TResult querySingle<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, object>> orderExpression, OrderByType orderByType = OrderByType.Asc)
        {
            // Ordering is applied before First, so the row returned is the lowest (Asc) or highest
            // (Desc) by orderExpression among the matches.
            return Context.Queryable<T>().Where(expression).OrderBy(orderExpression, orderByType).Select<TResult>().First();
        }

        /// <summary>
        /// 查询针对一条数据（选择指定列）
        /// </summary>
        /// <typeparam name="TResult">返回对象</typeparam>
        /// <param name="expression">条件lambda表达式</param>
        /// <param name="result">捞取数据lambda表达式</param>
        /// <returns></returns>
        public TResult querySingle<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, TResult>> result)
        {
            // Only the columns used in the result projection are read, rather than mapping whole
            // rows.
            return Context.Queryable<T>().Where(expression).Select(result).First();
        }

        /// <summary>
        /// 查询针对一条数据
        /// </summary>
        /// <param name="expression">条件lambda表达式</param>
        /// <returns></returns>
        public T QueryFirst(Expression<Func<T, bool>> expression)
        {
            // Returns the full T entity with no projection.
            return Context.Queryable<T>().First(expression);
        }

        /// <summary>
        /// 查询针对一条数据
        /// </summary>
        /// <param name="expression">条件lambda表达式</param>
        /// <returns></returns>
        public Task<T> QueryFirstAsync(Expression<Func<T, bool>> expression, CancellationToken cancellationToken = default)
        {
            return Context.Queryable<T>().FirstAsync(expression, cancellationToken);
        }

        /// <summary>
        /// 查询针对一条数据
        /// </summary>
        /// <param name="expression">条件lambda表达式</param>
        /// <returns></returns>
        public T1 QueryFirst<T1>(Expression<Func<T1, bool>> expression)
        {
            // T1 is independent of T, so this lets a service read one row from any other entity
            // type through the same client.
            return Context.Queryable<T1>().First(expression);
        }

        /// <summary>
        /// 查询针对一条数据（选择指定列+排序后）
        /// </summary>
        /// <typeparam name="TResult">返回对象</typeparam>
        /// <param name="expression">条件lambda表达式</param>
        /// <param name="orderExpression">排序lambda表达式</param>
        /// <param name="result">捞取数据lambda表达式</param>
        /// <param name="orderByType">排序方式：正序、倒序</param>
        /// <returns></returns>
        public TResult querySingle<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, object>> orderExpression, Expression<Func<T, TResult>> result, OrderByType orderByType = OrderByType.Asc)
        {
            return Context.Queryable<T>().Where(expression).OrderBy(orderExpression, orderByType).Select(result).First();
        }

        /// <summary>
        /// 查询列表数据
        /// </summary>
        /// <typeparam name="TResult">实体类</typeparam>
        /// <returns></returns>
        public List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression)
        {
            // Returns an empty list, not null, when nothing matches.
            return Context.Queryable<T>().Where(expression).Select<TResult>().ToList();
        }

        /// <summary>
        /// 查询列表数据
        /// </summary>
        /// <typeparam name="TResult">实体类</typeparam>
        /// <param name="orderBy">排序,例如根据Id排序："Id desc"——倒序</param>
        /// <returns></returns>
        public List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression, string orderBy)
        {
            // orderBy is a raw SQL ordering fragment such as "Id desc", placed in the query as
            // written.
            return Context.Queryable<T>().Where(expression).OrderBy(orderBy).Select<TResult>().ToList();
        }

        /// <summary>
        /// 查询列表数据
        /// </summary>
        /// <typeparam name="TResult">返回对象</typeparam>
        /// <param name="expression">条件lambda表达式</param>
        /// <param name="orderExpression">排序lambda表达式</param>
        /// <param name="orderByType">排序方式：正序、倒序</param>
        /// <returns></returns>
        public List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, object>> orderExpression, OrderByType orderByType = OrderByType.Asc)
        {
            return Context.Queryable<T>().Where(expression).OrderBy(orderExpression, orderByType).Select<TResult>().ToList();
        }

        /// <summary>
        /// 查询列表数据
        /// </summary>
        /// <typeparam name="TResult">返回对象</typeparam>
        /// <param name="expression">条件lambda表达式</param>
        /// <param name="result">捞取数据lambda表达式</param>
        /// <returns></returns>
        public List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, TResult>> result)
        {
            // Projection runs in the database query, so TResult can be an anonymous or DTO shape
            // built from T's members.
            return Context.Queryable<T>().Where(expression).Select(result).ToList();
        }

        /// <summary>
        /// 查询列表数据
        /// </summary>
        /// <typeparam name="TResult">返回对象</typeparam>
        /// <param name="expression">条件lambda表达式</param>
        /// <param name="orderBy">排序,例如根据Id排序："Id desc"——倒序</param>
        /// <param name="result">捞取数据lambda表达式</param>
        /// <returns></returns>
        public List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression, string orderBy, Expression<Func<T, TResult>> result)
        {
            return Context.Queryable<T>().Where(expression).OrderBy(orderBy).Select(result).ToList();
        }
        /// <summary>
        /// 查询列表数据
        /// </summary>
        /// <typeparam name="TResult">返回对象</typeparam>
        /// <param name="expression">条件lambda表达式</param>
        /// <param name="orderExpression">排序lambda表达式</param>
        /// <param name="result">捞取数据lambda表达式</param>
        /// <param name="orderByType">排序方式：正序、倒序</param>
        /// <returns></returns>
        public List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, object>> orderExpression, Expression<Func<T, TResult>> result, OrderByType orderByType = OrderByType.Asc)
        {
            // Combines filter, typed ordering and projection; the order is kept in the returned
            // list.
            return Context.Queryable<T>().Where(expression).OrderBy(orderExpression, orderByType).Select(result).ToList();
        }
        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="whereExpression">条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <returns></returns>
        public virtual PageResult queryPage(int pageIndex, int pageSize, Expression<Func<T, bool>> whereExpression = null, Expression<Func<T, object>> orderExpression = null, OrderByType type = OrderByType.Desc)
        {
            // A missing filter becomes an always-true predicate so the same Where call can be used
            // for every page request.
            if (whereExpression == null)
            {
                whereExpression = it => true;
            }
            PageResult page_result = new PageResult();
            // Filled by ToPageList through ref with the count of all matching rows, not just the
            // rows on this page.
            int totalNumber = 0;
            if (orderExpression == null)
            {
                // SqlSugar page numbers start at 1; with 45 matching rows and pageSize 20, page 3
                // returns 5 rows while total is 45. Without an order the database decides row
                // order, so pages may not be stable.
                page_result.rows = Context.Queryable<T>().Where(whereExpression).ToPageList(pageIndex, pageSize, ref totalNumber).ToList<object>();
            }
            else
            {
                // Rows are boxed to object so PageResult can hold any entity type.
                page_result.rows = Context.Queryable<T>().Where(whereExpression).OrderBy(orderExpression, type).ToPageList(pageIndex, pageSize, ref totalNumber).ToList<object>();
            }
            page_result.total = totalNumber;
            return page_result;
        }

        /// <summary>
        /// 查询是否存在该数据
        /// </summary>
        /// <param name="expression">条件lambda表达式</param>
        /// <returns></returns>
        public bool exists(Expression<Func<T, bool>> expression)
        {
            // Counts every match instead of stopping at the first; the result is true for any
            // count of 1 or more.
            return Context.Queryable<T>().Where(expression).Count() > 0;
        }

        /// <summary>
        /// 获取唯一序列
        /// </summary>
        public string get_sequence_number()
        {
            // The empty string tells generate_sequence_number to use T's own table.
            return generate_sequence_number("");
        }


        /// <summary>
        /// 获取系统编号方法
        /// </summary>
        private string generate_sequence_number(string tableName = "")
        {
            // Only an exactly empty name triggers the lookup; any other value, including
            // whitespace, is sent to the procedure as given.
            if (tableName == "")
            {
                // The database table name comes from SqlSugar's mapping metadata for T, so it
                // follows any table attribute rather than the class name.
                tableName = Context.EntityMaintenance.GetEntityInfo<T>().DbTableName;
            }
            //表名
            SugarParameter T_NAME = new SugarParameter("@tableNameValue", tableName);
            //返回值
            SugarParameter CODE = new SugarParameter("@returnValue", null, true);
            // The third SugarParameter argument marks @returnValue as an output parameter, so its
            // Value is only set after this call returns.
            Context.Ado.UseStoredProcedure().ExecuteCommand("sp_S_SystemCode_Create", T_NAME, CODE);
            // ToString is called on whatever the procedure wrote into the output parameter.
            return CODE.Value.ToString();
        }

        /// <summary>
        /// 获取唯一序列
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string get_sequence_number(string tableName)
        {
            return generate_sequence_number(tableName);
        }

        /// <summary>
        /// 开启事务
        /// </summary>
        /// <param name="iso">生效范围：系统隔离：BeginTran(IsolationLevel.ReadUncommitted)</param>
        /// <param name="transactionName"></param>
        public void BeginTran(IsolationLevel iso, string transactionName)
        {
            // All transaction methods forward to the shared client's Ado object, so every call on
            // this instance between BeginTran and CommitTran or RollbackTran runs inside that
            // transaction.
            Context.Ado.BeginTran(iso, transactionName);
        }
        /// <summary>
        /// 开启事务
        /// </summary>
        /// <param name="transactionName"></param>
        public void BeginTran(string transactionName)
        {
            Context.Ado.BeginTran(transactionName);
        }
        /// <summary>
        /// 开启事务
        /// </summary>
        /// <param name="iso">生效范围：系统隔离：BeginTran(IsolationLevel.ReadUncommitted)</param>
        public void BeginTran(IsolationLevel iso)
        {
            Context.Ado.BeginTran(iso);
        }
        /// <summary>
        /// 开启事务
        /// </summary>
        public void BeginTran()
        {
            Context.Ado.BeginTran();
        }
        /// <summary>
        /// 成功提交
        /// </summary>
        public void CommitTran()
        {
            // Must follow a BeginTran on the same instance to have an open transaction to commit.
            Context.Ado.CommitTran();
        }
        /// <summary>
        /// 错误回滚事务
        /// </summary>
        public void RollbackTran()
        {
            // Undoes all writes made through this client since the matching BeginTran.
            Context.Ado.RollbackTran();
        }


        /// <summary>
        /// 生成唯一活动序列号
        /// </summary>
        /// <returns></returns>
        public int GetTimeStampSequence()
        {
            // Whole seconds between the local current time and 1970-01-01, with the fraction
            // dropped by the cast, e.g. 90.7 seconds gives 90.
            return (int)(DateTime.Now - DateTime.UnixEpoch).TotalSeconds;
        }

        /// <summary>
        /// 取数据总数作为唯一活动序列号
        /// </summary>
        /// <returns></returns>
        public int GetTotalCountSequence()
        {
            // The next number after the current row count, e.g. 41 rows in the table gives 42; the
            // count is read at the time of the call.
            return Context.Queryable<T>().Count() + 1;
        }

        /// <summary>
        /// 取满足条件条数作为唯一活动序列号
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public int GetTotalCountSequence(Expression<Func<T, bool>> expression)
        {
            // Same rule applied to the matching rows only, so 0 matches gives 1.
            return Context.Queryable<T>().Where(expression).Count() + 1;
        }
    }
}
