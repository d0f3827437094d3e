// Stand-in for SQL Server's OUTER APPLY / CROSS APPLY, which the SQLite provider refuses ("APPLY joins are not supported").
// An apply whose right side is at most one row (Limit 1, as FirstOrDefault gives) becomes a projection of its input with one
// correlated scalar subquery per column of the right side: null where there is no row (OUTER APPLY); CROSS APPLY first keeps
// only the input rows that have one. The apply's nested row {input, right} is flattened, so references to it are renamed.
// An apply over many rows whose only reference to its input is an equality in a filter (Limit1.Id = Extent2.EventoId) becomes a
// join on that equality (left outer for OUTER APPLY, inner for CROSS APPLY): the filter leaves it, and the projections and distinct
// above the filter carry its other side up as one more column, so they still hold for each input row.
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;

namespace SqlServerStandIn
{
    /// <summary>
    /// Two forms of apply are rewritten for SQLite: a right side limited to one row, and a join on
    /// one equality. Any other apply is returned as it stands, so SQLite still refuses it, while
    /// SQL Server runs every APPLY.
    /// </summary>
    public class SqliteApply : DefaultExpressionVisitor
    {
        private readonly HashSet<EdmType> flattened = new HashSet<EdmType>();
        private readonly Dictionary<string, DbVariableReferenceExpression> rebound = new Dictionary<string, DbVariableReferenceExpression>();

        public static DbCommandTree Rewrite(DbCommandTree tree)
        {
            var query = tree as DbQueryCommandTree;
            var rewritten = query == null ? null : query.Query.Accept(new SqliteApply());
            if (query == null || ReferenceEquals(rewritten, query.Query))
                return tree;
            return new DbQueryCommandTree(query.MetadataWorkspace, query.DataSpace, rewritten, true, query.UseDatabaseNullSemantics);
        }

        public override DbExpression Visit(DbApplyExpression expression)
        {
            var apply = (DbApplyExpression)base.Visit(expression);
            var limit = apply.Apply.Expression as DbLimitExpression;
            var count = limit == null ? null : limit.Limit as DbConstantExpression;
            if (count == null || System.Convert.ToInt64(count.Value) != 1)
                return Join(apply);
            var input = apply.Input;
            if (apply.ExpressionKind == DbExpressionKind.CrossApply)
                input = input.Filter(limit.Exists()).BindAs(input.VariableName);
            var columns = Leaves(input.Variable, input.VariableName).ToList();
            var right = limit.BindAs(apply.Apply.VariableName);
            // Each column of the right side is a separate subquery, so the limited query runs once
            // per column for every input row, and CROSS APPLY's Exists filter runs it once more.
            // SQL Server's APPLY runs it once per row.
            columns.AddRange(Leaves(right.Variable, right.VariableName).Select(c => new KeyValuePair<string, DbExpression>(c.Key, right.Project(c.Value).Element())));
            var result = input.Project(DbExpressionBuilder.NewRow(columns));
            flattened.Add(((CollectionType)result.ResultType.EdmType).TypeUsage.EdmType);
            return result;
        }

        private const string Key = "ApplyKey";

        private static DbExpression Join(DbApplyExpression apply)
        {
            DbExpression outer = null;
            var right = Correlated(apply.Apply.Expression, apply.Input.VariableName, ref outer);
            if (right == null || Names(right).Contains(apply.Input.VariableName))
                return apply;
            var binding = right.BindAs(apply.Apply.VariableName);
            var on = outer.Equal(binding.Variable.Property(Key));
            return apply.ExpressionKind == DbExpressionKind.OuterApply ? apply.Input.LeftOuterJoin(binding, on) : apply.Input.InnerJoin(binding, on);
        }

        // The rows of a projection (over distincts, projections and at the bottom the correlated filter) with the inner side of the
        // filter's equality as the column Key, and that equality taken out; outer gets its side of the input. Null for another form.
        private static DbExpression Correlated(DbExpression expression, string input, ref DbExpression outer)
        {
            var distinct = expression as DbDistinctExpression;
            if (distinct != null)
            {
                var argument = Correlated(distinct.Argument, input, ref outer);
                return argument == null ? null : argument.Distinct();
            }
            var project = expression as DbProjectExpression;
            var row = project == null ? null : project.Projection as DbNewInstanceExpression;
            if (row == null || !(row.ResultType.EdmType is RowType))
                return null;
            DbExpressionBinding source;
            DbExpression key = null;
            var filter = project.Input.Expression as DbFilterExpression;
            var rest = new List<DbExpression>();
            if (filter != null)
            {
                foreach (var term in Terms(filter.Predicate))
                {
                    var equal = term as DbComparisonExpression;
                    if (key == null && equal != null && equal.ExpressionKind == DbExpressionKind.Equals)
                    {
                        if (Only(equal.Left, input) && Only(equal.Right, filter.Input.VariableName)) { outer = equal.Left; key = equal.Right; continue; }
                        if (Only(equal.Right, input) && Only(equal.Left, filter.Input.VariableName)) { outer = equal.Right; key = equal.Left; continue; }
                    }
                    rest.Add(term);
                }
            }
            if (key != null)
            {
                source = (rest.Count == 0 ? filter.Input.Expression : filter.Input.Filter(rest.Aggregate(DbExpressionBuilder.And))).BindAs(project.Input.VariableName);
                key = key.Accept(new Rebind(filter.Input.VariableName, source.Variable));
            }
            else
            {
                var argument = Correlated(project.Input.Expression, input, ref outer);
                if (argument == null)
                    return null;
                source = argument.BindAs(project.Input.VariableName);
                key = source.Variable.Property(Key);
            }
            var rebind = new Rebind(project.Input.VariableName, source.Variable);
            var columns = ((RowType)row.ResultType.EdmType).Properties.Select((p, i) => new KeyValuePair<string, DbExpression>(p.Name, row.Arguments[i].Accept(rebind))).ToList();
            columns.Add(new KeyValuePair<string, DbExpression>(Key, key));
            return source.Project(DbExpressionBuilder.NewRow(columns));
        }

        private static IEnumerable<DbExpression> Terms(DbExpression predicate)
        {
            var and = predicate as DbAndExpression;
            return and == null ? new[] { predicate } : Terms(and.Left).Concat(Terms(and.Right));
        }

        private static bool Only(DbExpression expression, string variable)
        {
            var names = Names(expression);
            return names.Count == 1 && names.Contains(variable);
        }

        private static HashSet<string> Names(DbExpression expression)
        {
            var variables = new Variables();
            expression.Accept(variables);
            return variables.Names;
        }

        private class Variables : BasicExpressionVisitor
        {
            public readonly HashSet<string> Names = new HashSet<string>();

            public override void Visit(DbVariableReferenceExpression expression)
            {
                Names.Add(expression.VariableName);
            }
        }

        // References to a variable become references to its new binding (of the same name, with the Key column or the same type).
        private class Rebind : DefaultExpressionVisitor
        {
            private readonly string name;
            private readonly DbVariableReferenceExpression variable;

            public Rebind(string name, DbVariableReferenceExpression variable)
            {
                this.name = name;
                this.variable = variable;
            }

            public override DbExpression Visit(DbVariableReferenceExpression expression)
            {
                return expression.VariableName == name ? variable : expression;
            }
        }

        private static IEnumerable<KeyValuePair<string, DbExpression>> Leaves(DbExpression instance, string name)
        {
            var type = instance.ResultType.EdmType as StructuralType;
            if (type == null)
                return new[] { new KeyValuePair<string, DbExpression>(name, instance) };
            return type.Members.OfType<EdmProperty>().SelectMany(p => Leaves(instance.Property(p), name + "_" + p.Name));
        }

        // A path into a flattened apply (Apply1.Limit1.Id) becomes its column (Apply1.Limit1_Id).
        public override DbExpression Visit(DbPropertyExpression expression)
        {
            if (flattened.Count == 0)
                return base.Visit(expression);
            var names = new List<string>();
            DbExpression root = expression;
            for (; root is DbPropertyExpression; root = ((DbPropertyExpression)root).Instance)
                names.Insert(0, ((DbPropertyExpression)root).Property.Name);
            var result = VisitExpression(root);
            for (var i = 0; i < names.Count; i++)
            {
                if (flattened.Contains(result.ResultType.EdmType))
                    return result.Property(string.Join("_", names.Skip(i)));
                result = result.Property(names[i]);
            }
            return result;
        }

        // Variables are named once in a tree: a reference takes the new type of its rebound variable.
        protected override void OnVariableRebound(DbVariableReferenceExpression fromVarRef, DbVariableReferenceExpression toVarRef)
        {
            rebound[fromVarRef.VariableName] = toVarRef;
        }

        public override DbExpression Visit(DbVariableReferenceExpression expression)
        {
            DbVariableReferenceExpression result;
            return rebound.TryGetValue(expression.VariableName, out result) ? result : base.Visit(expression);
        }
    }
}
