/*
 * The base for tooltips. setup gets the content object from the subclass's getContent, finds its
 * Multiline child named TooltipMainWindow, attaches the content as a child, and then calls onSetup
 * with the owner. The window geometry getters, setters and applyModifications forward to that
 * Multiline; until setup has found it, getters return 0 and setters do nothing. getContent throws
 * unless a subclass overrides it.
 */
using System;
using ni.game.based;
using UnityEngine;

namespace ni.ui.tooltip
{
	public class TooltipBase : BaseObject
	{
		/// <summary>
		/// Null until setup runs; every forwarding method checks it first.
		/// </summary>
		private Multiline myTooltipMainWindow;
		/// <summary>
		/// Added into the tooltip position by getTooltipPosition; subclasses may adjust it, as
		/// FixedWidthTextTooltipBottom does after resizing.
		/// </summary>
		public Vector3 myPositionOffset = Vector3.zero;

		protected override void onApplyModifications()
		{
			if (myTooltipMainWindow != null)
			{
				myTooltipMainWindow.applyModifications();
			}
		}

		public override float getWindowX()
		{
			return myTooltipMainWindow != null ? myTooltipMainWindow.getWindowX() : 0;
		}

		public override float getWindowY()
		{
			return myTooltipMainWindow != null ? myTooltipMainWindow.getWindowY() : 0;
		}

		public override void setWindowX(float x)
		{
			if (myTooltipMainWindow != null)
			{
				myTooltipMainWindow.setWindowX(x);
			}
		}

		public override void setWindowY(float y)
		{
			if (myTooltipMainWindow != null)
			{
				myTooltipMainWindow.setWindowY(y);
			}
		}

		public override void setWindowWidth(float width)
		{
			if (myTooltipMainWindow != null)
			{
				myTooltipMainWindow.setWindowWidth(width);
			}
		}

		public override void setWindowHeight(float height)
		{
			if (myTooltipMainWindow != null)
			{
				myTooltipMainWindow.setWindowHeight(height);
			}
		}

		public override float getWindowWidth()
		{
			return myTooltipMainWindow != null ? myTooltipMainWindow.getWindowWidth() : 0;
		}

		public override float getWindowHeight()
		{
			return myTooltipMainWindow != null ? myTooltipMainWindow.getWindowHeight() : 0;
		}

		protected virtual BaseObject getContent()
		{
			// Subclasses must override this; setup calls it first, so an unoverridden tooltip
			// fails at setup.
			throw new NotImplementedException("Please, override method and provide created object for tooltip content");
		}

		protected virtual void onSetup(BaseObject tooltipOwner)
		{
		}

		protected virtual Vector3 getTooltipPosition()
		{
			return myPositionOffset;
		}

		protected Multiline getTooltipMainWindow()
		{
			return myTooltipMainWindow;
		}

		public virtual void setup(BaseObject tooltipOwner = null)
		{
			// The main window is found before onSetup because subclasses read and set its geometry
			// there.
			BaseObject content = getContent();
			myTooltipMainWindow = content.getChildByName<Multiline>("TooltipMainWindow");
			addChild(content);
			onSetup(tooltipOwner);
		}
	}
}
