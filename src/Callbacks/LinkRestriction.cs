/*
 * Holds one link rule and checks records against it: a record whose type name equals propertyOnA
 * must have between minCount and maxCount links through property propAID, and, when propertyOnB is
 * set, every linked record must have that type name. A rule can be read from a stored
 * "LinkRestriction" record or written to a new one, using the property IDs that
 * LinkRestrictionRegistry holds.
 */
using System.Collections;
using Database;
using Resources;

namespace Callbacks
{
	/// <summary>
	/// Restricts the number and the type of the resources linked by a property from resources of a given type.
	/// </summary>
	internal class LinkRestriction
	{
		private string propertyOnA;
		private string propertyOnB;
		private int propAID;
		private int minCount;
		private int maxCount;

		public LinkRestriction(string propertyOnA, string propertyOnB, int propAID, int minCount, int maxCount)
		{
			this.propertyOnA = propertyOnA;
			this.propertyOnB = propertyOnB;
			this.propAID = propAID;
			this.minCount = minCount;
			this.maxCount = maxCount;
		}

		public LinkRestriction(IStorageRecord resource)
		{
			// Only records of the "LinkRestriction" type carry these fields, so any other record
			// is refused.
			if (resource.TypeName != GetResourceTypeName())
				throw new ResourceException("Attempt to load link restriction from an inappropriate resource");

			propertyOnA = resource.GetString(LinkRestrictionRegistry.GetTypePropertyId());
			propertyOnB = resource.GetString(LinkRestrictionRegistry.GetLinkedTypePropertyId());
			propAID = resource.GetInt(LinkRestrictionRegistry.GetPropertyPropertyId());
			minCount = resource.GetInt(LinkRestrictionRegistry.GetMinCountPropertyId());
			maxCount = resource.GetInt(LinkRestrictionRegistry.GetMaxCountPropertyId());
		}

		public void WriteToResource()
		{
			IStorageRecord res = ResourceStore.GetResourceManager().CreateResource(GetResourceTypeName());
			try
			{
				res.SetProperty(LinkRestrictionRegistry.GetTypePropertyId(), propertyOnA);
				// A null linked type means linked records of any type pass, so the property is
				// left off the stored record.
				if (propertyOnB != null)
				{
					res.SetProperty(LinkRestrictionRegistry.GetLinkedTypePropertyId(), propertyOnB);
				}
				res.SetProperty(LinkRestrictionRegistry.GetPropertyPropertyId(), propAID);
				res.SetProperty(LinkRestrictionRegistry.GetMinCountPropertyId(), minCount);
				res.SetProperty(LinkRestrictionRegistry.GetMaxCountPropertyId(), maxCount);
			}
			finally
			{
				// The reference is released even when a SetProperty call throws.
				res.ReleaseReference();
			}
		}

		public override int GetHashCode()
		{
			return propertyOnA.GetHashCode() + propAID;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is LinkRestriction))
			{
				return false;
			}

			LinkRestriction restriction = (LinkRestriction)obj;

			// Only type and property are compared, so a set keeps at most one rule per type and
			// property pair, whatever its counts.
			return (propertyOnA == restriction.propertyOnA && propAID == restriction.propAID);
		}

		public bool IsSatisfiedBy(IStorageRecord resource)
		{
			// Rules apply only to their own type, so records of other types always pass.
			if (resource.TypeName != propertyOnA)
				return true;

			ILinkQuery v = resource.QueryLinks((string)null, propAID);
			if (v.GetResourceCount() < minCount)
				return false;
			// A negative maxCount means no upper limit: with minCount 1 and maxCount -1, 0 links
			// fails and 5 links pass.
			if (maxCount >= 0 && v.GetResourceCount() > maxCount)
				return false;
			if (propertyOnB != null)
			{
				foreach (IStorageRecord backlink in (IEnumerable)v)
				{
					if (backlink.TypeName != propertyOnB)
						return false;
				}
				
			}

			return true;
		}


		public static string GetResourceTypeName()
		{
			return "LinkRestriction";
		}

		public string GetResourceType()
		{
			return propertyOnA;
		}

		public int GetPropertyId()
		{
			return propAID;
		}
	}
}
