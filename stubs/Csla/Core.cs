// Stand-in for CSLA .NET (not served here), written for this project: the non-generic editable base, field storage, value conversion and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Csla.Core.FieldManager;

namespace Csla.Core
{
	public interface IPropertyInfo
	{
		string Name { get; }
		string FriendlyName { get; }
		Type Type { get; }
		object DefaultValue { get; }
	}

	[Serializable]
	public class ExtendedBindingList<T> : BindingList<T> { }

	/// <summary>Editable business object: managed properties, state flags, rules and the data-portal hooks.</summary>
	[Serializable]
	public abstract class BusinessBase : INotifyPropertyChanged
	{
		private readonly FieldDataManager _fieldManager;
		private readonly Rules.BusinessRules _businessRules;
		private bool _isNew = true;
		private bool _isDirty = true;
		private int _bypassCount;

		protected BusinessBase()
		{
			_fieldManager = new FieldDataManager(GetType());
			_businessRules = new Rules.BusinessRules(this);
		}

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		internal bool IsChild { get; private set; }

		public bool IsNew => _isNew;
		/// <summary>
		/// Only this object's own flag is read. CSLA's IsDirty also counts dirty child objects, but
		/// this stub never looks at children.
		/// </summary>
		public virtual bool IsDirty => _isDirty;
		/// <summary>
		/// Only this object's broken rules are counted. CSLA's IsValid also requires valid child
		/// objects, which this stub does not check.
		/// </summary>
		public virtual bool IsValid => _businessRules.IsValid;
		/// <summary>
		/// There are no busy or authorization checks here. In CSLA, IsSavable also requires that
		/// the object is not busy and that the user may edit it.
		/// </summary>
		public virtual bool IsSavable => IsDirty && IsValid;

		protected FieldDataManager FieldManager => _fieldManager;
		protected Rules.BusinessRules BusinessRules => _businessRules;

		/// <summary>using (BypassPropertyChecks) { ... }: SetProperty stores and marks dirty without rules or notification.</summary>
		protected IDisposable BypassPropertyChecks => new BypassScope(this);

		protected bool IsBypassingPropertyChecks => _bypassCount > 0;

		/// <summary>
		/// The body is empty in this stub. CSLA's ApplyEdit commits an edit level for undo, but
		/// here there is no undo state to commit.
		/// </summary>
		public void ApplyEdit() { }

		protected virtual void AddBusinessRules() { }
		protected virtual object GetIdValue() => null;
		protected virtual void DataPortal_Insert() => throw new NotSupportedException("DataPortal_Insert is not implemented.");
		protected virtual void DataPortal_Update() => throw new NotSupportedException("DataPortal_Update is not implemented.");

		protected P GetProperty<P>(PropertyInfo<P> propertyInfo) => ReadProperty(propertyInfo);
		protected P GetPropertyConvert<F, P>(PropertyInfo<F> propertyInfo) => Utilities.CoerceValue<P>(GetProperty(propertyInfo));
		protected P ReadProperty<P>(PropertyInfo<P> propertyInfo) => Utilities.CoerceValue<P>(_fieldManager.Read(propertyInfo));
		protected object ReadProperty(IPropertyInfo propertyInfo) => _fieldManager.Read(propertyInfo);
		protected P ReadPropertyConvert<F, P>(PropertyInfo<F> propertyInfo) => Utilities.CoerceValue<P>(ReadProperty(propertyInfo));

		protected void LoadProperty<P>(PropertyInfo<P> propertyInfo, P newValue) => _fieldManager.Load(propertyInfo, newValue);
		protected void LoadPropertyConvert<P, F>(PropertyInfo<P> propertyInfo, F newValue) => LoadProperty(propertyInfo, Utilities.CoerceValue<P>(newValue));

		protected void SetProperty<P>(PropertyInfo<P> propertyInfo, P newValue) => SetValue(propertyInfo, newValue);
		protected void SetProperty<P>(IPropertyInfo propertyInfo, P newValue) => SetValue(propertyInfo, Utilities.CoerceValue(propertyInfo.Type, newValue));
		protected void SetPropertyConvert<P, F>(PropertyInfo<P> propertyInfo, F newValue) => SetValue(propertyInfo, Utilities.CoerceValue<P>(newValue));

		private void SetValue(IPropertyInfo propertyInfo, object newValue)
		{
			if (newValue == null && propertyInfo.Type == typeof(string))
				newValue = string.Empty;
			if (Equals(_fieldManager.Read(propertyInfo), newValue))
				return;
			_fieldManager.Load(propertyInfo, newValue);
			MarkDirty();
			if (IsBypassingPropertyChecks)
				return;
			_businessRules.CheckRules(propertyInfo);
			OnPropertyChanged(propertyInfo.Name);
		}

		protected virtual void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		protected virtual void OnPropertyChanged(IPropertyInfo propertyInfo) => OnPropertyChanged(propertyInfo.Name);

		protected void MarkAsChild() => IsChild = true;
		protected void MarkDirty() => _isDirty = true;
		protected void MarkClean() => _isDirty = false;

		protected virtual void MarkNew()
		{
			_isNew = true;
			MarkDirty();
		}

		protected virtual void MarkOld()
		{
			_isNew = false;
			MarkClean();
		}

		internal object ReadValue(IPropertyInfo propertyInfo) => _fieldManager.Read(propertyInfo);
		internal void RunAddBusinessRules() => AddBusinessRules();
		internal void DataPortalMarkAsChild() => MarkAsChild();
		internal void DataPortalFetched() => MarkOld();

		internal void DataPortalCreated(bool child)
		{
			MarkNew();
			if (child)
				_businessRules.CheckRules();
		}

		private sealed class BypassScope : IDisposable
		{
			private BusinessBase _target;

			public BypassScope(BusinessBase target)
			{
				_target = target;
				_target._bypassCount++;
			}

			public void Dispose()
			{
				if (_target != null)
					_target._bypassCount--;
				_target = null;
			}
		}
	}

	/// <summary>Registered managed properties per type.</summary>
	internal static class PropertyInfoManager
	{
		private static readonly Dictionary<Type, Dictionary<string, IPropertyInfo>> _registered = new();

		internal static string GetName(LambdaExpression lambda)
		{
			var body = lambda.Body is UnaryExpression unary ? unary.Operand : lambda.Body;
			return ((MemberExpression)body).Member.Name;
		}

		internal static PropertyInfo<P> Register<P>(Type owner, PropertyInfo<P> info)
		{
			lock (_registered)
			{
				if (!_registered.TryGetValue(owner, out var list))
					_registered[owner] = list = new Dictionary<string, IPropertyInfo>();
				list[info.Name] = info;
			}
			return info;
		}

		internal static IPropertyInfo Get(Type owner, string name)
		{
			for (var t = owner; t != null; t = t.BaseType)
			{
				RuntimeHelpers.RunClassConstructor(t.TypeHandle);
				lock (_registered)
				{
					if (_registered.TryGetValue(t, out var list) && list.TryGetValue(name, out var info))
						return info;
				}
			}
			return null;
		}
	}

	/// <summary>Conversions between a property's type and the type a caller reads or writes: operators, IConvertible, then text.</summary>
	internal static class Utilities
	{
		internal static P CoerceValue<P>(object value) => value is P p ? p : (P)CoerceValue(typeof(P), value);

		/// <summary>Empty value of a type: "" for string, a new instance for a creatable non-list class.</summary>
		internal static object EmptyValue(Type type)
		{
			if (type == typeof(string))
				return string.Empty;
			if (type.IsValueType)
				return Activator.CreateInstance(type);
			if (!type.IsAbstract && !typeof(IEnumerable).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
				return Activator.CreateInstance(type);
			return null;
		}

		private static bool IsSimple(Type type)
			=> type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);

		internal static object CoerceValue(Type type, object value)
		{
			if (value == null)
				return Nullable.GetUnderlyingType(type) == null ? EmptyValue(type) : null;
			var valueType = value.GetType();
			if (type.IsAssignableFrom(valueType))
				return value;
			var underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
				return CoerceValue(underlying, value);

			var operators = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
				.Concat(valueType.GetMethods(BindingFlags.Public | BindingFlags.Static))
				.Where(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.GetParameters().Length == 1)
				.OrderBy(m => m.GetParameters()[0].ParameterType == valueType ? 0 : 1)
				.ThenBy(m => m.Name == "op_Implicit" ? 0 : 1)
				.ToList();
			var direct = operators.FirstOrDefault(m => m.ReturnType == type && m.GetParameters()[0].ParameterType.IsAssignableFrom(valueType));
			if (direct != null)
				return direct.Invoke(null, new[] { value });

			if (type.IsEnum)
				return value is string s ? Enum.Parse(type, s, true) : Enum.ToObject(type, Convert.ToInt64(value));
			if (value is IConvertible && IsSimple(type))
			{
				if (value is string text && string.IsNullOrWhiteSpace(text))
					return EmptyValue(type);
				return Convert.ChangeType(value, type);
			}
			if (type == typeof(string))
				return value.ToString();

			var ctor = type.GetConstructor(new[] { valueType }) ?? type.GetConstructor(new[] { typeof(string) });
			if (ctor != null)
				return ctor.Invoke(new[] { ctor.GetParameters()[0].ParameterType == typeof(string) ? value.ToString() : value });
			var parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
			if (parse != null && parse.ReturnType == type)
				return parse.Invoke(null, new object[] { value.ToString() });

			// two steps through a simple type: value -> operator parameter, or operator result -> type
			var into = operators.FirstOrDefault(m => m.ReturnType == type && IsSimple(m.GetParameters()[0].ParameterType));
			if (into != null)
				return into.Invoke(null, new[] { CoerceValue(into.GetParameters()[0].ParameterType, value) });
			var outOf = operators.FirstOrDefault(m => IsSimple(m.ReturnType) && m.GetParameters()[0].ParameterType.IsAssignableFrom(valueType));
			if (outOf != null)
				return CoerceValue(type, outOf.Invoke(null, new[] { value }));
			throw new InvalidCastException($"Can not convert {valueType.FullName} to {type.FullName}.");
		}
	}

	/// <summary>Deep copy of an object graph, as a serialization round trip would give: shares metadata and non-serializable objects, drops event handlers.</summary>
	internal static class ObjectCloner
	{
		internal static object Clone(object source) => Copy(source, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));

		private static object Copy(object source, Dictionary<object, object> copies)
		{
			if (source == null || source is Delegate)
				return null;
			var type = source.GetType();
			// A reference type without [Serializable] is shared with the copy rather than copied.
			// A serialization clone in CSLA throws for such a type instead.
			if (type.IsPrimitive || type.IsEnum || source is string || source is MemberInfo || source is IPropertyInfo || source is Rules.IBusinessRule
				|| (!type.IsValueType && !type.IsArray && !type.IsDefined(typeof(SerializableAttribute), false)))
				return source;
			if (copies.TryGetValue(source, out var done))
				return done;
			if (source is Array array)
			{
				var arrayCopy = (Array)array.Clone();
				copies[source] = arrayCopy;
				if (array.Rank == 1 && !type.GetElementType().IsPrimitive)
					for (int i = 0; i < array.Length; i++)
						arrayCopy.SetValue(Copy(array.GetValue(i), copies), i);
				return arrayCopy;
			}
			var copy = RuntimeHelpers.GetUninitializedObject(type);
			copies[source] = copy;
			for (var t = type; t != null; t = t.BaseType)
				foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					field.SetValue(copy, Copy(field.GetValue(source), copies));
			return copy;
		}
	}
}

namespace Csla.Core.FieldManager
{
	/// <summary>Values of an object's managed properties, by property name.</summary>
	[Serializable]
	public class FieldDataManager
	{
		private readonly Type _ownerType;
		private readonly Dictionary<string, object> _values = new();

		internal FieldDataManager(Type ownerType) { _ownerType = ownerType; }

		public bool FieldExists(IPropertyInfo propertyInfo) => _values.ContainsKey(propertyInfo.Name);

		public IPropertyInfo GetRegisteredProperty(string propertyName) => PropertyInfoManager.Get(_ownerType, propertyName);

		internal object Read(IPropertyInfo propertyInfo)
		{
			if (_values.TryGetValue(propertyInfo.Name, out var value))
				return value;
			value = propertyInfo.DefaultValue ?? Utilities.EmptyValue(propertyInfo.Type);
			if (value != null && !propertyInfo.Type.IsValueType && value != propertyInfo.DefaultValue)
				_values[propertyInfo.Name] = value;
			return value;
		}

		internal void Load(IPropertyInfo propertyInfo, object value) => _values[propertyInfo.Name] = value;
	}
}
