using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Csla;

namespace JALRATO.CORE
{
    /// <summary>
    /// Base of the criteria classes the business objects hand to the data portal: the entity (database) code
    /// and a few managed values registered like business-object properties.
    /// </summary>
    [Serializable]
    public abstract class CRB<T> where T : CRB<T>
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>Code of the entity (company) whose database the criteria apply to.</summary>
        public string DB { get; set; }

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambdaExpression)
            => new PropertyInfo<P>(PropertyName(propertyLambdaExpression), null, DefaultOf<P>());

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambdaExpression, string friendlyName)
            => new PropertyInfo<P>(PropertyName(propertyLambdaExpression), friendlyName, DefaultOf<P>());

        protected P ReadProperty<P>(PropertyInfo<P> propertyInfo)
            => _values.TryGetValue(propertyInfo.Name, out object v) ? (P)v : DefaultOf<P>();

        protected void LoadProperty<P>(PropertyInfo<P> propertyInfo, P newValue) => _values[propertyInfo.Name] = newValue;

        /// <summary>Text values start as "", others as their default.</summary>
        private static P DefaultOf<P>() => typeof(P) == typeof(string) ? (P)(object)"" : default;

        private static string PropertyName(Expression<Func<T, object>> pLambda)
        {
            Expression body = pLambda.Body is UnaryExpression u ? u.Operand : pLambda.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }
}
