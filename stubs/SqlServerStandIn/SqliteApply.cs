// Stand-in for SQL Server's OUTER APPLY / CROSS APPLY, which the SQLite provider refuses ("APPLY joins are not supported").
// An apply whose right side is at most one row (Limit 1, as FirstOrDefault gives) becomes a projection of its input with one
// correlated scalar subquery per column of the right side: null where there is no row (OUTER APPLY); CROSS APPLY first keeps
// only the input rows that have one. The apply's nested row {input, right} is flattened, so references to it are renamed.
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;

namespace SqlServerStandIn
{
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
                return apply;
            var input = apply.Input;
            if (apply.ExpressionKind == DbExpressionKind.CrossApply)
                input = input.Filter(limit.Exists()).BindAs(input.VariableName);
            var columns = Leaves(input.Variable, input.VariableName).ToList();
            var right = limit.BindAs(apply.Apply.VariableName);
            columns.AddRange(Leaves(right.Variable, right.VariableName).Select(c => new KeyValuePair<string, DbExpression>(c.Key, right.Project(c.Value).Element())));
            var result = input.Project(DbExpressionBuilder.NewRow(columns));
            flattened.Add(((CollectionType)result.ResultType.EdmType).TypeUsage.EdmType);
            return result;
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
