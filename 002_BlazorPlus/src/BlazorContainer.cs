/*
 * Hosts a list of dynamically added components, rendering one component of each recorded type and
 * handing each new instance to the callback given when it was added. Add fills the first empty
 * slot or appends, Remove finds the slot by the captured instance, and both trigger a rerender.
 * With IsShared the container registers itself on the injected session, which the static Shared
 * accessor reads. Disposal unregisters it only if it is still the registered container.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace BlazorPlus
{
	public sealed class BlazorContainer:ComponentBase,IDisposable
	{
		public static BlazorContainer Shared
		{
			get{ return BlazorSession.Current.SharedContainer; }
		}

		[Inject]
		public BlazorSession Session { get; set; }

		/// <summary>
		///  Register this container as the shared container of the session
		/// </summary>
		/// <value><c>true</c> if shared; otherwise, <c>false</c>.</value>
		[Parameter]
		public bool IsShared
		{
			get{ return bIsShared; }
			set{ bIsShared=value; if (bIsShared) Session.SharedContainer=this; }
		}

		[Parameter]
		public bool UseKeyDiff
		{
			get{ return bUseKeyDiff; }
			set{ bUseKeyDiff = value; }
		}

		void IDisposable.Dispose()
		{
			if (Session.SharedContainer == this)
				Session.SharedContainer = null;
		}

		//============================================================
		//	Class members
		//============================================================
		private class ContainerItem
		{
			public Type ItemType;
			public object Component;
			public Action<object> Callback;
			/// <summary>
			/// Called through the render's reference capture with the created instance; stores it
			/// so Remove can find it, passes it to the add callback, then drops the callback
			/// reference.
			/// </summary>
			public void Capture(object obj)
			{
				Component = obj;
				Callback.Invoke(obj);
				Callback  = null;
			}
		}
		readonly List<ContainerItem>	items = new List<ContainerItem>();

		protected override void BuildRenderTree( RenderTreeBuilder builder )
		{
			ContainerItem c;
			for (int n=0; n < items.Count; n++)
			{
				c = items[n];
				if (c == null) continue;
				// Sequence numbers derive from the slot index, e.g. slot 3 uses 6. Without key
				// diffing, removal leaves a null slot rather than shifting, so the remaining items
				// keep their numbers and their component instances.
				int seq = n*2;
				builder.OpenComponent( seq, c.ItemType );
				// With key diffing the ContainerItem object is the key, so items shifted by
				// RemoveAt are still matched to their existing instances.
				if (UseKeyDiff) builder.SetKey(c);
				builder.AddComponentReferenceCapture( seq, c.Capture );
				builder.CloseComponent();
			}
		}


		//============================================================
		//	Property fields
		//============================================================
		int		mi_itemcount = 0;
		bool	bIsShared = false;
		bool	bUseKeyDiff = false;

		/// <summary>
		///  Count of container items
		/// </summary>
		/// <value>The count.</value>
		public int ItemCount
		{
			get{ return mi_itemcount; }
		}

		/// <summary>
		///  Add an item component
		/// </summary>
		/// <param name="type"></param>
		/// <param name="handleCreated"></param>
		public void Add(Type type, Action<object> handleCreated)
		{
			ContainerItem c = new ContainerItem();
			c.ItemType = type;
			c.Callback = handleCreated;
			// Reuses the first slot freed by a non-keyed Remove before appending, which keeps the
			// list from growing.
			for (int n=0; n < items.Count; n++)
				if (items[n] == null)
				{
					items[n] = c;
					mi_itemcount++;
					StateHasChanged();
					return;
				}
			items.Add(c);
			mi_itemcount++;
			StateHasChanged();
		}

		public void Add<T>( Action<T> handleCreated ) where T:ComponentBase
		{
			Add( typeof(T), obj=>handleCreated((T)obj) );
		}

		/// <summary>
		///  Remove an item component
		/// </summary>
		/// <param name="component"></param>
		public void Remove(ComponentBase component)
		{
			for (int n=0; n < items.Count; n++)
			{
				// Matches by reference against the instance captured at render time; if nothing
				// matches, the count and rendering stay unchanged.
				if (items[n]?.Component == component)
				{
					// Keyed mode can drop the entry because keys preserve identity; otherwise the
					// slot is set to null so later indexes, and thus sequence numbers, do not
					// change.
					if (UseKeyDiff)
						items.RemoveAt(n);
					else
						items[n] = null;
					mi_itemcount--;
					StateHasChanged();
					return;
				}
			}
		}
	}
}
