/*
 * Keeps a tenant id in an AsyncLocal behind one static instance, so each async flow sees the value
 * set in it or in its callers. Get returns null until Set is called.
 */
namespace BelteLin.Core
{
    /// <summary>
    /// 当前执行流程的租户（AsyncLocal，随异步调用流转）
    /// </summary>
    public class TenantSharedBridge
    {
        private readonly AsyncLocal<string> _tenantId = new AsyncLocal<string>();

        public static TenantSharedBridge Instance { get; } = new TenantSharedBridge();

        public string Get()
        {
            return _tenantId.Value;
        }

        public void Set(string tenantId)
        {
            _tenantId.Value = tenantId;
        }
    }
}
