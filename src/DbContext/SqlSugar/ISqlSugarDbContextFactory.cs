/*
 * Gives callers a client for a database key, so services take this interface rather than raw
 * configs.
 */
using BelteLin.Core.sqlSugarCore;

namespace BelteLin.DbContext.SqlSugar
{
    public interface ISqlSugarDbContextFactory
    {
        JySqlSugarClient Get(string db_key);
    }
}
