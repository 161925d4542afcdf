using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using BelteLin.Core;
using BelteLin.Core.ConfigModels;
using BelteLin.Core.sqlSugarCore;
using SqlSugar;

namespace BelteLin.OrmFoundation.Service
{
    public interface IService<T, TParams>
    {
        /// <summary>
        /// 数据访问对象
        /// </summary>
        JySqlSugarClient Context { get; }

        #region 新增

        /// <summary>
        /// 【方法描述】: 新增一个对象（不推荐，因T不兼容）
        /// </summary>
        /// <param name="input">需要新增的对象</param>
        /// <returns></returns>
        T add(TParams input);

        /// <summary>
        /// 【方法描述】: 新增一个对象（不推荐，因T不兼容）
        /// </summary>
        /// <param name="input">需要新增的对象</param>
        /// <returns></returns>
        int Insert(T input);
        #endregion

        #region 修改

        /// <summary>
        /// 【方法描述】: 通过编辑请求实体修改指定的字段信息
        /// </summary>
        /// <param name="input">参数实体</param>
        /// <param name="columns">修改的列</param>
        void modify(TParams input, Expression<Func<T, object>> columns = null);

        /// <summary>
        /// 【方法描述】: 通过编辑请求实体修改指定的字段信息
        /// </summary>
        /// <param name="input">参数实体</param>
        /// <param name="expression">匹配的条件表达式</param>
        /// <param name="columns">修改的列</param>
        void modify(TParams input, Expression<Func<T, bool>> expression, Expression<Func<T, object>> columns = null);

        /// <summary>
        /// 根据表达式修改指定列
        /// </summary>
        /// <param name="input"></param>
        /// <param name="expression"></param>
        /// <param name="columns"></param>
        [Obsolete("勿用，即将删除")]
        void modifyCol(TParams input, Expression<Func<T, bool>> expression, Expression<Func<T, object>> columns = null);
        #endregion

        #region 删除

        /// <summary>
        /// 【方法描述】: 逻辑删除
        /// </summary>
        /// <param name="expression">删除条件</param>
        /// <param name="input">修改的其他数据，默认将IsDblete改为1（即已删除）</param>
        void remove(Expression<Func<T, bool>> expression, object input = null);

        /// <summary>
        /// 【方法描述】: 恢复逻辑删除
        /// </summary>
        /// <param name="expression">恢复条件</param>
        /// <param name="input">修改的其他数据，默认将IsDblete改为0（即未删除）</param>
        void recovery(Expression<Func<T, bool>> expression, object input = null);

        /// <summary>
        /// 【方法描述】: 【物理删除】根据表达式删除对象
        /// </summary>
        /// <param name="expression">需要删除的条件</param>
        void delete(Expression<Func<T, bool>> expression);

        /// <summary>
        /// 【方法描述】: 【物理删除】根据Id集合删除
        /// </summary>
        /// <param name="ids">需要删除的列表</param>
        void delete(List<object> ids);

        /// <summary>
        /// 【方法描述】: 【物理删除】根据id删除对象
        /// </summary>
        /// <param name="id">需要删除的id</param>
        void delete(object id);
        #endregion

        #region 查询

        /// <summary>
        /// 查询单个数据对象
        /// </summary>
        /// <param name="expression">查询条件，默认过滤1=1(真)</param>
        /// <returns></returns>
        TResult querySingle<TResult>(Expression<Func<T, bool>> expression);

        /// <summary>
        /// 查询主键最小的数据对象
        /// </summary>
        /// <param name="expression">查询条件，默认过滤1=1(真)</param>
        /// <returns></returns>
        T QueryFirst(Expression<Func<T, bool>> expression);

        /// <summary>
        /// Generic over T1 rather than the service's T, so it can query a different entity than the
        /// table this service is bound to. A plain lambda on T cannot infer T1, so a call such as
        /// QueryFirst(x =&gt; ...) binds to the non-generic QueryFirst. This overload is used only
        /// when T1 is given explicitly or the expression is already typed on T1.
        /// </summary>
        T1 QueryFirst<T1>(Expression<Func<T1, bool>> expression);

        /// <summary>
        /// 查询单个数据对象
        /// </summary>
        /// <param name="expression">查询条件</param>
        /// <param name="orderByType"></param>
        /// <returns></returns>
        TResult querySingle<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, object>> orderExpression, OrderByType orderByType = OrderByType.Asc);

        /// <summary>
        /// 根据id查询对象
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        T getById(string id);

        /// <summary>
        /// 查询单个数据对象
        /// </summary>
        /// <param name="expression">查询条件，默认过滤1=1(真)</param>
        /// <param name="result">返回结果，默认全部字段</param>
        /// <returns></returns>
        TResult querySingle<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, TResult>> result);

        /// <summary>
        /// 查询单个数据对象
        /// </summary>
        /// <param name="expression">查询条件，默认过滤1=1(真)</param>
        /// <param name="result">返回结果，默认全部字段</param>
        /// <param name="orderByType"></param>
        /// <returns></returns>
        TResult querySingle<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, object>> orderExpression, Expression<Func<T, TResult>> result, OrderByType orderByType = OrderByType.Asc);
        /// <summary>
        /// 【方法描述】: 查询列表
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="expression">查询条件</param>
        /// <returns></returns>
        List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression);

        /// <summary>
        /// 【方法描述】: 查询列表
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="expression">查询条件表达式</param>
        /// <param name="result">需要查询出的结果</param>
        /// <returns></returns>
        List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, TResult>> result);

        /// <summary>
        /// 查询列表
        /// </summary>
        /// <param name="expression">查询条件</param>
        /// <param name="orderBy">排序条件(例:O="Id desc,Sort asc")</param>
        /// <returns></returns>
        List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression, string orderBy);

        /// <summary>
        /// 查询列表
        /// </summary>
        /// <param name="expression">查询条件</param>
        /// <param name="orderBy">排序条件(例:O="Id desc,Sort asc")</param>
        /// <param name="result">需要查询的列</param>
        /// <returns></returns>
        List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression, string orderBy, Expression<Func<T, TResult>> result);

        /// <summary>
        /// <para>使用说明：orderByType有Asc和Desc两种方式</para>
        /// 查询列表
        /// </summary>
        /// <param name="expression">查询条件</param>
        /// <param name="orderByType"></param>
        /// <returns></returns>
        List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, object>> orderExpression, OrderByType orderByType = OrderByType.Asc);

        /// <summary>
        /// <para>使用说明：orderByType有Asc和Desc两种方式</para>
        /// 查询列表
        /// </summary>
        /// <param name="expression">查询条件</param>
        /// <param name="result">需要查询的列</param>
        /// <param name="orderByType"></param>
        /// <returns></returns>
        List<TResult> queryList<TResult>(Expression<Func<T, bool>> expression, Expression<Func<T, object>> orderExpression, Expression<Func<T, TResult>> result, OrderByType orderByType = OrderByType.Asc);

        /// <summary>
        /// 【方法描述】: 查询分页
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页数</param>
        /// <param name="orderByType">排序规则(默认desc)</param>
        /// <returns></returns>
        PageResult queryPage(int pageIndex, int pageSize, Expression<Func<T, bool>> whereExpression = null, Expression<Func<T, object>> orderExpression = null, OrderByType type = OrderByType.Desc);

        /// <summary>
        /// 查询是否存在
        /// </summary>
        /// <param name="expression">查询条件，默认过滤1=1(真)</param>
        /// <returns></returns>
        bool exists(Expression<Func<T, bool>> expression);
        #endregion

        #region 编号生成

        /// <summary>
        /// 获取编号生成配置
        /// </summary>
        /// <returns></returns>
        string get_sequence_number();

        /// <summary>
        /// 获取编号生成配置
        /// </summary>
        /// <param name="tableName">表名（区分大小写，必传）</param>
        /// <returns></returns>
        string get_sequence_number(string tableName);
        #endregion

        #region 数据库事务

        /// <summary>
        /// 启动事务
        /// </summary>
        /// <param name="iso">事物隔离级别</param>
        /// <param name="transactionName">事务名称</param>
        void BeginTran(IsolationLevel iso, string transactionName);

        /// <summary>
        /// 启动事务
        /// </summary>
        /// <param name="transactionName">事务名称</param>
        void BeginTran(string transactionName);

        /// <summary>
        /// 启动事务
        /// </summary>
        /// <param name="iso">事物隔离级别</param>
        void BeginTran(IsolationLevel iso);

        /// <summary>
        /// 启动事务
        /// </summary>
        void BeginTran();

        /// <summary>
        /// 提交事务
        /// </summary>
        void CommitTran();

        /// <summary>
        /// 回滚事务
        /// </summary>
        void RollbackTran();

        #endregion

        #region 兼容MES序号生成器

        /// <summary>
        /// 获取时间序列值
        /// </summary>
        /// <returns></returns>
        public int GetTimeStampSequence();

        /// <summary>
        /// 获取插入总值
        /// 每次递增1，如果要扩展，可修改字段
        /// </summary>
        public int GetTotalCountSequence();

        /// <summary>
        /// 获取插入总值
        /// 每次递增1，如果要扩展，可修改字段
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public int GetTotalCountSequence(Expression<Func<T, bool>> expression);

        #endregion
    }
}
