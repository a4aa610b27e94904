/*
 * Carries the settings for one dialog: text and templates for the title and message, button
 * captions, a default value and a validator used by the prompt, extra arguments, a component type,
 * and a lazily created bag of arbitrary items. Dialog components read this object while rendering
 * and may fill in missing captions on it. RenderTitle and RenderMessage use a template when one is
 * set; otherwise they wrap the plain text in a span.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

using System;
using System.Collections.Generic;

namespace BlazorPlus
{
	public class UIDialogOption
	{
		Dictionary<object,object> _itemMap;
		/// <summary>
		/// Reading a missing key returns null, and so does reading before any item has been set.
		/// Assigning null removes the key and never creates the map, so null and absent are treated
		/// the same.
		/// </summary>
		public object this[object key]
		{
			get
			{
				if ( _itemMap == null )
					return null;
				if ( _itemMap.TryGetValue( key , out var ret ) )
					return ret;
				return null;
			}
			set
			{
				if ( _itemMap == null )
				{
					if ( value == null )
						return;
					_itemMap = new Dictionary<object , object>(); ;
				}
				if ( value == null )
					_itemMap.Remove( key );
				else
					_itemMap[key] = value;
			}
		}
		/// <summary>
		/// Returns the live dictionary rather than a copy, so edits show through the indexer. When
		/// createIfNotExists is false and nothing has been stored, it returns null.
		/// </summary>
		public Dictionary<object,object> GetItemMap(bool createIfNotExists)
		{
			if ( _itemMap == null )
			{
				if ( createIfNotExists == true )
					_itemMap = new Dictionary<object , object>();
			}
			return _itemMap;
		}
		string _icon;
		/// <summary>
		/// 弹出框左侧图标名称，不设置则使用默认值，请用 https://tabler-icons.io/
		/// 设置后前缀会自动加上：ti-
		/// </summary>
		public string IconName
		{
			get
			{
				return _icon;
			}
			set
			{
				_icon = value;
			}
		}
		string title;
		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
			}
		}

		string message;
		public string Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}

		RenderFragment _TitleTemplate;
		public RenderFragment TitleTemplate
		{
			get
			{
				return _TitleTemplate;
			}
			set
			{
				_TitleTemplate = value;
			}
		}

		RenderFragment _MessageTemplate;
		public RenderFragment MessageTemplate
		{
			get
			{
				return _MessageTemplate;
			}
			set
			{
				_MessageTemplate = value;
			}
		}

		/// <summary>
		/// A custom TitleTemplate wins outright. Otherwise Title is shown in a span with
		/// white-space:pre, so line breaks and repeated spaces in the text are kept.
		/// </summary>
		public RenderFragment RenderTitle()
		{
			if ( TitleTemplate != null )
				return TitleTemplate;
			return builder =>
			{
				builder.OpenElement( 1 , "span" );
				builder.AddAttribute( 2 , "style" , "white-space:pre" );
				builder.AddAttribute( 3 , "class" , "blazorplus-title" );
				builder.AddContent( 4 , Title );
				builder.CloseElement();
			};
		}

		/// <summary>
		/// Makes the same choice as RenderTitle, but for the message, using the blazorplus-message
		/// class.
		/// </summary>
		public RenderFragment RenderMessage()
		{
			if ( MessageTemplate != null )
				return MessageTemplate;
			return builder =>
			{
				builder.OpenElement( 1 , "span" );
				builder.AddAttribute( 2 , "style" , "white-space:pre" );
				builder.AddAttribute( 3 , "class" , "blazorplus-message" );
				builder.AddContent( 4 , Message );
				builder.CloseElement();
			};
		}

		UIDialogOptionActionType _okType;
		public UIDialogOptionActionType OKType
		{
			get
			{
				return _okType;
			}
			set
			{
				_okType = value;
			}
		}

		string _okText;
		public string OKText
		{
			get
			{
				return _okText;
			}
			set
			{
				_okText = value;
			}
		}
		string _cancelText;
		public string CancelText
		{
			get
			{
				return _cancelText;
			}
			set
			{
				_cancelText = value;
			}
		}

		bool _mustClickButton;
		/// <summary>
		/// 绑定此弹出窗口必须点击按钮到嵌入的Blazor组件
		/// </summary>
		public bool MustClickButton
		{
			get
			{
				return _mustClickButton;
			}
			set
			{
				_mustClickButton = value;
			}
		}

		/// <summary>
		/// The prompt dialog passes this through Convert.ToString to get its starting text, so a
		/// null default gives an empty input.
		/// </summary>
		object _defaultValue;
		public object DefaultValue
		{
			get
			{
				return _defaultValue;
			}
			set
			{
				_defaultValue = value;
			}
		}
		/// <summary>
		/// Receives the current text as an object. When set, it alone decides whether OK is enabled
		/// in the prompt, replacing the non-blank check.
		/// </summary>
		Func<object,bool> _ValueValidator;
		public Func<object,bool> ValueValidator
		{
			get
			{
				return _ValueValidator;
			}
			set
			{
				_ValueValidator = value;
			}
		}

		object[] _Arguments;
		/// <summary>
		/// 这个参数用于向动态组件传递额外的参数
		/// </summary>
		public object[] Arguments
		{
			get
			{
				return _Arguments;
			}
			set
			{
				_Arguments = value;
			}
		}

		Type _ComponentType;
		/// <summary>
		/// 如果这个参数不是null则以此类型为组件显示对话框
		/// </summary>
		public Type ComponentType
		{
			get
			{
				return _ComponentType;
			}
			set
			{
				_ComponentType = value;
			}
		}
	}
}
