namespace BelteLin.Core.ConfigModels
{
    /// <summary>
    /// 数据库连接配置
    /// </summary>
    public class DbConnectionConfig
    {
        /// <summary>
        /// 数据库标识（db_key）
        /// </summary>
        public string DbKey { get; set; }

        /// <summary>
        /// 租户Id，为空时为公共库
        /// </summary>
        public string? TenantId { get; set; }

        public string ConnectionString { get; set; }
    }
}
