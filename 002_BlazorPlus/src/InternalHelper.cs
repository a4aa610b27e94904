/*
 * Provides two static helpers. One interns strings using the runtime pool, with a locked
 * dictionary as fallback; the other resolves a relative path against a base path.
 */
using System;
using System.Collections.Generic;
using System.IO;

class InternalHelper
{
	internal static string Intern(string a)
	{
		if (a == null) return null;
		if (a.Length == 0) return string.Empty;
		var interned = string.IsInterned(a);
		if (interned != null) return interned;
		// Strings not in the runtime pool are deduplicated in a shared cache under a lock; the
		// first instance stored is returned for every equal string after it.
		lock (internCache)
		{
			if (internCache.TryGetValue(a, out interned))
				return interned;
			else
			{
				internCache[a] = a;
				return a;
			}
		}
	}
	static Dictionary<string, string> internCache = new Dictionary<string, string>();

	internal static string CombinePath(string a, string b)
	{
		// A leading slash makes b root-relative by replacing the base.
		if (b.StartsWith("/"))
		{
			a = "/";
			b = b.Substring(1);
		}
		var ifnc = Path.GetInvalidFileNameChars();
		// Drops the last segment of a, then walks every segment of b except the last: . is
		// skipped, .. removes one segment, and empty or invalid-character segments throw. Example:
		// a /docs/page and b ../img/x.png give /img/x.png.
		a = a.Substring(0, a.LastIndexOf('/'));
		var paths = b.Split(new char[] { '/' });
		for (int i = 0; i < paths.Length - 1; ++i)
		{
			var t = paths[i].Trim();
			if (string.IsNullOrEmpty(t)) throw new ArgumentException("Invalid path", b);
			if (t == ".") continue;
			if (t == "..")
			{
				if (a.Length == 0) throw new ArgumentException("Invalid path", b);
				a = a.Substring(0, a.LastIndexOf('/'));
				continue;
			}
			if (t.IndexOfAny(ifnc) != -1) throw new ArgumentException("Invalid path", b);
			a = a + "/" + t;
		}
		return a + "/" + paths[paths.Length - 1];
	}
}
