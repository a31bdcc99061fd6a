/*
 * Maps an icon name to its small variant: an entry in the custom dictionary wins, then a leading
 * "sourcesicolarge" becomes "sourcesico", then every "large" is removed, and otherwise the name
 * comes back unchanged.
 */
using System.Collections.Generic;
using ni.utils.str;

namespace ni.ui
{
	public static class UIUtils
	{
		public static Str getCustomSmallIconName(Str iconName)
		{
			if (customIconsDictionary.ContainsKey(iconName)) {
				return customIconsDictionary[iconName];
			}
			if (iconName.String.StartsWith("sourcesicolarge")) {
				return Str.create(iconName.String.Replace("sourcesicolarge", "sourcesico"));
			}
			if (iconName.String.Contains("large")) {
				return Str.create(iconName.String.Replace("large", ""));
			}
			return iconName;
		}

		private static readonly Dictionary<Str, Str> customIconsDictionary = new Dictionary<Str, Str>();
	}
}
