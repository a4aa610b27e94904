/*
 * Models an HTML element on the server and mirrors it to the browser through a BlazorSession. Each
 * control takes its id from the session counter and registers itself when constructed. Changes to
 * attributes, inner text or HTML, three separate CSS strings, child order and event subscriptions
 * update local state and then queue a short command keyed by that id. Values reported by the
 * client through DoUpdateAttribute and DoUpdateProperty are stored without queuing a command back.
 * Build parses an HTML string into child controls and expands {{...}} templates. Client events,
 * commands and bubbles are dispatched to handlers, and commands and bubbles can walk up the Parent
 * chain.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

namespace BlazorPlus
{
    public class PlusControl
    {
        /// <summary>
        /// Captured once in the constructor from BlazorSession.Current. Every later sync call goes
        /// to this session, whatever the current session is when the call is made.
        /// </summary>
        readonly BlazorSession _session;
        /// <summary>
        /// Taken from the pre-incremented session counter, so each control in a session gets a new
        /// value. It is the key in every queued command and in UnregisterControl.
        /// </summary>
        readonly long _controlId;
        public BlazorSession Session { get { return _session; } }
        public long ControlID { get { return _controlId; } }

        /// <summary>
        /// Set by AttachChild and AppendChild, and cleared by RemoveChild and ClearChildren.
        /// AcceptClientCommand and AcceptClientBubble follow it upward.
        /// </summary>
        PlusControl _parent;
        public PlusControl Parent { get { return _parent; } internal set { _parent = value; } }

        readonly string _tagName;
        /// <summary>
        /// Stays null until the indexer or GetItemMap(true) first needs storage, so controls that
        /// never use items allocate nothing.
        /// </summary>
        Dictionary<object, object> _items;
        public string TagName { get { return _tagName; } }
        /// <summary>
        /// The InnerText and InnerHTML setters store "" for null, but ClearChildren resets both
        /// fields to null.
        /// </summary>
        private string _innerText;
        private string _innerHtml;
        /// <summary>
        /// Kept as a list rather than a dictionary so WriteHTML emits attributes in insertion
        /// order. StoreAttribute lowercases every key before it is stored or looked up.
        /// </summary>
        List<KeyValuePair<string, string>> _attributes;
        
        /// <summary>
        /// Null whenever the control has no children; ClearChildren puts it back to null. Code that
        /// reads it must go through GetChildCount or GetChildArray, or handle the exceptions thrown
        /// by GetChildAt and GetChildIndex.
        /// </summary>
        List<PlusControl> _children; // children

        /// <summary>
        /// When set, replaces session-level template translation for this control only. Child
        /// controls keep their own, unset handler.
        /// </summary>
        Func<string, string> _translateTemplateHandler;

        /// <summary>
        /// Passes parent id 0 to RegisterControl. Creating a child through Create(string) passes
        /// the parent's id instead.
        /// </summary>
        public PlusControl(string nodename)
            : this(nodename, 0, null)
        {
        }

        public PlusControl(string nodename, ElementReference? er)
            : this(nodename, 0, er)
        {
        }

        /// <summary>
        /// Marks where the tag name ends and inline attribute text begins. For example, "input
        /// type=text" splits into tag "input" and attributes "type=text".
        /// </summary>
        static readonly char[] NodeNameSeparators = {' ', '\t', '\r', '\n'};
        /// <summary>
        /// Each of the three CSS strings is synced with its own command ("SCT", "SOCT", "SRCT").
        /// Each starts as "", so the style helpers can split it without checking for null.
        /// </summary>
        string _cssText = "";
        string _optionalCssText= "";
        string _runtimeCssText = "";

        /// <summary>
        /// Example: "DIV class=a" gives tag "div" and attribute text "class=a". Id assignment and
        /// RegisterControl happen before SetAttributes, so every "SA" command queued from the
        /// attribute text carries an id the session has already registered.
        /// </summary>
        private PlusControl(string nodename, long parentid, ElementReference? er = null)
        {
            // If BlazorSession.Current is null here, the counter access two statements later
            // throws NullReferenceException, so controls can only be built while a current session
            // is set.
            _session = BlazorSession.Current;

            string? attrs = null;
            var pos = nodename.IndexOfAny(NodeNameSeparators);
            if (pos != -1)
            {
                attrs = nodename.Substring(pos + 1);
                nodename = nodename.Substring(0, pos);
            }

            // Tag names are stored lowercased. ParseHtml compares end tags against this exact
            // value, and Value and CheckClientAttribute branch on it.
            _tagName = nodename.ToLower();
            _controlId = ++Session.m_lastControlId;
            Session.RegisterControl(this, parentid, er);

            if (attrs != null)
            {
                SetAttributes(attrs);
            }
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the control. It does nothing once the session
        /// is disposed and otherwise removes this id from the session's registry.
        /// </summary>
        ~PlusControl()
        {
            if (Session.IsDisposed)
            {
                return;
            }
            Session.UnregisterControl(ControlID);
        }

        /// <summary>
        /// Per-control bag of arbitrary objects. Reading a missing key, or reading before any item
        /// was stored, returns null. Assigning null removes the key, so a stored null and an absent
        /// key look the same.
        /// </summary>
        public object? this[object key]
        {
            get
            {
                if (_items == null)
                {
                    return null;
                }
                if (_items.TryGetValue(key, out var val))
                {
                    return val;
                }
                return null;
            }

            set
            {
                if (_items == null)
                {
                    // Assigning null to an empty bag returns early so no dictionary is allocated
                    // just to delete from it.
                    if (value == null)
                    {
                        return;
                    }
                    _items = new Dictionary<object, object>();
                }

                if (value == null)
                {
                    _items.Remove(key);
                    return;
                }
                _items[key] = value;
            }
        }

        /// <summary>
        /// With createIfNotExists false and no items stored yet, this returns null even though the
        /// declared type is non-nullable.
        /// </summary>
        public Dictionary<object, object> GetItemMap(bool createIfNotExists)
        {
            if (_items == null)
            {
                if (createIfNotExists)
                {
                    _items = new Dictionary<object, object>();
                }
            }
            return _items!;
        }

        /// <summary>
        /// Base controls return "". Subclasses can override it to report their own class name.
        /// </summary>
        public virtual string ControlClassName()
        {
            return "";
        }

        /// <summary>
        /// Setting text replaces all content. ClearChildren drops inner HTML and every child, then
        /// "SIT" is queued. Setting the same text twice with no children queues nothing the second
        /// time.
        /// </summary>
        public string InnerText
        {
            get { return _innerText; }
            set
            {
                if (value == null)
                {
                    value = "";
                }
                // Equality alone is not enough to skip: if children were added after the text, the
                // same text must still clear them.
                if (_innerText == value && _children == null)
                {
                    return;
                }

                // ClearChildren queues "CCC" when it removed anything, so one assignment can queue
                // both "CCC" and "SIT", in that order.
                ClearChildren();
                _innerText = value;
                Session.QueueSyncReplacing(ControlID, "SIT", ControlID, value);
            }
        }

        /// <summary>
        /// Same flow as InnerText, but the string is kept as markup. WriteInnerHTML writes it
        /// unencoded, and the session receives "SIH".
        /// </summary>
        public string InnerHTML
        {
            get { return _innerHtml; }
            set
            {

                if (value == null)
                {
                    value = "";
                }
                if (_innerHtml == value && _children == null)
                {
                    return;
                }

                ClearChildren();
                _innerHtml = value;
                Session.QueueSyncReplacing(ControlID, "SIH", ControlID, value);
            }
        }

        /// <summary>
        /// The setter queues "SCT" on every assignment, even when the value is unchanged, and
        /// stores null as given. The getter then reports "".
        /// </summary>
        public string CssText
        {
            get { return _cssText == null ? string.Empty : _cssText; }
            set
            {
                _cssText = value;
                Session.QueueSyncReplacing(ControlID, "SCT", ControlID, value);
            }
        }

        /// <summary>
        /// Merges declarations into the existing style unless bClear is set or no style exists yet.
        /// Example: current "color:red;width:10px" plus "width:20px;height:5px;" merge through a
        /// dictionary into color:red, width:20px and height:5px, and the result is rejoined with
        /// ';'. Fragments without ':' are dropped.
        /// </summary>
        public void SetCssText(string? csstext, bool bClear)
        {
            if (bClear || string.IsNullOrEmpty(_cssText))
            {
                CssText = csstext;
                return;
            }
            if (string.IsNullOrEmpty(csstext))
            {
                return;
            }

            // Stripping outer semicolons lets "width:1px;" take the single-declaration path
            // through SetStyle instead of the dictionary merge.
            csstext = csstext.Trim(';');
            if (csstext.IndexOf(';') == -1)
            {
                var pos = csstext.IndexOf(':');
                if (pos == -1)
                {
                    return;
                }

                SetStyle(csstext.Substring(0, pos), csstext.Substring(pos + 1));
                return;
            }

            var vals = new Dictionary<string, string>();
            // Current values are loaded first, so values from the new text overwrite declarations
            // with the same name.
            SplitCssText(vals, _cssText);
            SplitCssText(vals, csstext);
            var sb = new StringBuilder();
            foreach (var kv in vals)
            {
                if (sb.Length > 0)
                {
                    sb.Append(";");
                }
                sb.Append(kv.Key).Append(":").Append(kv.Value);
            }
            CssText = sb.ToString();
        }

        /// <summary>
        /// Matching is exact and case-sensitive on the text before the first ':'. With stored
        /// "color: red", GetStyle("color") returns " red", while a stored " color:red" is not found
        /// at all.
        /// </summary>
        public string? GetStyle(string name)
        {
            if (string.IsNullOrEmpty(_cssText))
            {
                return null;
            }

            var items = SplitCssText(_cssText);
            foreach (var item in items)
            {
                var pos = item.IndexOf(':');
                if (pos != -1 && item.Substring(0, pos) == name)
                {
                    return item.Substring(pos + 1);
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces, appends or removes a single declaration. Matching uses StartsWith(name + ":"),
        /// so "color" does not match "background-color" but also misses "color :red". Each change
        /// rewrites the whole string and queues "SCT" through CssText.
        /// </summary>
        public void SetStyle(string name, string? value)
        {
            if (string.IsNullOrEmpty(CssText))
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                CssText = name + ":" + value;
                return;
            }
            var str = name + ":";
            var items = SplitCssText(CssText);
            for (var i = 0; i < items.Length; i++)
            {
                var item = items[i];
                if (item.StartsWith(str))
                {
                    // Removal blanks the entry, then collapses the doubled separator:
                    // "a:1;b:2;c:3" without b becomes "a:1;;c:3" and then "a:1;c:3".
                    if (string.IsNullOrEmpty(value))
                    {
                        items[i] = "";
                        CssText = string.Join(";", items).Replace(";;", ";");
                        return;
                    }

                    items[i] = name + ":" + value;
                    CssText = string.Join(";", items);
                    return;
                }
            }

            // Removing a declaration that is not present changes nothing and queues nothing.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            CssText = CssText + ";" + name + ":" + value;
        }

        /// <summary>
        /// Separate style string with the same semantics as CssText, synced with "SOCT".
        /// </summary>
        public string OptionalCssText
        {
            get { return _optionalCssText == null ? string.Empty : _optionalCssText; }
            set
            {
                _optionalCssText = value;
                Session.QueueSyncReplacing(ControlID, "SOCT", ControlID, value);
            }
        }

        /// <summary>
        /// Same merge rules as SetCssText, applied to the optional style string. Single
        /// declarations are routed to SetOptionalStyle.
        /// </summary>
        public void SetOptionalCssText(string? csstext, bool bClear)
        {
            if (bClear || string.IsNullOrEmpty(_optionalCssText))
            {
                OptionalCssText = csstext!;
                return;
            }
            if (string.IsNullOrEmpty(csstext))
            {
                return;
            }
            csstext = csstext.Trim(';');
            if (csstext.IndexOf(';') == -1)
            {
                var pos = csstext.IndexOf(':');
                if (pos == -1)
                {
                    return;
                }

                SetOptionalStyle(csstext.Substring(0, pos), csstext.Substring(pos + 1));
                return;
            }

            var vals = new Dictionary<string, string>();
            SplitCssText(vals, _optionalCssText);
            SplitCssText(vals, csstext);
            var sb = new StringBuilder();
            foreach (var kv in vals)
            {
                if (sb.Length > 0)
                {
                    sb.Append(";");
                }
                sb.Append(kv.Key).Append(":").Append(kv.Value);
            }
            OptionalCssText = sb.ToString();
        }

        /// <summary>
        /// Same exact-name lookup as GetStyle, over the optional style string.
        /// </summary>
        public string? GetOptionalStyle(string name)
        {
            if (string.IsNullOrEmpty(_optionalCssText))
            {
                return null;
            }

            var items = SplitCssText(_optionalCssText);
            foreach (var item in items)
            {
                var pos = item.IndexOf(':');
                if (pos != -1 && item.Substring(0, pos) == name)
                {
                    return item.Substring(pos + 1);
                }
            }
            return null;
        }

        /// <summary>
        /// Same replace, append or remove logic as SetStyle; each change queues "SOCT".
        /// </summary>
        public void SetOptionalStyle(string name, string? value)
        {
            if (string.IsNullOrEmpty(OptionalCssText))
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                OptionalCssText = name + ":" + value;
                return;
            }
            var str = name + ":";
            var items = SplitCssText(OptionalCssText);
            for (var i = 0; i < items.Length; i++)
            {
                var item = items[i];
                if (item.StartsWith(str))
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        items[i] = "";
                        OptionalCssText = string.Join(";", items).Replace(";;", ";");
                        return;
                    }

                    items[i] = name + ":" + value;
                    OptionalCssText = string.Join(";", items);
                    return;
                }
            }

            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            OptionalCssText = OptionalCssText + ";" + name + ":" + value;
        }
        /// <summary>
        /// Third independent style string with the same semantics, synced with "SRCT".
        /// </summary>
        public string RuntimeCssText
        {
            get { return _runtimeCssText == null ? string.Empty : _runtimeCssText; }
            set
            {
                _runtimeCssText = value;
                Session.QueueSyncReplacing(ControlID, "SRCT", ControlID, value);
            }
        }

        /// <summary>
        /// Same merge rules as SetCssText, applied to the runtime style string.
        /// </summary>
        public void SetRuntimeCssText(string? csstext, bool bClear)
        {
            if (bClear || string.IsNullOrEmpty(_runtimeCssText))
            {
                RuntimeCssText = csstext!;
                return;
            }
            if (string.IsNullOrEmpty(csstext))
            {
                return;
            }
            csstext = csstext.Trim(';');
            if (csstext.IndexOf(';') == -1)
            {
                var pos = csstext.IndexOf(':');
                if (pos == -1)
                {
                    return;
                }

                SetRuntimeStyle(csstext.Substring(0, pos), csstext.Substring(pos + 1));
                return;
            }

            var vals = new Dictionary<string, string>();
            SplitCssText(vals, _runtimeCssText);
            SplitCssText(vals, csstext);
            var sb = new StringBuilder();
            foreach (var kv in vals)
            {
                if (sb.Length > 0)
                {
                    sb.Append(";");
                }
                sb.Append(kv.Key).Append(":").Append(kv.Value);
            }
            RuntimeCssText = sb.ToString();
        }

        /// <summary>
        /// Same exact-name lookup as GetStyle, over the runtime style string.
        /// </summary>
        public string? GetRuntimeStyle(string name)
        {
            if (string.IsNullOrEmpty(_runtimeCssText))
            {
                return null;
            }

            var items = SplitCssText(_runtimeCssText);
            foreach (var item in items)
            {
                var pos = item.IndexOf(':');
                if (pos != -1 && item.Substring(0, pos) == name)
                {
                    return item.Substring(pos + 1);
                }
            }
            return null;
        }

        /// <summary>
        /// Same replace, append or remove logic as SetStyle; each change queues "SRCT".
        /// </summary>
        public void SetRuntimeStyle(string name, string? value)
        {
            if (string.IsNullOrEmpty(RuntimeCssText))
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                RuntimeCssText = name + ":" + value;
                return;
            }
            var str = name + ":";
            var items = SplitCssText(RuntimeCssText);
            for (var i = 0; i < items.Length; i++)
            {
                var item = items[i];
                if (item.StartsWith(str))
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        items[i] = "";
                        RuntimeCssText = string.Join(";", items).Replace(";;", ";");
                        return;
                    }

                    items[i] = name + ":" + value;
                    RuntimeCssText = string.Join(";", items);
                    return;
                }
            }

            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            RuntimeCssText = RuntimeCssText + ";" + name + ":" + value;
        }

        /// <summary>
        /// Splits on ';' but keeps data URIs whole. In "background:url(data:image/png;base64,AAA)"
        /// the piece "base64,AAA)" is glued back onto the previous piece. Strings without
        /// ";base64," take the fast path and return the raw split.
        /// </summary>
        static string[] SplitCssText(string cssText)
        {
            var items = cssText.Split(';');

            if (!cssText.Contains(";base64,"))
            {
                return items;
            }
            var arr = new List<string>(items.Length);
            foreach (var item in items)
            {
                // A piece counts as a continuation only if it starts with "base64," and contains
                // ')', which shows the url(...) closes inside it.
                if (item.StartsWith("base64,") && item.Contains(")"))
                {
                    arr[arr.Count - 1] += ";" + item;
                    continue;
                }
                arr.Add(item);
            }
            return arr.ToArray();
        }

        /// <summary>
        /// Fills the dictionary with name/value pairs. It splits at the first ':' so values may
        /// contain further colons. Later duplicates overwrite earlier ones, and pieces without ':'
        /// are skipped.
        /// </summary>
        static void SplitCssText(Dictionary<string, string> values, string cssText)
        {
            var items = SplitCssText(cssText);
            foreach (var item in items)
            {
                var pos = item.IndexOf(':');
                if (pos != -1)
                {
                    values[item.Substring(0, pos)] = item.Substring(pos + 1);
                }
            }
        }

        /// <summary>
        /// A null value removes the attribute. The exact name "style" goes to CssText instead of
        /// the attribute list, so it is not stored by StoreAttribute and is not emitted by
        /// WriteHTML. The queued "SA" carries the name as passed, not lowercased.
        /// </summary>
        public void SetAttribute(string name, string? val)
        {
            if (name == "style")
            {
                CssText = val!;
                return;
            }
            // StoreAttribute returns false only when asked to remove an attribute that is not
            // present. Re-setting an identical value still queues "SA".
            if (!StoreAttribute(name, val))
            {
                return;
            }

            Session.QueueSync("SA", ControlID, name, val);
        }

        /// <summary>
        /// Stores into the local list only and queues no sync; both SetAttribute and the client
        /// update paths call it. Returns true when the list changed or a value was written, and
        /// false when removing an absent name.
        /// </summary>
        private bool StoreAttribute(string name, string? value)
        {
            name = name.ToLower();

            if (_attributes == null)
            {
                if (value == null)
                {
                    return false;
                }
                _attributes = new List<KeyValuePair<string, string>>(4);
                _attributes.Add(new KeyValuePair<string, string>(name, value));
                return true;
            }

            if (value == null)
            {
                for (var i = 0; i < _attributes.Count; i++)
                {
                    if (_attributes[i].Key == name)
                    {
                        _attributes.RemoveAt(i);
                        return true;
                    }
                }
                return false;
            }

            for (var i = 0; i < _attributes.Count; i++)
            {
                if (_attributes[i].Key == name)
                {
                    _attributes[i] = new KeyValuePair<string, string>(name, value);
                    return true;
                }
            }

            _attributes.Add(new KeyValuePair<string, string>(name, value));
            return true;
        }

        /// <summary>
        /// Case-insensitive because both sides are lowercased. Returns null for an absent
        /// attribute, which is how the boolean attribute properties test for presence.
        /// </summary>
        public string? GetAttribute(string name)
        {
            name = name.ToLower();
            if (_attributes != null)
            {
                foreach (var attribute in _attributes)
                {
                    if (attribute.Key == name)
                    {
                        return attribute.Value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only "value" is accepted; any other name throws ArgumentOutOfRangeException. The value
        /// is then stored without queuing a sync.
        /// </summary>
        internal virtual void DoUpdateProperty(string name, string? value)
        {
            if (name != "value")
            {
                throw new ArgumentOutOfRangeException(nameof(name));
            }
            if (name == "value")
            {
                SetValueFromClient(value);
            }
        }

        /// <summary>
        /// Applies an attribute change reported by the client. CheckClientAttribute validates the
        /// name, the old value is read, and nothing happens when the value is unchanged. Otherwise
        /// the value is stored with StoreAttribute, so nothing is queued back, and UpdateAttribute
        /// fires with both old and new values.
        /// </summary>
        internal virtual void DoUpdateAttribute(string name, string? value)
        {
            CheckClientAttribute(name);

            var args = new PlusEventArgs();
            args.Name = name;
            args.NewValue = value;
            args.OldValue = GetAttribute(name);
            if (args.OldValue == args.NewValue)
            {
                return;
            }
            StoreAttribute(name, value);

            if (UpdateAttribute != null)
            {
                UpdateAttribute.Invoke(this, args);
            }
        }

        /// <summary>
        /// Only "value" and "checked" may be changed from the client, and "value" is refused on
        /// option elements. Every other name throws. Subclasses can override this to allow more.
        /// </summary>
        protected virtual void CheckClientAttribute(string name)
        {
            switch (name)
            {
                case "value":
                    if (string.Equals(TagName, "option", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidOperationException();
                    }
                    break;

                case "checked":
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(name));
            }
        }

        /// <summary>
        /// Invoked when the Dom changes. 
        /// </summary>
        public event EventHandler<PlusEventArgs> UpdateAttribute;

        /// <summary>
        /// The next seven properties are thin wrappers over GetAttribute and SetAttribute.
        /// Assigning null removes the attribute and queues "SA" only if it existed.
        /// </summary>
        public string? ID
        {
            get { return GetAttribute("id"); }
            set { SetAttribute("id", value); }
        }

        public string? Name
        {
            get { return GetAttribute("name"); }
            set { SetAttribute("name", value); }
        }

        public string? CssClass
        {
            get { return GetAttribute("class"); }
            set { SetAttribute("class", value); }
        }

        public string? TabIndex
        {
            get { return GetAttribute("tabindex"); }
            set { SetAttribute("tabindex", value); }
        }

        /// <summary>
        /// Presence-based: any stored value, even "", reads as true. Setting false removes the
        /// attribute.
        /// </summary>
        public bool Attribute_Checked
        {
            get { return GetAttribute("checked") != null; }
            set { SetAttribute("checked", value ? "checked" : null); }
        }

        public bool Attribute_Disabled
        {
            get { return GetAttribute("disabled") != null; }
            set { SetAttribute("disabled", value ? "disabled" : null); }
        }

        public bool Attribute_ReadOnly
        {
            get { return GetAttribute("readonly") != null; }
            set { SetAttribute("readonly", value ? "readonly" : null); }
        }

        /// <summary>
        /// For select, the value is the Value of the first child carrying a checked attribute. If
        /// none is checked it falls back to the first child, and with no children it is null.
        /// Example: options "a" and "b" with "b" checked gives "b". Other elements return the value
        /// attribute, or "" when it is absent.
        /// </summary>
        public virtual string? Value
        {
            get
            {
                var tagname = TagName;
                if (tagname == "select")
                {
                    var cnt = GetChildCount();
                    for (var i = 0; i < cnt; i++)
                    {
                        var item = GetChildAt(i)!;
                        if (item != null && item.Attribute_Checked)
                        {
                            return item.Value;
                        }
                    }
                    // Falls back to the first option when nothing is checked.
                    if (cnt > 0)
                    {
                        return GetChildAt(0)!.Value;
                    }
                    return null;
                }

                return GetAttribute("value") ?? "";
            }
            set
            {
                var tagname = TagName;
                // On a select, assigning a value marks the matching child options instead of
                // setting an attribute on the select itself.
                if (tagname == "select")
                {
                    SetSelectValue(value);
                    return;
                }
                SetAttribute("value", value);
            }
        }

        /// <summary>
        /// Client-side counterpart of the Value setter. For non-select elements the value is stored
        /// locally only and nothing is queued. For select it goes through SetSelectValue, whose
        /// attribute changes do queue "SA".
        /// </summary>
        protected void SetValueFromClient(string? value)
        {
            var tagname = TagName;
            if (tagname == "select")
            {
                SetSelectValue(value);
                return;
            }

            StoreAttribute("value", value);
        }

        /// <summary>
        /// Every child whose Value equals the argument is checked, duplicates included, and every
        /// other child is unchecked. Unchecking a child that was never checked removes nothing, so
        /// it queues nothing.
        /// </summary>
        private void SetSelectValue(string? value)
        {
            var cnt = GetChildCount();
            for (var i = 0; i < cnt; i++)
            {
                var item = GetChildAt(i);
                if (item == null)
                {
                    continue;
                }
                if (item.Value == value)
                {
                    item.Attribute_Checked = true;
                    continue;
                }
                item.Attribute_Checked = false;
            }
        }

        /// <summary>
        /// Renders this control and its subtree from server-side state only; nothing is read from
        /// the browser.
        /// </summary>
        public string GetServerHTML()
        {
            var writer = new System.IO.StringWriter();
            WriteHTML(writer);
            return writer.ToString();
        }

        public string GetServerInnerHTML()
        {
            var writer = new StringWriter();
            WriteInnerHTML(writer);
            return writer.ToString();
        }

        /// <summary>
        /// "text-node" controls emit only their content, with no surrounding tag. Other elements
        /// always get an explicit closing tag, even when created from self-closing markup.
        /// </summary>
        void WriteHTML(StringWriter writer)
        {
            if (TagName == "text-node")
            {
                WriteInnerHTML(writer);
                return;
            }

            writer.Write("<");
            writer.Write(TagName);
            if (_attributes != null)
            {
                // Keys and values are both HTML-encoded and every value is double-quoted, so a
                // value containing '"' is written as an entity.
                foreach (var kv in _attributes)
                {
                    writer.Write(" ");
                    WebUtility.HtmlEncode(kv.Key, writer);
                    writer.Write("=");
                    writer.Write("\"");
                    WebUtility.HtmlEncode(kv.Value, writer);
                    writer.Write("\"");
                }
            }
            writer.Write(">");
            WriteInnerHTML(writer);
            
            writer.Write("</");
            writer.Write(TagName);
            writer.Write(">");
        }

        /// <summary>
        /// Writes in fixed order: encoded text, then raw inner HTML unencoded, then each child's
        /// full HTML. All three can appear together if children were added after text was set.
        /// </summary>
        void WriteInnerHTML(StringWriter writer)
        {
            if (!string.IsNullOrEmpty(_innerText))
            {
                WebUtility.HtmlEncode(_innerText!, writer);
            }

            if (!string.IsNullOrEmpty(_innerHtml))
            {
                writer.Write(_innerHtml);
            }

            if (_children != null)
            {
                foreach (var item in _children)
                {
                    item.WriteHTML(writer);
                }
            }
        }

        /// <summary>
        /// The Create&lt;T&gt; overloads build the child with T's parameterless constructor and
        /// attach it with AppendChild, which queues "CA". The string overloads below instead
        /// register the child with this id as its parent and use AttachChild, which queues no "CA".
        /// </summary>
        public T Create<T>() where T : PlusControl, new()
        {
            var control = new T();
            AppendChild(control);
            return control;
        }

        public T Create<T>(Action<T>? init) where T : PlusControl, new()
        {
            var control = new T();
            AppendChild(control);
            if (init != null)
            {
                init(control);
            }

            return control;
        }

        /// <summary>
        /// Attributes are applied before the child is appended.
        /// </summary>
        public T Create<T>(string attrs) where T : PlusControl, new()
        {
            var control = new T();
            if (attrs != null)
            {
                control.SetAttributes(attrs);
            }
            AppendChild(control);
            return control;
        }

        /// <summary>
        /// In this overload the child is appended before its attributes are applied, and init runs
        /// last.
        /// </summary>
        public T Create<T>(string attrs, Action<T>? init) where T : PlusControl, new()
        {
            var control = new T();
            AppendChild(control);
            if (attrs != null)
            {
                control.SetAttributes(attrs);
            }

            if (init != null)
            {
                init(control);
            }

            return control;
        }

        /// <summary>
        /// Passes this control's id to RegisterControl as the parent, then links the child locally
        /// with AttachChild.
        /// </summary>
        public PlusControl Create(string nodename)
        {
            var control = new PlusControl(nodename, ControlID);
            AttachChild(control);
            return control;
        }

        public PlusControl Create(string nodename, Action<PlusControl>? action)
        {
            var ctrl = Create(nodename);
            if (action != null)
            {
                action(ctrl);
            }
            return ctrl;
        }

        public Func<string, string>? TranslateTemplateHandler
        {
            get { return _translateTemplateHandler; }
            set { _translateTemplateHandler = value; }
        }

        /// <summary>
        /// Called once per {{...}} block by TranslateHTML, with the text between the braces. Falls
        /// back to the session's translation when no handler is set on this control.
        /// </summary>
        public virtual string TranslateTemplate(string code)
        {
            if (TranslateTemplateHandler != null)
            {
                return TranslateTemplateHandler(code);
            }
            return Session.TranslateTemplate(code)!;
        }

        /// <summary>
        /// Parses name=value pairs. Example: `type="text" disabled id=a1` gives type="text", then
        /// disabled="" (a bare name followed by another pair), then id="a1". Bare names after the
        /// last '=' are dropped because the loop stops when no '=' remains. Each value is
        /// template-expanded and HTML-decoded before SetAttribute.
        /// </summary>
        public void SetAttributes(string attrs)
        {
            var idx = 0;
            while (idx < attrs.Length)
            {
                var pos = attrs.IndexOf('=', idx);
                if (pos == -1)
                {
                    break;
                }

                var p = attrs.Substring(idx, pos - idx).Trim();
                var z = p.IndexOfAny(new char[] { ' ', '\t', '\n' });
                // The text before '=' holds more than one word, so the first word is a bare
                // attribute. idx moves just past it and the loop runs again, leaving the remaining
                // words for the next pass.
                if (z != -1)
                {
                    idx = attrs.IndexOf(p, idx, StringComparison.Ordinal) + z + 1;
                    p = p.Substring(0, z);
                    SetAttribute(p, "");
                    continue;
                }

                var istrs = false;
                char n = ' ';
                pos++;
                // Skips spaces after '=' and notes whether the value opens with a single or double
                // quote.
                for (; pos < attrs.Length; pos++)
                {
                    n = attrs[pos];
                    if (n == ' ')
                    {
                        continue;
                    }
                    if (n == '\"' || n == '\'')
                    {
                        istrs = true;
                    }
                    break;
                }

                // Quoted values end at the matching quote. Unquoted values end at the next space
                // or at the end of the text.
                z = attrs.IndexOf((istrs ? n : ' '), pos + 1);
                if (z == -1)
                {
                    z = attrs.Length;
                }
                var v = attrs.Substring(pos, z - pos);
                if (istrs)
                {
                    v = v.Trim(n);
                }
                SetAttribute(p, WebUtility.HtmlDecode(TranslateHTML(v)));
                idx = z + 1;
            }
        }

        /// <summary>
        /// Replaces each {{key}} with TranslateTemplate(key). Example: "Hi {{name}}!" becomes "Hi "
        /// + translation + "!". An unmatched "{{" and the text after it are copied unchanged. With
        /// no complete block, the same string instance is returned without allocating a builder.
        /// </summary>
        public string TranslateHTML(string html)
        {
            StringBuilder? builder = null;
            var pos = 0;
            while (pos < html.Length)
            {
                var x = html.IndexOf("{{", pos);
                if (x == -1)
                {
                    break;
                }
                var y = html.IndexOf("}}", x + 2);
                if (y == -1)
                {
                    break;
                }

                if (builder == null)
                {
                    builder = new StringBuilder();
                }

                if (x > pos)
                {
                    builder.Append(html.Substring(pos, x - pos));
                }
                builder.Append(TranslateTemplate(html.Substring(x + 2, y - x - 2)));
                pos = y + 2;
            }

            if (builder == null)
            {
                return html;
            }

            if (pos < html.Length)
            {
                builder.Append(html.Substring(pos));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Recursive descent over the markup. Returns the index just past the end tag that closes
        /// parent, or the end of the string. Text before a parent's first child is handed to
        /// PlusControlExtensions.InnerHTML on the parent; later text becomes a "text-node" child.
        /// Text is expanded with this control's TranslateTemplate, while attribute templates use
        /// each new child's own.
        /// </summary>
        int ParseHtml(PlusControl parent, string html, int start)
        {
            // The do-while runs at least once, so empty input returns 0 without creating anything.
            do
            {
                var tagStart = html.IndexOf('<', start);
                var textEnd = 0;
                if (tagStart == -1)
                {
                    textEnd = html.Length;
                }
                else
                {
                    textEnd = tagStart;
                }

                if (textEnd > start)
                {
                    var text = html.Substring(start, textEnd - start);
                    var close = true;
                    // Whitespace-only text directly inside table and list containers is dropped.
                    if (text.Trim().Length == 0)
                    {
                        switch (parent.TagName.ToUpper())
                        {
                            case "TABLE":
                            case "THEAD":
                            case "TBODY":
                            case "TFOOT":
                            case "TR":
                            case "UL":
                            case "OL":
                                close = false;
                                break;
                        }
                    }

                    if (close)
                    {
                        if (parent.GetChildCount() == 0)
                        {
                            PlusControlExtensions.InnerHTML(parent, TranslateHTML(text));
                        }
                        else
                        {
                            PlusControlExtensions.InnerHTML(parent.Create("text-node"), TranslateHTML(text));
                        }
                    }
                }

                
                if (tagStart == -1)
                {
                    return textEnd;
                }

                // The first '>' after '<' ends the tag, even if it falls inside an attribute
                // value.
                var tagEnd = html.IndexOf('>', tagStart);
                if (tagEnd == -1)
                {
                    throw new Exception("Invalid HTML Code " + html.Substring(tagStart));
                }
                // End-tag names must equal the parent's stored lowercase tag exactly. "</DIV>"
                // closing a div, or "</div >" with a space, throws.
                if (html[tagStart + 1] == '/')
                {
                    // end tag
                    if (html.Substring(tagStart + 2, tagEnd - tagStart - 2) != parent.TagName)
                    {
                        throw new Exception("Invalid HTML Code </" + html.Substring(tagStart + 2, tagEnd - tagStart - 2) + "> - " + parent.TagName);
                    }

                    return tagEnd + 1;
                }

                PlusControl child;
                // For "<input type=a />" the tag text passed to Create is "input type=a " with the
                // slash removed. The constructor then splits off the tag name and applies the
                // attributes.
                if (html[tagEnd - 1] == '/')
                {
                    // short tag
                    child = parent.Create(html.Substring(tagStart + 1, tagEnd - tagStart - 2));
                    start = tagEnd + 1;
                }
                else
                {
                    // tag
                    child = parent.Create(html.Substring(tagStart + 1, tagEnd - tagStart - 1));
                    start = ParseHtml(child, html, tagEnd + 1);
                }
            }while (start < html.Length);

            return start;
        }

        /// <summary>
        /// The whole string must be consumed. On a span root,
        /// "&lt;b&gt;x&lt;/b&gt;&lt;/span&gt;tail" stops after "&lt;/span&gt;" and throws here,
        /// while an unmatched "&lt;/div&gt;" throws inside ParseHtml.
        /// </summary>
        public void Build(string htmlcode)
        {
            var end = ParseHtml(this, htmlcode, 0);
            if (end < htmlcode.Length)
            {
                throw new Exception("Invalid HTML Code");
            }
        }

        /// <summary>
        /// Same linking as AppendChild but queues no "CA", because Create(string) already
        /// registered the child with this id as its parent. Detaching from an old parent still
        /// queues "CR" there.
        /// </summary>
        void AttachChild(PlusControl control)
        {
            if (control.Parent != null)
            {
                control.Parent.RemoveChild(control);
            }

            control.Parent = this;
            if (_children == null)
            {
                _children = new List<PlusControl>();
            }
            _children.Add(control);
        }

        /// <summary>
        /// Moving a control from another parent queues "CR" on the old parent and then "CA" here.
        /// Re-appending an existing child moves it to the end and queues both commands.
        /// </summary>
        public void AppendChild(PlusControl control)
        {
            if (control.Parent != null)
            {
                control.Parent.RemoveChild(control);
            }

            control.Parent = this;
            if (_children == null)
            {
                _children = new List<PlusControl>();
            }
            _children.Add(control);
            Session.QueueSync("CA", ControlID, control.ControlID);
        }

        /// <summary>
        /// Throws through CheckChild unless the control is currently a child of this one.
        /// </summary>
        public void RemoveChild(PlusControl control)
        {
            CheckChild(control);
            control.Parent = null;
            _children.Remove(control);
            Session.QueueSync("CR", ControlID, control.ControlID);
        }

        void CheckChild(PlusControl control)
        {
            if (_children == null || control.Parent != this)
            {
                throw new Exception("Invalid control parent");
            }
        }

        public int GetChildCount()
        {
            if (_children == null)
            {
                return 0;
            }
            return _children.Count;
        }

        public IReadOnlyList<PlusControl> GetChildArray()
        {
            if (_children == null)
            {
                return Array.Empty<PlusControl>();
            }
            return _children;
        }

        /// <summary>
        /// Throws a plain Exception when there are no children. A bad index on a non-empty list
        /// throws the list's ArgumentOutOfRangeException.
        /// </summary>
        public PlusControl GetChildAt(int index)
        {
            if (_children == null)
            {
                throw new Exception("Invalid control parent");
            }
            return _children[index];
        }

        /// <summary>
        /// Returns -1 for a control that is not a child, but throws when this control has no
        /// children at all.
        /// </summary>
        public int GetChildIndex(PlusControl control)
        {
            if (_children == null)
            {
                throw new Exception("Invalid control parent");
            }
            return _children.IndexOf(control);
        }

        /// <summary>
        /// The new index applies after the control is removed. Example: moving a to 2 in [a,b,c]
        /// gives [b,c,a] and queues "CI" with 0 and 2. A negative or too-large index throws from
        /// Insert after the removal.
        /// </summary>
        public void SetChildIndex(PlusControl control, int index)
        {
            CheckChild(control);
            var i = _children.IndexOf(control);
            if (i == index)
            {
                return;
            }
            _children.RemoveAt(i);
            _children.Insert(index, control);
            Session.QueueSync("CI", ControlID, i, index);
        }

        /// <summary>
        /// Detaches children locally without queuing "CR" for each one, and queues a single "CCC"
        /// only if text, HTML or children existed. Detached children stay registered with the
        /// session; they are only unregistered by their finalizer.
        /// </summary>
        public void ClearChildren()
        {
            var chg = false;
            if (_innerHtml != null)
            {
                _innerHtml = null!;
                chg = true;
            }
            if (_innerText != null)
            {
                _innerText = null!;
                chg = true;
            }

            if (_children != null)
            {
                foreach (var item in _children)
                {
                    item.Parent = null!;
                }
                _children.Clear();
                _children = null!;
                chg = true;
            }

            if (chg)
            {
                Session.QueueSync("CCC", ControlID);
            }
        }

        /// <summary>
        /// The delay is passed through to the client unchanged in the "CF" command.
        /// </summary>
        public virtual void SetFocus(int delay)
        {
            Session.QueueSync("CF", ControlID, delay);
        }

        /// <summary>
        /// Holds one multicast delegate per client event name. A name is present only while at
        /// least one handler is attached.
        /// </summary>
        Dictionary<string, EventHandler<PlusEventArgs>> _eventHandlers;

        /// <summary>
        /// Queues "EA" and returns true only for the first handler of a name; later handlers are
        /// chained locally. Adding the same handler twice makes it run twice.
        /// </summary>
        protected bool AttachEvent(string name, EventHandler<PlusEventArgs> handler)
        {
            if (_eventHandlers == null)
            {
                _eventHandlers = new Dictionary<string, EventHandler<PlusEventArgs>>();
            }

            _eventHandlers.TryGetValue(name, out EventHandler<PlusEventArgs>? evt);
            var first = false;
            if (evt == null)
            {
                evt = handler;
                first = true;
            }
            else
            {
                evt += handler;
            }

            _eventHandlers[name] = evt;
            if (first)

            {
                Session.QueueSync("EA", ControlID, name);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Queues "ED" and returns true only when the last handler for the name is removed.
        /// Removing a handler that was never added leaves the delegate unchanged and returns false.
        /// </summary>
        protected bool DetachEvent(string name, EventHandler<PlusEventArgs> handler)
        {
            if (_eventHandlers == null)
            {
                return false;
            }
            _eventHandlers.TryGetValue(name, out EventHandler<PlusEventArgs>? evt);
            if (evt == null)
            {
                return false;
            }

            evt -= handler;
            if (evt == null)
            {
                _eventHandlers.Remove(name);
                Session.QueueSync("ED", ControlID, name);
                return true;
            }
            _eventHandlers[name] = evt;
            return false;
        }

        /// <summary>
        /// Runs every handler attached under the name, in order. It does nothing when none are
        /// attached.
        /// </summary>
        public void InvokeEvent(string name, PlusEventArgs args)
        {
            if (_eventHandlers == null)
            {
                return;
            }

            _eventHandlers.TryGetValue(name, out EventHandler<PlusEventArgs>? evt);
            if (evt == null)
            {
                return;
            }

            evt(this, args);
        }

        /// <summary>
        /// Used when there are no client arguments: it builds args with this control, the event
        /// name and an empty PlusJSEvent.
        /// </summary>
        public void InvokeEvent(string name)
        {
            if (_eventHandlers == null)
            {
                return;
            }

            _eventHandlers.TryGetValue(name, out EventHandler<PlusEventArgs>? evt);
            if (evt == null)
            {
                return;
            }

            var args = new PlusEventArgs();
            args.Control = this;
            args.Name = name;
            args.JSEvent = new PlusJSEvent();
            evt(this, args);
        }

        /// <summary>
        /// These event properties store handlers under fixed names through AttachEvent and
        /// DetachEvent, so the first subscription registers the event on the client. DoubleClick
        /// uses "dblclick" and EnterKey uses "enterkey".
        /// </summary>
        public virtual event EventHandler<PlusEventArgs> Focus
        {
            add
            {
                AttachEvent("focus", value);
            }
            remove
            {
                DetachEvent("focus", value);
            }
        }

        public virtual event EventHandler<PlusEventArgs> Blur
        {
            add
            {
                AttachEvent("blur", value);
            }
            remove
            {
                DetachEvent("blur", value);
            }
        }

        public virtual event EventHandler<PlusEventArgs> Changing
        {
            add
            {
                AttachEvent("changing", value);
            }
            remove
            {
                DetachEvent("changing", value);
            }
        }

        public virtual event EventHandler<PlusEventArgs> Change
        {
            add
            {
                AttachEvent("change", value);
            }
            remove
            {
                DetachEvent("change", value);
            }
        }

        public virtual event EventHandler<PlusEventArgs> EnterKey
        {
            add
            {
                AttachEvent("enterkey", value);
            }
            remove
            {
                DetachEvent("enterkey", value);
            }
        }

        public virtual event EventHandler<PlusEventArgs> Click
        {
            add
            {
                AttachEvent("click", value);
            }
            remove
            {
                DetachEvent("click", value);
            }
        }

        public virtual event EventHandler<PlusEventArgs> DoubleClick
        {
            add
            {
                AttachEvent("dblclick", value);
            }
            remove
            {
                DetachEvent("dblclick", value);
            }
        }

        public virtual event EventHandler<PlusEventArgs> MouseMove
        {
            add
            {
                AttachEvent("mousemove", value);
            }
            remove
            {
                DetachEvent("mousemove", value);
            }
        }

        public virtual event EventHandler<PlusEventArgs> MouseOver
        {
            add
            {
                AttachEvent("mouseover", value);
            }
            remove
            {
                DetachEvent("mouseover", value);
            }
        }

        public virtual event EventHandler<PlusEventArgs> MouseOut
        {
            add
            {
                AttachEvent("mouseout", value);
            }
            remove
            {
                DetachEvent("mouseout", value);
            }
        }

        /// <summary>
        /// 客户端触发的命令事件
        /// </summary>
        public virtual void AcceptClientEvent(PlusEventArgs args)
        {
            // Dispatches by args.Name to handlers attached through the event properties. Nothing
            // is forwarded to the parent.
            InvokeEvent(args.Name, args);
        }

        /// <summary>
        /// Raises ClientCommand here, then passes the same args to the parent while BubbleToParent
        /// is true. The flag is checked after the handlers run, so a handler that clears it stops
        /// propagation at this level.
        /// </summary>
        public virtual void AcceptClientCommand(PlusEventArgs args)
        {
            if (ClientCommand != null)
            {
                ClientCommand(this, args);
            }
            if (args.BubbleToParent)
            {
                if (Parent != null)
                {
                    Parent.AcceptClientCommand(args);
                }
            }
        }

        public event EventHandler<PlusEventArgs> ClientCommand;

        /// <summary>
        /// 客户端冒泡触发的事件
        /// </summary>
        public virtual void AcceptClientBubble(PlusEventArgs args)
        {
            // Unlike commands, bubbles are passed up unconditionally, raising ClientBubble on
            // every ancestor up to the root.
            if (ClientBubble != null)
            {
                ClientBubble(this, args);
            }
            if (Parent != null)
            {
                Parent.AcceptClientBubble(args);
            }
        }

        public event EventHandler<PlusEventArgs> ClientBubble;

        /// <summary>
        /// Raised only by FireServerEvent; nothing is queued to the client.
        /// </summary>
        public event EventHandler<PlusEventArgs> ServerEvent;

        public void FireServerEvent(PlusEventArgs args)
        {
            if (ServerEvent != null)
            {
                ServerEvent(this, args);
            }
        }

        /// <summary>
        /// Raised only by FireServerInvoke; like ServerEvent it stays on the server.
        /// </summary>
        public event EventHandler<PlusEventArgs> ServerInvoke;

        public void FireServerInvoke(PlusEventArgs args)
        {
            if (ServerInvoke != null)
            {
                ServerInvoke(this, args);
            }
        }
    }
}
