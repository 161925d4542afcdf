/*
 * Turns a database key and an optional tenant id into a connection string from the configs and
 * wraps it in a new client. Get is the null-tenant case of GetByTeantId.
 */
using BelteLin.Core.ConfigModels;
using BelteLin.Core.sqlSugarCore;
using SqlSugar;

namespace BelteLin.DbContext.SqlSugar
{
    /// <summary>
    /// 按连接配置创建数据访问对象：每次调用返回新的客户端，事务随服务实例
    /// </summary>
    public class SqlSugarDbContextFactory : ISqlSugarDbContextFactory, ISqlSugarDbContextMultiTenantFactory
    {
        private readonly List<DbConnectionConfig> _configs;

        public SqlSugarDbContextFactory(IEnumerable<DbConnectionConfig> configs)
        {
            // Takes a list copy once, so later changes to the passed sequence do not affect
            // lookups.
            _configs = configs.ToList();
        }

        /// <summary>
        /// 按db_key获取公共库（无租户）的客户端
        /// </summary>
        public JySqlSugarClient Get(string db_key)
        {
            return GetByTeantId(db_key, null);
        }

        /// <summary>
        /// 按db_key和租户获取该租户自己的库的客户端
        /// </summary>
        public JySqlSugarClient GetByTeantId(string db_key, string tenant_id)
        {
            // First throws InvalidOperationException when no config has both the key and the
            // tenant, and the earliest config wins among duplicates. A null tenant_id matches only
            // configs whose TenantId is null, not empty ones.
            var config = _configs.First(c => c.DbKey == db_key && c.TenantId == tenant_id);
            // Each call builds a new client, so two calls share no connection or transaction
            // state.
            return new JySqlSugarClient(new ConnectionConfig { ConnectionString = config.ConnectionString });
        }
    }
}
