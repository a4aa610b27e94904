/*
 * Renders one HTML element whose tag name can be set, marks it with the component's runtime type
 * name, and connects it to script once the browser element exists. When the renderer hands back
 * the element reference, the component stores it and wraps it in a PlusControl as Root. It then
 * applies InnerHTML and the init script, and raises OnRootReady and RootReady in that order.
 * WaitRootReady lets callers run code at once or defer it until that point. Disposal marks the
 * component, runs the dispose script against Root when one was created, and then raises OnDisposed
 * and Disposed.
 */
using System;
using System.Collections.Generic;
using Microsoft.JSInterop;
using static Microsoft.JSInterop.JSRuntime;
using Microsoft.AspNetCore.Components;

namespace BlazorPlus
{
    public class BlazorDomTree : ComponentBase, IDisposable
    {
        #region public BlazorSession Session { get; set; }
        private BlazorSession _mSession;
        [Inject]
        public BlazorSession Session
        {
            get { return _mSession; }
            set { _mSession = value; }
        }
        #endregion
        #region public string TagName { get; set; }
        [Parameter]
        public string TagName
        {
            get => _mTagName;
            set => _mTagName = value;
        }
        /// <summary>
        /// Used as the element name when the parent passes no TagName.
        /// </summary>
        private string _mTagName = "bp-domtree";
        #endregion
        #region public Dictionary<string, object> AdditionAttributes { get; set; }
        private Dictionary<string, object> _mAdditionAttributes;
        /// <summary>
        /// Collects every attribute the parent passes that matches no other parameter, so arbitrary
        /// HTML attributes such as class or style reach the rendered element.
        /// </summary>
        [Parameter(CaptureUnmatchedValues =true)]
        public Dictionary<string, object> AdditionAttributes
        {
            get => _mAdditionAttributes;
            set => _mAdditionAttributes = value;
        }
        #endregion
        #region public RenderFragment ChildContent { get; set; }
        private RenderFragment _mChildContent;
        [Parameter]
        public RenderFragment ChildContent
        {
            get => _mChildContent;
            set => _mChildContent = value;
        }
        /// <summary>
        /// Only assigns the parameter and does not request a re-render itself, so the new content
        /// shows on the next render, and a later parameter update from the parent can overwrite it.
        /// </summary>
        public void SetChildContent(RenderFragment content)
        {
            ChildContent = content;
        }
        #endregion
        #region public string InnerHTML { get; set; }
        /// <summary>
        /// Empty by default, which the reference callback treats as nothing to apply.
        /// </summary>
        private string _mInnerHTML = "";
        [Parameter]
        public string InnerHTML
        {
            get => _mInnerHTML;
            set => _mInnerHTML = value;
        }
        #endregion
        #region public string TagInitScript { get; set; }
        /// <summary>
        /// Script run against Root once it exists, with TagInitArguments passed alongside; skipped
        /// when null or empty.
        /// </summary>
        private string _mTagInitScript;
        [Parameter]
        public string TagInitScript
        {
            get => _mTagInitScript;
            set => _mTagInitScript = value;
        }
        #endregion
        #region public object[] TagInitArguments { get; set; }
        private object[] _mTagInitArguments;
        [Parameter]
        public object[] TagInitArguments
        {
            get => _mTagInitArguments;
            set => _mTagInitArguments = value;
        }
        #endregion
        #region public string TagDisposeScript { get; set; }
        private string _mTagDisposeScript;
        [Parameter]
        public string TagDisposeScript
        {
            get => _mTagDisposeScript;
            set => _mTagDisposeScript = value;
        }
        #endregion
        #region public object[] TagDisposeArguments { get; set; }
        private object[] _mTagDisposeArguments;
        [Parameter]
        public object[] TagDisposeArguments
        {
            get => _mTagDisposeArguments;
            set => _mTagDisposeArguments = value;
        }
        #endregion
        #region public EventCallback<BlazorDomTree> OnRootReady { get; set; }
        private EventCallback<BlazorDomTree> _mOnRootReady;
        [Parameter]
        public EventCallback<BlazorDomTree> OnRootReady
        {
            get => _mOnRootReady;
            set => _mOnRootReady = value;
        }
        #endregion
        #region public EventCallback<BlazorDomTree> OnDisposed { get; set; }
        private EventCallback<BlazorDomTree> _mOnDisposed;
        [Parameter]
        public EventCallback<BlazorDomTree> OnDisposed
        {
            get => _mOnDisposed;
            set => _mOnDisposed = value;
        }
        #endregion
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            // Sequence numbers 0 to 4 are fixed constants, so the diff can match frames between
            // renders even when the optional attribute and content frames are left out.
            builder.OpenElement(0, TagName);
            // GetType() gives the runtime type, so a subclass writes its own class name here
            // rather than BlazorDomTree.
            builder.AddAttribute(1, "bp-type", GetType().Name);
            if (AdditionAttributes != null)
            {
                builder.AddMultipleAttributes(2, AdditionAttributes);
            }
            // Runs when the renderer assigns the element's reference, which is the first point
            // where script can reach the real element; Root stays null before this.
            builder.AddElementReferenceCapture(3, a =>
            {
                _mElementReference = a;
                _mRoot = new PlusControl(TagName, a);
                if(!string.IsNullOrEmpty(InnerHTML))
                {
                    // The markup travels as an argument instead of being pasted into the script
                    // text.
                    Root.Eval("this.innerHTML=arguments[0]",InnerHTML);
                }
                if(!string.IsNullOrEmpty(TagInitScript))
                {
                    // Runs after InnerHTML is applied, so the init script sees the injected
                    // markup.
                    Root.Eval(TagInitScript, TagInitArguments);
                }
                if (OnRootReady.HasDelegate)
                {
                    OnRootReady.InvokeAsync(this);
                }
                // Raised last, so RootReady subscribers run after the init script has run and
                // OnRootReady has been started.
                _mRootReady?.Invoke(this, EventArgs.Empty);
            });
            // Child content is added after the attributes and the reference capture, because the
            // builder needs those before any child frames.
            if (ChildContent != null)
            {
                builder.AddContent(4, ChildContent);
            }
            builder.CloseElement();
        }
        #region public PlusControl Root { get; }
        private PlusControl _mRoot;
        public PlusControl Root
        {
            get => _mRoot;
        }
        #endregion
        #region public event EventHandler RootReady
        /// <summary>
        /// Runs handler at once when Root already exists, otherwise attaches a one-shot RootReady
        /// handler. For example, a call made before the first render finds Root null, so handler
        /// runs later from the reference callback.
        /// </summary>
        public void WaitRootReady(Action handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }
            if (Root != null)
            {   
                handler();
            }
            else
            {
                RootReady += OnHandler;
                void OnHandler(object s, EventArgs e)
                {
                    // Unsubscribes before calling handler so it runs only once even if RootReady
                    // is raised again, and no subscription is left behind if handler throws.
                    RootReady -= OnHandler;
                    handler();
                }
            }
        }
        EventHandler _mRootReady;
        public event EventHandler RootReady
        {
            add => _mRootReady += value;
            remove => _mRootReady -= value;
        }
        #endregion
        #region public ElementReference ElementReference { get; }
        private ElementReference _mElementReference;
        public ElementReference ElementReference
        {
            get => _mElementReference;
        }
        #endregion
        #region public bool IsDisposed { get; private set; }
        private bool _mIsDisposed;
        public bool IsDisposed
        {
            get => _mIsDisposed;
            private set
            {
                _mIsDisposed = value;
            }
        }
        #endregion
        #region public event EventHandler Disposed
        EventHandler _mDisposed;
        public event EventHandler Disposed
        {
            add => _mDisposed += value;
            remove => _mDisposed -= value;
        }
        #endregion
        #region void IDisposable.Dispose()
        /// <summary>
        /// Blazor calls this when the component is removed from the render tree.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Set first so code reached from the dispose script or the callbacks below already
            // sees the component as disposed.
            IsDisposed = true;
            if(!string.IsNullOrEmpty(TagDisposeScript))
            {
                // Root is null if the element reference was never captured, and then the dispose
                // script is skipped.
                Root?.Eval(TagDisposeScript, TagDisposeArguments);
            }
            if (OnDisposed.HasDelegate)
            {
                OnDisposed.InvokeAsync(this);
            }
            _mDisposed?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
