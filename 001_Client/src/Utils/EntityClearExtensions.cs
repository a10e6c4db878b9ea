namespace CyviNor.Client.Utils {
    public static class EntityClearExtensions {
        
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Clear<T>(this System.Data.Entity.DbSet<T> dbSet) where T : class {
            dbSet.RemoveRange(dbSet);
        }
    }
}
