namespace TelteLin.BaseRoots
{
    /// <summary>
    /// 角色信息
    /// </summary>
    public class BaseRole
    {
        /// <summary>
        /// 角色id
        /// </summary>
        public long Id { get; set; }
    }
}
