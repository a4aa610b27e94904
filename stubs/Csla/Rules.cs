// Stand-in for CSLA .NET (not served here), written for this project: business rules, the safe data reader, the data mapper and the namespaces the business objects import.
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using Csla.Core;

namespace Csla.Rules
{
	public interface IBusinessRule
	{
		IPropertyInfo PrimaryProperty { get; }

		/// <summary>Returns the broken-rule message for the property value, or null when the rule holds.</summary>
		string Execute(object value);
	}

	/// <summary>Rules of an object: registered once per type through AddBusinessRules, broken rules kept per object.</summary>
	[Serializable]
	public class BusinessRules
	{
		private static readonly Dictionary<Type, List<IBusinessRule>> _typeRules = new();
		private readonly Core.BusinessBase _target;
		private readonly Dictionary<IBusinessRule, string> _broken = new();

		internal BusinessRules(Core.BusinessBase target) { _target = target; }

		internal bool IsValid => _broken.Count == 0;

		private List<IBusinessRule> TypeRules()
		{
			lock (_typeRules)
			{
				if (!_typeRules.TryGetValue(_target.GetType(), out var rules))
				{
					_typeRules[_target.GetType()] = rules = new List<IBusinessRule>();
					_target.RunAddBusinessRules();
				}
				return rules;
			}
		}

		public void AddRule(IBusinessRule rule) => TypeRules().Add(rule);

		/// <summary>Runs every rule of the object; returns the names of the properties checked.</summary>
		public List<string> CheckRules() => Check(null);

		internal List<string> CheckRules(IPropertyInfo property) => Check(property);

		private List<string> Check(IPropertyInfo property)
		{
			var checkedProperties = new List<string>();
			foreach (var rule in TypeRules().ToArray())
			{
				if (property != null && rule.PrimaryProperty.Name != property.Name)
					continue;
				var message = rule.Execute(_target.ReadValue(rule.PrimaryProperty));
				if (message == null)
					_broken.Remove(rule);
				else
					_broken[rule] = message;
				if (!checkedProperties.Contains(rule.PrimaryProperty.Name))
					checkedProperties.Add(rule.PrimaryProperty.Name);
			}
			return checkedProperties;
		}
	}

	[Serializable]
	public class ValidationException : Exception
	{
		public ValidationException(string message) : base(message) { }
	}
}

namespace Csla.Rules.CommonRules
{
	/// <summary>The property value must not be empty.</summary>
	public class Required : IBusinessRule
	{
		public Required(IPropertyInfo primaryProperty) { PrimaryProperty = primaryProperty; }

		public IPropertyInfo PrimaryProperty { get; }

		public string Execute(object value) => string.IsNullOrWhiteSpace(value?.ToString()) ? PrimaryProperty.FriendlyName + " required" : null;
	}

	/// <summary>The property value (as text, null as "") must match the regular expression.</summary>
	public class RegExMatch : IBusinessRule
	{
		private readonly Regex _regex;

		public RegExMatch(IPropertyInfo primaryProperty, string expression)
		{
			PrimaryProperty = primaryProperty;
			_regex = new Regex(expression);
		}

		public IPropertyInfo PrimaryProperty { get; }

		public string Execute(object value) => _regex.IsMatch(value?.ToString() ?? string.Empty) ? null : PrimaryProperty.FriendlyName + " does not match regular expression";
	}
}

namespace Csla.Data
{
	/// <summary>Reads columns by name; database nulls come back as empty values.</summary>
	public class SafeDataReader : IDisposable
	{
		private readonly IDataReader _dataReader;

		public SafeDataReader(IDataReader dataReader) { _dataReader = dataReader; }

		public bool Read() => _dataReader.Read();

		public bool NextResult() => _dataReader.NextResult();

		private T Get<T>(string name, Func<int, T> getter, T empty)
		{
			int i = _dataReader.GetOrdinal(name);
			return _dataReader.IsDBNull(i) ? empty : getter(i);
		}

		public string GetString(string name) => Get(name, _dataReader.GetString, string.Empty);
		public int GetInt32(string name) => Get(name, _dataReader.GetInt32, 0);
		public decimal GetDecimal(string name) => Get(name, _dataReader.GetDecimal, 0m);
		public DateTime GetDateTime(string name) => Get(name, _dataReader.GetDateTime, DateTime.MinValue);
		public Guid GetGuid(string name) => Get(name, _dataReader.GetGuid, Guid.Empty);

		public void Dispose() => _dataReader.Dispose();
	}

	/// <summary>Copies dictionary entries onto the same-named public properties of an object.</summary>
	public static class DataMapper
	{
		public static void Map(Dictionary<string, object> source, object target, params string[] ignoreList) => Map(source, target, false, ignoreList);

		public static void Map(Dictionary<string, object> source, object target, bool suppressExceptions, params string[] ignoreList)
		{
			foreach (var item in source)
			{
				if (Array.IndexOf(ignoreList, item.Key) >= 0)
					continue;
				try
				{
					var property = target.GetType().GetProperty(item.Key, BindingFlags.Public | BindingFlags.Instance)
						?? throw new ArgumentException($"Property {item.Key} not found on {target.GetType().FullName}.");
					property.SetValue(target, Utilities.CoerceValue(property.PropertyType, item.Value));
				}
				catch (Exception) when (suppressExceptions) { }
			}
		}
	}
}

// Namespaces the business objects import without using anything from them.
namespace Csla.DataPortalClient { internal static class NamespaceMarker { } }
namespace Csla.Security { internal static class NamespaceMarker { } }
namespace Csla.Serialization.Mobile { internal static class NamespaceMarker { } }
namespace Csla.Threading { internal static class NamespaceMarker { } }
