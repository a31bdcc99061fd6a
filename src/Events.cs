using System;

namespace Database {
	/// <summary>
	/// Provides data about events caused by changes to a resource.
	/// </summary>
	public class ResourceEventArgs : EventArgs {
		/// <summary>
		/// Set only in the constructor and never changed; null is accepted as given.
		/// </summary>
		IStorageRecord resource;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="resource"> The resource associated with the event.</param>
		public ResourceEventArgs(IStorageRecord resource) {
			this.resource = resource;
		}
		
		/// <summary>
		/// Gets the resource associated with the event.
		/// </summary>
		/// <value>IStorageRecord</value>
		public IStorageRecord Resource {
			get {return resource;}
		}
	}
}
