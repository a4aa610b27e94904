/*
 * Two property attributes. CellInfoAttribute carries hints for showing and editing a property in
 * grids and forms, and TableRangeInfoAttribute names the section a child-list property goes in.
 */
using System;
using JALRATO.Helper;

namespace JALRATO.CORE.Annotation
{
    /// <summary>How a property is shown and edited in grids and forms.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CellInfoAttribute : Attribute
    {
        /// <summary>
        /// The first parameter has no p prefix, so the assignment needs this. to tell the property
        /// from the parameter. LookUpDataSource and Format are fixed here. DataType and ControlType
        /// can also be set as named arguments.
        /// </summary>
        public CellInfoAttribute(string LookUpDataSource = "", CellDataType pDataType = CellDataType.Undefined, string pFormat = "", CtrlType pControlType = CtrlType.Undefined)
        {
            this.LookUpDataSource = LookUpDataSource;
            DataType = pDataType;
            Format = pFormat;
            ControlType = pControlType;
        }

        public string LookUpDataSource { get; }
        public string Format { get; }
        public CellDataType DataType { get; set; }
        public CtrlType ControlType { get; set; }
        /// <summary>
        /// GroupName, Hidden and Tips have no constructor parameter and are set only by named
        /// arguments, as in [CellInfo(Hidden = true)].
        /// </summary>
        public string GroupName { get; set; }
        public bool Hidden { get; set; }
        public string Tips { get; set; }
    }

    /// <summary>Names the table range (section) a child-list property is shown in.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TableRangeInfoAttribute : Attribute
    {
        public TableRangeInfoAttribute(string pRangeName)
        {
            RangeName = pRangeName;
        }

        public string RangeName { get; }
    }
}
