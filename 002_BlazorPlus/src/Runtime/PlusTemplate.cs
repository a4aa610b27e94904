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
		Func<T , string> _gth;
		Func<T , string> _ghh;
		Action<T , PlusControl> _rh;
		Action<T , PlusControl> _rc;
		string _rftn;
		string _rfcc;
		string _rfct;
		RenderFragment<T> _grf;

		PlusTemplateBase<T> _parent;

		public PlusTemplateBase()
		{
		}
		public PlusTemplateBase(PlusTemplateBase<T> parent)
		{
			_parent = parent;
		}
		public event EventHandler<PlusEventArgs> Click;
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
				return _gth ?? _parent?.GetTextHandler;
			}
			set
			{
				this._gth = value;
			}
		}
		public Func<T,string> GetHtmlHandler
		{
			get
			{
				return _ghh ?? _parent?.GetHtmlHandler;
			}
			set
			{
				this._ghh = value;
			}
		}
		public string RenderFragmentTagName
		{
			get
			{
				return _rftn ?? _parent?.RenderFragmentTagName;
			}
			set
			{
				this._rftn = value;
			}
		}
		public string RenderFragmentCssClass
		{
			get
			{
				return _rfcc ?? _parent?.RenderFragmentCssClass;
			}
			set
			{
				this._rfcc = value;
			}
		}
		public string RenderFragmentCssText
		{
			get
			{
				return _rfct ?? _parent?.RenderFragmentCssText;
			}
			set
			{
				this._rfct = value;
			}
		}

		public RenderFragment<T> RenderFragment
		{
			get
			{
				return _grf ?? _parent?.RenderFragment;
			}
			set
			{
				this._grf = value;
			}
		}
		public Action<T,PlusControl> RenderHandler
		{
			get
			{
				return _rh ?? _parent?.RenderHandler;
			}
			set
			{
				this._rh = value;
			}
		}

		public Action<T , PlusControl> RenderComplete
		{
			get
			{
				return _rc ?? _parent?.RenderComplete;
			}
			set
			{
				this._rc = value;
			}
		}
	}
}
