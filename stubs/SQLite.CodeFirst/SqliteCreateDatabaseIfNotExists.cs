// Stand-in for the SQLite.CodeFirst library (its SqliteCreateDatabaseIfNotExists<TContext>), written from its callers
// (ZALNEVEL's Vpn_SqliteCreateDatabaseIfNotExists and the client's ClientSettingsContext): it creates the tables of the
// context's EF model in a SQLite database that has no tables yet.
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;

namespace SQLite.CodeFirst
{
	public class SqliteCreateDatabaseIfNotExists<TContext> : IDatabaseInitializer<TContext> where TContext : DbContext
	{
		private readonly DbModelBuilder _modelBuilder;

		public SqliteCreateDatabaseIfNotExists(DbModelBuilder modelBuilder)
		{
			_modelBuilder = modelBuilder;
		}

		public virtual void InitializeDatabase(TContext context)
		{
			// This stub creates the tables when the database has none; SQLite.CodeFirst's
			// initializer instead checks whether the database file exists and does nothing when it
			// does.
			if (context.Database.SqlQuery<long>("SELECT count(*) FROM sqlite_master WHERE type = 'table'").Single() > 0) return;

			var model = _modelBuilder.Build(context.Database.Connection).StoreModel;
			foreach (var entitySet in model.Container.EntitySets)
			{
				context.Database.ExecuteSqlCommand(CreateTableStatement(entitySet, model.AssociationTypes));
			}
		}

		private static string CreateTableStatement(EntitySet entitySet, IEnumerable<AssociationType> associations)
		{
			var type = entitySet.ElementType;
			var keys = type.KeyProperties;
			var identityKey = keys.Count == 1 && keys[0].StoreGeneratedPattern == StoreGeneratedPattern.Identity;
			var lines = new List<string>();

			foreach (var property in type.Properties)
			{
				if (identityKey && property == keys[0])
				{
					lines.Add($"[{property.Name}] INTEGER PRIMARY KEY AUTOINCREMENT");
				}
				else
				{
					lines.Add($"[{property.Name}] {property.TypeName}{(property.Nullable ? "" : " NOT NULL")}");
				}
			}

			if (!identityKey)
			{
				lines.Add($"PRIMARY KEY ({Columns(keys)})");
			}

			foreach (var constraint in associations.Select(x => x.Constraint).Where(x => x != null && x.ToRole.GetEntityType() == type))
			{
				var principal = (EntityType)constraint.FromRole.GetEntityType();
				var principalTable = entitySet.EntityContainer.EntitySets.First(x => x.ElementType == principal).Table;
				var cascade = constraint.FromRole.DeleteBehavior == OperationAction.Cascade ? " ON DELETE CASCADE" : "";
				lines.Add($"FOREIGN KEY ({Columns(constraint.ToProperties)}) REFERENCES [{principalTable}] ({Columns(constraint.FromProperties)}){cascade}");
			}

			return $"CREATE TABLE [{entitySet.Table}] ({string.Join(", ", lines)})";
		}

		private static string Columns(IEnumerable<EdmProperty> properties)
		{
			return string.Join(", ", properties.Select(x => $"[{x.Name}]"));
		}
	}
}
