using System;
using System.Collections;
using System.Globalization;
using System.Text;
using Database;
using Callbacks;

namespace Behaviours
{
	/// <summary>
	/// ResourceList of the resources that have a property, optionally with a given value or within a range.
	/// </summary>
	internal class SelectResourceList : Resources.ResourceList
	{
		private int propertyID;
		private int fromID;
		private PropertyType type;
		private object min;
		private object max;
		private Resources.ResourceStore resMan;
		private bool needsAllUpdates;

		/// <summary>
		/// Construct a SelectResourceList for a value or range search.
		/// </summary>
		/// <param name="resMan"></param>
		/// <param name="fromName"></param>
		/// <param name="propertyID"></param>
		/// <param name="min"></param>
		/// <param name="max"></param>
		/// <param name="precedence"></param>
		/// <param name="needsAll"></param>
		internal SelectResourceList(Resources.ResourceStore resMan, string fromName, int propertyID, object min, object max, bool precedence, bool needsAll):base(false)
		{
			this.resMan = resMan;
			// Swap reversed ranges
			if (min != null && max != null && ((IComparable)min).CompareTo((IComparable)max) > 0)
			{
				this.max = min;
				this.min = max;
			}
			else
			{
				this.min = min;
				this.max = max;
			}
			this.propertyID = propertyID;
			// VerifyParams throws unless min is a non-null value of the property's type and max is
			// null or of that same type. A REFERENCE property always throws here.
			this.type = resMan.TypeOfProperty(propertyID);
			VerifyParams();
			// With a non-null min, Init registers no link handlers even when precedence is true.
			Init(fromName, precedence, needsAll);
			// Only a list built without error follows the store.
			if (precedence)
			{
				SubscribeStoreEvents();
			}
		}

		/// <summary>
		/// Construct a SelectResourceList without a range.
		/// </summary>
		/// <param name="resMan"></param>
		/// <param name="fromName"></param>
		/// <param name="propertyID"></param>
		/// <param name="precedence"></param>
		/// <param name="needsAll"></param>
		internal SelectResourceList(Resources.ResourceStore resMan, string fromName, int propertyID, bool precedence, bool needsAll)
			:base(precedence)
		{
			this.resMan = resMan;
			this.min = null;
			this.max = null;
			this.propertyID = propertyID;
			this.type = resMan.TypeOfProperty(propertyID);
			Init(fromName, precedence, needsAll);
		}

		/// <summary>
		/// Initialization function called by constructors.
		/// </summary>
		private void Init(string fromName, bool registerProperty, bool needsAll)
		{
			// A null fromName means resources of any type. -1 is the marker checked everywhere
			// else.
			if (fromName == null)
			{
				fromID = -1;
			}
			else
			{
				fromID = resMan.GetPropertyID(fromName);
			}
			CreateList();

			this.needsAllUpdates = needsAll;
			// Link events are followed only for a whole-property REFERENCE selection. With
			// needsAll, link removals never take a resource out.
			if (registerProperty && min == null && type == PropertyType.REFERENCE)
			{
				resMan.AddLinkAddedHandler(new ResourceLinkHandler(HandleMemberChange));
				if (!needsAll)
				{
					resMan.AddLinkRemovedHandler(new ResourceLinkHandler(HandleMemberDeletion));
				}
			}


		}

		public override void Dispose()
		{
			// These conditions must match those in Init so that only the handlers that were added
			// get removed.
			if (IsMonitoring() && min == null && type == PropertyType.REFERENCE)
			{
				resMan.RemoveLinkAddedHandler(new ResourceLinkHandler(HandleMemberChange));
				if (!needsAllUpdates)
				{
					resMan.RemoveLinkRemovedHandler(new ResourceLinkHandler(HandleMemberDeletion));
				}
			}
			base.Dispose();
		}

		/// <summary>
		/// Check whether the actual types of the input parameters correspond to the expected types of the property this is selecting.
		/// </summary>
		private void VerifyParams()
		{
			bool success = false;
			switch (type)
			{
				case PropertyType.INT:
					success = min is int && (max == null || max is int);
					break;
				case PropertyType.STRING:
					success = min is string && (max == null || max is string);
					break;
				case PropertyType.DATE_TIME:
					success = min is DateTime && (max == null || max is DateTime);
					break;
			}
			if (!success)
			{
				throw new ResourceException("Property type (" + type + ") does not match select parameter type");
			}
		}

		/// <summary>
		/// Fetch the list of Resources that correspond to this property from the store.
		/// </summary>
		private void CreateList()
		{
            // The store result is disposed even when the query throws. l stays null for an
            // unsupported type.
            IStorageCollection l = null;
			try
			{
				if (min == null)
				{
					if (type == PropertyType.REFERENCE)
					{
						l = resMan.GetResourcesWithProperty(propertyID);
						AddListFromResources(l, "Id");
						// Unless the property is reported as linked, the resources on the Id2 side
						// are added too. An id found on both sides is added once.
						if (!resMan.IsLinkedProperty(propertyID))
						{
							AddListFromResources(l, "Id2");
						}
					}
					else
					{
						l = resMan.GetResourcesWithNamedProperty(propertyID);
						AddListFromResources(l, "Id");
					}
				}
				else 
				{
					switch (type)
					{
						case PropertyType.STRING:
							// A null max means an exact-value match, as in WithinRange.
							if (max == null)
							{
								l = resMan.GetResourcesWithProperty(propertyID, (string)min);
							}
							else
							{
								l = resMan.GetResourcesWithProperty(propertyID, (string)min, (string)max);
							}
							break;
						case PropertyType.INT:
							if (max == null)
							{
								l = resMan.GetResourcesWithProperty(propertyID, (int)min);
							}
							else
							{
								l = resMan.GetResourcesWithProperty(propertyID, (int)min, (int)max);
							}
							break;
						case PropertyType.DATE_TIME:
							if (max == null)
							{
								l = resMan.GetResourcesWithProperty(propertyID, (DateTime)min);
							}
							else
							{
								l = resMan.GetResourcesWithProperty(propertyID, (DateTime)min, (DateTime)max);
							}
							break;
						default:
							throw new ResourceException("Invalid SelectResourceList property type");
					}
					AddListFromResources(l, "Id");
				}
			}
			finally
			{
				if (l != null)
				{
					((IDisposable)l).Dispose();
				}
			}
		}

		/// <summary>
		/// Add the IDs of a store result to this ResourceList, keeping only those of the wanted type.
		/// </summary>
		/// <param name="newResources"></param>
		/// <param name="idProperty"></param>
		private void AddListFromResources(IStorageCollection newResources, string idProperty)
		{
            for (int i = 0; i < ((ICollection)newResources).Count; i++)
            {
                int newID = newResources[i].GetPropertyInt(idProperty);
                // Keeps only resources of the fromID type and skips ids already present.
                if ((fromID == -1 || resMan.GetResourceTypeID(newID) == fromID) && !ContainsResourceId(newID))
                {
                    InsertResourceId(newID);
                }
            }
        }

		/// <summary>
		/// Add, move or remove an updated resource depending on whether its value is in range.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="args"></param>
		protected override void OnResourceUpdated(object source, ResourceIdEventArgs args)
		{
			IStorageRecord resource = args.Resource;
			if (fromID == -1 || args.Resource.TypeId == fromID)
			{
				Object newValue = resource.GetProperty(propertyID);
				bool within = WithinRange(newValue);
				// An update of another property cannot bring an out-of-range resource in, so it is
				// ignored. An in-range one goes on so its position is refreshed.
				if (args.Id != -1 && args.Id != propertyID && !within)
				{
					return;
				}

				// This calls base.MatchIndex, not the override, so a resource that has just left
				// the range is still found and can be removed.
				int position = base.MatchIndex(resource);
				if (within)
				{
					if (position < 0)
					{
						InsertResource(resource);
					}
					else
					{
						base.MoveResource(resource, position, args.Id);
					}
				}
				else 
				{
					if (position >= 0)
					{
						// With needsAll, an out-of-range resource stays in the list and is only
						// repositioned.
						if (!needsAllUpdates)
						{
							base.RemoveResourceAt(resource, position);
						}
						else
						{
							base.MoveResource(resource, position, args.Id);
						}
					}
				}
			}
		}

		protected internal override int MatchIndex(IStorageRecord resource)
		{
			// A dynamic list reports a flagged resource outside the range as absent.
			if (IsMonitoring() && !needsAllUpdates && ((Resources.Resource)resource).IsFlagSet(type) && !WithinRange(resource.GetProperty(propertyID)))
			{
				return -1;
			}
			return base.MatchIndex(resource);
		}

		protected internal override bool IsDynamic()
		{
			return IsMonitoring() && !needsAllUpdates;
		}

		/// <summary>
		/// Determine whether a value is within the range of this ResourceList. Since ResourceLists can be formed
		/// for a queries without a range (i.e., everything) this version always returns true for a value when no range
		/// was input.
		/// </summary>
		/// <param name="newValue"></param>
		/// <returns></returns>
		private bool WithinRange(object newValue)
		{
			// A missing value is never in range, even for a selection without a range.
			if (newValue == null)
			{
				return false;
			}
			if (min == null)
			{
				return true;
			}
			if (max == null)
			{
				return CompareBound(min, newValue) == 0;
			}
			else
			{
				int minCmp = CompareBound(min, newValue);
				int maxCmp = CompareBound(max, newValue);
				// Both bounds are inclusive: with min 3 and max 7, the values 3 and 7 are in and 8
				// is out.
				return (minCmp <= 0 && !(maxCmp < 0));
			}
		}

		/// <summary>
		/// Compare a bound with a value the way the store's index does: text ignoring case.
		/// </summary>
		private static int CompareBound(object bound, object value)
		{
			if (bound is string)
			{
				// Strings compare with the current culture ignoring case, so "abc" matches a bound
				// "ABC".
				return CultureInfo.CurrentCulture.CompareInfo.Compare((string)bound, (string)value, CompareOptions.StringSort | CompareOptions.IgnoreCase);
			}
			return ((IComparable)bound).CompareTo(value);
		}

		/// <summary>
		/// Add a resource to the list when a link of the selected property is added to it.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="args"></param>
		private void HandleMemberChange(object source, LinkChangeEventArgs args)
		{
			if (args.LinkId == propertyID)
			{
				if (fromID == -1 || args.Source.TypeId == fromID)
				{
					// A second link of the same property does not add the resource twice.
					if (!ContainsResource(args.Source))
					{
						InsertResource(args.Source);
					}
				}
			}
		}

		/// <summary>
		/// Remove a resource from the list when its last link of the selected property is removed.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="args"></param>
		private void HandleMemberDeletion(object source, LinkChangeEventArgs args)
		{
			if (args.LinkId == propertyID)
			{
				IStorageRecord resource = args.Source;
				if (fromID == -1 || resource.TypeId == fromID)
				{
					if (resource.QueryLinks((string)null, propertyID).GetResourceCount() == 0 && ContainsResource(resource))
					{
						RemoveResource(resource);
					}
				}
			}
		}


		protected internal override string GetListName()
		{
			// The name has the shape SelectResourceListLS(from/prop:min-max), with L when
			// monitoring and S when needsAll.
			StringBuilder builder = new StringBuilder("SelectResourceList");
			if (IsMonitoring())
			{
				builder.Append("L");
			}
			if (needsAllUpdates)
			{
				builder.Append("S");
			}
			builder.Append("(");
			if (fromID != -1)
			{
				builder.Append(resMan.GetPropertyName(fromID));
				builder.Append("/");
			}
			builder.Append(resMan.PropertyIDName(propertyID));
			builder.Append(":");
			builder.Append(min == null ? "null" : min.ToString());
			builder.Append("-");
			builder.Append(max == null ? "null" : max.ToString());
			builder.Append(")");
			return builder.ToString();
		}
	}
}
