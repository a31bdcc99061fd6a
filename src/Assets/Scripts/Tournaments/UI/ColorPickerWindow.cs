/*
 * Builds a color picker from the Prefabs/ColorPicker prefab under the UI canvas and fills its
 * ColorField input with the given color as text. Every edit of that field is parsed back into a
 * Color and reported through the callback. Clicking the title's ColorImage destroys the picker
 * instance, and the returned PrefabObject lets the caller keep or remove it.
 */
using App.Trees;
using ni.game.based;
using ni.serialization;
using ni.ui.std;
using ni.utils.str;
using UnityEngine;
using UnityEngine.UI;

namespace ni.ui
{
	public static class ColorPickerWindow
	{
		public static PrefabObject create(Color color, Callbacks.ColorChangedDelegate onColorChanged)
		{
			PrefabObject prefabObject = BaseObject.createObject<PrefabObject>(null, true);
			prefabObject.myResPath = Str.create("Prefabs/ColorPicker");
			prefabObject.createPrefab();
			prefabObject.transform.parent = UIHelper.getOrCreateCanvas().transform;
			prefabObject.transform.localPosition = new Vector3(0f, 0f, 0f);
			Application.TransformUtils.GetComponent<ClickAction>(Application.TransformUtils.FindChild(Application.TransformUtils.FindChild(prefabObject.transform, "TitleContainer").transform, "ColorImage")).addClickDelegate(delegate
			{
				prefabObject.destroyPrefabInstance();
			});
			Transform transform = Application.TransformUtils.FindChild(prefabObject.transform, "ColorField");
			InputField inputField = transform.GetComponent<InputField>();
			// The listener is added before the initial text is set, and Unity's InputField raises
			// onValueChanged when text is assigned, so the callback also fires once with the
			// starting color.
			inputField.onValueChanged.AddListener(delegate(string ev)
			{
				if (onColorChanged != null)
				{
					Color color2 = SerializerHelper.colorFromString(inputField.text);
					onColorChanged(color2);
				}
			});
			ColorFieldView colorFieldView = transform.GetComponent<ColorFieldView>();
			string text = SerializerHelper.stringFromColor(color);
			inputField.text = text;
			colorFieldView.SetText(text);
			return prefabObject;
		}
	}
}
