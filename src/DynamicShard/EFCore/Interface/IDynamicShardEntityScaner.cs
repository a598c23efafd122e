namespace TelteLin.DynamicShard.EFCore.Interface
{
    /// <summary>
    /// 分表实体扫描
    /// </summary>
    public interface IDynamicShardEntityScaner<TDbContext>
    {
        /// <summary>
        /// 扫描上下文中的实体类型
        /// </summary>
        IEnumerable<Type> ScanEntities();
    }
}
