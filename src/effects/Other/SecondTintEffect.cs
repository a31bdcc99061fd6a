/*
 * Sends a tint colour and an intensity to the shader found by name, and saves both as JSON, with
 * the colour stored as a string through SerializerHelper.
 */
using ni.camera.effects;
using UnityEngine;
using ni.serialization;

namespace Behaviours
{
	[ExecuteInEditMode]
	public class SecondTintEffect : BaseCameraEffect {

        public Color Tint;
        public float Intensity = 0.1f;

        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Other/TintShader2");
        }


        public override void updateShader()
        {
            material.SetColor("_Tint", Tint);
            material.SetFloat("_Intensity", Intensity);
        }

		public override void serialize(JsonSerializer dataSerializer)
		{
			base.serialize(dataSerializer);
			dataSerializer.add("_Tint",SerializerHelper.stringFromColor(Tint));
			dataSerializer.add ("_Intensity", Intensity);
		}
		protected override void _unSerializeImpl(JsonSerializer dataSerializer, bool atConstuct)
		{
			base._unSerializeImpl(dataSerializer, false);
			Tint = SerializerHelper.colorFromString(dataSerializer.getString("_Tint"));
			// The key matches the one serialize writes, so a saved intensity such as the default
			// 0.1 comes back as 0.1 before onCreated can run.
			Intensity = dataSerializer.getFloat ("_Intensity");
			if (atConstuct) 
			{
				onCreated ();
			}
		}
	}
}
