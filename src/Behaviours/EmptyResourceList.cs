using Resources;

namespace Behaviours
{
	/// <summary>
	/// An empty list.
	/// </summary>
	internal class EmptyResourceList: ResourceList
	{
		/// <summary>
		/// Calls the parameterless base constructor and inserts nothing.
		/// </summary>
		public EmptyResourceList()
		{
		}
	}
}
