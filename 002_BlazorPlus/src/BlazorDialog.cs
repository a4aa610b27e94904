/*
 * Renders a dialog div that stays empty until a Show method chooses the content: a component type,
 * a render fragment wrapped in ComponentWrap, or a component resolved from a route URL, optionally
 * inside a layout. Each Show stores that choice, drops any earlier instance and rerenders; the
 * created component is captured and passed to the optional callback. After rendering, session
 * script functions initialize the element and, once per show, register a back handler whose client
 * event runs CancelHandler or closes. Close, the delayed close of CloseAnimate and Dispose clear
 * this state and release the .NET reference script calls through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Routing;

namespace BlazorPlus
{
	/// <summary>
	///  UI "div" element.
	///  Such as dialog box or marking area.
	/// </summary>
	public sealed class BlazorDialog:ComponentBase,IDisposable
	{
		//============================================================
		//	Fields of Session property
		//============================================================
		private BlazorSession session;

		/// <summary>
		/// Exposes the base class's protected rerender request so code holding the dialog can
		/// refresh it.
		/// </summary>
		public void StateHasChanged()
		{
			base.StateHasChanged();
		}


		//============================================================
		//	Session parameters property
		//============================================================
		[Inject]
		public BlazorSession Session
		{
			get{ return session; }
			set{ session = value; }
		}


		//============================================================
		//	CSS class parameters property
		//============================================================
		private string cssClass;

		[Parameter]
		public string CssClass
		{
			get{ return cssClass; }
			set{ cssClass=value; }
		}

		public void SetCssClass(string val)
		{
			CssClass = val;
		}

		//============================================================
		//	CSS text parameters property
		//============================================================
		private string cssText;

		[Parameter]
		public string CssText
		{
			get{ return cssText; }
			set{ cssText=value; }
		}

		public void SetCssText(string val)
		{
			CssText = val;
		}

		//============================================================
		//	Additional property attributes
		//============================================================
		private Dictionary<string, object> attributes;

		[Parameter(CaptureUnmatchedValues = true)]
		public Dictionary<string, object> AdditionAttributes
		{
			get{ return attributes; }
			set{ attributes=value; }
		}

		//============================================================
		//	Child content
		//============================================================
		private RenderFragment childContent;

		[Parameter]
		public RenderFragment ChildContent
		{
			get{ return childContent; }
			set{ childContent=value; }
		}

		public void SetChildContent( RenderFragment content )
		{
			ChildContent = content;
		}

		//============================================================
		//	Element ID
		//============================================================
		private static long _nextId;
		/// <summary>
		/// A process-wide counter incremented atomically gives every instance its own id, even
		/// across threads; e.g. the first dialog created gets BlazorDialog_1. This id ties the
		/// instance to its script calls.
		/// </summary>
		private readonly string _elementId = "BlazorDialog_" + Interlocked.Increment(ref _nextId);

		public string ElementId => _elementId;

		//============================================================
		//	BuildRenderTree
		//============================================================
		Type	componentType;
		BlazorRouteMatch routeData;
		Type	layoutType;

		protected override void BuildRenderTree( RenderTreeBuilder builder )
		{
			// Nothing is rendered while no content is chosen, so a closed dialog has no element in
			// the page.
			if (componentType==null)
				return;

			//  Outer HTML div element
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "id", ElementId);

			// A layout passed to Show takes priority; otherwise the routed component's
			// LayoutAttribute, if present, supplies one.
			var layoutType=this.layoutType;
			if ( layoutType==null && routeData?.ComponentType != null )
			{
				object[] attrs=routeData.ComponentType.GetCustomAttributes( typeof(LayoutAttribute), true );
				if ( attrs != null && attrs.Length>0 )
				{
					LayoutAttribute	attr = (LayoutAttribute)attrs[0];
					if (attr.LayoutType != null)
						layoutType = attr.LayoutType;
				}
			}

			//  class
			var classes=new List<string>();

			// Example: CssClass x, layout MainLayout and routed component Home give the classes
			// BlazorDialog x BlazorDialog-WithLayout BlazorDialog-MainLayout BlazorDialog-Home.
			// The wrapper type itself never adds a class.
			classes.Add("BlazorDialog");
			if (CssClass != null)
				classes.Add(CssClass);


			if ( layoutType!=null )
			{
				classes.Add("BlazorDialog-WithLayout");
				classes.Add("BlazorDialog-"+layoutType.Name);
			}
			if ( routeData!=null )
			{
				Type	ctype=routeData.ComponentType;
				if (ctype!=null)
					classes.Add("BlazorDialog-"+ctype.Name);
			}
			else if ( componentType!=null && componentType!=typeof(ComponentWrap) )
				classes.Add("BlazorDialog-"+componentType.Name);


			builder.AddAttribute(2, "class", string.Join(" ", classes.ToArray()));
			// The element starts hidden by inline style; CssText follows that declaration, so a
			// display rule in CssText overrides it by CSS order.
			builder.AddAttribute(3, "style", "display:none;"+CssText);
			if ( AdditionAttributes != null )
				builder.AddMultipleAttributes(4, AdditionAttributes);

			// Cascades the dialog itself so components inside it, including the layout, can
			// receive it.
			builder.OpenComponent<CascadingValue<BlazorDialog>>(5);
			builder.AddAttribute(6, "Value", this);

			if ( layoutType != null )
			{
				// The layout receives the actual content as its Body fragment.
				builder.AddAttribute( 7, "ChildContent", (RenderFragment)((builder2)=>
				{
					builder2.OpenComponent(0, layoutType);
					builder2.AddAttribute(1, "Body",(RenderFragment)RenderComponent);
					builder2.CloseComponent();
				}));
			}
			else
				builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderComponent);

			builder.CloseComponent();
			builder.CloseElement();
		}

		private void RenderComponent(RenderTreeBuilder builder)
		{
			// Routed content is rendered by the route match, which reports the created component
			// through the same capture path.
			if ( routeData != null )
			{
				routeData.Render( builder, 0, RenderSetCreated );
				return;
			}
			if (componentType != null )
			{
				builder.OpenComponent( 0, componentType );
				// Only the wrapper gets a ChildContent parameter, taken from the fragment stored
				// by the last Show.
				if ( componentType==typeof(ComponentWrap) )
					builder.AddAttribute( 1, "ChildContent", componentWrap );
				builder.AddComponentReferenceCapture(2, ComponentSetCreated);
				builder.CloseComponent();
			}
		}

		private void RenderSetCreated( object component )
		{
			ComponentSetCreated( component );
		}


		//============================================================
		//	OnAfterRender
		//============================================================

		internal static bool ReloadedByOpenedOrReload;

		private bool bInited = false;
		protected override void OnAfterRender(bool firstRender)
		{
			if (componentType == null)
				return;
			// The reference is created once and kept in the session's disposable queue until
			// released; while it is held, later renders pass null to BlazorPlus_Init.
			DotNetObjectReference<BlazorDialog>	dotNetRef = dotNetRefNode!=null ? null : DotNetObjectReference.Create(this);
			if (dotNetRef!=null)
				dotNetRefNode = Session.QueueDisposable( dotNetRef );
			Session.InvokeFunction( "BlazorPlus_Init", ElementId, dotNetRef );

			// bInited is reset by every Show and by popBackState, so the back handler is pushed
			// once per shown content rather than on every render.
			if (!bInited)
			{
				bInited = true;
				string onmode = null;
				if ( routeData != null )
					onmode = routeData.BrowserbackMode;

				string reloadkey="param";
				// The static flag is consumed by the first dialog to initialize after it is set,
				// which alone sends the reload key; the flag then resets for all instances.
				if (ReloadedByOpenedOrReload)
				{
					reloadkey = "reload";
					ReloadedByOpenedOrReload = false;
				}
				Session.InvokeFunction( "BlazorPlus_PushBackHandler", ElementId,
						"_BlazorDialog_OnClientEvent", reloadkey, onmode);
				
			}
		}

		[JSInvokableAttribute]
		public void _BlazorDialog_OnClientEvent(string param, string mode)
		{
			if ( CancelHandler!=null )
			{
				CancelHandler( mode );
			}
			else
				Close();
		}

		//============================================================
		//	Child component
		//============================================================
		private object componentObject;
		
		public object Component
		{
			get{ return componentObject; }
			private set{ componentObject = value; }
		}

		private void ComponentSetCreated(object a)
		{
			// Stores the instance before running the callback, because the callbacks built in Show
			// read Component.
			Component = a;
			if (handleCreated!=null)
				handleCreated();
		}

		private Action handleCreated;

		private Action<string> cancelHandler;

		public Action<string> CancelHandler
		{
			get{ return cancelHandler; }
			set{ cancelHandler = value; }
		}


		//============================================================
		//	Show (ChildContent Content)
		//============================================================

		private void popBackState()
		{
			// Pops only when a back handler was pushed, which keeps pushes and pops paired.
			if (bInited)
			{
				bInited=false;
				Session.InvokeFunction("BlazorPlus_PopBack", ElementId);
			}
		}

		private void checkLayoutType( Type LayoutType )
		{
			// Clearing the token cancels any pending CloseAnimate timer, since every Show path
			// starts here.
			closeToken = null;
			// Throws ArgumentException for a layout that does not derive from LayoutComponentBase,
			// before any state changes.
			if ( LayoutType!=null && !LayoutType.IsSubclassOf(typeof(LayoutComponentBase)) )
				throw new ArgumentException(LayoutType.FullName+" does not inherit LayoutComponentBase");
		}

		public void ShowChildContent( Action handleCreated=null )
		{
			ShowChildContent( null, handleCreated );
		}

		RenderFragment componentWrap;

		/// <summary>
		///  Show dialog with its ChildContent.
		/// </summary>
		/// <param name="layoutType"></param>
		/// <param name="handleCreated"></param>
		public void ShowChildContent( Type layoutType, Action handleCreated=null )
		{
			checkLayoutType(layoutType);
			// If content is already shown, its back entry is popped and the old instance is
			// dropped before the new choice is stored.
			if (componentObject != null)
			{
				popBackState();
				componentObject = null;
			}
			this.componentType = typeof(ComponentWrap);
			this.routeData = null;
			this.layoutType = layoutType;
			// Takes a snapshot of the current ChildContent parameter; a later change to that
			// parameter is not shown until the next ShowChildContent.
			this.componentWrap = ChildContent;
			this.handleCreated = handleCreated;
			this.bInited = false;		//  Reinit
			StateHasChanged();
		}

		/// <summary>
		///  Show dialog a block of RenderFragment
		/// </summary>
		/// <param name="content"></param>
		/// <param name="handleCreated"></param>
		public void Show( RenderFragment content, Action handleCreated=null )
		{
			ShowWithLayout( content, null, handleCreated );
		}

		/// <summary>
		///  Show dialog a block of RenderFragment with layout.
		/// </summary>
		/// <param name="content"></param>
		/// <param name="layoutType"></param>
		/// <param name="handleCreated"></param>
		public void ShowWithLayout( RenderFragment content, Type layoutType, Action handleCreated=null )
		{
			checkLayoutType(layoutType);
			if (componentObject != null)
			{
				popBackState();
				componentObject = null;
			}
			this.componentType = typeof(ComponentWrap);
			this.routeData = null;
			this.layoutType = layoutType;
			this.componentWrap = content;
			this.handleCreated = handleCreated;
			this.bInited = false;		//  Reinit
			StateHasChanged();
		}

		/// <summary>
		///  Show dialog a ComponentBase.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="handleCreated"></param>
		public void Show( Type type, Action<object> handleCreated=null )
		{
			ShowWithLayout( type, null, handleCreated );
		}

		public void ShowWithLayout( Type type, Type layoutType, Action<object> handleCreated=null )
		{
			checkLayoutType(layoutType);
			if (componentObject != null)
			{
				popBackState();
				componentObject = null;
			}
			this.componentType = type;
			this.routeData = null;
			this.layoutType = layoutType;
			// The untyped callback is wrapped so it receives the captured component once it
			// exists.
			if (handleCreated==null)
				this.handleCreated = null;
			else
				this.handleCreated = ()=>handleCreated(Component);
			this.bInited = false;		//  Reinit
			StateHasChanged();
		}

		public void Show<T>( Action<T> handleCreated=null ) where T:ComponentBase
		{
			ShowWithLayout<T>(null, handleCreated);
		}

		public void ShowWithLayout<T>( Type layoutType, Action<T> handleCreated=null ) where T:ComponentBase
		{
			checkLayoutType(layoutType);
			if (componentObject != null)
			{
				popBackState();
				componentObject = null;
			}
			this.componentType = typeof(T);
			this.routeData = null;
			this.layoutType = layoutType;
			if (handleCreated==null)
				this.handleCreated = null;
			else
				this.handleCreated = ()=>handleCreated( (T)Component );
			this.bInited = false;		//  Reinit
			StateHasChanged();
		}


		/// <summary>
		///  BlazorDialog dispayed with routed URL
		/// </summary>
		public void Show( string routeurl, Action<object> handleCreated=null )
		{
			ShowWithLayout(routeurl, null, handleCreated);
		}

		public void ShowWithLayout( string routeurl, Type layoutType, Action<object> handleCreated=null )
		{
			checkLayoutType(layoutType);
			if (componentObject != null)
			{
				popBackState();
				componentObject = null;
			}
			this.componentType = typeof(ComponentWrap);
			// The route is resolved here, at show time. The wrapper type only marks that content
			// is chosen, while RenderComponent renders the routed component instead.
			this.routeData = BlazorRouteMatch.Create(routeurl);
			this.layoutType = layoutType;
			if (handleCreated==null)
				this.handleCreated = null;
			else
				this.handleCreated = ()=>handleCreated(Component);
			this.bInited = false;		//  Reinit
			StateHasChanged();
		}


		/// <summary>
		/// Hide dialog with animate
		/// </summary>
		/// <param name="animateCssClass">Name of animate CSS class</param>
		/// <param name="delayMS">Delay millisecond for real close</param>
		public void CloseAnimate( string animateCssClass, int delayMS )
		{
			// No-op when nothing is shown.
			if (componentObject==null)
				return;
			Session.EvalCode(
				"var d=document.querySelector('#'+arguments[0]);if(d){d.classList.add(arguments[1])}",
				ElementId, animateCssClass );
			// Each call makes a fresh token, and the timer closes only if no later Close, Show or
			// CloseAnimate has cleared or replaced it. Example: CloseAnimate with 300 ms, then
			// Show at 100 ms clears the token, so the timer at 300 ms does nothing.
			object token = closeToken = new object();
			Session.SetTimeout( delayMS, ()=>{ if (token==closeToken) closeReal(); } );
		}

		private object closeToken;

		/// <summary>
		///  Hide dialog
		/// </summary>
		public void Close()
		{
			// Clears the token first so a pending animated close cannot fire after this call.
			closeToken = null;
			if (componentObject==null)
				return;
			// Pops the back entry while bInited still reflects the shown content, then clears all
			// content state before rerendering.
			popBackState();
			componentType = null;
			routeData = null;
			layoutType = null;
			Component = null;
			CancelHandler = null;
			ReleaseDotNetRef();
			StateHasChanged();
			// ElementRemoved is raised before CloseCalled.
			if (ElementRemoved!=null)
				ElementRemoved( this, EventArgs.Empty );
			if (CloseCalled!=null)
				CloseCalled( this, EventArgs.Empty );
		}

		/// <summary>
		///  Closed event
		/// </summary>
		public event EventHandler CloseCalled;
		public event EventHandler ElementRemoved;

		private void closeReal()
		{
			// Same steps as Close but without the shown-component check, since a matching token
			// means no Show or Close has happened since CloseAnimate.
			popBackState();
			componentType = null;
			routeData = null;
			layoutType = null;
			Component = null;
			CancelHandler = null;
			ReleaseDotNetRef();
			StateHasChanged();
			if (ElementRemoved!=null)
				ElementRemoved( this, EventArgs.Empty );
			if (CloseCalled!=null)
				CloseCalled( this, EventArgs.Empty );
		}

	
		//============================================================
		//	Dispose
		//============================================================

		private DualLinkedNode<IDisposable>	dotNetRefNode;
		private int	disposeCount;
		private void ReleaseDotNetRef()
		{
			// Returns when no reference is held, so repeated calls do nothing.
			if (dotNetRefNode==null)
				return;
			dotNetRefNode.Value.Dispose();
			Session.RemoveDisposable( dotNetRefNode );
			dotNetRefNode  = null;
			// Tells script the element's reference is gone, passing the dispose count.
			Session.InvokeFunction("BlazorPlus_Dispose", ElementId, disposeCount);
		}

		void IDisposable.Dispose()
		{
			// Incremented before release, so a BlazorPlus_Dispose sent from here carries a count
			// of at least one, while one sent from Close before any disposal carries zero. Unlike
			// Close, no rerender or events follow.
			disposeCount++;
			componentType = null;
			routeData = null;
			layoutType = null;
			Component = null;
			CancelHandler = null;
			ReleaseDotNetRef();
		}

		//============================================================
		//	Content wrapper
		//============================================================
		class ComponentWrap : ComponentBase
		{
			RenderFragment childContent;
			[Parameter]
			public RenderFragment ChildContent
			{
				get{ return childContent; }
				set{ childContent=value; }
			}

			/// <summary>
			/// Renders the stored fragment unchanged, or nothing when it is null.
			/// </summary>
			protected override void BuildRenderTree( RenderTreeBuilder builder )
			{
				if (ChildContent != null)
					builder.AddContent(0, ChildContent);
			}
		}

	}
}
