// Stand-in for the PreciseLocale plug-in: the region of the system locale, from LANG
// (de_DE.UTF-8 gives DE; a locale with no region gives an empty string).
using System;

public static class PreciseLocale
{
	public static string GetRegion ()
	{
		string lang = Environment.GetEnvironmentVariable ("LANG") ?? string.Empty;
		int start = lang.IndexOf ('_') + 1;
		if (start == 0)
			return string.Empty;
		int end = lang.IndexOfAny (new[] { '.', '@' }, start);
		return lang.Substring (start, (end < 0 ? lang.Length : end) - start).ToUpperInvariant ();
	}
}
