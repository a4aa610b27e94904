/*
 * A panel component that shows one piece of content at a time, chosen at runtime: a render
 * fragment, the panel's own ChildContent, or a component type. Each Show method records the type,
 * content, a fresh key and an optional callback in private fields, then calls StateHasChanged.
 * BuildRenderTree then renders a div wrapping a component of that type. The reference capture
 * stores the created instance in Component and runs the callback. Fragments are hosted by the
 * nested PanelContent component, and Close clears the type so nothing renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;

namespace BlazorPlus
{
    /// <summary>
    /// 普通Blazor面板
    /// </summary>
    public sealed class BlazorPanel : ComponentBase
    {
        /// <summary>
        /// Wraps a RenderFragment as a component, so fragments and component types both go through
        /// the same OpenComponent path in the panel.
        /// </summary>
        class PanelContent : ComponentBase
        {
            /// <summary>
            /// REFLECTION USE ONLY
            /// </summary>
            [Parameter]
            public RenderFragment ChildContent
            {
                get;
                set;
            }
            /// <summary>
            /// REFLECTION USE ONLY
            /// </summary>
            protected override void BuildRenderTree(RenderTreeBuilder builder)
            {
                if (ChildContent != null)
                {
                    builder.AddContent(0, ChildContent);
                }
            }
        }
        /// <summary>
        /// Blazor会话对象
        /// </summary>
        [Inject]
        public BlazorSession Session
        {
            get;
            set;
        }
        /// <summary>
        /// 额外的属性
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> AdditionAttributes
        {
            get;
            set;
        }
        /// <summary>
        /// 嵌入的组件
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent
        {
            get;
            set;
        }

        /// <summary>
        /// contentType selects what renders, and contentContent is used only when that type is
        /// PanelContent. contentKey is replaced by every Show call, and contentShowed runs after
        /// the new child is captured.
        /// </summary>
        private RenderFragment contentContent;
        private Type contentType;
        private object contentReference;
        private System.Action contentShowed;
        private object contentKey;

        /// <summary>
        /// 设置组件的内容
        /// </summary>
        /// <param name="content">组件内容</param>
        public void SetChildContent(RenderFragment content)
        {
            // Only replaces the stored fragment; nothing re-renders until ShowChildContent copies
            // it into contentContent.
            ChildContent = content;
        }

        /// <summary>
        /// 生成呈现树
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Before any Show call, or after Close, the panel renders no markup at all, not even
            // the wrapping div.
            if (contentType == null)
            {
                return;
            }
            builder.OpenElement(0, "div");
            if (AdditionAttributes != null)
            {
                builder.AddMultipleAttributes(1, AdditionAttributes);
            }
            builder.OpenComponent(2, contentType);
            // A new key object from each Show makes Blazor discard the previous child and create a
            // new one even when the type is unchanged, so calling Show with the same T twice gives
            // two distinct instances.
            builder.SetKey(contentKey);
            if (contentType == typeof(PanelContent))
            {
                // Only the fragment host receives a parameter from the panel; other component
                // types are opened with no parameters.
                builder.AddAttribute(3, "ChildContent", contentContent );
            }
            // Blazor invokes this capture when it creates the child instance, which is how
            // Component and the created callback receive the new reference.
            builder.AddComponentReferenceCapture(5, comp => ContentReferenceCapture(comp));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// 子组件的引用
        /// </summary>
        public object Component
        {
            get { return contentReference; }
            private set { contentReference = value; }
        }

        private void ContentReferenceCapture(object comp)
        {
            // The callback runs only after Component is set, so handlers that read Component see
            // the new child.
            Component =  comp;
            if (contentShowed != null)
            {
                contentShowed();
            }
        }
        /// <summary>
        /// 将详细内容ChildContent显示到面板
        /// </summary>
        /// <param name="handleCreated">处理Panel已创建事件</param>
        public void ShowChildContent(System.Action handleCreated = null)
        {
            // Component is cleared first, so until the new child is captured callers see null
            // rather than the previous instance.
            Component = null;
            contentType = typeof(PanelContent);
            // Takes a snapshot of ChildContent at call time; later changes need another
            // ShowChildContent call to appear.
            contentContent = ChildContent;
            contentKey = new object();
            contentShowed = handleCreated;
            StateHasChanged();
        }
        /// <summary>
        /// 将指定内容显示到面板
        /// </summary>
        /// <param name="handleCreated">处理Panel已创建事件</param>
        public void Show(RenderFragment content, System.Action handleCreated = null)
        {
            Component = null;
            contentType = typeof(PanelContent);
            contentContent = content;
            contentKey = new object();
            contentShowed = handleCreated;
            StateHasChanged();
        }

        /// <summary>
        /// 将动态类型的组件显示到面板
        /// </summary>
        /// <param name="type">动态类型名</param>
        /// <param name="handleCreated">处理Panel已创建事件</param>
        public void Show(Type type, System.Action<object> handleCreated = null)
        {
            contentType = type;
            Component = null;
            contentKey = new object();
            if (handleCreated == null)
            {
                contentShowed = null;
            }
            else
            {
                // The lambda reads Component when it is invoked after capture, not when Show is
                // called.
                contentShowed = () => handleCreated(Component);
            }
            StateHasChanged();
        }

        /// <summary>
        /// 将指定类型的组件显示到面板
        /// </summary>
        /// <typeparam name="T">动态类型</typeparam>
        /// <param name="handleCreated">处理Panel已创建事件</param>
        public void Show<T>(Action<T> handleCreated = null) where T : ComponentBase
        {
            contentType = typeof(T);
            Component = null;
            contentKey = new object();
            if (handleCreated == null)
            {
                contentShowed = null;
            }
            else
            {
                // The cast relies on the captured instance being of contentType, which is T in
                // this overload.
                contentShowed = () => handleCreated((T)Component);
            }
            StateHasChanged();
        }

        /// <summary>
        /// 关闭面板
        /// </summary>
        public void Close()
        {
            // contentKey and contentShowed are left as they are; the next Show call overwrites
            // both.
            contentType = null;
            Component = null;
            StateHasChanged();
        }

    }
}
