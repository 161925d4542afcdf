/*
 * Holds one page of rows, boxed as objects, and the count of all matching rows.
 */
namespace BelteLin.Core
{
    /// <summary>
    /// 分页结果：rows为当前页数据，total为满足条件的总条数
    /// </summary>
    public class PageResult
    {
        public List<object> rows { get; set; } = new List<object>();

        public int total { get; set; }
    }
}
