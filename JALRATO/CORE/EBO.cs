using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Csla;
using Csla.Core;
using JALRATO.Helper;
using JALRATO.Interfaces;
using JALRATO.SmartData;

namespace JALRATO.CORE
{
    /// <summary>
    /// Base of the editable business objects: a Csla business object that is IEditable, with its class schema
    /// and the database form of its SmartData properties.
    /// </summary>
    [Serializable]
    public abstract class EBO<T> : BusinessBase<T>, IEditable where T : EBO<T>
    {
        /// <summary>True while the object is being deserialized (property-change handlers then do nothing).</summary>
        [NonSerialized]
        protected bool _isDeserializing;

        /// <summary>The schema fields of T (from the [Rule], [CellInfo] and [DataObjectField] attributes).</summary>
        protected static Dictionary<string, Field> _fieldList => ClassSchema<T>._fieldList;

        /// <summary>True while the object is deserialized or inside a BypassPropertyChecks scope.</summary>
        protected bool DeserializingOrBypassPropertyChecks => _isDeserializing || IsBypassingPropertyChecks;

        [OnDeserializing]
        private void OnDeserializingEBO(StreamingContext context) => _isDeserializing = true;

        [OnDeserialized]
        private void OnDeserializedEBO(StreamingContext context) => _isDeserializing = false;

        /// <summary>The database value of a property: SmartDate -> int yyyyMMdd, SmartTime/SmartPeriod/SmartDuration/SmartInt32 -> int, SmartFloat -> decimal.</summary>
        protected object ReadPropertyConvert(IPropertyInfo propertyInfo)
        {
            object value = ReadProperty(propertyInfo);
            switch (value)
            {
                case SmartDate d: return d.DBValueInt;
                case SmartTime t: return t.DBValue;
                case SmartPeriod p: return (int)p;
                case SmartDuration du: return du.DBValue;
                case SmartInt32 i: return i.Int;
                case SmartFloat f: return f.Float;
                default: return value;
            }
        }

        /// <summary>Saves through the business object's own public SaveBOAsync; one without it is saved through the data portal.</summary>
        async Task<IEditable> IEditable.SaveBOAsync()
        {
            MethodInfo save = GetType().GetMethod("SaveBOAsync", BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes);
            if (save == null)
                return await SaveAsync();
            object result = save.Invoke(this, null);
            if (result is Task<IEditable> edited)
                return await edited;
            await (Task)result;
            return (IEditable)result.GetType().GetProperty("Result")?.GetValue(result);
        }
    }
}
