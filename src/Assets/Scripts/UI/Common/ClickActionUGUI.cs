/*
 * Relays Unity UI pointer clicks on this GameObject to the callbacks added with addClickDelegate;
 * with none registered, a click does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ni.ui
{
	public class ClickAction : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
	{
		public void addClickDelegate(Callbacks.Callback clickDelegate)
		{
			this.OnClick += clickDelegate;
		}

		public void removeClickDelegate(Callbacks.Callback clickDelegate)
		{
			this.OnClick -= clickDelegate;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (this.OnClick != null)
			{
				this.OnClick();
			}
		}

		private Callbacks.Callback OnClick;
	}
}
