/*
 * Renders a tree of nodes as nested HTML tables. BlazorTreeView emits an outer table and hands its
 * node list to a private RenderNodes component. RenderNodes writes one row per visible node and,
 * for an expanded node with children, a detail row holding another RenderNodes one level deeper.
 * Per-node templates, CSS and click handlers override the view's defaults. Clicks are wrapped in
 * BlazorTreeViewEventArgs and raised on the node first, then on the view unless CancelBubble was
 * set. A UIVersion counter is passed down every level so RefreshAll can change the nested
 * components' parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;

namespace BlazorPlus
{
	/// <summary>
	/// Carries the view, the clicked node and the raw mouse event; a node-level handler sets
	/// CancelBubble to keep the view-level handler from running.
	/// </summary>
	public class BlazorTreeViewEventArgs : EventArgs
	{
		private BlazorTreeView FTreeView;
		public BlazorTreeView TreeView { get { return FTreeView; } set { FTreeView = value; } }
		private BlazorTreeNode FTreeNode;
		public BlazorTreeNode TreeNode { get { return FTreeNode; } set { FTreeNode = value; } }
		private MouseEventArgs FMouseEvent;
		public MouseEventArgs MouseEvent { get { return FMouseEvent; } set { FMouseEvent = value; } }
		private bool FCancelBubble;
		public bool CancelBubble { get { return FCancelBubble; } set { FCancelBubble = value; } }
	}

	public class BlazorTreeView : ComponentBase
	{
		[Parameter]
		public EventCallback<BlazorTreeViewEventArgs> OnIconClick { get; set; }

		[Parameter]
		public EventCallback<BlazorTreeViewEventArgs> OnNodeClick { get; set; }

		[Parameter]
		public IEnumerable<BlazorTreeNode> Nodes { get; set; }

		[Parameter]
		public RenderFragment<BlazorTreeNode> NodeTemplate { get; set; }

		[Parameter]
		public RenderFragment<BlazorTreeNode> IconTemplate { get; set; }

		[Parameter]
		public string IconCssClassExpanded { get; set; }

		[Parameter]
		public string IconCssClassCollapsed { get; set; }

		[Parameter]
		public string IconCssClassLeaf { get; set; }

		[Parameter]
		public string IconCssText { get; set; }
		[Parameter]
		public string CssClass { get; set; }
		/// <summary>
		/// Only assigns the property; it shows on the next render, for example after RefreshAll.
		/// </summary>
		public void SetCssClass(string val)
		{
			CssClass = val;
		}
		

		[Parameter]
		public string CssText { get; set; }
		public void SetCssText(string val)
		{
			CssText = val;
		}
		/// <summary>
		/// Any attributes given in markup that match no parameter land here and are copied onto the
		/// outer table element.
		/// </summary>
		[Parameter(CaptureUnmatchedValues = true)]
		public Dictionary<string, object> AdditionAttributes { get; set; }

		/// <summary>
		/// Searches the whole tree depth-first, including hidden and collapsed nodes; returns an
		/// empty list when Nodes is null.
		/// </summary>
		public IReadOnlyList<BlazorTreeNode> FindNodes(Predicate<BlazorTreeNode> predicate)
		{
			return BlazorTreeNode.FindNodes(Nodes, predicate);
		}

		/// <summary>
		/// With force, the incremented UIVersion reaches every RenderNodes level as a changed
		/// parameter value on this render.
		/// </summary>
		public void RefreshAll(bool force = false)
		{
			if (force) UIVersion++;
			StateHasChanged();
		}


		/// <summary>
		/// Key object for SetKey. Phase 1 marks a node's own row and phase 2 its detail row, so the
		/// two rows of one node never share a key. The node part is the DateItem when set, else the
		/// node itself.
		/// </summary>
		private class nodeSeq
		{
			public object node;
			public int phase;
			public override bool Equals(object obj)
			{
				if (!(obj is nodeSeq nodeSeq)) return false;
				if (nodeSeq == this) return true;
				if (nodeSeq.phase != phase) return false;
				return Equals(node, nodeSeq.node);
			}

			public override int GetHashCode()
			{
				// Equal instances have equal phase and Equals-equal node, so they always produce
				// the same sum.
				return phase.GetHashCode() + (node?.GetHashCode() ?? 0);
			}
		}

		/// <summary>
		/// Renders one level of rows; nested instances get ParentNode and Level+1, while the
		/// top-level one has no ParentNode and Level 0.
		/// </summary>
		private class RenderNodes : ComponentBase
		{
			[Parameter]
			public int UIVersion { get; set; }

			[Parameter]
			public int Level { get; set; }

			[Parameter]
			public BlazorTreeView TreeView { get; set; }

			[Parameter]
			public BlazorTreeNode ParentNode { get; set; }

			protected override void BuildRenderTree(RenderTreeBuilder builder)
			{
				// Nested instances read ParentNode.Nodes, which creates an empty list on first
				// access; the top level reads the view's Nodes and renders nothing when that is
				// null.
				IEnumerable<BlazorTreeNode> aNodes = null;
				if (ParentNode != null) aNodes = ParentNode.Nodes;
				else if (TreeView != null) aNodes = TreeView.Nodes;
				else return;
				if (aNodes == null) return;
				// Sequence numbers advance by 100 per visible node, so each node's frames use
				// seq+1 to seq+65; the third visible node uses 201 to 265.
				int seq = 0;
				foreach (BlazorTreeNode aNode in aNodes)
				{
					// Null and invisible entries are skipped without advancing seq.
					if (aNode?.IsVisible == true)
					{
						object tvKey = new nodeSeq() { node = aNode.DateItem ?? aNode , phase = 1 };
						string iClassIcon = "";
						string iCssClassIcon = "";
						// A node with no children is a leaf whatever IsExpanded says. The fixed
						// bptreeview-* class goes on the row, and the configurable class goes on
						// the icon element.
						if (aNode.NodeCount == 0)
						{
							iClassIcon = "bptreeview-leaf";
							iCssClassIcon = TreeView.IconCssClassLeaf;
						}
						else if (aNode.IsExpanded)
						{
							iClassIcon = "bptreeview-expanded";
							iCssClassIcon = TreeView.IconCssClassExpanded;
						}
						else
						{
							iClassIcon = "bptreeview-collapsed";
							iCssClassIcon = TreeView.IconCssClassCollapsed;
						}
						if (!string.IsNullOrEmpty(aNode.IconCssClass))
						{
							iCssClassIcon = aNode.IconCssClass;
						}

						
						// A collapsed node at Level 0 gets "bptreeview-row bptreeview-level-0
						// bptreeview-collapsed".
						string iClass = "bptreeview-row bptreeview-level-" + Level.ToString()+ " " + iClassIcon;
						if (aNode.RowCssClass != null) iClass = iClass + " " + aNode.RowCssClass;

						builder.OpenElement(seq+1, "tr");
						builder.SetKey(tvKey);
						builder.AddAttribute(seq+2, "class", iClass);
						if (aNode.RowCssText != null) builder.AddAttribute(seq+3, "style", aNode.RowCssText);



						builder.OpenElement(seq+11, "td"); // left td
						builder.AddAttribute(seq+12, "class", "bptreeview-left");

						builder.OpenElement(27, "bptreeview-icon");
						if (!string.IsNullOrEmpty(iCssClassIcon))
						{
							builder.AddAttribute(13, "class", iCssClassIcon);
						}
						if (!string.IsNullOrEmpty(TreeView.IconCssText))
						{
							builder.AddAttribute(14, "style", TreeView.IconCssText);
						}
						// Returns Empty when neither the node nor the view has an icon handler,
						// and in that case no onclick attribute is written.
						EventCallback<MouseEventArgs> oci = aNode.InternalOnIconClick(TreeView);
						if (oci.HasDelegate)
						{
							builder.AddAttribute(15, "onclick",oci);
						}
						
						// A template set on the node wins over the view's IconTemplate.
						RenderFragment tIFrag=null;
						if (aNode.IconTemplate != null)
						{
							tIFrag = aNode.IconTemplate(aNode);
						}
						if (tIFrag == null && TreeView.IconTemplate != null)
						{
							tIFrag = TreeView.IconTemplate(aNode);
						}
						if(tIFrag != null)
						{
							builder.AddContent(16,tIFrag);
						}
						builder.CloseElement();
						
						builder.CloseElement();//left td

						builder.OpenElement(seq + 21, "td"); // right td
						// A null NodeCssClass leaves just "bptreeview-right " with a trailing
						// space.
						builder.AddAttribute(seq+22, "class", "bptreeview-right " + aNode.NodeCssClass);
						if (!string.IsNullOrEmpty(aNode.NodeCssText))
						{
							builder.AddAttribute(seq+23, "style", aNode.NodeCssText);
						}

						EventCallback<MouseEventArgs> onm = aNode.InternalOnNodeClick(TreeView);
						if (onm.HasDelegate)
						{
							builder.AddAttribute(24, "onclick", onm);
						}

						if (aNode.Tooltip != null) builder.AddAttribute(25, "title", aNode.Tooltip);
						// Content precedence: the node template, then the view template, then
						// HtmlCode, then Text; when all are absent the cell stays empty.
						RenderFragment tmp=null;
						if (aNode.NodeTemplate != null)
						{
							tmp = aNode.NodeTemplate(aNode);
						}
						if (tmp == null && TreeView.NodeTemplate != null)
						{
							tmp = TreeView.NodeTemplate(aNode);
						}
						if (tmp != null)
						{
							builder.AddContent(seq + 26, tmp);
						}else if (aNode.HtmlCode != null)
						{
							// MarkupString makes the renderer insert HtmlCode as raw HTML rather
							// than encoded text.
							builder.AddContent(seq + 27, (MarkupString)aNode.HtmlCode);
						}
						else if (aNode.Text != null)
						{
							builder.AddContent(seq + 28, aNode.Text);
						}
						builder.CloseElement();
						builder.CloseElement();

						// The detail row has an empty left cell and a right cell holding a nested
						// table, whose rows come from a child RenderNodes with the same TreeView
						// and UIVersion.
						if (aNode.IsExpanded && aNode.NodeCount != 0)
						{
							iClass = "bptreeview-detail bptreeview-level-" + Level.ToString() + " " + iClassIcon;
							if (aNode.RowCssClass != null) iClass = iClass + " " + aNode.RowCssClass;

							// Phase 2 keeps this key distinct from the same node's row key built
							// above.
							object detKey = new nodeSeq() { node = aNode.DateItem ?? aNode, phase = 2 };
							builder.OpenElement(seq + 31, "tr");
							builder.SetKey(detKey);
							builder.AddAttribute(seq + 32, "class", iClass);
							if (aNode.RowCssText != null) builder.AddAttribute(seq + 33, "style", aNode.RowCssText);

							builder.OpenElement(seq + 41, "td"); // left td
							builder.AddAttribute(seq + 42, "class", "bptreeview-left");
							builder.CloseElement();
							 

							builder.OpenElement(seq + 51, "td"); // right td
							builder.AddAttribute(seq + 52, "class", "bptreeview-right");
							builder.OpenElement(seq + 53, "table");

							builder.OpenComponent<RenderNodes>(seq + 61);
							builder.AddAttribute(seq + 62, "TreeView", TreeView);
							builder.AddAttribute(seq + 63, "ParentNode", aNode);
							builder.AddAttribute(seq + 64, "Level", Level+1);
							builder.AddAttribute(seq + 65, "UIVersion", UIVersion);
							builder.CloseComponent();
							builder.CloseElement();
							builder.CloseElement();
							builder.CloseElement();
						}
						seq = seq + 100;
					}
				}
			}
		}

		/// <summary>
		/// Incremented only by RefreshAll(true) and passed to the top-level RenderNodes.
		/// </summary>
		private int UIVersion;

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			
			// Optional class, style and captured attributes all go on this one table, which wraps
			// every level.
			builder.OpenElement(0, "table");
			if (CssClass != null) builder.AddAttribute(1, "class", CssClass);
			if (CssText != null) builder.AddAttribute(2, "style", CssText);
			if (AdditionAttributes != null)
			{
				builder.AddMultipleAttributes(3, AdditionAttributes);
			}
			builder.OpenComponent<RenderNodes>(4);
			builder.AddAttribute(5, "TreeView", this);
			builder.AddAttribute(6, "UIVersion", UIVersion);
			builder.CloseComponent();
			builder.CloseElement();
		}
	}

	/// <summary>
	/// Several properties are stored through the base item's indexer under private static key
	/// objects rather than in fields.
	/// </summary>
	public class BlazorTreeNode : BlazorBaseItem
	{
		public bool IsExpanded { get; set; }

		public string IconCssClass { get; set; }

		public string NodeCssClass { get; set; }

		public string NodeCssText { get { return (string)this[NodeCssTextKey]; } set { this[NodeCssTextKey] = value; } }
		private static object NodeCssTextKey = new object();

		public string RowCssClass { get { return (string)this[RowCssClassKey]; } set { this[RowCssClassKey] = value; } }
		private static object RowCssClassKey = new object();

		public string RowCssText { get { return (string)this[RowCssTextKey]; } set { this[RowCssTextKey] = value; } }
		private static object RowCssTextKey = new object();


		public RenderFragment<BlazorTreeNode> NodeTemplate { get { return (RenderFragment<BlazorTreeNode>)this[NodeTemplateKey]; } set { this[NodeTemplateKey] = value; } }
		private static object NodeTemplateKey=new object();

		public RenderFragment<BlazorTreeNode> IconTemplate { get { return (RenderFragment<BlazorTreeNode>)this[IconTemplateKey]; } set { this[IconTemplateKey] = value; } }
		private static object IconTemplateKey = new object();



		/// <summary>
		/// A stored null is returned as Empty, so HasDelegate can be checked without a callback
		/// ever being assigned.
		/// </summary>
		public EventCallback<BlazorTreeViewEventArgs> OnIconClick { get { object fr = this[OnIconClickKey]; if (fr == null) return EventCallback<BlazorTreeViewEventArgs>.Empty; else return (EventCallback<BlazorTreeViewEventArgs>)fr; } set { this[OnIconClickKey] = value; } }
		private static object OnIconClickKey = new object();

		public EventCallback<BlazorTreeViewEventArgs> OnNodeClick { get { object fr = this[OnNodeClickKey]; if (fr == null) return EventCallback<BlazorTreeViewEventArgs>.Empty; else return (EventCallback<BlazorTreeViewEventArgs>)fr; } set { this[OnNodeClickKey] = value; } }
		private static object OnNodeClickKey = new object();


		/// <summary>
		/// Builds the icon's click callback bound to this node. The node's handler runs first, then
		/// the view's, unless the node handler set CancelBubble.
		/// </summary>
		internal EventCallback<MouseEventArgs> InternalOnIconClick(BlazorTreeView tv)
		{
			if (OnIconClick.HasDelegate == false && tv.OnIconClick.HasDelegate == false) return EventCallback<MouseEventArgs>.Empty;
			return EventCallback.Factory.Create(this, async (MouseEventArgs me) =>
			{
				var bte = new BlazorTreeViewEventArgs();
				bte.TreeView = tv;
				bte.TreeNode = this;
				bte.MouseEvent = me;
				if (OnIconClick.HasDelegate) await OnIconClick.InvokeAsync(bte);
				if (bte.CancelBubble) return;
				if (tv.OnIconClick.HasDelegate) await tv.OnIconClick.InvokeAsync(bte);
				return;
				
			});
		}

		/// <summary>
		/// Same flow as the icon callback, for clicks on the node's right cell.
		/// </summary>
		internal EventCallback<MouseEventArgs> InternalOnNodeClick(BlazorTreeView tv)
		{
			if (OnNodeClick.HasDelegate == false && tv.OnNodeClick.HasDelegate == false) return EventCallback<MouseEventArgs>.Empty;
			return EventCallback.Factory.Create(this, async (MouseEventArgs me) =>
			{
				var bte = new BlazorTreeViewEventArgs();
				bte.TreeView = tv;
				bte.TreeNode = this;
				bte.MouseEvent = me;

				if (OnNodeClick.HasDelegate) await OnNodeClick.InvokeAsync(bte);
				if (bte.CancelBubble) return;
				if (tv.OnNodeClick.HasDelegate) await tv.OnNodeClick.InvokeAsync(bte);
				return;

			});
		}


		private List<BlazorTreeNode> FNodes;
		/// <summary>
		/// Reads the backing list without creating it; the renderer uses this to treat a node as a
		/// leaf.
		/// </summary>
		public int NodeCount
		{
			get
			{
				if (FNodes == null) return 0;
				return FNodes.Count;
			}
		}
		public List<BlazorTreeNode> Nodes
		{
			get
			{
				if (FNodes == null) FNodes = new List<BlazorTreeNode>();
				return FNodes;
			}
		}

		/// <summary>
		/// Drops the child list; the node renders as a leaf, and the next Nodes read creates a new
		/// empty list.
		/// </summary>
		public void ClearNodes()
		{
			FNodes = null;
		}

		/// <summary>
		/// Searches only the descendants, not this node itself, and creates the Nodes list if it is
		/// absent.
		/// </summary>
		public IReadOnlyList<BlazorTreeNode> FindNodes(Predicate<BlazorTreeNode> predicate)
		{
			return FindNodes(this.Nodes, predicate);
		}

		/// <summary>
		/// Pre-order depth-first: a parent is added before its children, so for A(B, C), D an
		/// always-true predicate yields A, B, C, D.
		/// </summary>
		public static IReadOnlyList<BlazorTreeNode> FindNodes(IEnumerable<BlazorTreeNode> nodes, Predicate<BlazorTreeNode> predicate)
		{
			if (predicate == null) throw new ArgumentNullException(nameof(predicate));
			if (nodes == null) return Array.Empty<BlazorTreeNode>();
			List<BlazorTreeNode> ret = new List<BlazorTreeNode>();
			__FindNodes(ret, nodes, predicate);
			return ret;
		}


		/// <summary>
		/// Visibility and expansion are ignored; every child list is searched.
		/// </summary>
		private static void __FindNodes(List<BlazorTreeNode> list,IEnumerable<BlazorTreeNode> nodes, Predicate<BlazorTreeNode> predicate)
		{
			foreach(var node in nodes)
			{
				if(predicate(node)) list.Add(node);
				if (node.NodeCount != 0) __FindNodes(list, node.Nodes, predicate);
			}
		}

	}


}
