/*
 * Wraps a TextObjectTMP and sizes the container to it. Unserializing restores the height step,
 * alignment, font style, fit width and text. It then calls initSize, which measures the text
 * bounds, sizes the window and adds the text as a child. onCreated runs afterwards only when
 * requested. On layout, applyAlignment re-measures the text, raises a nonzero height to HeightStep
 * and centres the text inside the window.
 */
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.utils.math;
using ni.serialization;
using UnityEngine;

namespace ni.ui
{
	public class NITextContainer : NIContainer
	{

		private TextObjectTMP myText;
		private float myHeightStep;
		private NITextAlignmentOptions myAlignment;

		public void initSize()
		{
			// Falls back to MiddleLeft when no alignment was unserialized.
			myText.setAlignment(myAlignment ?? NITextAlignmentOptions.MiddleLeft);
			myText.forceUpdate();
			Bounds aabb = myText.calculateMaxAABB();
			setWindowWidth(aabb.max.x - aabb.min.x);
			setWindowHeight(aabb.max.y - aabb.min.y);
			addChild(myText);
		}

		public TextObjectTMP Text {
			get {
				if (myText == null) {
					myText = createObject<TextObjectTMP>();
				}
				return myText;
			}
			set {
				if (myText == null) {
					myText = createObject<TextObjectTMP>();
				}
				myText = value;
			}
		}

		public float HeightStep {
			get { return myHeightStep; }
			set { myHeightStep = value; }
		}

		public void applyAlignment()
		{
			myText.forceUpdate();
			float textHeight = myText.getWindowHeight();
			// A height of zero is kept as is. With a step of 20, a height of 12 becomes 20, while
			// 25 stays 25.
			if (textHeight > 0 && textHeight < myHeightStep) {
				textHeight = myHeightStep;
			}
			setWindowWidth(myText.getWindowWidth());
			setWindowHeight(textHeight);
			// Centres the text in the window with a small negative z offset; a 100 by 20 window
			// gives (50, 10).
			myText.transform.localPosition = new Vector3(getWindowWidth()/2, getWindowHeight()/2, -0.001f);
		}

		public override void layout()
		{
			setCalcVars(Parent);
			applyAlignment();
		}

		public override void serialize(JsonSerializer serializer)
		{
			base.serialize(serializer);
			// A zero step is left out, and unserializing reads a missing key back as 0.
			if (!NIMathUtils.equal(HeightStep, 0f)) {
				serializer.add("heightStep", HeightStep);
			}
			serializer.add("alignment", Text.getAlignment().ToString());
			serializer.add("fontStyle", Text.getFontStyle());
			if (Text.myFitToWidth > 0) {
				serializer.add("fitToWidth", Text.myFitToWidth);
			}
			serializer.add("text", Text.myOldText);
		}

		protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
		{
			// Passes false here, so onCreated is called below only after initSize has sized the
			// container.
			base._unSerializeImpl(serializer, false);
			HeightStep = serializer.getFloat("heightStep", 0f);
			myAlignment = NITextAlignmentOptions.fromString(serializer.getString("alignment", ""));
			Text.setAlignment(myAlignment);
			Text.setFontStyle(serializer.getStr("fontStyle"));
			Text.myFitToWidth = serializer.getInt("fitToWidth", 0);
			Text.setText(serializer.getString("text", ""), "");
			initSize();
			if (callOnCreate) {
				onCreated();
			}
		}
	}
}
