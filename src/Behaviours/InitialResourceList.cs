using Database;


namespace Behaviours
{
	/// <summary>
	/// Subclass of ResourceList that starts out holding a single resource.
	/// </summary>
	internal class InitialResourceList : Resources.ResourceList
	{
		internal InitialResourceList(IStorageRecord resource, bool register): base(register)
		{
			// Runs after the base constructor has applied the register flag, so the list then
			// holds exactly this one resource.
			InsertResource(resource);
		}
	}
}
