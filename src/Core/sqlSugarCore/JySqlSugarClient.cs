/*
 * Subclasses the SqlSugar client and passes the config straight to the base.
 */
using SqlSugar;

namespace BelteLin.Core.sqlSugarCore
{
    public class JySqlSugarClient : SqlSugarClient
    {
        public JySqlSugarClient(ConnectionConfig config) : base(config)
        {
        }
    }
}
