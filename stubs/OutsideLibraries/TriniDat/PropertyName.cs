// Stand-in for TriniDat.AFW.Shared.PropertyName, PropertyEquals and LinqAnalyzer (TriniDat application
// framework): a property name that compares with a property expression by its last member name.
// Only the members 004 calls.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace TriniDat.AFW.Shared
{
    public class PropertyName
    {
        public PropertyName(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool Equals<T>(Expression<Func<T>> property)
        {
            return Name == LinqAnalyzer.ResolveMember(property).Name;
        }
    }

    public static class PropertyChangedEventArgsExtensions
    {
        public static bool PropertyEquals<T>(this PropertyChangedEventArgs e, Expression<Func<T>> property)
        {
            return e.PropertyName == LinqAnalyzer.ResolveMember(property).Name;
        }
    }

    public static class LinqAnalyzer
    {
        /// <summary>
        /// The member the lambda's body ends in: () => a.B.C gives C; conversions are skipped.
        /// </summary>
        public static MemberInfo ResolveMember(LambdaExpression expression)
        {
            Expression body = expression.Body;
            while (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }
            return ((MemberExpression)body).Member;
        }
    }
}
