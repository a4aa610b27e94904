/*
 * Holds display settings for items of type T: CSS text, field lists and their format, text and
 * HTML getter delegates, render-fragment options, and render callbacks. Each getter returns the
 * locally set value or, when that is null, asks the parent template. A chain of templates
 * therefore inherits each setting from the nearest ancestor that set it, and setting a property
 * back to null restores inheritance.
 */
using System;

using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using static System.Net.Mime.MediaTypeNames;

namespace BlazorPlus.Runtime
{
	public class PlusTemplateBase<T>
	{
		string _fields , _format,_csstext;
		Func<T , string> _getTextHandler;
		Func<T , string> _getHtmlHandler;
		Action<T , PlusControl> _renderHandler;
		Action<T , PlusControl> _renderComplete;
		string _renderFragmentTagName;
		string _renderFragmentCssClass;
		string _renderFragmentCssText;
		RenderFragment<T> _renderFragment;

		/// <summary>
		/// Null for a root template; lookups stop there and yield null.
		/// </summary>
		PlusTemplateBase<T> _parent;

		public PlusTemplateBase()
		{
		}
		public PlusTemplateBase(PlusTemplateBase<T> parent)
		{
			_parent = parent;
		}
		public event EventHandler<PlusEventArgs> Click;
		/// <summary>
		/// Unlike the other settings, click handlers are combined rather than overridden. When both
		/// are set, the result is this.Click followed by the parent's handler, and the parent's
		/// handler recurses up the chain in the same way. When only one is set, that one is
		/// returned; when neither is set, the result is null.
		/// </summary>
		public EventHandler<PlusEventArgs> ClickHandler => this.Click == null ?
			_parent?.ClickHandler : (_parent?.ClickHandler ?? null) == null ? this.Click : this.Click + _parent.ClickHandler;
		public string CssText
		{
			get
			{
				return _csstext ?? _parent?.CssText;
			}
			set
			{
				this._csstext = value;
			}
		}
		public string Fields
		{
			get
			{
				return _fields ?? _parent?.Fields;
			}
			set
			{
				this._fields = value;
			}
		}
		public string FieldsFormat
		{
			get
			{
				return _format ?? _parent?.FieldsFormat;
			}
			set
			{
				this._format = value;
			}
		}
		public Func<T,string> GetTextHandler
		{
			get
			{
				return _getTextHandler ?? _parent?.GetTextHandler;
			}
			set
			{
				this._getTextHandler = value;
			}
		}
		public Func<T,string> GetHtmlHandler
		{
			get
			{
				return _getHtmlHandler ?? _parent?.GetHtmlHandler;
			}
			set
			{
				this._getHtmlHandler = value;
			}
		}
		public string RenderFragmentTagName
		{
			get
			{
				return _renderFragmentTagName ?? _parent?.RenderFragmentTagName;
			}
			set
			{
				this._renderFragmentTagName = value;
			}
		}
		public string RenderFragmentCssClass
		{
			get
			{
				return _renderFragmentCssClass ?? _parent?.RenderFragmentCssClass;
			}
			set
			{
				this._renderFragmentCssClass = value;
			}
		}
		public string RenderFragmentCssText
		{
			get
			{
				return _renderFragmentCssText ?? _parent?.RenderFragmentCssText;
			}
			set
			{
				this._renderFragmentCssText = value;
			}
		}

		public RenderFragment<T> RenderFragment
		{
			get
			{
				return _renderFragment ?? _parent?.RenderFragment;
			}
			set
			{
				this._renderFragment = value;
			}
		}
		public Action<T,PlusControl> RenderHandler
		{
			get
			{
				return _renderHandler ?? _parent?.RenderHandler;
			}
			set
			{
				this._renderHandler = value;
			}
		}

		public Action<T , PlusControl> RenderComplete
		{
			get
			{
				return _renderComplete ?? _parent?.RenderComplete;
			}
			set
			{
				this._renderComplete = value;
			}
		}
	}
}
