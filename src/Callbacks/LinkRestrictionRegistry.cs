/*
 * Keeps, in static fields, the property IDs used to store link rules and the rules grouped by
 * resource type name. ValidateResource checks a record against every rule for its type and throws
 * on the first that fails, naming its property. Nothing is checked while validationRequired is
 * false, its starting value.
 */
using System.Collections.Generic;
using App.Trees;
using Database;
using Resources;

namespace Callbacks
{
	/// <summary>
	/// Holds the link restrictions per resource type and validates resources against them.
	/// </summary>
	public class LinkRestrictionRegistry
	{
		private static ResourceStore rm = null;
		private static int LINK_A;
		private static int LINK_B;
		private static int PROP_A_INT;
		private static int MIN_COUNT;
		private static int MAX_COUNT;
		/// <summary>
		/// Maps a resource type name to its rules; each set holds one rule per property.
		/// </summary>
		private static KeyValueMap<string, HashSet<LinkRestriction>> restrictions;
		private static bool validationRequired = false;

		private LinkRestrictionRegistry()
		{
		}

		internal static int GetTypePropertyId()
		{
			return LINK_A;
		}
		internal static int GetLinkedTypePropertyId()
		{
			return LINK_B;
		}
		internal static int GetPropertyPropertyId()
		{
			return PROP_A_INT;
		}
		internal static int GetMinCountPropertyId()
		{
			return MIN_COUNT;
		}
		internal static int GetMaxCountPropertyId()
		{
			return MAX_COUNT;
		}

		public static void ValidateResource(IStorageRecord resource)
		{
			if (validationRequired)
			{
				HashSet<LinkRestriction> restriction = restrictions.GetByKey(resource.TypeName);
				// A type with no rules gets null here, and its records pass.
				if (restriction != null)
				{
					foreach (LinkRestriction l in restriction)
					{
						if (!l.IsSatisfiedBy(resource))
						{
							throw new ResourceException("Updated resource doesn't correspond to link restrictions on property " + ResourceStore.GetResourceManager().PropertyIDName(l.GetPropertyId()));
						}
					}
				}
			}
		}
	}
}
