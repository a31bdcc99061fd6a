/*
 * Exposes five floats for the shader that updateOnAwake finds by name. updateShader copies the
 * floats into the material, and serialize and _unSerializeImpl write and read them as JSON under
 * keys that mirror the shader property names, base data first.
 */
using ni.camera.effects;
using UnityEngine;
using ni.serialization;

namespace Behaviours
{
	[ExecuteInEditMode]
	public class GhostEffect : BaseCameraEffect {

        /// <summary>
        /// Iterations is a float, so fractional values such as 10.5 pass to the shader unchanged,
        /// and nothing here rounds them.
        /// </summary>
        public float Iterations = 10.0f;
        public float Radius = 0.01f;
        public float TimeScale = 0.1f;
        public float ShadowBrightness = 500.0f;
        public float Brightness = 0.5f;
        
        
        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Other/GhostShader");
        }


        public override void updateShader()
        {
            material.SetFloat("_Iterations", Iterations);
            material.SetFloat("_Radius", Radius);
            material.SetFloat("_TimeScale", TimeScale);
            material.SetFloat("_ShadowBrightness", ShadowBrightness);
            material.SetFloat("_Brightness", Brightness);
        }

		public override void serialize(JsonSerializer dataSerializer)
		{
			base.serialize(dataSerializer);
			dataSerializer.add("_Iterations",Iterations);
			dataSerializer.add("_Radius",Radius);
			dataSerializer.add("_TimeScale",TimeScale);
			dataSerializer.add("_ShadowBrightness",ShadowBrightness);
			dataSerializer.add("_Brightness",Brightness);
		}
		protected override void _unSerializeImpl(JsonSerializer dataSerializer, bool atConstuct)
		{
			base._unSerializeImpl(dataSerializer, false);
            Iterations = dataSerializer.getFloat("_Iterations",0);
            Radius = dataSerializer.getFloat("_Radius",0);
            TimeScale = dataSerializer.getFloat("_TimeScale",0);
            ShadowBrightness = dataSerializer.getFloat("_ShadowBrightness",0);
            Brightness = dataSerializer.getFloat("_Brightness",0);
			// The fields are read with the same keys that serialize writes, so saving and then
			// loading restores all five values before onCreated runs.
			if (atConstuct) 
			{
				onCreated ();
			}
		}
	}
}
