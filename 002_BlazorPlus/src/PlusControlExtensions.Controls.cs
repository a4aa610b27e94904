/*
 * Extends PlusControl with three kinds of helpers. Search helpers walk the child tree depth-first
 * in pre-order through GetChildCount and GetChildAt, or walk upward through Parent. They match by
 * predicate, by type, or by a comma-separated selector string that is parsed into id, class and
 * tag tests. Fluent helpers set a property, class, style, attribute or event handler and return
 * the control, and each has a collection overload that applies the same change to every element
 * and returns the same sequence. Script helpers queue JavaScript through the control's Session,
 * and their callback forms subscribe a GUID-keyed ClientCommand handler that removes itself when
 * the matching reply arrives.
 */
using BlazorPlus;
using System;
using System.Collections.Generic;
using System.Linq;


namespace BlazorPlus
{
    //
    // PlusControlExtensions
    //
    public static partial class PlusControlExtensions
    {
        #region ResultMapping

        /// <summary>
        /// Returns obj cast to T, or null when obj is null or is not a T. A type mismatch never
        /// throws, so callers must check the result for null.
        /// </summary>
        public static T As<T>(this object obj) where T : class
        {
            return obj as T;
        }

        /// <summary>
        /// Same null-on-mismatch cast as As, fixed to PlusControl.
        /// </summary>
        public static PlusControl AsPlusControl(this object obj)
        {
            return obj as PlusControl;
        }

        #endregion

        #region Class SelectorSingle / SelectorNodes
        /// <summary>
        /// One parsed part of a selector string. A leading '#' means an id test, a leading '.'
        /// means a class test, and anything else is a tag-name test. Only single-token tests exist,
        /// with no descendant or compound syntax, so a part such as "div .x" becomes the tag value
        /// "div .x".
        /// </summary>
        private class SelectorSingle
        {
            /// <summary>
            /// Holds "id", "class" or "tag". Match switches on this string, so a new mode must be
            /// added in both places.
            /// </summary>
            private string _mode;
            /// <summary>
            /// The selector text with its '#' or '.' prefix stripped; for example "#main" stores
            /// "main".
            /// </summary>
            private string _value;

            public SelectorSingle(string exp)
            {
                // Reading exp[0] throws IndexOutOfRangeException on an empty string. GetSelectors
                // skips empty parts before constructing, so build instances through it.
                char firstChar = exp[0];
                if (firstChar == '#')
                {
                    _mode = "id";
                    _value = exp.Substring(1);
                    return;
                }
                if (firstChar == '.')
                {
                    _mode = "class";
                    _value = exp.Substring(1);
                    return;
                }
                // With no prefix, the whole text is a tag name. Match compares it to TagName with
                // case-sensitive ordinal equality.
                _mode = "tag";
                _value = exp;
            }

            /// <summary>
            /// Splits on commas, trims each part and drops empty ones, keeping input order. For
            /// example "#main, .btn ,,div" yields three selectors: id main, class btn and tag div.
            /// An empty or all-comma string yields an empty list, which every caller treats as no
            /// match.
            /// </summary>
            public static List<SelectorSingle> GetSelectors(string exp)
            {
                var aryExp = exp.Split(',');
                var list = new List<SelectorSingle>();
                foreach (var aryExpc in aryExp)
                {
                    string trimExpc = aryExpc.Trim();
                    // Trimming first means parts made only of spaces are dropped too, and the
                    // constructor's exp[0] sees the prefix character rather than a leading space.
                    if (trimExpc.Length == 0)
                        continue;
                    list.Add(new SelectorSingle(trimExpc));
                }
                return list;
            }

            // true if exp is control
            internal bool Match(PlusControl outerControl, PlusControl control)
            {
                // Only the id, tag and class modes are handled; any other mode string falls
                // through to false.
                switch (this._mode)
                {
                    case "id":
                        // Compares the "id" attribute with ordinal string equality. This test is
                        // case-sensitive, unlike the class test below.
                        return control.GetAttribute("id") == this._value;
                    case "tag":
                        return control.TagName == this._value;
                    case "class":
                        var csscls = control.CssClass;
                        // A null or empty CssClass holds no class, so it cannot match.
                        if (String.IsNullOrEmpty(csscls))
                            return false;
                        // Fast path for a value holding one class. Class names compare
                        // case-insensitively, so ".Btn" matches CssClass "btn".
                        if (String.Equals(csscls, this._value, StringComparison.OrdinalIgnoreCase))
                            return true;               
                        // No space means the single class already failed the comparison above, so
                        // there is nothing left to split.
                        if (csscls.IndexOf(' ') == -1 )
                            return false;
                        // Splits on single spaces only. Repeated spaces give empty items, which
                        // never equal a non-empty value, and tabs are not separators. For example
                        // CssClass "btn  primary" with selector ".primary" finds "primary" as the
                        // third item.
                        var ary = csscls.Split(' ');
                        foreach (var item in ary)
                        {
                            if (String.Equals(item, this._value, StringComparison.OrdinalIgnoreCase))
                                return true;             
                        }
                        return false;
                }
                return false;
            }
        }
        #endregion 

        #region PlusControlExtensions.SelectorSingle - PlusControl
        /// <summary>
        /// Depth-first pre-order walk over the descendants of cSearch, never cSearch itself; each
        /// child is tested before its own children are visited. In single mode the walk stops only
        /// after a recursive call returns with something in the list, so the list can hold more
        /// than one entry. The callers use FirstOrDefault, which still yields the earliest match in
        /// pre-order.
        /// </summary>
        private static void SelectSingle(List<PlusControl> resultNodes, Predicate<PlusControl> pred, PlusControl cSearch, bool single)
        {
            
            for (int i = 0; i < cSearch.GetChildCount(); i++)
            {
                var co = cSearch.GetChildAt(i);
                if( co is PlusControl && pred( co ))
                {
                    resultNodes.Add(co);
                }                
                // Children are searched right after their parent and before the parent's next
                // sibling, which keeps results in document order.
                if (co.GetChildCount() > 0)
                {
                    SelectSingle(resultNodes, pred, co, single);
                    // Unwinds every recursion level: each caller sees the non-empty list after its
                    // own recursive call and returns as well.
                    if (single && resultNodes.Count > 0)
                        return;
                }
            }
        }

        /// <summary>
        /// Collects every descendant that passes pred, in pre-order; the starting control is never
        /// tested. Returns an empty list, never null, when nothing matches.
        /// </summary>
        public static IEnumerable<PlusControl>  SelectNodes( this PlusControl control, Predicate<PlusControl> pred)
        {
            var list = new List<PlusControl>();
            SelectSingle(list, pred, control, false );
            return list;
        }

        /// <summary>
        /// Returns the first descendant in pre-order that passes pred, or null when none does.
        /// </summary>
        public static PlusControl SelectSingle(this PlusControl control, Predicate<PlusControl> pred)
        {
            var list = new List<PlusControl>();
            SelectSingle(list, pred, control, true);
            return list.FirstOrDefault();
        }
        #endregion

        #region PlusControlExtensions.SelectorSingle - T
        /// <summary>
        /// Same walk as the PlusControl version, but only children of type T reach pred, so pred
        /// never sees a control of another type. Children of other types are still descended into.
        /// </summary>
        private static void SelectSingle<T>(List<T> resultNodes, Predicate<T> pred, PlusControl cSearch, bool single) where T : class
        {

            for (int i = 0; i < cSearch.GetChildCount(); i++)
            {
                var co = cSearch.GetChildAt(i);
                if (co is T && pred(co as T))
                {
                    resultNodes.Add(co as T);
                }
                if (co.GetChildCount() > 0)
                {
                    SelectSingle(resultNodes, pred, co, single);
                    if (single && resultNodes.Count > 0)
                        return;
                }
            }
        }

        /// <summary>
        /// Returns all descendants that are a T and pass pred, in pre-order.
        /// </summary>
        public static IEnumerable<T> SelectNodes<T>(this PlusControl control, Predicate<T> pred) where T : class
        {
            var list = new List<T>();
            SelectSingle(list, pred, control, false);
            return list;
        }

        /// <summary>
        /// Returns the first descendant in pre-order that is a T and passes pred, or null.
        /// </summary>
        public static T SelectSingle<T>(this PlusControl control, Predicate<T> pred) where T : class
        {
            var list = new List<T>();
            SelectSingle(list, pred, control, true);
            return list.FirstOrDefault();
        }
        #endregion

        #region SelectorSingle - string eXpath
        /// <summary>
        /// Multi-selector walk: each T child is tested against the selectors in order. Without
        /// single, a child matching two selectors is added once per match, so ".a, div" on a div
        /// with class a yields that div twice. With single, the first match returns from this
        /// level, and the check after each recursive call unwinds the rest.
        /// </summary>
        private static void SelectNodes<T>(List<T> resultNodes, List<SelectorSingle> selectors, PlusControl outerControl, PlusControl cSearch, bool single) where T : class
        {
            for (int i = 0; i < cSearch.GetChildCount(); i++)
            {
                var co = cSearch.GetChildAt(i);
                if (co is T)
                {                    
                    foreach (var s in selectors)
                    {
                        if (s.Match(outerControl, co))
                        {
                            resultNodes.Add(co as T);
                            if (single)
                                return;
                        }
                    }
                    
                }
                // Descends even when the child is not a T, so typed matches nested under other
                // controls are still found.
                if (co.GetChildCount() > 0)
                {
                    SelectNodes(resultNodes, selectors, outerControl, co, single);
                    if (single && resultNodes.Count>0)
                        return;
                }
            }
        }

        /// <summary>
        /// Single-selector form of the walk above, so no child can be added twice. In single mode
        /// it returns as soon as a child matches, rather than after finishing that child's subtree.
        /// </summary>
        private static void SelectNodesSingle<T>( List<T> resultNodes, SelectorSingle selector, PlusControl outerControl, PlusControl cSearch, bool single) where T : class
        {
            for (int i = 0; i < cSearch.GetChildCount(); i++)
            {
                var co = cSearch.GetChildAt(i);
                if (co is T && selector.Match(outerControl, co))
                {                    
                    resultNodes.Add(co as T);
                    if (single)
                        return;                   
                }
                if (co.GetChildCount() > 0)
                {
                    SelectNodesSingle(resultNodes, selector, outerControl, co, single);
                    if (single && resultNodes.Count > 0)
                        return;
                }
            }
        }

        /// <summary>
        /// Entry point for selector strings. It parses exp and dispatches to the single-selector or
        /// multi-selector walk, passing control both as the search root and as outerControl.
        /// Returns an empty list when control has no children or exp holds no selectors. Only
        /// descendants are matched, never the root.
        /// </summary>
        public static IEnumerable<PlusControl> SelectNodes(this PlusControl control, string exp, bool single)
        {
            var list = new List<PlusControl>();
            // Skipping the parse for a childless control avoids work that could only produce an
            // empty result.
            if (control.GetChildCount() == 0)
                return list;
            var list2 = SelectorSingle.GetSelectors(exp);
            if (list2.Count == 0)
                return list;            
            if( list2.Count == 1)
                SelectNodesSingle(list, list2[0], control, control, single);
            else
                SelectNodes(list, list2, control, control, single);
            return list;
        }

        /// <summary>
        /// Returns all matching descendants; for example SelectNodes("#a, .b") returns every
        /// descendant with id a or class b, in pre-order.
        /// </summary>
        public static IEnumerable<PlusControl> SelectNodes(this PlusControl control, string exp)
        {
            return control.SelectNodes(exp, false);
        }

        /// <summary>
        /// Runs the walk in single mode and returns the first descendant matching any selector, or
        /// null when none does.
        /// </summary>
        public static PlusControl SelectSingle(this PlusControl control, string exp)
        {
            return control.SelectNodes(exp,true).FirstOrDefault();
        }
        #endregion

        #region SelectorSingle - <T> where
        /// <summary>
        /// Type-only walk that collects every descendant that is a T, in pre-order. In single mode
        /// it returns at the first T, and the count check after each recursive call carries that
        /// stop up through the levels. The child-count guard at the top ends recursion at leaves.
        /// </summary>
        private static void SelectNodes<T>(List<T> resultNodes, PlusControl cSearch, bool single) where T : class
        {
            if (cSearch.GetChildCount() == 0)
                return;            
            for (int i = 0; i < cSearch.GetChildCount(); i++)
            {
                var co = cSearch.GetChildAt(i);
                if (co is T)
                {                    
                    resultNodes.Add(co as T);
                    if (single)
                        return;                    
                }               
                // Recurses into every child, matched or not; leaves return at once through the
                // guard above.
                SelectNodes( resultNodes, co, single);
                if (single && resultNodes.Count > 0)
                    return;                               
            }
        }

        /// <summary>
        /// Returns descendants of type T: all of them, or with single true only the first in
        /// pre-order.
        /// </summary>
        public static IEnumerable<T> SelectNodes<T>(this PlusControl control, bool single) where T : class
        {
            var list = new List<T>();
            SelectNodes(list, control, single );
            return list;
        }

        /// <summary>
        /// Typed form of the selector search: a descendant must be a T and match at least one
        /// selector. A childless control or an empty selector list gives an empty result, as in the
        /// untyped version.
        /// </summary>
        public static IEnumerable<T> SelectNodes<T>(this PlusControl control, string exp, bool single) where T : class
        {
            var list = new List<T>();
            if (control.GetChildCount() == 0)
                return list;

            var list2 = SelectorSingle.GetSelectors(exp);
            if (list2.Count == 0)
                return list;
            if (list2.Count == 1)
                SelectNodesSingle<T>(list, list2[0], control, control, single);
            else
                SelectNodes<T>(list, list2, control, control, single);
            return list;

        }

        /// <summary>
        /// Returns every descendant of type T; with T = PlusControl that is the whole subtree below
        /// control.
        /// </summary>
        public static IEnumerable<T> SelectNodes<T>(this PlusControl control) where T : class
        {
            var list = new List<T>();
            SelectNodes<T>(list, control, false );
            return list;
        }

        /// <summary>
        /// Returns the first descendant of type T in pre-order, or null.
        /// </summary>
        public static T SelectSingle<T>(this PlusControl control)  where T : class
        {
            var list = new List<T>();
            SelectNodes<T>(list, control, true);
            return list.FirstOrDefault();
        }

        /// <summary>
        /// Returns the first descendant that is a T and matches exp, or null.
        /// </summary>
        public static T SelectSingle<T>(this PlusControl control, string exp) where T : class
        {
            return control.SelectNodes<T>(exp, true).FirstOrDefault();
        }

        #endregion

        #region SelectParent - PlusControl
        /// <summary>
        /// Walks from control itself up through Parent, so the starting control is tested first.
        /// Returns the nearest match, or null after passing the root. A null control returns null
        /// without calling pred.
        /// </summary>
        public static PlusControl SelectParent(this PlusControl control, Predicate<PlusControl> pred)
        {
            while (control != null)
            {
                if (pred(control))
                    return control;
                control = control.Parent;
            }
            return null;
        }
        #endregion

        #region SelectParent - string
        /// <summary>
        /// Ancestor-or-self search by selector string. At each level the selectors are tried in
        /// order and the control is returned on the first match. For example SelectParent(".panel")
        /// returns control itself if it has class panel, otherwise its nearest ancestor that does.
        /// An empty selector list returns null without walking.
        /// </summary>
        public static PlusControl  SelectParent(this PlusControl control, string exp )
        {
            var lst = SelectorSingle.GetSelectors(exp );
            if (lst.Count == 0)
                return null;
            while (control != null)
            {
                for (var i = 0; i < lst.Count; i++)
                {
                    if (lst[i].Match(control, control))
                        return control;
                        }
                control = control.Parent;
            }
            return null;            
        }

        #endregion

        #region SelectParent - <TPlusControl>

        /// <summary>
        /// Returns the nearest ancestor-or-self that is a TPlusControl and passes pred; pred is
        /// only called with controls of that type.
        /// </summary>
        public static TPlusControl SelectParent<TPlusControl>( this PlusControl control, Predicate<TPlusControl> pred ) where TPlusControl : class
        {
            while (control != null)
            {
                if (control is TPlusControl && pred(control as TPlusControl)  )
                    return control as TPlusControl;
                control = control.Parent;
            }
            return null;
        }
        /// <summary>
        /// Returns the nearest ancestor-or-self of type TPlusControl; with TPlusControl =
        /// PlusControl that is control itself. Because of the class constraint, default here is
        /// null.
        /// </summary>
        public static TPlusControl SelectParent<TPlusControl>(this PlusControl control ) where TPlusControl : class
        {
            while (control != null)
            {
                if (control is TPlusControl )
                    return control as TPlusControl ;
                control = control.Parent;
            }
            return default( TPlusControl);
        }

        /// <summary>
        /// A level counts only if it is a TPlusControl and also matches one of the selectors.
        /// Levels of other types are skipped, but the walk continues upward past them.
        /// </summary>
        public static TPlusControl SelectParent<TPlusControl>(this PlusControl control, string exp) where TPlusControl : class
        {
            var lst = SelectorSingle.GetSelectors(exp);
            if (lst.Count == 0)
                return null;
            while (control != null)
            {
                if (control is TPlusControl)
                {
                    for (var i = 0; i < lst.Count; i++)
                    {
                        if (lst[i].Match(control, control))
                            return control as TPlusControl;
                    }
                }                
                control = control.Parent;
            }
            return null;
        }
        #endregion

        #region public static TPlusControl Parent
        /// <summary>
        /// Appends control to parent and returns control rather than parent. A chain such as new
        /// PlusControl("div").Parent(p).AddClass("x") therefore keeps configuring the child.
        /// </summary>
        public static TPlusControl Parent<TPlusControl>(this TPlusControl control, PlusControl parent) where TPlusControl : PlusControl
        {
            parent.AppendChild(control);
            return control;
        }
        /// <summary>
        /// Appends each control in coll to parent in enumeration order and returns coll itself. A
        /// lazy sequence is enumerated here and again by whatever consumes the result.
        /// </summary>
        public static IEnumerable<PlusControl> Parent(this IEnumerable<PlusControl> coll, PlusControl parent)
        {
            foreach (var touch in coll)
            {
                touch.Parent<PlusControl>(parent);
            }
            return coll;
        }
        #endregion


        #region public static TPlusControl ID
        /// <summary>
        /// Sets ID and returns the same control typed as TPlusControl, so chained calls keep the
        /// caller's concrete type. The setters below follow the same pattern.
        /// </summary>
        public static TPlusControl ID<TPlusControl >(this TPlusControl control, string id) where TPlusControl : PlusControl
        {
            control.ID = id;
            return control;
        }
        /// <summary>
        /// Gives every control in coll the same id and returns coll. The collection overloads that
        /// follow likewise apply their setter to each element and return the original sequence.
        /// </summary>
        public static IEnumerable<PlusControl> ID(this IEnumerable<PlusControl> coll, string id)
        {
            foreach (var touch in coll)
            {
                touch.ID(id);
            }
            return coll;
        }
        #endregion

        #region public static TPlusControl Name
        public static TPlusControl Name<TPlusControl>(this TPlusControl control, string name) where TPlusControl : PlusControl
        {
            control.Name = name;
            return control;
        }
        public static IEnumerable<PlusControl> Name(this IEnumerable<PlusControl> coll, string name)
        {
            foreach (var touch in coll)
            {
                touch.Name(name);
            }
            return coll;
        }
        #endregion

        #region public static TPlusControl Value
        /// <summary>
        /// Value takes a string only; unlike InnerText, no object conversion happens here.
        /// </summary>
        public static TPlusControl Value<TPlusControl>(this TPlusControl control, string value) where TPlusControl : PlusControl
        {
            control.Value = value;
            return control;
        }
        public static IEnumerable<PlusControl> Value(this IEnumerable<PlusControl> coll, string value)
        {
            foreach (var touch in coll)
            {
                touch.Value(value);
            }
            return coll;
        }
        #endregion

        #region public static TPlusControl Attribute_Checked
        /// <summary>
        /// Boolean attribute helper that assigns the flag property and returns the control; the
        /// Disabled and ReadOnly pairs below work the same way.
        /// </summary>
        public static TPlusControl Attribute_Checked<TPlusControl>(this TPlusControl control, bool value) where TPlusControl : PlusControl
        {
            control.Attribute_Checked = value;
            return control;
        }
        public static IEnumerable<PlusControl> Attribute_Checked(this IEnumerable<PlusControl> coll, bool value)
        {
            foreach (var touch in coll)
            {
                touch.Attribute_Checked(value);
            }
            return coll;
        }
        #endregion

        #region public static TPlusControl Attribute_Disabled
        public static TPlusControl Attribute_Disabled<TPlusControl>(this TPlusControl control, bool value) where TPlusControl : PlusControl
        {
            control.Attribute_Disabled = value;
            return control;
        }
        public static IEnumerable<PlusControl> Attribute_Disabled(this IEnumerable<PlusControl> coll, bool value)
        {
            foreach (var touch in coll)
            {
                touch.Attribute_Disabled(value);
            }
            return coll;
        }
        #endregion

        #region public static TPlusControl Attribute_ReadOnly
        public static TPlusControl Attribute_ReadOnly<TPlusControl>(this TPlusControl control, bool value) where TPlusControl : PlusControl
        {
            control.Attribute_ReadOnly = value;
            return control;
        }
        public static IEnumerable<PlusControl> Attribute_ReadOnly(this IEnumerable<PlusControl> coll, bool value)
        {
            foreach (var touch in coll)
            {
                touch.Attribute_ReadOnly(value);
            }
            return coll;
        }
        #endregion

        #region public static TPlusControl InnerText
        /// <summary>
        /// Convert.ToString turns the object into text: null becomes an empty string, and numbers
        /// use the current culture, so 1.5 may render as "1,5" under a comma-decimal culture.
        /// </summary>
        public static TPlusControl InnerText<TPlusControl>(this TPlusControl control, object innerText) where TPlusControl : PlusControl
        {
            control.InnerText = Convert.ToString(innerText);
            return control;
        }
        public static IEnumerable<PlusControl> InnerText(this IEnumerable<PlusControl> coll, object innerText)
        {
            foreach (var touch in coll)
            {
                touch.InnerText(innerText);
            }
            return coll;
        }
        #endregion

        #region public static TPlusControl InnerHTML
        /// <summary>
        /// Assigns the markup string as given, with no encoding in this method, whereas InnerText
        /// takes plain text.
        /// </summary>
        public static TPlusControl InnerHTML<TPlusControl>(this TPlusControl control, string innerHTML) where TPlusControl : PlusControl
        {
            control.InnerHTML = innerHTML;
            return control;
        }
        public static IEnumerable<PlusControl> InnerHTML(this IEnumerable<PlusControl> coll, string innerHTML)
        {
            foreach (var touch in coll)
            {
                touch.InnerHTML(innerHTML);
            }
            return coll;
        }
        #endregion

        #region public static TPlusControl AddClass
        /// <summary>
        /// Appends className once, using exact case-sensitive comparison, unlike the selector's
        /// class match. For example "btn active" plus "big" becomes "btn active big", while adding
        /// "active" leaves the value unchanged. A null or empty CssClass is replaced by className
        /// outright.
        /// </summary>
        public static TPlusControl AddClass<TPlusControl>(this TPlusControl control, string className) where TPlusControl : PlusControl
        {
            var css = control.CssClass;
            // Shortcut for when the whole value already equals className, which covers a one-class
            // value without splitting.
            if (css == className)
                return control;
            if (String.IsNullOrEmpty(css))
            {
                control.CssClass = className;
                return control;
            }
            var ary = css.Split(' ');
            foreach (var c in ary)
            {
                if (c == className)
                    return control;
            }
            control.CssClass += " " + className;
            return control;
        }
        /// <summary>
        /// Runs AddClass on each element, so elements that already have the class are left
        /// unchanged.
        /// </summary>
        public static IEnumerable<PlusControl> AddClass(this IEnumerable<PlusControl> coll, string className)
        {
            foreach (var touch in coll)
            {
                touch.AddClass(className);
            }
            return coll;
        }
        #endregion

        #region public static TPlusControl RemoveClass
        /// <summary>
        /// Removes the first token equal to className, using exact case-sensitive comparison. For
        /// "a b c" minus "b", the token becomes empty, Join gives "a  c", and the double space
        /// collapses to "a c". Removing the first token leaves a leading space: "a b" minus "a"
        /// gives " b".
        /// </summary>
        public static TPlusControl RemoveClass<TPlusControl>(this TPlusControl control, string className) where TPlusControl : PlusControl
        {
            var css = control.CssClass;
            if (String.IsNullOrEmpty(css))
                return control;
            if (css == className)
            {
                control.CssClass = "";
                return control;
            }

            var ary = css.Split(' ');
            // A one-token value was already compared whole above, so there is nothing left to
            // remove.
            if ( ary.Length < 2)
                return control;
            for (var i = 0; i < ary.Length; i++)
            {
                if (ary[i] == className)
                {
                    ary[i] = "";
                    control.CssClass = String.Join(" ", ary).Replace("  ", " ");
                    return control;
                }
            }
            return control;
        }
        public static IEnumerable<PlusControl> RemoveClass(this IEnumerable<PlusControl> coll, string className)
        {
            foreach (var touch in coll)
            {
                touch.RemoveClass(className);
            }
            return coll;
        }
        #endregion

        #region public static TPlusControl CssClass
        /// <summary>
        /// Replaces the whole class list, whereas AddClass and RemoveClass edit a single token.
        /// </summary>
        public static TPlusControl CssClass<TPlusControl>(this TPlusControl control, string className) where TPlusControl : PlusControl
        {
            control.CssClass = className;
            return control;
        }
        public static IEnumerable<PlusControl> CssClass(this IEnumerable<PlusControl> coll, string className)
        {
            foreach (var touch in coll)
            {
                touch.CssClass(className);
            }
            return coll;
        }
        #endregion

        #region public static TPlusControl CssText, Style
        /// <summary>
        /// Passes false as SetCssText's second argument; the three-argument overload lets the
        /// caller choose that flag.
        /// </summary>
        public static TPlusControl CssText<TPlusControl>(this TPlusControl control, string csstext) where TPlusControl : PlusControl
        {
            control.SetCssText(csstext, false);
            return control;
        }
        public static IEnumerable<PlusControl> CssText(this IEnumerable<PlusControl> coll, string csstext)
        {
            foreach (var touch in coll)
            {
                touch.SetCssText(csstext, false);
            }
            return coll;
        }

        /// <summary>
        /// Same as the two-argument form, but forwards the caller's bClear flag to SetCssText.
        /// </summary>
        public static TPlusControl CssText<TPlusControl>(this TPlusControl control, string csstext, bool bClear) where TPlusControl : PlusControl
        {
            control.SetCssText(csstext, bClear);
            return control;
        }
        public static IEnumerable<PlusControl> CssText(this IEnumerable<PlusControl> coll, string csstext, bool bClear)
        {
            foreach (var touch in coll)
            {
                touch.SetCssText(csstext, bClear);
            }
            return coll;
        }

        /// <summary>
        /// This name/value overload and Style both call SetStyle, so the two are interchangeable.
        /// </summary>
        public static TPlusControl CssText<TPlusControl>(this TPlusControl control, string name, string value) where TPlusControl : PlusControl
        {
            control.SetStyle(name, value);
            return control;
        }
        public static IEnumerable<PlusControl> CssText(this IEnumerable<PlusControl> coll, string name, string value)
        {
            foreach (var touch in coll)
            {
                touch.SetStyle(name, value);
            }
            return coll;
        }

        public static TPlusControl Style<TPlusControl>(this TPlusControl control, string name, string value) where TPlusControl : PlusControl
        {
            control.SetStyle(name, value);
            return control;
        }
        public static IEnumerable<PlusControl> Style(this IEnumerable<PlusControl> coll, string name, string value)
        {
            foreach (var touch in coll)
            {
                touch.SetStyle(name, value);
            }
            return coll;
        }
        #endregion

        #region public static TPlusControl OptionalCssText, OptionalStyle
        /// <summary>
        /// Optional variants mirror CssText and Style but go through SetOptionalCssText and
        /// SetOptionalStyle. The name/value OptionalCssText and OptionalStyle make the same call.
        /// </summary>
        public static TPlusControl OptionalCssText<TPlusControl>(this TPlusControl control, string csstext) where TPlusControl : PlusControl
        {
            control.SetOptionalCssText(csstext, false);
            return control;
        }
        public static IEnumerable<PlusControl> OptionalCssText(this IEnumerable<PlusControl> coll, string csstext)
        {
            foreach (var touch in coll)
            {
                touch.SetOptionalCssText(csstext, false);
            }
            return coll;
        }

        public static TPlusControl OptionalCssText<TPlusControl>(this TPlusControl control, string csstext, bool bClear) where TPlusControl : PlusControl
        {
            control.SetOptionalCssText(csstext, bClear);
            return control;
        }
        public static IEnumerable<PlusControl> OptionalCssText(this IEnumerable<PlusControl> coll, string csstext, bool bClear)
        {
            foreach (var touch in coll)
            {
                touch.SetOptionalCssText(csstext, bClear);
            }
            return coll;
        }

        public static TPlusControl OptionalCssText<TPlusControl>(this TPlusControl control, string name, string value) where TPlusControl : PlusControl
        {
            control.SetOptionalStyle(name, value);
            return control;
        }
        public static IEnumerable<PlusControl> OptionalCssText(this IEnumerable<PlusControl> coll, string name, string value)
        {
            foreach (var touch in coll)
            {
                touch.SetOptionalStyle(name, value);
            }
            return coll;
        }

        public static TPlusControl OptionalStyle<TPlusControl>(this TPlusControl control, string name, string value) where TPlusControl : PlusControl
        {
            control.SetOptionalStyle(name, value);
            return control;
        }
        public static IEnumerable<PlusControl> OptionalStyle(this IEnumerable<PlusControl> coll, string name, string value)
        {
            foreach (var touch in coll)
            {
                touch.SetOptionalStyle(name, value);
            }
            return coll;
        }
        #endregion

        #region public static TPlusControl RuntimeCssText, RuntimeStyle

        /// <summary>
        /// Runtime variants mirror CssText and Style through SetRuntimeCssText and SetRuntimeStyle,
        /// again with the name/value overloads sharing one call.
        /// </summary>
        public static TPlusControl RuntimeCssText<TPlusControl>(this TPlusControl control, string csstext) where TPlusControl : PlusControl
        {
            control.SetRuntimeCssText(csstext, false);
            return control;
        }
        public static IEnumerable<PlusControl> RuntimeCssText(this IEnumerable<PlusControl> coll, string csstext)
        {
            foreach (var touch in coll)
            {
                touch.SetRuntimeCssText(csstext, false);
            }
            return coll;
        }

        public static TPlusControl RuntimeCssText<TPlusControl>(this TPlusControl control, string csstext, bool bClear) where TPlusControl : PlusControl
        {
            control.SetRuntimeCssText(csstext, bClear);
            return control;
        }
        public static IEnumerable<PlusControl> RuntimeCssText(this IEnumerable<PlusControl> coll, string csstext, bool bClear)
        {
            foreach (var touch in coll)
            {
                touch.SetRuntimeCssText(csstext, bClear);
            }
            return coll;
        }

        public static TPlusControl RuntimeCssText<TPlusControl>(this TPlusControl control, string name, string value) where TPlusControl : PlusControl
        {
            control.SetRuntimeStyle(name, value);
            return control;
        }
        public static IEnumerable<PlusControl> RuntimeCssText(this IEnumerable<PlusControl> coll, string name, string value)
        {
            foreach (var touch in coll)
            {
                touch.SetRuntimeStyle(name, value);
            }
            return coll;
        }

        public static TPlusControl RuntimeStyle<TPlusControl>(this TPlusControl control, string name, string value) where TPlusControl : PlusControl
        {
            control.SetRuntimeStyle(name, value);
            return control;
        }
        public static IEnumerable<PlusControl> RuntimeStyle(this IEnumerable<PlusControl> coll, string name, string value)
        {
            foreach (var touch in coll)
            {
                touch.SetRuntimeStyle(name, value);
            }
            return coll;
        }
        #endregion

        #region public static TPlusControl Attribute, Attributes
        /// <summary>
        /// Sets one attribute by name through SetAttribute and returns the control.
        /// </summary>
        public static TPlusControl Attribute<TPlusControl>(this TPlusControl control, string name, string value) where TPlusControl : PlusControl
        {
            control.SetAttribute(name, value);
            return control;
        }
        public static IEnumerable<PlusControl> Attribute(this IEnumerable<PlusControl> coll, string name, string value)
        {
            foreach (var touch in coll)
            {
                touch.Attribute(name, value);
            }
            return coll;
        }

        /// <summary>
        /// Passes the whole attrs string to SetAttributes, which does any parsing.
        /// </summary>
        public static TPlusControl Attributes<TPlusControl>(this TPlusControl control, string attrs) where TPlusControl : PlusControl
        {
            control.SetAttributes(attrs);
            return control;
        }
        public static IEnumerable<PlusControl> Attributes(this IEnumerable<PlusControl> coll, string attrs)
        {
            foreach (var touch in coll)
            {
                touch.Attributes(attrs);
            }
            return coll;
        }
        #endregion

        #region public static TPlusControl OnXXX 

        /// <summary>
        /// Subscribes handler to UpdateAttribute and returns the control. Nothing here removes
        /// earlier subscriptions or checks for duplicates. The On helpers below follow the same
        /// pattern for their own events.
        /// </summary>
        public static TPlusControl OnUpdateAttribute<TPlusControl>(this TPlusControl control, EventHandler<PlusEventArgs>  handler) where TPlusControl : PlusControl
        {
            control.UpdateAttribute += handler;
            return control;
        }
        public static IEnumerable<PlusControl> OnUpdateAttribute(this IEnumerable<PlusControl> coll, EventHandler<PlusEventArgs> handler)
        {
            foreach (var touch in coll)
            {
                touch.OnUpdateAttribute(handler);
            }
            return coll;
        }

        public static TPlusControl OnFocus<TPlusControl>(this TPlusControl control, EventHandler<PlusEventArgs> handler) where TPlusControl : PlusControl
        {
            control.Focus += handler;
            return control;
        }
        public static IEnumerable<PlusControl> OnFocus(this IEnumerable<PlusControl> coll, EventHandler<PlusEventArgs> handler)
        {
            foreach (var touch in coll)
            {
                touch.OnFocus(handler);
            }
            return coll;
        }

        public static TPlusControl OnBlur<TPlusControl>(this TPlusControl control, EventHandler<PlusEventArgs> handler) where TPlusControl : PlusControl
        {
            control.Blur += handler;
            return control;
        }
        public static IEnumerable<PlusControl> OnBlur(this IEnumerable<PlusControl> coll, EventHandler<PlusEventArgs> handler)
        {
            foreach (var touch in coll)
            {
                touch.OnBlur(handler);
            }
            return coll;
        }

        public static TPlusControl OnChanging<TPlusControl>(this TPlusControl control, EventHandler<PlusEventArgs> handler) where TPlusControl : PlusControl
        {
            control.Changing += handler;
            return control;
        }
        public static IEnumerable<PlusControl> OnChanging(this IEnumerable<PlusControl> coll, EventHandler<PlusEventArgs> handler)
        {
            foreach (var touch in coll)
            {
                touch.OnChanging(handler);
            }
            return coll;
        }

        public static TPlusControl OnChange<TPlusControl>(this TPlusControl control, EventHandler<PlusEventArgs> handler) where TPlusControl : PlusControl
        {
            control.Change += handler;
            return control;
        }
        public static IEnumerable<PlusControl> OnChange(this IEnumerable<PlusControl> coll, EventHandler<PlusEventArgs> handler)
        {
            foreach (var touch in coll)
            {
                touch.OnChange(handler);
            }
            return coll;
        }

        public static TPlusControl OnEnterKey<TPlusControl>(this TPlusControl control, EventHandler<PlusEventArgs> handler) where TPlusControl : PlusControl
        {
            control.EnterKey += handler;
            return control;
        }
        public static IEnumerable<PlusControl> OnEnterKey(this IEnumerable<PlusControl> coll, EventHandler<PlusEventArgs> handler)
        {
            foreach (var touch in coll)
            {
                touch.OnEnterKey(handler);
            }
            return coll;
        }

        public static TPlusControl OnClick<TPlusControl>(this TPlusControl control, EventHandler<PlusEventArgs> handler) where TPlusControl : PlusControl
        {
            control.Click += handler;
            return control;
        }
        public static IEnumerable<PlusControl> OnClick(this IEnumerable<PlusControl> coll, EventHandler<PlusEventArgs> handler)
        {
            foreach (var touch in coll)
            {
                touch.OnClick(handler);
            }
            return coll;
        }

        public static TPlusControl OnDoubleClick<TPlusControl>(this TPlusControl control, EventHandler<PlusEventArgs> handler) where TPlusControl : PlusControl
        {
            control.DoubleClick += handler;
            return control;
        }
        public static IEnumerable<PlusControl> OnDoubleClick(this IEnumerable<PlusControl> coll, EventHandler<PlusEventArgs> handler)
        {
            foreach (var touch in coll)
            {
                touch.OnDoubleClick(handler);
            }
            return coll;
        }

        public static TPlusControl OnMouseOver<TPlusControl>(this TPlusControl control, EventHandler<PlusEventArgs> handler) where TPlusControl : PlusControl
        {
            control.MouseOver += handler;
            return control;
        }
        public static IEnumerable<PlusControl> OnMouseOver(this IEnumerable<PlusControl> coll, EventHandler<PlusEventArgs> handler)
        {
            foreach (var touch in coll)
            {
                touch.OnMouseOver(handler);
            }
            return coll;
        }

        public static TPlusControl OnMouseOut<TPlusControl>(this TPlusControl control, EventHandler<PlusEventArgs> handler) where TPlusControl : PlusControl
        {
            control.MouseOut += handler;
            return control;
        }
        public static IEnumerable<PlusControl> OnMouseOut(this IEnumerable<PlusControl> coll, EventHandler<PlusEventArgs> handler)
        {
            foreach (var touch in coll)
            {
                touch.OnMouseOut(handler);
            }
            return coll;
        }

        public static TPlusControl OnMouseMove<TPlusControl>(this TPlusControl control, EventHandler<PlusEventArgs> handler) where TPlusControl : PlusControl
        {
            control.MouseMove += handler;
            return control;
        }
        public static IEnumerable<PlusControl> OnMouseMove(this IEnumerable<PlusControl> coll, EventHandler<PlusEventArgs> handler)
        {
            foreach (var touch in coll)
            {
                touch.OnMouseMove(handler);
            }
            return coll;
        }
        #endregion

        #region public static TPlusControl Eval, EvalCallback

        /// <summary>
        /// Queues a "CE" command on the control's Session with the payload [ControlID, javascript,
        /// arguments...]. For example Eval("f()", 1, "x") queues [id, "f()", 1, "x"]. With no
        /// arguments, or an explicit null array, the payload is just [id, "f()"].
        /// </summary>
        public static TPlusControl Eval<TPlusControl>(this TPlusControl control, string javascript  , params object[] arguments) where TPlusControl : PlusControl
        {
            if (arguments == null || arguments.Length == 0)
                control.Session.QueueSync("CE", new object[] { control.ControlID, javascript });
            else
            {
                // Two leading slots hold the id and the script, and the caller's arguments are
                // copied in order from index 2.
                var args2 = new object[arguments.Length + 2];
                args2[0] = control.ControlID;
                args2[1] = javascript;
                Array.Copy(arguments, 0, args2, 2, arguments.Length);
                control.Session.QueueSync("CE", args2);
            }
            return control;
        }
        /// <summary>
        /// Queues one separate command per control, each with the same script and arguments.
        /// </summary>
        public static IEnumerable<PlusControl> Eval(this IEnumerable<PlusControl> coll, string javascript , params object[] arguments)
        {
            foreach (var touch in coll)
            {
                touch.Eval(javascript, arguments);
            }
            return coll;
        }

        

        /// <summary>
        /// Runs javascript on the client and delivers its result to callback. A fresh GUID tags
        /// this call, and a ClientCommand handler waits for an "EvalCallback" command whose first
        /// argument is that GUID. It then calls callback with the result and the error message. A
        /// null callback falls back to a plain Eval with no reply handling.
        /// </summary>
        public static TPlusControl EvalCallback<TPlusControl>(this TPlusControl control,  Action<object,string> callback, string javascript, params object[] arguments) where TPlusControl : PlusControl
        {
            if (callback == null)
                return control.Eval(javascript, arguments);
            EventHandler<PlusEventArgs> handler = null;
            string guid = Guid.NewGuid().ToString();
            handler = (sender, e) =>
            {
                // Commands with another name or another GUID belong to other calls, so the handler
                // ignores them and stays subscribed.
                if (e.Name != "EvalCallback")
                    return;
                if (guid != e.Arguments[0] as string)
                    return;

                // Unsubscribing before the callback runs makes it fire at most once per call, even
                // if the callback throws or another reply with the same GUID arrives.
                control.ClientCommand -= handler;

                // Arguments[1] is the script's return value and Arguments[2] the caught error
                // message, as built by the wrapper script below. err is null whenever that slot is
                // not a string.
                object r = e.Arguments[1];
                string err = e.Arguments[2] as string;
                // Exceptions from the callback go to Session.ExceptionReport instead of escaping
                // into the ClientCommand dispatch.
                try
                {
                    callback(r, err);
                }
                catch(Exception ex)
                {
                    control.Session.ExceptionReport(ex);
                }
                
            };
            // Subscribed before Eval queues the script, so the handler already exists when the
            // reply comes back.
            control.ClientCommand += handler;
            // Eval receives three extra values: the GUID, the user script, and the arguments array
            // as one element. The wrapper reads them as arguments[0], [1] and [2]. It compiles the
            // script with new Function, applies it with this and that array, and records any
            // thrown message. It reports back through Plus_ClientCommand in both cases, so the
            // callback runs on success and on failure.
            control.Eval(
                "var r;var e;try{var f=new Function('',arguments[1]);r=f.apply(this,arguments[2]);}catch(x){e=x.message};Plus_ClientCommand(this,'EvalCallback',[arguments[0],r,e]);",
                guid, javascript, arguments);
            return control;
        }
        /// <summary>
        /// Each control gets its own GUID and handler, so callback can run once per control in
        /// coll.
        /// </summary>
        public static IEnumerable<PlusControl> EvalCallback(this IEnumerable<PlusControl> coll, Action<object,string> callback, string javascript, params object[] arguments)
        {
            foreach (var touch in coll)
            {
                touch.EvalCallback(callback, javascript,arguments);
            }
            return coll;
        }

        #endregion

        #region public static TPlusControl AddOption, AddOptions

        /// <summary>
        /// Uses the same string as both the option's text and its value.
        /// </summary>
        public static TPlusControl AddOption<TPlusControl>(this TPlusControl control, string textAndValue) where TPlusControl : PlusControl
        {
            return control.AddOption(textAndValue, textAndValue);
        }

        /// <summary>
        /// Builds a new "option" element with a value attribute and inner text, then appends it to
        /// control. Returns control rather than the option, so several AddOption calls can chain.
        /// </summary>
        public static TPlusControl AddOption<TPlusControl>(this TPlusControl control, string text, string value) where TPlusControl : PlusControl
        {
            control.AppendChild((new PlusControl("option")).Attribute("value", value).InnerText(text));
            return control;
        }

        /// <summary>
        /// Appends one option per string in array order, each with matching text and value; an
        /// empty array adds nothing.
        /// </summary>
        public static TPlusControl AddOptions<TPlusControl>(this TPlusControl control, params string[] textAndValueArr) where TPlusControl : PlusControl
        {
            foreach (var t in textAndValueArr)
                control.AddOption(t);
            return control;
        }

        #endregion

        #region public static TPlusControl SetFocus, SetTimeout
        /// <summary>
        /// Delegates to the control's SetFocus overload with 0 and returns the control for
        /// chaining.
        /// </summary>
        public static TPlusControl SetFocus<TPlusControl>(this TPlusControl control) where TPlusControl : PlusControl
        {
            control.SetFocus(0);
            return control;
        }

        /// <summary>
        /// Runs handler after about ms milliseconds, timed by the browser's setTimeout. A GUID ties
        /// the client's "SetTimeoutCallback" command to this call. The handler unsubscribes before
        /// running, so it fires once, and its exceptions go to Session.ExceptionReport.
        /// </summary>
        public static TPlusControl SetTimeout<TPlusControl>(this TPlusControl control, int ms, Action handler) where TPlusControl : PlusControl
        {
            string guid = Guid.NewGuid().ToString();
            EventHandler<PlusEventArgs> oncommand = null;
            oncommand = (sender, e)=> {
                // Callbacks from other timers carry different GUIDs and are ignored here, leaving
                // this subscription in place.
                if (e.Name == "SetTimeoutCallback" && guid == (e.Arguments[0] as string))
                {
                    control.ClientCommand -= oncommand;
                    try
                    {
                        handler();
                    }
                    catch (Exception ex)
                    {
                        control.Session.ExceptionReport(ex);
                    }
                    
                }
            };
            // Subscribed before the script is queued, so the handler already exists when the
            // callback command comes back.
            control.ClientCommand += oncommand;
            // The GUID is embedded as a quoted string literal, since its text is only hex digits
            // and hyphens, and ms is embedded as decimal text; for example ms 500 produces
            // setTimeout(...,500). ctrl captures this because inside the timer function this no
            // longer refers to the control.
            control.Eval("var ctrl=this;setTimeout(function(){ Plus_ClientCommand(ctrl,'SetTimeoutCallback',['"+guid+"']) },"+ms.ToString()+")");
            return control;
        }

        #endregion

    }

}
