// Part of the stand-in EF6 provider for PostgreSQL (see NpgsqlProviderServices): turns EF6 command trees
// into SQL. Every relational node becomes a SELECT whose columns are the flattened members of its element
// type ("a.b" for member b of a record a), nested as a subquery under the alias of its binding.
namespace EntityFramework.Npgsql
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Core.Common.CommandTrees;
    using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
    using System.Data.Entity.Core.Metadata.Edm;
    using System.Linq;
    using global::Npgsql;

    internal class SqlGenerator
    {
        private static readonly Dictionary<DbExpressionKind, string> Operators = new Dictionary<DbExpressionKind, string>
        {
            { DbExpressionKind.Equals, "=" }, { DbExpressionKind.NotEquals, "<>" },
            { DbExpressionKind.LessThan, "<" }, { DbExpressionKind.LessThanOrEquals, "<=" },
            { DbExpressionKind.GreaterThan, ">" }, { DbExpressionKind.GreaterThanOrEquals, ">=" },
            { DbExpressionKind.And, "AND" }, { DbExpressionKind.Or, "OR" },
            { DbExpressionKind.InnerJoin, "INNER JOIN" }, { DbExpressionKind.LeftOuterJoin, "LEFT JOIN" },
        };

        private readonly DbProviderManifest manifest;
        private readonly NpgsqlCommand command;
        private readonly Dictionary<string, string> groupVariables = new Dictionary<string, string>();

        public SqlGenerator(DbProviderManifest manifest, NpgsqlCommand command)
        {
            this.manifest = manifest;
            this.command = command;
        }

        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public static string Table(EntitySetBase set)
        {
            return Quote(set.Schema) + "." + Quote(set.Table ?? set.Name);
        }

        public void Generate(DbCommandTree tree)
        {
            foreach (var parameter in tree.Parameters)
            {
                this.AddParameter(parameter.Key, parameter.Value, null);
            }

            var query = tree as DbQueryCommandTree;
            var insert = tree as DbInsertCommandTree;
            var update = tree as DbUpdateCommandTree;
            var delete = tree as DbDeleteCommandTree;
            if (query != null)
            {
                this.command.CommandText = this.Select(query.Query);
            }
            else if (insert != null)
            {
                var sets = insert.SetClauses.Cast<DbSetClause>().ToList();
                this.command.CommandText = "INSERT INTO " + this.From(insert.Target) + (sets.Count == 0 ? " DEFAULT VALUES"
                    : " (" + Join(sets.Select(x => Quote(((DbPropertyExpression)x.Property).Property.Name)))
                        + ") VALUES (" + Join(sets.Select(x => this.Scalar(x.Value))) + ")") + this.Returning(insert.Returning);
            }
            else if (update != null)
            {
                this.command.CommandText = "UPDATE " + this.From(update.Target) + " SET "
                    + Join(update.SetClauses.Cast<DbSetClause>().Select(x => Quote(((DbPropertyExpression)x.Property).Property.Name) + " = " + this.Scalar(x.Value)))
                    + " WHERE " + this.Scalar(update.Predicate) + this.Returning(update.Returning);
            }
            else if (delete != null)
            {
                this.command.CommandText = "DELETE FROM " + this.From(delete.Target) + " WHERE " + this.Scalar(delete.Predicate);
            }
            else
            {
                throw new NotSupportedException(tree.CommandTreeKind.ToString());
            }
        }

        private static string Join(IEnumerable<string> items)
        {
            return string.Join(", ", items);
        }

        // The flattened member names of a record or entity type; a primitive stands as the one column "X".
        private static IEnumerable<string> Columns(TypeUsage type)
        {
            var structural = type.EdmType as StructuralType;
            if (structural == null)
            {
                return new[] { "X" };
            }

            return structural.Members.OfType<EdmProperty>().SelectMany(x => x.TypeUsage.EdmType is StructuralType
                ? Columns(x.TypeUsage).Select(c => x.Name + "." + c) : new[] { x.Name });
        }

        private string AddParameter(string name, TypeUsage type, object value)
        {
            var parameter = new NpgsqlParameter(name, value ?? DBNull.Value);
            parameter.DbType = (DbType)Enum.Parse(typeof(DbType), NpgsqlProviderManifest.Kind(type).ToString());
            this.command.Parameters.Add(parameter);
            return "@" + name;
        }

        private string StoreType(TypeUsage type)
        {
            return this.manifest.GetStoreType(type).EdmType.Name;
        }

        private string Returning(DbExpression returning)
        {
            return returning == null ? "" : " RETURNING " + this.SelectList(returning);
        }

        private string From(DbExpressionBinding binding)
        {
            return this.From(binding.Expression, binding.VariableName);
        }

        private string From(DbExpression input, string alias)
        {
            var scan = input as DbScanExpression;
            return (scan != null ? Table(scan.Target) : "(" + this.Select(input) + ")") + " AS " + Quote(alias);
        }

        private string OrderBy(IEnumerable<DbSortClause> keys)
        {
            return " ORDER BY " + Join(keys.Select(x => this.Scalar(x.Expression) + (x.Ascending ? "" : " DESC")));
        }

        // The columns of each binding under the binding's name, as a join or apply gives them.
        private string Columns(params DbExpressionBinding[] inputs)
        {
            return Join(inputs.SelectMany(b => Columns(b.VariableType).Select(c =>
                Quote(b.VariableName) + "." + Quote(c) + " AS " + Quote(b.VariableName + "." + c))));
        }

        private string SelectList(DbExpression projection)
        {
            var items = new List<string>();
            this.AddColumns(projection, "", items);
            return Join(items);
        }

        private void AddColumns(DbExpression value, string name, List<string> items)
        {
            var structural = value.ResultType.EdmType as StructuralType;
            if (structural == null)
            {
                items.Add(this.Scalar(value) + " AS " + Quote(name.Length == 0 ? "X" : name));
                return;
            }

            var record = value as DbNewInstanceExpression;
            var members = structural.Members.OfType<EdmProperty>().ToList();
            for (int i = 0; i < members.Count; i++)
            {
                string member = name.Length == 0 ? members[i].Name : name + "." + members[i].Name;
                this.AddColumns(record != null ? record.Arguments[i]
                    : value.ExpressionKind == DbExpressionKind.Null ? members[i].TypeUsage.Null()
                    : (DbExpression)value.Property(members[i]), member, items);
            }
        }

        // A collection-valued expression as a whole SELECT.
        private string Select(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                    return "SELECT * FROM " + Table(((DbScanExpression)e).Target);
                case DbExpressionKind.Filter:
                    var filter = (DbFilterExpression)e;
                    return "SELECT * FROM " + this.From(filter.Input) + " WHERE " + this.Scalar(filter.Predicate);
                case DbExpressionKind.Project:
                    var project = (DbProjectExpression)e;
                    return "SELECT " + this.SelectList(project.Projection) + " FROM " + this.From(project.Input);
                case DbExpressionKind.Sort:
                    var sort = (DbSortExpression)e;
                    return "SELECT * FROM " + this.From(sort.Input) + this.OrderBy(sort.SortOrder);
                case DbExpressionKind.Limit:
                    var limit = (DbLimitExpression)e;
                    return (limit.Argument.ExpressionKind == DbExpressionKind.Sort ? this.Select(limit.Argument) : "SELECT * FROM " + this.From(limit.Argument, "L")) + " LIMIT " + this.Scalar(limit.Limit);
                case DbExpressionKind.InnerJoin:
                case DbExpressionKind.LeftOuterJoin:
                    var join = (DbJoinExpression)e;
                    return "SELECT " + this.Columns(join.Left, join.Right) + " FROM " + this.From(join.Left)
                        + " " + Operators[e.ExpressionKind] + " " + this.From(join.Right) + " ON " + this.Scalar(join.JoinCondition);
                case DbExpressionKind.CrossApply:
                case DbExpressionKind.OuterApply:
                    var apply = (DbApplyExpression)e;
                    bool cross = e.ExpressionKind == DbExpressionKind.CrossApply;
                    return "SELECT " + this.Columns(apply.Input, apply.Apply) + " FROM " + this.From(apply.Input)
                        + (cross ? " CROSS JOIN LATERAL " : " LEFT JOIN LATERAL ") + this.From(apply.Apply) + (cross ? "" : " ON TRUE");
                case DbExpressionKind.GroupBy:
                    return this.GroupBy((DbGroupByExpression)e);
                case DbExpressionKind.NewInstance:
                    return string.Join(" UNION ALL ", ((DbNewInstanceExpression)e).Arguments.Select(x => "SELECT " + this.SelectList(x)));
            }

            // In this stub, any other relational kind, such as Distinct, Skip or Except, throws
            // NotSupportedException, while the EF6 provider for PostgreSQL translates these into
            // SQL.
            throw new NotSupportedException(e.ExpressionKind.ToString());
        }

        private string GroupBy(DbGroupByExpression group)
        {
            this.groupVariables[group.Input.GroupVariableName] = group.Input.VariableName;
            var keys = group.Keys.Select(this.Scalar).ToList();
            var aggregates = group.Aggregates.Select(x =>
            {
                var aggregate = x as DbFunctionAggregate;
                if (aggregate == null)
                {
                    throw new NotSupportedException(x.GetType().Name);
                }

                string name = aggregate.Function.Name == "BigCount" ? "COUNT" : aggregate.Function.Name.ToUpperInvariant();
                return "CAST(" + name + "(" + (aggregate.Distinct ? "DISTINCT " : "") + Join(aggregate.Arguments.Select(this.Scalar))
                    + ") AS " + this.StoreType(aggregate.ResultType) + ")";
            });
            var names = Columns(((CollectionType)group.ResultType.EdmType).TypeUsage).ToList();
            return "SELECT " + Join(keys.Concat(aggregates).Select((x, i) => x + " AS " + Quote(names[i])))
                + " FROM " + this.From(group.Input.Expression, group.Input.VariableName)
                + (keys.Count > 0 ? " GROUP BY " + Join(keys) : "");
        }

        // A column of a binding: a chain of members over a variable.
        private string Column(DbExpression e, string column)
        {
            var property = e as DbPropertyExpression;
            if (property != null)
            {
                return this.Column(property.Instance, column == null ? property.Property.Name : property.Property.Name + "." + column);
            }

            var variable = e as DbVariableReferenceExpression;
            if (variable == null)
            {
                throw new NotSupportedException(e.ExpressionKind.ToString());
            }

            string name;
            return Quote(this.groupVariables.TryGetValue(variable.VariableName, out name) ? name : variable.VariableName) + "." + Quote(column);
        }

        private string Scalar(DbExpression e)
        {
            string op;
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Constant:
                    return this.AddParameter("c" + this.command.Parameters.Count, e.ResultType, ((DbConstantExpression)e).Value);
                case DbExpressionKind.Null:
                    return "CAST(NULL AS " + this.StoreType(e.ResultType) + ")";
                case DbExpressionKind.ParameterReference:
                    return "@" + ((DbParameterReferenceExpression)e).ParameterName;
                case DbExpressionKind.Property:
                    return this.Column(e, null);
                case DbExpressionKind.VariableReference:
                    return this.Column(e, "X");
                case DbExpressionKind.Not:
                    return "(NOT " + this.Scalar(((DbUnaryExpression)e).Argument) + ")";
                case DbExpressionKind.IsNull:
                    return "(" + this.Scalar(((DbUnaryExpression)e).Argument) + " IS NULL)";
                case DbExpressionKind.Case:
                    var when = (DbCaseExpression)e;
                    return "CASE" + string.Concat(when.When.Select((x, i) => " WHEN " + this.Scalar(x) + " THEN " + this.Scalar(when.Then[i])))
                        + " ELSE " + this.Scalar(when.Else) + " END";
                case DbExpressionKind.Element:
                    return "(" + this.Select(((DbUnaryExpression)e).Argument) + ")";
                case DbExpressionKind.IsEmpty:
                    return "NOT EXISTS (" + this.Select(((DbUnaryExpression)e).Argument) + ")";
            }

            if (!Operators.TryGetValue(e.ExpressionKind, out op))
            {
                // Scalar kinds outside the switch and the operator table, such as arithmetic, LIKE
                // or function calls, throw in this stub, unlike the EF6 provider for PostgreSQL,
                // which turns them into SQL.
                throw new NotSupportedException(e.ExpressionKind.ToString());
            }

            var binary = (DbBinaryExpression)e;
            return "(" + this.Scalar(binary.Left) + " " + op + " " + this.Scalar(binary.Right) + ")";
        }
    }
}
