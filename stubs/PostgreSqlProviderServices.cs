// Stand-in for an EF6 provider for PostgreSQL, which is not served here. It hands on to Npgsql and
// writes only INSERT and UPDATE, every value a parameter: no queries, no database or table creation.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.SqlServer;
using System.Linq;
using Npgsql;

namespace Stubs.PostgreSql {
    // Registers Npgsql and the stand-in provider services under one invariant name.
    public class PostgreSqlConfiguration : DbConfiguration {
        public PostgreSqlConfiguration() {
            SetProviderFactory("Npgsql", NpgsqlFactory.Instance);
            SetProviderServices("Npgsql", new PostgreSqlProviderServices());
        }
    }

    public class PostgreSqlProviderServices : DbProviderServices {
        protected override string GetDbProviderManifestToken(DbConnection connection) {
            // Fixed token with the connection ignored, where a full PostgreSQL provider derives
            // the token from the server it connects to.
            return "2008";
        }

        // Its store types serve the model only: no table is created from them.
        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) {
            return SqlProviderServices.Instance.GetProviderManifest(manifestToken);
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree) {
            var command = new NpgsqlCommand();
            var tree = (DbModificationCommandTree)commandTree;
            var set = (EntitySet)((DbScanExpression)tree.Target.Expression).Target;
            var table = Quote(set.Schema) + "." + Quote(set.Table ?? set.Name);
            var clauses = ((tree as DbInsertCommandTree)?.SetClauses ?? ((DbUpdateCommandTree)tree).SetClauses).Cast<DbSetClause>();
            var columns = clauses.Select(c => Sql(c.Property, command)).ToList();
            var values = clauses.Select(c => Sql(c.Value, command)).ToList();
            if (tree is DbUpdateCommandTree update)
                command.CommandText = "UPDATE " + table + " SET " + string.Join(", ", columns.Select((c, i) => c + " = " + values[i]))
                    + " WHERE " + Sql(update.Predicate, command);
            else
                command.CommandText = "INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")";
            return CreateCommandDefinition(command);
        }

        private static string Sql(DbExpression expression, NpgsqlCommand command) {
            switch (expression) {
                case DbAndExpression and:
                    return Sql(and.Left, command) + " AND " + Sql(and.Right, command);
                case DbComparisonExpression equals when equals.ExpressionKind == DbExpressionKind.Equals:
                    return Sql(equals.Left, command) + " = " + Sql(equals.Right, command);
                case DbPropertyExpression property:
                    return Quote(property.Property.Name);
                case DbConstantExpression constant:
                    var name = "p" + command.Parameters.Count;
                    command.Parameters.AddWithValue(name, constant.Value);
                    return "@" + name;
                case DbNullExpression _:
                    return "NULL";
            }
            throw new System.NotSupportedException(expression.ExpressionKind.ToString());
        }

        private static string Quote(string name) {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
