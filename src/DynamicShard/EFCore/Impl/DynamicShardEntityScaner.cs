/*
 * Reflects over TDbContext's public properties and yields T for each property whose type is
 * exactly DbSet<T>. Properties of any other type are skipped.
 */
using TelteLin.DynamicShard.EFCore.Interface;
using Microsoft.EntityFrameworkCore;

namespace TelteLin.DynamicShard.EFCore.Impl
{
    /// <summary>
    /// 扫描DbContext中DbSet属性的实体类型
    /// </summary>
    public class DynamicShardEntityScaner<TDbContext> : IDynamicShardEntityScaner<TDbContext> where TDbContext : DbContext
    {
        public IEnumerable<Type> ScanEntities()
        {
            return typeof(TDbContext).GetProperties()
                .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                .Select(p => p.PropertyType.GetGenericArguments()[0]);
        }
    }
}
