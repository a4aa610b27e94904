/*
 * Fills a container control with a template's content for an owner, choosing the first available
 * source in a fixed order: RenderFragment, RenderHandler, GetHtmlHandler, GetTextHandler, Fields,
 * DataItem, Html, Text, otherwise clearing the container. The mode that won is remembered so
 * RenderForChange can skip a render when a lower-ranked source changes while the winner still
 * applies. Render also applies CssText, subscribes to the container's click once a ClickHandler
 * exists, and raises RenderComplete after the content is placed.
 */
using System;

namespace BlazorPlus.Runtime
{
    public class PlusTemplateRender<T> : PlusTemplateBase<T>
    {
        public PlusTemplateRender(T owner, PlusControl container)
        {
            Owner = owner;
            Container = container;
        }
        public PlusTemplateRender(T owner, PlusControl container, PlusTemplateBase<T> template)
            : base(template)
        {
            Owner = owner;
            Container = container;
        }

        public T Owner { get; private set; }
        public PlusControl Container { get; private set; }

        private string _text;
        private string _html;
        /// <summary>
        /// Guards the Click subscription so repeated Render calls attach Container_Click at most
        /// once; the handler reads ClickHandler on each click, so a later replacement is still
        /// used.
        /// </summary>
        bool _attachedclick;

        public string Text
        {
            get => _text;
            set
            {
                _text=value;
                // Setting Text or Html re-renders through RenderForChange, not unconditionally.
                RenderForChange(PlusTemplateRenderMode.Text);
            }
        }
        public string Html
        {
            get => _html;
            set
            {
                _html = value;
                RenderForChange(PlusTemplateRenderMode.Html);
            }
        }
        public object DataItem { get; set; }

        /// <summary>
        /// Fields is a comma-separated list of dot-separated paths, each walked from DataItem by
        /// DataRow column or by ReflectionExtensions.InvokeMember; names are not trimmed. With
        /// Fields "Name,Address.City" and FieldsFormat "{0} ({1})", values X and Y give "X (Y)";
        /// without a format only the first value is used.
        /// </summary>
        private string GetFieldsString()
        {
            var flds = Fields.Split(',');
            var vals = new object[flds.Length];
            for (int i = 0; i < flds.Length; i++)
            {
                var o = DataItem;
                foreach (var nm in flds[i].Split('.'))
                {
                    // Empty names are skipped, so "a..b" walks the same as "a.b".
                    if (nm.Length == 0 || nm == ".")
                        continue;
                    if (o is System.Data.DataRow r)
                        o = r[nm];
                    else
                        o = ReflectionExtensions.InvokeMember(o, nm);
                }
                vals[i] = o;
            }
            if (!string.IsNullOrEmpty(FieldsFormat))
                return string.Format(FieldsFormat, vals);
            return Convert.ToString(vals[0]);
        }

        PlusTemplateRenderMode _lastrendermode=PlusTemplateRenderMode.None;
        public PlusTemplateRenderMode GetRenderMode() => _lastrendermode;
        public void Render()
        {
            var csstext = CssText;
            if (!string.IsNullOrEmpty(csstext))
                Container.CssText(csstext);
            if (!_attachedclick && ClickHandler !=null)
            {
                Container.Click += Container_Click;
                _attachedclick = true;
            }
            RenderImpl();
            RenderComplete?.Invoke(Owner,Container);
        }
        private void Container_Click(object sender,PlusEventArgs e)
        {
            ClickHandler?.Invoke(sender,e);
        }
        private void RenderImpl()
        {
            if (RenderFragment != null)
            {
                Container.ClearChildren();
                var tag = RenderFragmentTagName;
                if (string.IsNullOrEmpty(tag))
                    tag = "template-renderer";
                // The fragment is built from Owner and wrapped in a PlusComponentRenderer whose
                // tag defaults to "template-renderer".
                var comp=new PlusComponentRenderer(tag,RenderFragment(Owner));
                if(RenderFragmentCssClass!=null)
                    comp.CssClass(RenderFragmentCssClass);
                if (RenderFragmentCssText != null)
                    comp.CssText(RenderFragmentCssText);
                Container.AppendChild(comp);
                _lastrendermode = PlusTemplateRenderMode.RenderFragment;
                return;
            }
            if (RenderHandler != null)
            {
                Container.ClearChildren();
                RenderHandler(Owner,Container);
                _lastrendermode = PlusTemplateRenderMode.RenderHandler;
                return;
            }
            //handlers need to setup there contents on the container
            if (GetHtmlHandler != null)
            {
                var tx = GetHtmlHandler(Owner);
                // A null result from a handler falls through to the next source; an empty string
                // still wins.
                if (tx != null)
                {
                    Container.InnerHTML = tx;
                    _lastrendermode = PlusTemplateRenderMode.GetHtmlHandler;
                    return;
                }
            }
            if (GetTextHandler != null)
            {
                var tx = GetTextHandler(Owner);
                if (tx != null)
                {
                    Container.InnerText = tx;
                    _lastrendermode = PlusTemplateRenderMode.GetTextHandler;
                    return;
                }
            }
            if (Fields != null)
            {
                Container.InnerText = GetFieldsString();
                _lastrendermode = PlusTemplateRenderMode.Fields;
            }
            else if (DataItem != null)
            {
                Container.InnerText = Convert.ToString(DataItem);
                _lastrendermode = PlusTemplateRenderMode.DataItemString;
            }
            else if (Html != null)
            {
                Container.InnerHTML = Html;
                _lastrendermode = PlusTemplateRenderMode.Html;
            }
            else if (Text != null)
            {
                Container.InnerText = Text;
                _lastrendermode = PlusTemplateRenderMode.Text;
            }
            else
            {
                Container.ClearChildren();
                _lastrendermode = PlusTemplateRenderMode.None;
            }
        }

        /// <summary>
        /// Modes compare by declared order, later outranking earlier. A change to the current
        /// winner or a higher-ranked source always renders; from the initial None, setting Text
        /// renders because Text ranks above None. A change to a lower-ranked source renders only
        /// when its case finds the listed value null, so with Fields winning, setting Text to "x"
        /// does nothing while setting it to null re-renders. Auto ranks below every mode Render
        /// records, so it never triggers a render.
        /// </summary>
        public void RenderForChange(PlusTemplateRenderMode changed)
        {
            if (changed >= _lastrendermode)
            {
                Render();
                return;
            }
            switch (changed)
            {
                case PlusTemplateRenderMode.RenderFragment:
                    if (DataItem == null || RenderFragment == null)
                        Render();
                    break;
                case PlusTemplateRenderMode.RenderHandler:
                    if (DataItem == null || RenderHandler == null)
                        Render();
                    break;
                case PlusTemplateRenderMode.GetHtmlHandler:
                    if (DataItem == null || GetHtmlHandler == null)
                        Render();
                    break;
                case PlusTemplateRenderMode.GetTextHandler:
                    if (DataItem == null || GetTextHandler == null)
                        Render();
                    break;
                case PlusTemplateRenderMode.DataItemString:
                case PlusTemplateRenderMode.Fields:
                    if (DataItem == null)
                        Render();
                    break;
                case PlusTemplateRenderMode.Html:
                    if (Html == null)
                        Render();
                    break;
                case PlusTemplateRenderMode.Text:
                    if (Text == null)
                        Render();
                    break;
            }
        }

    }
}
