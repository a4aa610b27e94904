// Stand-in for CSLA .NET (not served here), written for this project: the editable/read-only bases, PropertyInfo and the static data portal the business objects use.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Csla.Core;
using Csla.Core.FieldManager;

namespace Csla
{
	[Flags]
	public enum RelationshipTypes { None = 0, Child = 1, LazyLoad = 2 }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class CreateAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RunLocalAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class NotUndoableAttribute : Attribute { }

	/// <summary>Metadata of a managed property: name, type, default value and relationship.</summary>
	[Serializable]
	public class PropertyInfo<T> : IPropertyInfo
	{
		public PropertyInfo(string name, string friendlyName = null, T defaultValue = default, RelationshipTypes relationship = RelationshipTypes.None)
		{
			Name = name;
			FriendlyName = string.IsNullOrEmpty(friendlyName) ? name : friendlyName;
			DefaultValue = defaultValue == null && typeof(T) == typeof(string) ? (T)(object)string.Empty : defaultValue;
			RelationshipType = relationship;
		}

		public string Name { get; }
		public string FriendlyName { get; }
		public T DefaultValue { get; }
		public RelationshipTypes RelationshipType { get; }
		public Type Type => typeof(T);
		object IPropertyInfo.DefaultValue => DefaultValue;
	}

	[Serializable]
	public abstract class BusinessBase<T> : Core.BusinessBase where T : BusinessBase<T>
	{
		protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambdaExpression)
			=> PropertyInfoManager.Register(typeof(T), new PropertyInfo<P>(PropertyInfoManager.GetName(propertyLambdaExpression)));

		protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambdaExpression, RelationshipTypes relationship)
			=> PropertyInfoManager.Register(typeof(T), new PropertyInfo<P>(PropertyInfoManager.GetName(propertyLambdaExpression), relationship: relationship));

		protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambdaExpression, string friendlyName)
			=> PropertyInfoManager.Register(typeof(T), new PropertyInfo<P>(PropertyInfoManager.GetName(propertyLambdaExpression), friendlyName));

		protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambdaExpression, string friendlyName, P defaultValue)
			=> PropertyInfoManager.Register(typeof(T), new PropertyInfo<P>(PropertyInfoManager.GetName(propertyLambdaExpression), friendlyName, defaultValue));

		/// <summary>Deep copy of the object graph (what a serialization clone gives).</summary>
		public virtual T Clone() => (T)ObjectCloner.Clone(this);

		/// <summary>Inserts (new) or updates (old) a dirty root object, marks it old and clean and returns it.</summary>
		public virtual async Task<T> SaveAsync()
		{
			// CSLA also refuses to save a child, but it throws NotSupportedException where this
			// stub throws InvalidOperationException.
			if (IsChild)
				throw new InvalidOperationException("A child object can not be saved on its own.");
			if (!IsValid)
				throw new Rules.ValidationException("Object is not valid and can not be saved.");
			if (IsDirty)
			{
				if (IsNew)
					DataPortal_Insert();
				else
					DataPortal_Update();
				MarkOld();
			}
			// This returns the same instance. CSLA's data portal save returns a new object, and
			// callers must use it in place of the old one.
			return (T)this;
		}
	}

	[Serializable]
	public abstract class ReadOnlyBase<T> where T : ReadOnlyBase<T>
	{
		private readonly FieldDataManager _fieldManager;

		protected ReadOnlyBase() { _fieldManager = new FieldDataManager(GetType()); }

		protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambdaExpression)
			=> PropertyInfoManager.Register(typeof(T), new PropertyInfo<P>(PropertyInfoManager.GetName(propertyLambdaExpression)));

		protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambdaExpression, string friendlyName, P defaultValue)
			=> PropertyInfoManager.Register(typeof(T), new PropertyInfo<P>(PropertyInfoManager.GetName(propertyLambdaExpression), friendlyName, defaultValue));

		protected virtual object GetIdValue() => null;

		protected P GetProperty<P>(PropertyInfo<P> propertyInfo) => ReadProperty(propertyInfo);

		protected P ReadProperty<P>(PropertyInfo<P> propertyInfo) => Utilities.CoerceValue<P>(_fieldManager.Read(propertyInfo));

		protected P ReadPropertyConvert<F, P>(PropertyInfo<F> propertyInfo) => Utilities.CoerceValue<P>(ReadProperty(propertyInfo));

		protected void LoadProperty<P>(PropertyInfo<P> propertyInfo, P newValue) => _fieldManager.Load(propertyInfo, newValue);

		protected void LoadPropertyConvert<P, F>(PropertyInfo<P> propertyInfo, F newValue) => LoadProperty(propertyInfo, Utilities.CoerceValue<P>(newValue));
	}

	/// <summary>Read-only list: changes are refused while IsReadOnly is true (the default).</summary>
	[Serializable]
	public abstract class ReadOnlyListBase<T, C> : ExtendedBindingList<C> where T : ReadOnlyListBase<T, C>
	{
		protected ReadOnlyListBase() { IsReadOnly = true; }

		public bool IsReadOnly { get; protected set; }

		private void CheckWritable()
		{
			if (IsReadOnly)
				throw new NotSupportedException("The list is read-only.");
		}

		protected override void InsertItem(int index, C item) { CheckWritable(); base.InsertItem(index, item); }
		protected override void SetItem(int index, C item) { CheckWritable(); base.SetItem(index, item); }
		protected override void RemoveItem(int index) { CheckWritable(); base.RemoveItem(index); }
		protected override void ClearItems() { CheckWritable(); base.ClearItems(); }
	}

	/// <summary>Local data portal: makes the object and calls its non-public data-portal methods by reflection.</summary>
	public static class DataPortal
	{
		public static T Create<T>() => (T)DoCreate(typeof(T), Array.Empty<object>(), false);

		public static T Create<T>(object criteria) => (T)DoCreate(typeof(T), new[] { criteria }, false);

		public static T Create<T>(params object[] criteria) => (T)DoCreate(typeof(T), criteria, false);

		public static async Task<T> CreateAsync<T>(object criteria) => Create<T>(criteria);

		public static T CreateChild<T>() => (T)DoCreate(typeof(T), Array.Empty<object>(), true);

		public static T Fetch<T>(object criteria)
		{
			var obj = Activator.CreateInstance(typeof(T), true);
			Invoke(obj, "DataPortal_Fetch", m => m.Name == "DataPortal_Fetch", new[] { criteria });
			(obj as Core.BusinessBase)?.DataPortalFetched();
			return (T)obj;
		}

		public static async Task<T> FetchAsync<T>(object criteria) => Fetch<T>(criteria);

		public static async Task DeleteAsync<T>(object criteria)
		{
			var obj = Activator.CreateInstance(typeof(T), true);
			Invoke(obj, "DataPortal_Delete", m => m.Name == "DataPortal_Delete", new[] { criteria });
		}

		private static object DoCreate(Type type, object[] args, bool child)
		{
			var obj = Activator.CreateInstance(type, true);
			var bo = obj as Core.BusinessBase;
			if (child)
				bo?.DataPortalMarkAsChild();
			// For child creation this stub still looks for [Create], Create or DataPortal_Create
			// methods, where CSLA calls child-create methods. When there are no criteria, a
			// missing create method is skipped.
			Invoke(obj, "DataPortal_Create", m => m.IsDefined(typeof(CreateAttribute)) || m.Name == "Create" || m.Name == "DataPortal_Create", args, args.Length == 0);
			bo?.DataPortalCreated(child);
			return obj;
		}

		private static void Invoke(object obj, string operation, Func<MethodInfo, bool> filter, object[] args, bool optional = false)
		{
			MethodInfo method = null;
			for (var t = obj.GetType(); t != null && method == null; t = t.BaseType)
				method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => filter(m) && Matches(m.GetParameters(), args));
			if (method == null)
			{
				if (optional)
					return;
				throw new MissingMethodException(obj.GetType().FullName, operation);
			}
			// Exceptions from the data-portal method reach the caller unwrapped. CSLA wraps them
			// in DataPortalException.
			method.Invoke(obj, BindingFlags.DoNotWrapExceptions, null, args, null);
		}

		private static bool Matches(ParameterInfo[] parameters, object[] args)
			=> parameters.Length == args.Length
			   && parameters.Select((p, i) => args[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok);
	}
}
