/*
 * Drives a blur shader from five tunable floats and keeps them through a JSON round trip.
 * updateOnAwake looks the shader up. updateShader copies each field into the material under the
 * same underscore key that serialize writes and _unSerializeImpl reads back, so a saved setup
 * restores the same shader input.
 */
using ni.camera.effects;
using UnityEngine;
using ni.serialization;

namespace Behaviours
{
	[ExecuteInEditMode]
	public class GaussianBlurEffect : BaseCameraEffect {

        /// <summary>
        /// Range only shapes the Inspector slider, so values set from code or restored from JSON
        /// are not clamped to 0..30.
        /// </summary>
        [Range(0.0f, 30.0f)]
        public float Radius = 15.0f;
        public float Resolution = 800.0f;
        [Range(0.0f, 100.0f)]
        public float HorizontalStep = 0.5f;
        [Range(0.0f, 100.0f)]
        public float VerticalStep = 0.5f;
        [Range(0.0f, 2.0f )]
        public float Brightness = 1.0f;

        public override void updateOnAwake()
        {
            // Shader.Find returns null when no shader with this name is loaded or included in the
            // build.
            shader = Shader.Find("VellaLio/Blur/GaussianBlur");
        }


        public override void updateShader()
        {
            material.SetFloat("_Radius", Radius);
            material.SetFloat("_Resolution", Resolution);
            material.SetFloat("_HorizontalStep", HorizontalStep);
            material.SetFloat("_VerticalStep", VerticalStep);
            material.SetFloat("_Brightness", Brightness);
        }

		public override void serialize(JsonSerializer dataSerializer)
		{
			base.serialize(dataSerializer);
			dataSerializer.add("_Radius",Radius);
			dataSerializer.add("_Resolution",Resolution);
			dataSerializer.add("_HorizontalStep",HorizontalStep);
			dataSerializer.add("_VerticalStep",VerticalStep);
			dataSerializer.add("_Brightness",Brightness);
		}
		protected override void _unSerializeImpl(JsonSerializer dataSerializer, bool atConstuct)
		{
			base._unSerializeImpl(dataSerializer, false);
			Radius = dataSerializer.getFloat("_Radius",0);
			Resolution = dataSerializer.getFloat("_Resolution",0);
			HorizontalStep = dataSerializer.getFloat("_HorizontalStep",0);
			VerticalStep = dataSerializer.getFloat("_VerticalStep",0);
			Brightness = dataSerializer.getFloat("_Brightness",0);
			// This runs only after every field above has been restored, so onCreated sees the
			// loaded values rather than the defaults.
			if (atConstuct) 
			{
				onCreated ();
			}
		}
	}
}
