/*
 * Holds a data item (a CSV row or JSON item object) and its text, plus a dictionary of extra
 * values keyed by arbitrary objects. The dictionary is created on the first non-null store. Every
 * typed property below goes through the object indexer, each using its own private static key
 * object that outside code cannot name. Storing null removes an entry, so an item with no extras
 * never allocates a dictionary.
 */
using System;
using System.Collections.Generic;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components;

namespace BlazorPlus
{
	/// <summary>
	///  Base class of data items with extended properties.
	/// </summary>
	public class BlazorBaseItem
	{
		//============================================================
		//	Fields of property
		//============================================================
		private object	mo_dataitem;		//	Object of CSV row or JSON item
		private string	ms_Text;
		/// <summary>
		/// Created on demand by the indexer setter; null means no extra value has been stored yet.
		/// </summary>
		private Dictionary<object, object>	mtable_extra;

		/// <summary>
		///  CSV Row or JSON Item data
		/// </summary>
		public object DateItem
		{
			get{ return mo_dataitem; }
			set{ mo_dataitem = value;}
		}
		/// <summary>
		///  Extra item data of string type, like as CSV cell text.
		/// </summary>
		public string Text
		{
			get{ return ms_Text; }
			set{ ms_Text = value;}
		}

		/// <summary>
		/// Each key is a distinct object instance compared by reference, so the entries of
		/// different properties stay apart even though they share one dictionary.
		/// </summary>
		private static	object ExtraKey_IsChecked				= new object();
		private static	object ExtraKey_IsVisible				= new object();
		private static	object ExtraKey_HtmlCode				= new object();
		private static	object ExtraKey_Tooltip					= new object();
		private static	object ExtraKey_Item					= new object();
		private static	object ExtraKey_Category				= new object();
		private static	object ExtraKey_Info					= new object();
		private static	object ExtraKey_Comment					= new object();
		private static	object ExtraKey_URLLink					= new object();
		private static	object ExtraKey_Text					= new object();
		private static	object ExtraKey_Mode					= new object();
		private static	object ExtraKey_State					= new object();
		private static	object ExtraKey_StringValue				= new object();
		private static	object ExtraKey_Int32Value				= new object();
		private static	object ExtraKey_BooleanValue			= new object();

		/// <summary>
		///  Get extended property value of object type, or set extended property.
		/// </summary>
		/// <param name="key">Property key</param>
		/// <returns>Property value</returns>
		public object this[object key]
		{
			// Returns null both for a missing key and when no dictionary exists yet, so a caller
			// cannot tell an absent entry from a null value; null itself is never stored.
			get
			{
				if (this.mtable_extra == null)
					return null;
				object result;
				if ( this.mtable_extra.TryGetValue( key, out result ) )
					return result;
				return null;
			}
			// Null acts as delete: it removes the key, and on an item without a dictionary it
			// returns before allocating one.
			set
			{
				if ( this.mtable_extra == null )
				{
					if ( value == null )
						return;
					this.mtable_extra = new Dictionary<object, object>();
				}
				if ( value == null )
					this.mtable_extra.Remove( key );
				else
					this.mtable_extra[key] = value;
			}
		}
		public bool IsChecked
		{
			// Checked is encoded as the presence of a non-null marker entry; unchecking removes
			// the entry, so a fresh item reports false.
			get	{ return this[ExtraKey_IsChecked]!=null; }
			set	{ this[ExtraKey_IsChecked] = value ? "" : (object)null; }
		}
		public bool IsVisible
		{
			// Inverted encoding: the marker entry means hidden, so a fresh item with no entry
			// reports visible.
			get	{ return this[ExtraKey_IsVisible]==null; }
			set	{ this[ExtraKey_IsVisible] = value ? (object)null : ""; }
		}
		public string HtmlCode
		{
			get	{ return (string)this[ExtraKey_HtmlCode]; }
			set	{ this[ExtraKey_HtmlCode] = value; }
		}
		public string Tooltip
		{
			get	{ return (string)this[ExtraKey_Tooltip]; }
			set	{ this[ExtraKey_Tooltip] = value; }
		}
		public object ExtraObject
		{
			get	{ return this[ExtraKey_Item]; }
			set	{ this[ExtraKey_Item] = value; }
		}
		public string ExtraCategory
		{
			get	{ return (string)this[ExtraKey_Category]; }
			set	{ this[ExtraKey_Category] = value; }
		}
		public string ExtraInfo
		{
			get	{ return (string)this[ExtraKey_Info]; }
			set	{ this[ExtraKey_Info] = value; }
		}
		public string ExtraComment
		{
			get	{ return (string)this[ExtraKey_Comment]; }
			set	{ this[ExtraKey_Comment] = value; }
		}
		public string ExtraLink
		{
			get	{ return (string)this[ExtraKey_URLLink]; }
			set	{ this[ExtraKey_URLLink] = value; }
		}
		public string ExtraText
		{
			get	{ return (string)this[ExtraKey_Text]; }
			set	{ this[ExtraKey_Text] = value; }
		}
		public string ExtraMode
		{
			get	{ return (string)this[ExtraKey_Mode]; }
			set	{ this[ExtraKey_Mode] = value; }
		}
		public string ExtraState
		{
			get	{ return (string)this[ExtraKey_State]; }
			set	{ this[ExtraKey_State] = value; }
		}
		public string ExtraStringValue
		{
			get	{ return (string)this[ExtraKey_StringValue]; }
			set	{ this[ExtraKey_StringValue] = value; }
		}
		public int? ExtraInt32Value
		{
			// Boxed int values stored by the setter unbox back through the nullable cast, and a
			// missing entry yields null.
			get	{ return (int?)this[ExtraKey_Int32Value]; }
			set	{ this[ExtraKey_Int32Value] = value; }
		}
		public bool? ExtraBooleanValue
		{
			get	{ return (bool?)this[ExtraKey_BooleanValue]; }
			set	{ this[ExtraKey_BooleanValue] = value; }
		}
	
	}
}
