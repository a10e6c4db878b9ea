/*
 * Removes every entity a DbSet currently holds by handing the set itself to RemoveRange.
 */
namespace CyviNor.Client.Utils {
    public static class EntityClearExtensions {
        
        public static void Clear<T>(this System.Data.Entity.DbSet<T> dbSet) where T : class {
            dbSet.RemoveRange(dbSet);
        }
    }
}
