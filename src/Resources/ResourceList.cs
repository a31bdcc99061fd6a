using System;
using System.Collections;
using System.Text;
using App.Trees;
using Behaviours;
using Callbacks;
using Database;

namespace Resources
{
	/// <summary>
	/// Base class for lists of resources. A list holds resource IDs, can be sorted by
	/// one or more properties and raises events when resources are added, removed or moved.
	/// </summary>
	public abstract class ResourceList : ILinkQuery, IDisposable, IEnumerable
	{
		#region Variables
		// A comparer describing the sorting order of this list. Null if the list is not sorted.
		protected ResourceSortComparer SortComparer = null;
		//Whether this ResourceList has been registered for store events.
		private bool beingUsed = false;
		// Events indicating that the list has changed
		private event ResourceItemHandler resourceListChanged;
		/// <summary>
		/// Raised before an entry leaves the list, while it is still at the reported position. It
		/// is subscribed through AddItemRemovedHandler.
		/// </summary>
		private event ResourceItemHandler resourceListWillChange;
		/// <summary>
		/// Raised for property updates and link changes even when the position does not change.
		/// </summary>
		private event ResourceMovedHandler resourceMoved;
		// The data comprising the list.
		protected IdCollection Ids = new IdCollection();
		#endregion
		#region Listeners
		public void AddItemAddedHandler(ResourceItemHandler handler)
		{
			resourceListChanged += handler;
		}

		public void RemoveItemAddedHandler(ResourceItemHandler handler)
		{
			resourceListChanged -= handler;
		}

		public void AddItemRemovedHandler(ResourceItemHandler handler)
		{
			resourceListWillChange += handler;
		}

		public void RemoveItemRemovedHandler(ResourceItemHandler handler)
		{
			resourceListWillChange -= handler;
		}

		public void AddItemMovedHandler(ResourceMovedHandler handler)
		{
			resourceMoved += handler;
		}

		public void RemoveItemMovedHandler(ResourceMovedHandler handler)
		{
			resourceMoved -= handler;
		}
		#endregion
		#region Constructors
		/// <summary>
		/// Construct a new, empty ResourceList
		/// </summary>
		protected ResourceList()
		{
			this.beingUsed = false;
		}

		/// <summary>
		/// A list built with register true holds store handlers until UnsubscribeStoreEvents is
		/// called.
		/// </summary>
		protected ResourceList(bool register)
		{
			if (register)
			{
				SubscribeStoreEvents();
			}
			else
			{
				this.beingUsed = false;
			}
		}

		protected void SubscribeStoreEvents()
		{
			this.beingUsed = true;
			// Each handler is a new delegate over an instance method. Removal works with fresh
			// delegates because delegate equality compares target and method.
			ResourceStore.GetResourceManager().AddResourceUpdatedHandler(new StoreChangedHandler(OnResourceUpdated));
			ResourceStore.GetResourceManager().AddResourceChangedHandler(new EventHandler(HandlePropertyChangedEvent));
			ResourceStore.GetResourceManager().AddLinkAddedHandler(new ResourceLinkHandler(HandleLinkChanged));
			ResourceStore.GetResourceManager().AddLinkRemovedHandler(new ResourceLinkHandler(HandleLinkChanged));
		}
		#endregion
		/// <summary>
		/// Insert a resource into the list at its sort position and fire the added event.
		/// </summary>
		/// <param name="resource"></param>
		protected void InsertResource(IStorageRecord resource)
		{
			int position;
			// The position is found and used under one lock, so no concurrent insert can shift it.
			// The event fires after the lock is released.
			lock (this)
			{
				position = FindInsertPosition(resource);
				Ids.Add(position, resource.Id);
			}
			AddFromChange(resource, position);
		}

		/// <summary>
		/// Add a resource to this list by ID.
		/// </summary>
		/// <param name="id"></param>
		protected void InsertResourceId(int id)
		{
			int position;
			lock (this)
			{
				// Unsorted lists append, and the resource is fetched only when a sort position is
				// needed.
				position = Ids.Count;
				if (SortComparer != null)
				{
					position = FindInsertPosition(ResourceStore.GetResourceManager().GetResourceFromID(id));
				}
				Ids.Add(position, id);
			}
			if (resourceListChanged != null)
			{
				resourceListChanged(this, new PropertyEventArgs(ResourceStore.GetResourceManager().GetResourceFromID(id), position));
			}
		}

		/// <summary>
		/// Fire that the given resource was added to the ResourceList at the given position.
		/// </summary>
		/// <param name="resource"></param>
		/// <param name="position"></param>
		private void AddFromChange(IStorageRecord resource, int position)
		{
			if (resourceListChanged != null)
			{
				resourceListChanged(this, new PropertyEventArgs(resource, position));
			}
		}

		/// <summary>
		/// Add a number of resource IDs to the list.
		/// </summary>
		protected void AddIds(ICollection keys)
		{
			// This bypasses sorting, locking and events. Callers must keep a sorted list in order
			// themselves.
			Ids.AddEntries(keys);
		}

		/// <summary>
		/// Handle a change of a resource by removing it from this list if it is a member.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="args"></param>
		private void HandlePropertyChangedEvent(object source, EventArgs args)
		{
			IStorageRecord resource = (IStorageRecord)source;
			int position, quickIndex;
			lock (this)
			{
				position = MatchIndex(resource);
				quickIndex = IndexOf(resource);
				// Subclasses that override MatchIndex must agree with IndexOf for members. Any
				// disagreement throws instead of removing.
				if (position != quickIndex)
				{
					throw new ResourceException("IndexOf/QuickIndexOf mismatch");
				}
				else if (position >= 0)
				{
					RemoveResourceAt(resource, position);
				}
			}
		}

		/// <summary>
		/// Remove the given resource from the list if it is a member.
		/// </summary>
		internal protected void RemoveResource(IStorageRecord resource)
		{
			lock (this)
			{
				int position = IndexOfId(resource.Id);
				if (position >= 0)
				{
					RemoveResourceAt(resource, position);
				}
			}
		}

		/// <summary>
		/// Fire a remove event for the given position and remove the entry.
		/// </summary>
		/// <param name="resource"></param>
		/// <param name="position"></param>
		protected void RemoveResourceAt(IStorageRecord resource, int position)
		{
			try
			{
				// The entry is removed even if a handler throws, so the list never keeps an entry
				// that handlers were told is leaving.
				if (resourceListWillChange != null)
				{
					resourceListWillChange(this, new PropertyEventArgs(resource, position));
				}
			}
			finally
			{
				Ids.RemoveAt(position);
			}
		}

		public int IndexOf(IStorageRecord resource)
		{
			return IndexOfId(resource.Id);
		}

		/// <summary>
		/// Return the position of the resource with the given ID, or a negative value if it is not in the list.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public int IndexOfId(int id)
		{
			lock (this)
			{
				// The sorted lookup is used only when ID order is the whole sort order. Any other
				// sort falls back to a plain scan.
				if (SortComparer != null && SortComparer.SortsById())
				{
					return Ids.SortedIndexOf(id);
				}
				else
				{
					return Ids.IndexOf(id);
				}
			}
		}

		/// <summary>
		/// Handle an update of a resource in the store by moving it to its new position.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="args"></param>
		protected virtual void OnResourceUpdated(object source, ResourceIdEventArgs args)
		{
			// With no move listeners and no sort, reordering would do nothing, so it is skipped.
			if (resourceMoved != null || SortComparer != null)
			{
				ReorderResource(args.Resource, args.Id);
			}
		}

		/// <summary>
		/// Move a resource of this list after one of its properties changed.
		/// </summary>
		/// <param name="resource"></param>
		protected void ReorderResource(IStorageRecord resource, int propertyID)
		{
			int pos = MatchIndex(resource);
			if (pos >= 0)
			{
				MoveResource(resource, pos, propertyID);
			}
		}

		/// <summary>
		/// Fire the moved event and, if the list is sorted and the resource is no longer in order
		/// with its neighbours, move it to its new sort position.
		/// </summary>
		protected void MoveResource(IStorageRecord resource, int pos, int propertyID)
		{
			if (resourceMoved != null)
			{
				resourceMoved(this, new LinkEventArgs(resource, pos, propertyID));
			}
			if (SortComparer != null)
			{
				int cmpPrev = 0;
				int cmpNext = 0;
				// Only the neighbours are checked. With ascending values 1, 5, 9, changing 5 to 7
				// leaves it in place, while changing it to 10 makes cmpNext positive and reinserts
				// it.
				if (pos > 0)
				{
					cmpPrev = SortComparer.CompareResources(this[pos - 1], resource);
				}

				if (pos < Ids.Count - 1)
				{
					cmpNext = SortComparer.CompareResources(resource, this[pos + 1]);
				}
				if (cmpPrev > 0 || cmpNext > 0)
				{
					int newPos;
					lock (this)
					{
						// A move is reported as a remove event followed by an add event. The old
						// entry goes first so the search does not compare the resource with
						// itself.
						RemoveResourceAt(resource, pos);
						newPos = FindInsertPosition(resource);
						Ids.Add(newPos, resource.Id);
					}
					AddFromChange(resource, newPos);
				}
			}
		}

		/// <summary>
		/// Return the position of the resource in this list, or a negative value if it doesn't belong here.
		/// </summary>
		/// <param name="resource"></param>
		/// <returns></returns>
		protected internal virtual int MatchIndex(IStorageRecord resource)
		{
			return IndexOf(resource);
		}

		/// <summary>
		/// Whether this list may drop resources when they change.
		/// </summary>
		/// <returns></returns>
		protected internal virtual bool IsDynamic()
		{
			return false;
		}


		/// <summary>
		/// Fire the moved event for a resource whose links changed.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="args"></param>
		private void HandleLinkChanged(object source, LinkChangeEventArgs args)
		{
			// Link changes only raise the moved event and never reorder the list.
			if (resourceMoved != null)
			{
				int position = MatchIndex(args.Source);
				if (position >= 0)
				{
					resourceMoved(this, new LinkEventArgs(args.Source, position, args.LinkId));
				}
			}
		}

		#region Properties
		/// <summary>
		/// The number of Resources in this list.
		/// </summary>
		public int GetResourceCount()
		{
			return Ids.Count;
		}

		/// <summary>
		/// Access a Resource in this list at the given zero-based index.
		/// </summary>
		public IStorageRecord this[int index]
		{
			get
			{
				try
				{
					return ResourceStore.GetResourceManager().GetResourceFromID(Ids.Get(index));
				}
				catch (ResourceException)
				{
					// Deleted resources surface as DeletedResourceException carrying the stored
					// ID.
					throw new DeletedResourceException("The resource with ID=" + Ids.Get(index) + " has been deleted");
				}
			}
		}

		/// <summary>
		/// The IDs of the resources in this list.
		/// </summary>
		public ICollection GetIdCollection()
		{
			// This returns the live collection, not a copy, so later changes to the list show
			// through.
			return Ids;
		}

        /// <summary>
        /// Access the list of Resource IDs that make up the ResourceList. This is typically only used by internal implementation code.
        /// </summary>
        /// <returns></returns>
        internal protected IdCollection GetIdList()
        {
            return Ids;
        }
		#endregion

		/// <summary>
		/// Check whether this list is registered for store events.
		/// </summary>
		/// <returns></returns>
		public bool IsMonitoring()
		{
			return beingUsed;
		}

		/// <summary>
		/// Indicate that this object is no longer going to be used, so that it's not worrying about store
		/// updates.
		/// </summary>
		public virtual void Dispose()
		{
			UnsubscribeStoreEvents(true);
		}

		/// <summary>
		/// Unregister this list from the store events.
		/// </summary>
		/// <param name="disposing"></param>
		public virtual void UnsubscribeStoreEvents(bool disposing)
		{
			if (beingUsed)
			{
				ResourceStore.GetResourceManager().RemoveResourceUpdatedHandler(new StoreChangedHandler(OnResourceUpdated));
				ResourceStore.GetResourceManager().RemoveResourceChangedHandler(new EventHandler(HandlePropertyChangedEvent));
				ResourceStore.GetResourceManager().RemoveLinkAddedHandler(new ResourceLinkHandler(HandleLinkChanged));
				ResourceStore.GetResourceManager().RemoveLinkRemovedHandler(new ResourceLinkHandler(HandleLinkChanged));
			}
		}

		/// <summary>
		/// Determine whether any resource in this list has the given property (by name).
		/// </summary>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public bool AnyHasProperty(string propertyName)
		{
			return AnyHasPropertyId(ResourceStore.GetResourceManager().NamePropertyID(propertyName));
		}

		/// <summary>
		/// Determine whether any resource in this list has the given property (by ID).
		/// </summary>
		/// <param name="propertyID"></param>
		/// <returns></returns>
		public virtual bool AnyHasPropertyId(int propertyID)
		{
			lock (this)
			{
				for (int i = 0; i < Ids.Count; i++)
				{
					if (ResourceStore.GetResourceManager().GetResourceFromID(Ids.Get(i)).HasProperty(propertyID))
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Determine whether all resources in this list have the given property (by name).
		/// </summary>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public bool AllHaveProperty(string propertyName)
		{
			return AllHavePropertyId(ResourceStore.GetResourceManager().NamePropertyID(propertyName));
		}

		/// <summary>
		/// Determine whether all resources in this list have the given property (by ID).
		/// </summary>
		/// <param name="propertyID"></param>
		/// <returns></returns>
		public bool AllHavePropertyId(int propertyID)
		{
			lock (this)
			{
				if (Ids.Count == 0)
				{
					// An empty list answers false here, not true.
					return false;
				}

				for (int i = 0; i < Ids.Count; i++)
				{
					if (!ResourceStore.GetResourceManager().GetResourceFromID(Ids.Get(i)).HasProperty(propertyID))
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Determine whether all resources on this list have the given type name.
		/// </summary>
		/// <param name="resourceName"></param>
		/// <returns></returns>
		public bool AllValuesEqual(string resourceName)
		{
			lock (this)
			{
				if (GetResourceCount() == 0)
				{
					// An empty list answers false. Type names are compared ignoring case.
					return false;
				}
				for (int i = 0; i < GetResourceCount(); i++)
				{
					if (String.Compare(this[i].TypeName, resourceName, true) != 0)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Hook to fetch the value of a property (by ID) for a given resource. Subclasses can extend this
		/// to fetch and convert values differently.
		/// </summary>
		/// <param name="resource"></param>
		/// <param name="propertyID"></param>
		/// <returns></returns>
		protected internal virtual object GetPropertyValue(IStorageRecord resource, int propertyID)
		{
			return resource.GetProperty(propertyID);
		}

		/// <summary>
		/// Access the value of a property of a Resource in this list by name as text.
		/// </summary>
		/// <param name="lookup"></param>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public string GetPropertyTextByName(int lookup, string propertyName)
		{
			return GetPropertyText(lookup, ResourceStore.GetResourceManager().NamePropertyID(propertyName));
		}

		/// <summary>
		/// Access the value of a property of a Resource in this ResourceList by ID as text.
		/// </summary>
		/// <param name="lookup"></param>
		/// <param name="propertyID"></param>
		/// <returns></returns>
		public virtual string GetPropertyText(int lookup, int propertyID)
		{
			IStorageRecord resource = this[lookup];
			// Reference properties bypass GetPropertyValue, so subclass conversions do not apply
			// to them.
			if (ResourceStore.GetResourceManager().TypeOfProperty(propertyID) == PropertyType.REFERENCE)
			{
				return resource.GetText(propertyID);
			}
			else
			{
				object o = GetPropertyValue(resource, propertyID);
				if (o == null)
				{
					// Null values become "". Doubles use the "N" format, so 1234.5 is shown with
					// group separators and two decimals in the current culture.
					return "";
				}
				else if (o is double)
				{
					return ((double)o).ToString("N");
				}
				else
				{
					return o.ToString();
				}
			}
		}

		/// <summary>
		/// Determine whether a resource has a value for the given property.
		/// </summary>
		/// <param name="lookup"></param>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public bool HasPropertyValueByName(int lookup, string propertyName)
		{
			return HasPropertyValue(lookup, ResourceStore.GetResourceManager().NamePropertyID(propertyName));
		}

		/// <summary>
		/// Determine whether a resource has a value for the given property.
		/// </summary>
		/// <param name="lookup"></param>
		/// <param name="propertyID"></param>
		/// <returns></returns>
		public bool HasPropertyValue(int lookup, int propertyID)
		{
			return GetPropertyValue(this[lookup], propertyID) != null;
		}


		/// <summary>
		/// Access a string containing the space-separated list of names of the sort order properties.
		/// </summary>
		public string GetSortDescription()
		{
			if (SortComparer == null)
			{
				return "";
			}
			else
			{
				// Type, DisplayName and ID keys are left out, so a sorted list can return an empty
				// description.
				return SortComparer.Describe();
			}
		}

		/// <summary>
		/// Access an array containing the property IDs that define the sort order of this list. Null if there
		/// is no current sorting order.
		/// </summary>
		public int[] GetSortPropertyIds()
		{
			if (SortComparer == null)
			{
				return null;
			}
			else
			{
				return SortComparer.GetPropertyIds();
			}
		}

		/// <summary>
		/// Access an array containing the directions (1 or -1) of the sort order of this list. Null if there
		/// is no current sorting order.
		/// </summary>
		public int[] GetSortDirections()
		{
			if (SortComparer == null)
			{
				return null;
			}
			else
			{
				// This returns the comparer's own array, so writes to it change the live sort.
				return SortComparer.GetDirections();
			}
		}

		/// <summary>
		/// The comparer used to sort this list, or null.
		/// </summary>
		internal System.Collections.IComparer GetSortComparer()
		{
			return SortComparer;
		}

		public bool IsSortAscending()
		{
			if (SortComparer == null)
			{
				return false;
			}
			// Only the first sort key's direction is reported.
			return SortComparer.IsAscending();
		}

		/// <summary>
		/// Check whether a given resource exists in this list, by reference.
		/// </summary>
		/// <param name="res"></param>
		/// <returns></returns>
		internal bool ContainsResource(IStorageRecord res)
		{
			return IndexOf(res) >= 0;
		}

		/// <summary>
		/// Check whether a given resource exists in this list, by ID.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		internal bool ContainsResourceId(int id)
		{
			return IndexOfId(id) >= 0;
		}

		/// <summary>
		/// Given a resource, determine where it belongs in this list according to the sort order.
		/// Unsorted lists append at the end.
		/// </summary>
		/// <param name="resource"></param>
		/// <returns></returns>
		private int FindInsertPosition(IStorageRecord resource)
		{
			if (SortComparer == null)
			{
				return Ids.Count;
			}
			try
			{
				// A negative result is the complement of the insertion point, for example -3
				// becomes 2. An exact match inserts at the found index.
				int value = Ids.Search(resource.Id, SortComparer);
				if (value < 0)
				{
					return ~value;
				}
				else
				{
					return value;
				}
			}
			catch (InvalidOperationException e)
			{
				// Comparer failures arrive wrapped in InvalidOperationException. Deleted or
				// invalid IDs are rethrown unwrapped with the list name, and anything else
				// propagates as is.
				if (e.InnerException != null && e.InnerException is DeletedResourceException)
				{
					DeletedResourceException r = (DeletedResourceException)e.InnerException;
					throw new DeletedResourceException("Found deleted resource " + r.ResourceId + " when searching list " + GetListName());
				}
				else if (e.InnerException != null && e.InnerException is InvalidResourceIdException)
				{
					InvalidResourceIdException r = (InvalidResourceIdException)e.InnerException;
					throw new InvalidResourceIdException(r.ResourceId, " Found invalid resource " + r.ResourceId + " when searching list " + GetListName());
				}
				throw;
			}
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return new ResourceEnumerator(Ids.GetEnumerator());
		}

		private class ResourceEnumerator : IEnumerator
		{
			private IEnumerator enumerator;
			internal ResourceEnumerator(IEnumerator enumerator)
			{
				this.enumerator = enumerator;
			}
			#region IEnumerator Members

			public void Reset()
			{
				enumerator.Reset();
			}

			public object Current
			{
				// Each ID is resolved to a resource only when Current is read.
				get { return ResourceStore.GetResourceManager().GetResourceFromID((int)enumerator.Current); }
			}

			public bool MoveNext()
			{
				return enumerator.MoveNext();
			}
			#endregion
		}

		#endregion

		/// <summary>
		/// Sort this list ascending by the space-separated property names in sortOrder.
		/// </summary>
		/// <param name="sortOrder"></param>
		public void SortAscendingBy(string sortOrder)
		{
			SortBy(sortOrder, true);
		}

		/// <summary>
		/// Sort this list by the space-separated property names in sortOrder. If sortAscending is false,
		/// descending sort is performed.
		/// </summary>
		/// <param name="sortOrder"></param>
		/// <param name="sortAscending"></param>
		public void SortBy(string sortOrder, bool sortAscending)
		{
			Sort(new ResourceSortComparer(this, sortOrder, sortAscending));
		}

		/// <summary>
		/// Sort this list by the given property IDs. If sortAscending is false, descending sort is performed.
		/// </summary>
		/// <param name="sortOrder"></param>
		/// <param name="sortAscending"></param>
		public void SortBy(int[] sortOrder, bool sortAscending)
		{
			bool[] ascendings = new bool[sortOrder.Length];
			for (int i = 0; i < sortOrder.Length; i++)
			{
				ascendings[i] = sortAscending;
			}
			Sort(new ResourceSortComparer(this, sortOrder, ascendings));
		}

		/// <summary>
		/// Sort this list by the given property IDs, each with its own direction.
		/// </summary>
		/// <param name="sortOrder"></param>
		/// <param name="ascendings"></param>
		public void SortBy(int[] sortOrder, bool[] ascendings)
		{
			if (sortOrder.Length != ascendings.Length)
			{
				throw new ArgumentException("Property ID count does not match sort direction count");
			}
			Sort(new ResourceSortComparer(this, sortOrder, ascendings));
		}

		/// <summary>
		/// Apply a sorting to list. This is done by making an intermediate ArrayList of the contents of the
		/// list and then calling the sort method on the contained IdCollection. The ArrayList is cleared after
		/// the sort.
		/// </summary>
		/// <param name="sortOrder"></param>
		private void Sort(ResourceSortComparer sortOrder)
		{
			lock (this)
			{
				ArrayList resources = new ArrayList(Ids.Count);
				foreach (int lookup in Ids)
				{
					resources.Add(ResourceStore.GetResourceManager().GetResourceFromID(lookup));
				}
				// The comparer is installed before sorting, so later inserts and moves use the new
				// order.
				this.SortComparer = sortOrder;
				try
				{
					Ids.Sort(this.SortComparer);
				}
				catch (InvalidOperationException e)
				{
					if (e.InnerException != null && e.InnerException is DeletedResourceException)
					{
						DeletedResourceException r = (DeletedResourceException)e.InnerException;
						throw new DeletedResourceException("Found deleted resource " + r.ResourceId + " when sorting list " + GetListName());
					}
					else if (e.InnerException != null && e.InnerException is InvalidResourceIdException)
					{
						InvalidResourceIdException r = (InvalidResourceIdException)e.InnerException;
						throw new InvalidResourceIdException(r.ResourceId, " Found invalid resource " + r.ResourceId + " when sorting list " + GetListName());
					}
					throw;
				}
				resources.Clear();
			}
		}

		/// <summary>
		/// Combine this list with another one into a union list. Existing union lists are extended.
		/// </summary>
		/// <param name="that"></param>
		/// <returns></returns>
		public ILinkQuery UnionWith(ILinkQuery that)
		{
			if (that == null)
			{
				return this;
			}
			// An existing union is extended in place and returned. The other argument must be a
			// ResourceList, because it is cast.
			if (this is UnionResourceList)
			{
				((UnionResourceList)this).AddList((ResourceList)that);
				return this;
			}
			else if (that is UnionResourceList)
			{
				((UnionResourceList)that).AddList(this);
				return that;
			}
			else
			{
				return new UnionResourceList(this, (ResourceList)that);
			}
		}

		public ILinkQuery IntersectWith(ILinkQuery that)
		{
			if (that == null)
			{
				return this;
			}

			if (this is IntersectResourceList)
			{
				((IntersectResourceList)this).AddList((ResourceList)that);
				return this;
			}
			else if (that is IntersectResourceList)
			{
				((IntersectResourceList)that).AddList(this);
				return that;
			}
			else
			{
				return new IntersectResourceList(this, (ResourceList)that);
			}
		}

		public ILinkQuery ExceptWith(ILinkQuery that)
		{
			if (that == null)
			{
				return this;
			}
			// Except has no in-place form and always builds a new list.
			return new ExceptResourceList(this, (ResourceList)that);
		}

		/// <summary>
		/// Delete all resources in this ResourceList from the store.
		/// </summary>
		public void DeleteResources()
		{
			// This walks from the end, so if a deletion drops its entry from this list, the
			// indices still to visit do not shift.
			for (int i = Ids.Count - 1; i >= 0; i--)
			{
				ResourceStore.GetResourceManager().GetResourceFromID(Ids.Get(i)).Delete();
			}
		}

		/// <summary>
		/// Determine whether two resource lists are sorted by the same properties in the same directions.
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <returns></returns>
		internal static bool HaveSameSortOrder(ResourceList left, ResourceList right)
		{
			int[] leftProperties = left.GetSortPropertyIds();
			int[] rightProperties = right.GetSortPropertyIds();
			if (leftProperties == null || rightProperties == null)
			{
				// An unsorted list never matches, not even another unsorted one.
				return false;
			}
			else if (leftProperties.Length != rightProperties.Length)
			{
				return false;
			}
			else
			{
				for (int i = 0; i < leftProperties.Length; i++)
				{
					// Check whether two sort orders have the same properties.
					if (leftProperties[i] != rightProperties[i])
					{
						return false;
					}
					// Check whether they have the same directions
					if (left.GetSortDirections()[i] != right.GetSortDirections()[i])
					{
						return false;
					}
				}
				return true;
			}
		}


		public override string ToString()
		{
            StringBuilder builder = new StringBuilder(GetListName() + ": (");
			foreach (int id in Ids)
			{
				builder.Append(" ");
				builder.Append(id);
			}
			builder.Append(" )");
			return builder.ToString();
		}

        protected internal virtual string GetListName()
        {
            return "ResourceList";
        }

		/// <summary>
		/// Compares resource IDs by a list of properties, each ascending or descending.
		/// </summary>
		protected class ResourceSortComparer : IComparer
		{
			/// <summary>
			/// Pseudo-property IDs for keys read from the resource itself rather than from a store
			/// property. GetSortType, Describe and CompareResources each test for them.
			/// </summary>
			private const int TypeSortId = 2147483646;
			private const int DisplayNameSortId = 2147483645;
			private const int IdSortId = 2147483644;

			private ResourceList owner;
			private int[] propertyIds;
			private PropertyType[] propertyTypes;
			private int[] directions;

			/// <summary>
			/// ascendings must be at least as long as propertyIds.
			/// </summary>
			public ResourceSortComparer(ResourceList owner, int[] propertyIds, bool[] ascendings)
			{
				this.owner = owner;
				this.propertyIds = propertyIds;
				propertyTypes = new PropertyType[propertyIds.Length];
				directions = new int[propertyIds.Length];
				for (int i = 0; i < propertyIds.Length; i++)
				{
					propertyTypes[i] = GetSortType(propertyIds[i]);
					directions[i] = ascendings[i] ? 1 : -1;
				}
			}

			/// <summary>
			/// Build the comparer from space-separated property names. A name ending in "-" sorts
			/// in the opposite direction; "Type", "DisplayName" and "ID" sort by the resource itself.
			/// </summary>
			public ResourceSortComparer(ResourceList owner, string sortOrder, bool ascending)
			{
				this.owner = owner;
				ArrayList names = new ArrayList(sortOrder.Split(new char[] { ' ' }));
				// Splitting on single spaces leaves empty names for repeated spaces. They are
				// removed back to front so RemoveAt does not skip entries.
				for (int i = names.Count - 1; i >= 0; i--)
				{
					if (((string)names[i]).Trim() == string.Empty)
					{
						names.RemoveAt(i);
					}
				}
				propertyIds = new int[names.Count];
				propertyTypes = new PropertyType[names.Count];
				directions = new int[names.Count];
				for (int i = 0; i < names.Count; i++)
				{
					string name = (string)names[i];
					// A trailing "-" inverts the direction. "Size- Name" ascending sorts Size
					// descending, then Name ascending.
					if (name.EndsWith("-"))
					{
						name = name.Substring(0, name.Length - 1);
						directions[i] = ascending ? -1 : 1;
					}
					else
					{
						directions[i] = ascending ? 1 : -1;
					}
					// The pseudo names must match exactly, including case. Anything else is looked
					// up as a property name.
					if (name.Equals("Type"))
					{
						propertyIds[i] = TypeSortId;
					}
					else if (name.Equals("DisplayName"))
					{
						propertyIds[i] = DisplayNameSortId;
					}
					else if (name.Equals("ID"))
					{
						propertyIds[i] = IdSortId;
					}
					else
					{
						propertyIds[i] = ResourceStore.GetResourceManager().NamePropertyID(name);
					}
					propertyTypes[i] = GetSortType(propertyIds[i]);
				}
			}

			private PropertyType GetSortType(int propertyID)
			{
				switch (propertyID)
				{
					case TypeSortId:
						return PropertyType.STRING;
					case DisplayNameSortId:
						return PropertyType.STRING;
					case IdSortId:
						return PropertyType.INT;
					default:
						return ResourceStore.GetResourceManager().TypeOfProperty(propertyID);
				}
			}

			/// <summary>
			/// The space-separated names of the sort properties.
			/// </summary>
			internal string Describe()
			{
				string description = string.Empty;
				foreach (int id in propertyIds)
				{
					if (id != TypeSortId && id != DisplayNameSortId && id != IdSortId)
					{
						if (description != string.Empty)
						{
							description += " ";
						}
						description += ResourceStore.GetResourceManager().PropertyIDName(id);
					}
				}
				return description;
			}

			internal int[] GetPropertyIds()
			{
				return (int[])propertyIds.Clone();
			}

			internal int[] GetDirections()
			{
				return directions;
			}

			internal bool IsAscending()
			{
				return directions[0] == 1;
			}

			internal bool SortsById()
			{
				return propertyIds.Length == 1 && propertyIds[0] == IdSortId;
			}

			public int Compare(object x, object y)
			{
				// x and y are boxed ints, so this catches only the same boxed object. Equal IDs in
				// separate boxes go through the full comparison.
				if (x == y)
				{
					return 0;
				}
				IStorageRecord left = ResourceStore.GetResourceManager().GetResourceFromID((int)x);
				IStorageRecord right = ResourceStore.GetResourceManager().GetResourceFromID((int)y);
				return CompareResources(left, right);
			}

			public int CompareResources(IStorageRecord left, IStorageRecord right)
			{
				for (int i = 0; i < propertyIds.Length; i++)
				{
					int propertyID = propertyIds[i];
					int result = 0;
					if (propertyID == TypeSortId)
					{
						// Type names compare case-sensitively, while display names ignore case.
						result = left.TypeName.CompareTo(right.TypeName);
					}
					else if (propertyID == DisplayNameSortId)
					{
						result = string.Compare(left.DisplayName, right.DisplayName, true);
					}
					else if (propertyID == IdSortId)
					{
						result = left.Id - right.Id;
					}
					else if (propertyTypes[i] == PropertyType.REFERENCE)
					{
						result = left.GetText(propertyID).CompareTo(right.GetText(propertyID));
					}
					else
					{
						object leftValue = owner.GetPropertyValue(left, propertyID);
						object rightValue = owner.GetPropertyValue(right, propertyID);
						// When both values are null the key ties and the next key decides. A
						// single null sorts before any value when ascending.
						if (leftValue != null || rightValue != null)
						{
							result = CompareValues(leftValue, rightValue);
						}
					}
					if (result != 0)
					{
						// The first differing key decides, and its direction of -1 reverses the
						// result.
						return result * directions[i];
					}
				}
				return 0;
			}

			private int CompareValues(object left, object right)
			{
				if (left != null && right == null)
				{
					return 1;
				}
				if (left == null && right != null)
				{
					return -1;
				}
				// Both values must be IComparable against each other. Mixed types throw.
				return ((IComparable)left).CompareTo(right);
			}
		}
	}
}
