// Stand-in for the UnityEngine.EventSystems handler interfaces (pointer click, select, deselect).
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Callback interfaces for pointer clicks, selection and deselection.
    /// </summary>
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }
}
