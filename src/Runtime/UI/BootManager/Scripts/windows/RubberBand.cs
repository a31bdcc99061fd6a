/*
 * Drag-to-select rectangle. A left press over empty space (no hovered colliders) starts a
 * selection, and the release fires a RubberBandSelectionEvent with viewport bounds between the
 * press and release points. OnGUI draws the rectangle in between. While the UI holds the mouse or
 * selection events are suppressed, Update does nothing, even mid-drag.
 */
using Application;
using Game;
using ni.camera;
using ni.events;
using ni.utils;
using ni.utils.draw;
using UnityEngine;

namespace ni.ui
{
	public class RubberBand : MonoBehaviour
	{
		private bool isSelecting;
		private Vector3 mousePosition1;

		private void Update()
		{
			if (Game2.Windows.isMouseLockedByUI() || SelectionManager.IsEventSuppressed()) {
				return;
			}
			if (isSelecting) {
				if (Input.GetMouseButtonUp(0)) {
					isSelecting = false;
					Bounds bounds = CameraUtils.getViewportBounds(Game2.GameCamera(), mousePosition1, Input.mousePosition);
					Game2.Events.fireEvent(new RubberBandSelectionEvent(bounds));
				}
			} else {
				if (!Game2.Windows.isHoveredCollidersEmpty())return;
				if (Input.GetMouseButtonDown(0)) {
					isSelecting = true;
					mousePosition1 = Input.mousePosition;
				}
			}
		}

		private void OnGUI()
		{
			if (isSelecting) {
				Rect screenRect = DrawUtils.getScreenRect(mousePosition1, Input.mousePosition);
				// Translucent fill plus an opaque 2-pixel border in the same tint.
				DrawUtils.drawScreenRect(screenRect, new Color(0.8f, 0.8f, 0.95f, 0.25f));
				DrawUtils.drawScreenRectBorder(screenRect, 2, new Color(0.8f, 0.8f, 0.95f));
			}
		}
	}

	public class RubberBandSelectionEvent : AbstractEvent
	{
		public Bounds bounds;

		public RubberBandSelectionEvent(Bounds bounds)
		{
			this.bounds = bounds;
		}
	}
}
