/*
 * Resolves a URL path to a single routed Blazor component and renders it. A static constructor
 * scans the loaded assemblies once and turns each RouteAttribute on a ComponentBase subclass into
 * a candidate whose template is pre-split into segment binds. Create parses a URL and keeps every
 * candidate whose segments line up with it; ComponentType and Render succeed only when exactly one
 * candidate remains. Render re-parses the stored URL, converts parameter segments to the
 * component's property types and passes them as attributes, or emits a red-bordered error box when
 * zero or several candidates matched.
 */
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

class BlazorRouteMatch
{
    /// <summary>
    /// Filled only by the static constructor and then read by every instance's Init, so all
    /// matchers share one candidate set.
    /// </summary>
    static List<RouteMatchCandidate> s_candidates = new List<RouteMatchCandidate>();
    class RouteMatchUrlSegmentBind
    {
        public String Name;
        public bool IsParam;
        public String ParamName;
        public String DefaultVal;
    }

    class RouteMatchCandidate
    {
        public Type ComponentType;
        public RouteAttribute RouterAttr;
        public RouteMatchUrlSegmentBind[] Binds;
        /// <summary>
        /// Splits the template on '/' with empty entries dropped, so every part is non-empty and
        /// p1[0] is readable. Example: "/item/{id:int}/{mode=view}" gives three binds: literal
        /// "item", parameter "id" with the ":int" part cut off, and parameter "mode" with
        /// DefaultVal "view". A template of "/" gives zero binds and matches only a URL with no
        /// segments.
        /// </summary>
        public void Prepare()
        {
            string[] parts = RouterAttr.Template.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            Binds = new RouteMatchUrlSegmentBind[parts.Length];
            for (int i = 0; i < Binds.Length; i++)
            {
                string p1 = parts[i];
                RouteMatchUrlSegmentBind bind = new RouteMatchUrlSegmentBind();
                Binds[i] = bind;
                bind.Name = p1;
                if (p1[0] == '{')
                {
                    bind.IsParam = true;
                    p1 = p1.Trim('{', '}');
                    string[] pp1 = p1.Split(new char[] { '=' });
                    bind.ParamName = pp1[0].Split(':')[0];
                    if (pp1.Length > 1)
                        bind.DefaultVal = pp1[1];
                }
            }
        }
    }
    static BlazorRouteMatch()
    {
        var cBase = typeof(ComponentBase);
        var asmRouter = typeof(RouteAttribute).Assembly;
        var nameofrouterattr = asmRouter.GetName().Name;
        var asms = AppDomain.CurrentDomain.GetAssemblies();
        //scan ref, include routerAttr
        foreach (var asm in asms)
        {
            // Only assemblies that reference the RouteAttribute assembly by simple name can apply
            // the attribute, so the others are skipped before GetTypes.
            bool referRouteAttr = asm.GetReferencedAssemblies().Any(v => v.Name == nameofrouterattr);
            if (!referRouteAttr)
                continue;
            var types = asm.GetTypes();
            foreach (var tp in types)
            {
                if (!tp.IsSubclassOf(cBase))
                    continue;
                var rattrs = tp.GetCustomAttributes<RouteAttribute>();
                // A component with several Route attributes yields one candidate per template, so
                // any of them can match; two components sharing a template make that URL
                // ambiguous.
                foreach (var r in rattrs)
                {
                    RouteMatchCandidate cand = new RouteMatchCandidate();
                    cand.ComponentType=tp;
                    cand.RouterAttr=r;
                    cand.Prepare();
                    s_candidates.Add(cand);
                }
            }
        }
    }
    string _matchUrl;
    internal string MatchUrl
    {
        get => _matchUrl;
        private set => _matchUrl=value;
    }
    UrlInfo _urlInfo;
    /// <summary>
    /// MatchUrl is kept because Render re-parses it rather than reusing _urlInfo.
    /// </summary>
    void Init(String url)
    {
        MatchUrl=url;
        _urlInfo=new UrlInfo(url);

        foreach (var c in s_candidates)
        {
            if (_urlInfo.IsMatch(c))
                _matches.Add(c);
        }
    }

    internal static BlazorRouteMatch Create(string matchurl)
    {
        var r = new BlazorRouteMatch();
        r.Init(matchurl);
        return r;
    }

    internal Type ComponentType
    {
        get
        {
            if (_matches.Count != 1)
                return null;
            return _matches[0].ComponentType;
        }
    }

    // mode handed to BlazorPlus_PushBackHandler; none: Back closes a routed dialog like any other
    internal string BrowserbackMode => null;

    class UrlInfo
    {
        internal String Url;
        internal String Query;
        internal String[] Segments;
        internal UrlInfo(String url)
        {
            // Only the first '?' splits, so "a/b?x=1?y" gives Url "a/b" and Query "x=1?y";
            // segments drop empties, so "/a//b/" gives ["a","b"].
            var ss = url.Split(new char[] { '?' }, 2);
            Url=ss[0];
            Query=ss.Length==1?"":ss[1];
            Segments=Url.Split(new char[] { '/' },StringSplitOptions.RemoveEmptyEntries);
        }
        /// <summary>
        /// A candidate matches only with the same segment count. Literal segments compare ordinally
        /// ignoring case; a parameter segment matches any text when its property is a string or is
        /// not found, and otherwise must convert to the property type, nullable unwrapped, with
        /// invariant culture. Example: an int Id property rejects "abc" by FormatException and
        /// "99999999999" by OverflowException.
        /// </summary>
        internal bool IsMatch(RouteMatchCandidate c)
        {
            if(Segments.Length!=c.Binds.Length)
                return false;
            for(int i=0;i<Segments.Length;i++)
            {
                var bind=c.Binds[i];
                if(bind.IsParam)
                {
                    // IgnoreCase lets the template parameter "id" bind a property named "Id".
                    var prop=c.ComponentType.GetProperty(bind.ParamName,BindingFlags.Public|BindingFlags.Instance|BindingFlags.IgnoreCase);
                    if(prop!=null&&prop.PropertyType!=typeof(string))
                    {
                        try
                        {
                            Convert.ChangeType(Segments[i],Nullable.GetUnderlyingType(prop.PropertyType)??prop.PropertyType,System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch(Exception ex) when (ex is FormatException || ex is OverflowException)
                        {
                            return false;
                        }
                    }
                    continue;
                }
                if(!String.Equals(bind.Name,Segments[i],StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }
    }

    List<RouteMatchCandidate> _matches=new List<RouteMatchCandidate>();

    internal void Render(RenderTreeBuilder builder,int seq,Action<Object> OnCaptureRef)
    {
        if (_matches.Count != 1)
        {
            builder.OpenElement(seq,"div");
            builder.AddAttribute(seq+1,"style","border:solid 1px red");
            string fb="<h3>Router Eror</h3>";
            if(_matches.Count==0)
                fb+="<p>There's no any Component matches this url</p>";
            else
            {
                fb+="<p>There are too many Components match this url</p>";
                foreach(var m in _matches)
                {
                    fb+="<div style='padding-left:9px;margin:5px 15px;border-left:solid 1px red;'>"+m.ComponentType.FullName+"</div>";
                }
            }
            builder.AddMarkupContent(seq+2,fb);
            builder.CloseElement();
            return;
        }
        var match = _matches.First();
        builder.OpenComponent(0,match.ComponentType);
        {
            // Segments line up index by index with Binds because IsMatch required equal counts.
            var urlinfo=new UrlInfo(MatchUrl);
            Dictionary<string,object> pms=null;
            for(int i=0;i<match.Binds.Length;i++)
            {
                var bind1=match.Binds[i];
                if(!bind1.IsParam)
                    continue;
                var paramval=urlinfo.Segments[i];
                if(pms==null)
                    pms=new Dictionary<string,object>();
                var prop=match.ComponentType.GetProperty(bind1.ParamName,BindingFlags.Public|BindingFlags.Instance|BindingFlags.IgnoreCase);
                // The key is the template's spelling of the name, and the value goes through the
                // same conversion that succeeded in IsMatch; for "{id}", an int Id property and
                // segment "42", pms["id"] becomes the int 42.
                pms[bind1.ParamName]=prop==null||prop.PropertyType==typeof(string)?paramval:Convert.ChangeType(paramval,Nullable.GetUnderlyingType(prop.PropertyType)??prop.PropertyType,System.Globalization.CultureInfo.InvariantCulture);
            }
            if(pms!=null)
                builder.AddMultipleAttributes(1,pms);
            if(OnCaptureRef!=null)
                builder.AddComponentReferenceCapture(2,OnCaptureRef);
            builder.CloseComponent();
        }
    }
}
