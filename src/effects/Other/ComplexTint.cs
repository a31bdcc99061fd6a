/*
 * Passes a stencil ID and a tint colour to the shader found by name, and keeps both as JSON, with
 * the colour stored as a string.
 */
using ni.camera.effects;
using UnityEngine;
using ni.serialization;

namespace Behaviours
{
	[ExecuteInEditMode]
	public class ComplexTintEffect : BaseCameraEffect {

        /// <summary>
        /// StencilID is a float, sent with SetFloat and saved with the float reader and writer.
        /// Small whole IDs such as 1 or 2 survive that round trip exactly.
        /// </summary>
        public float StencilID;
        public Color Color;
        
        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Other/ComplexTint");
        }


        public override void updateShader()
        {
            material.SetFloat("_StencilID", StencilID);
            material.SetColor("_Color", Color);
        }

		public override void serialize(JsonSerializer dataSerializer)
		{
			base.serialize(dataSerializer);
			dataSerializer.add("_StencilID",StencilID);
			dataSerializer.add("_Color",SerializerHelper.stringFromColor(Color));
		}
		protected override void _unSerializeImpl(JsonSerializer dataSerializer, bool atConstuct)
		{
			base._unSerializeImpl(dataSerializer, false);
			StencilID = dataSerializer.getFloat("_StencilID",0);
			Color = SerializerHelper.colorFromString(dataSerializer.getString("_Color"));
			if (atConstuct) 
			{
				onCreated ();
			}
		}
	}
}
