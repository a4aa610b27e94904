/*
 * Shows a Blazor component, given either as a type or as a RenderFragment, inside this control's
 * element. Each constructor asks a BlazorContainer to add a ComponentWrapper, and the callback
 * stores the wrapper, gives it what to render and calls AttachWrapper. The wrapper renders that
 * content into a hidden plus-component element. Once the wrapper's element reference is captured,
 * an init action runs a script that moves the rendered nodes into this control's element. The
 * finalizer later asks the container's session to remove the wrapper on the render thread.
 */
using System;
using System.Collections.Generic;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BlazorPlus
{
    public class PlusComponentRenderer : PlusControl   // to render a component
    {
        /// <summary>
        /// the container that holds the wrapper component.
        /// </summary>
        BlazorContainer ownerContainer;

        /// <summary>
        /// the wrapper component that renders the hosted component.
        /// </summary>
        ComponentWrapper component;

        /// <summary>
        /// the hosted component instance
        /// </summary>
        public Object Component
        {
            // Returns null until the wrapper exists and, for a component type, until its reference
            // has been captured. A RenderFragment host never sets the captured component, so it
            // stays null.
            get
            {
                if (component == null)
                {
                    return null;
                }
                return component.component;
            }
        }

        class ComponentWrapper : ComponentBase
        {
            public object component;       // set by reference capture

            public Type component_type;    // component type to render

            public RenderFragment component_fragment; // or a fragment to render

            public bool isLoaded;

            public ElementReference element_ref;

            public Action initAction;

            protected override void BuildRenderTree(RenderTreeBuilder builder)
            {
                // Sequence numbers are fixed constants. 3 and 5 appear in both branches because
                // only one branch runs per render.
                builder.OpenElement(1, "plus-component");

                // The wrapper element stays hidden; its children only become visible after they
                // are moved into the host element.
                builder.AddAttribute(2, "style", "display:none");

                if (component_type != null)
                {
                    builder.AddAttribute(3, "bp-type", component_type.Name);
                }
                else
                {
                    builder.AddAttribute(3, "bp-type", "RenderFragment");
                }

                // When the element reference arrives, the wrapper records it, marks itself loaded
                // and runs initAction if one is set. Before AttachWrapper sets it, only the flag
                // and the reference are updated.
                builder.AddElementReferenceCapture(4, (ElementReference a) =>
                {
                    isLoaded = true;
                    element_ref = a;
                    initAction?.Invoke();
                });

                if (component_type != null)
                {
                    builder.OpenComponent(5, component_type);

                    // Stores the instance so the Component property can return it.
                    builder.AddComponentReferenceCapture(6, (c) =>
                    {
                        component = c;
                    });

                    builder.CloseComponent();
                }
                else if (component_fragment != null)
                {
                    builder.AddContent(5, component_fragment);
                }

                builder.CloseElement();
            }

            public void changed()
            {
                base.StateHasChanged();
            }
        }



        public void StateHasChanged()
        {
            // Does nothing while no wrapper has been assigned.
            component?.changed();
        }


        void AttachWrapper()
        {
            // The script clears the host element's text, then moves each child of the wrapper
            // element into it. appendChild moves nodes rather than copying them, so the wrapper
            // element is left empty.
            component.initAction = () =>
            {
                this.Eval("var wrapper=arguments[0];" +
                    "this.innerText='';" +
                     "while(wrapper.firstChild)" +
                      "this.appendChild(wrapper.firstChild);",
                     component.element_ref);
            };

            // Requests a re-render once initAction and the content to render are both in place.
            component.changed();
        }


        /// <summary>
        /// create child component at server side.
        /// </summary>
        public PlusComponentRenderer(string tagname, RenderFragment rf) : base(tagname)
        {
            if (rf == null) throw new ArgumentNullException("rf");

            // Kept so the finalizer can reach this container's session and remove the wrapper from
            // it.
            ownerContainer = BlazorSession.Current.SharedContainer;

            BlazorSession.Current.AddToSharedContainer<ComponentWrapper>((wrapper) =>
            {
                component = wrapper;
                component.component_fragment = rf;
                AttachWrapper();
            });
        }


        /// <summary>
        /// create child component at server side.
        /// </summary>
        public PlusComponentRenderer(string tagname, RenderFragment rf, BlazorContainer container) : base(tagname)
        {
            if (rf == null) throw new ArgumentNullException("rf");

            ownerContainer = container;

            container.Add<ComponentWrapper>((wrapper) =>
            {
                component = wrapper;
                component.component_fragment = rf;
                AttachWrapper();
            });
        }




        /// <summary>
        /// create child component of the given type at server side.
        /// </summary>
        public PlusComponentRenderer(string tagname, Type componentType) : base(tagname)
        {
            if (componentType == null) throw new ArgumentNullException("componentType");

            // IsSubclassOf is strict, so ComponentBase itself, and types that only implement
            // IComponent, are rejected.
            if (!componentType.IsSubclassOf(typeof(ComponentBase)))
                throw new ArgumentException("not ComponentBase");

            ownerContainer = BlazorSession.Current.SharedContainer;

            BlazorSession.Current.AddToSharedContainer<ComponentWrapper>((wrapper) =>
            {
                component = wrapper;
                component.component_type = componentType;
                AttachWrapper();
            });
        }


        /// <summary>
        /// create child component of the given type at server side.
        /// </summary>
        public PlusComponentRenderer(string tagname, Type componentType, BlazorContainer container) : base(tagname)
        {
            if (componentType == null) throw new ArgumentNullException("componentType");

            if (!componentType.IsSubclassOf(typeof(ComponentBase)))
                throw new ArgumentException("not ComponentBase");

            if (container == null) throw new ArgumentNullException("container");

            ownerContainer = container;

            container.Add<ComponentWrapper>((wrapper) =>
            {
                component = wrapper;
                component.component_type = componentType;
                AttachWrapper();
            });
        }


        /// <summary>
        /// Runs on the finalizer thread, so removal is posted to the session's render thread
        /// instead of being done here.
        /// </summary>
        ~PlusComponentRenderer()
        {
            ownerContainer?.Session.PostToRenderThread(RemoveWrapper);
        }


        void RemoveWrapper()
        {
            // Skipped if the wrapper callback never assigned a wrapper.
            if (component != null) ownerContainer.Remove(component);
        }

    }
}
