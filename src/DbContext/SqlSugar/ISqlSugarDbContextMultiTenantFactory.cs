/*
 * Gives clients by database key for the shared database, or by key and tenant id for one tenant's
 * own database.
 */
using BelteLin.Core.sqlSugarCore;

namespace BelteLin.DbContext.SqlSugar
{
    public interface ISqlSugarDbContextMultiTenantFactory
    {
        JySqlSugarClient Get(string db_key);

        JySqlSugarClient GetByTeantId(string db_key, string tenant_id);
    }
}
