/*
 * Drives the water surface shader with a scroll value and a wave speed, frequency and amplitude.
 * The shader is found by name, updateShader copies the values into the material, and they are kept
 * under matching JSON keys.
 */
using ni.camera.effects;
using UnityEngine;
using ni.serialization;

namespace Behaviours
{
	[ExecuteInEditMode]
	public class WaterSurfaceEffect : BaseCameraEffect {

        /// <summary>
        /// ScrollX alone allows negative values, with a -10..10 Inspector range, while the other
        /// three ranges start at 0.
        /// </summary>
        [Range(-10.0f, 10.0f)]
        public float ScrollX;
        [Range(0.0f,100.0f)]
        public float WaveSpeed = 10.0f;
        [Range(0.0f,100.0f)]
        public float FrequencyX = 34.0f;
        /// <summary>
        /// The amplitude defaults to 0.005 while its slider spans 0..100, so the default sits at
        /// the very bottom of the slider.
        /// </summary>
        [Range(0.0f,100.0f)]
        public float AmplitudeX = 0.005f;
        
        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Water/WaterSurface");
        }


        public override void updateShader()
        {
            material.SetFloat("_ScrollX", ScrollX);
            material.SetFloat("_WaveSpeed", WaveSpeed);
            material.SetFloat("_FrequencyX", FrequencyX);
            material.SetFloat("_AmplitudeX", AmplitudeX);
        }

		public override void serialize(JsonSerializer dataSerializer)
		{
			base.serialize(dataSerializer);
            dataSerializer.add("_ScrollX", ScrollX);
            dataSerializer.add("_WaveSpeed", WaveSpeed);
            dataSerializer.add("_FrequencyX", FrequencyX);
            dataSerializer.add("_AmplitudeX", AmplitudeX);
        }
		protected override void _unSerializeImpl(JsonSerializer dataSerializer, bool atConstuct)
		{
			base._unSerializeImpl(dataSerializer, false);
			ScrollX = dataSerializer.getFloat("_ScrollX",0);
            WaveSpeed = dataSerializer.getFloat("_WaveSpeed",0);
            FrequencyX = dataSerializer.getFloat("_FrequencyX",0);
            AmplitudeX = dataSerializer.getFloat("_AmplitudeX",0);
			// onCreated runs only for a construct-time load, after all four fields have been
			// restored.
			if (atConstuct) 
			{
				onCreated ();
			}
		}
	}
}
