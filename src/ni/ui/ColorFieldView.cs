using ni.serialization;
using UnityEngine;
using UnityEngine.UI;

namespace ni.ui
{
    /// <summary>
    /// The colour field of the ColorPicker prefab (beside its InputField): shows the colour its text names
    /// (as SerializerHelper.stringFromColor writes it) by tinting the field's own graphic.
    /// </summary>
    public class ColorFieldView : MonoBehaviour
    {
        public void SetText(string text)
        {
            Graphic graphic = GetComponent<Graphic>();
            if (graphic != null)
            {
                graphic.color = SerializerHelper.colorFromString(text);
            }
        }
    }
}
