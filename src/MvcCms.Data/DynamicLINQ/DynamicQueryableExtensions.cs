using System;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;

namespace MvcCms.Data.DynamicLINQ
{
    //Lets a lambda over a dynamic row, such as z => z[name] >= a && z[name] < b,
    //build the matching expression over the query's element type.
    public static class DynamicQueryableExtensions
    {
        public static Type DynamicType<T>(this IQueryable<T> query, Func<dynamic, dynamic> lambda)
        {
            return Build<T>(lambda).Body.Type;
        }

        public static IQueryable<T> DynamicWhere<T>(this IQueryable<T> query, Func<dynamic, dynamic> predicate)
        {
            return query.Where(query.DynamicWhereForPredicateBuilder(predicate));
        }

        public static Expression<Func<T, bool>> DynamicWhereForPredicateBuilder<T>(this IQueryable<T> query, Func<dynamic, dynamic> predicate)
        {
            var lambda = Build<T>(predicate);
            return Expression.Lambda<Func<T, bool>>(lambda.Body, lambda.Parameters);
        }

        private static LambdaExpression Build<T>(Func<dynamic, dynamic> lambda)
        {
            var row = Expression.Parameter(typeof(T), "z");
            ExpressionRecorder body = lambda(new ExpressionRecorder(row));
            return Expression.Lambda(body.Expression, row);
        }

        private class ExpressionRecorder : DynamicObject
        {
            public readonly Expression Expression;

            public ExpressionRecorder(Expression expression)
            {
                Expression = expression;
            }

            //z["Name"]: the row's property of that name
            public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
            {
                result = new ExpressionRecorder(Expression.PropertyOrField(Expression, (string)indexes[0]));
                return true;
            }

            //==, >=, <, and the And that follows IsFalse for &&
            public override bool TryBinaryOperation(BinaryOperationBinder binder, object arg, out object result)
            {
                var recorder = arg as ExpressionRecorder;
                var right = recorder != null ? recorder.Expression : Expression.Constant(arg, Expression.Type);
                var operation = binder.Operation == ExpressionType.And ? ExpressionType.AndAlso : binder.Operation;
                result = new ExpressionRecorder(Expression.MakeBinary(operation, Expression, right));
                return true;
            }

            //! builds a Not; for && the runtime first asks IsFalse, and the expression is never false yet
            public override bool TryUnaryOperation(UnaryOperationBinder binder, out object result)
            {
                if (binder.Operation == ExpressionType.IsFalse)
                    result = false;
                else
                    result = new ExpressionRecorder(Expression.MakeUnary(binder.Operation, Expression, null));
                return true;
            }

            //a method such as Contains(text) called on the property
            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                result = new ExpressionRecorder(Expression.Call(Expression, binder.Name, null, args.Select(a => (Expression)Expression.Constant(a)).ToArray()));
                return true;
            }
        }
    }
}
