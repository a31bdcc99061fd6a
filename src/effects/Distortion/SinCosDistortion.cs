/*
 * Holds five floats for the distortion shader that updateOnAwake finds by name. updateShader sends
 * the floats to the material, and serialize and _unSerializeImpl keep them under matching keys,
 * calling onCreated only when restoring at construction time.
 */
using ni.camera.effects;
using UnityEngine;
using ni.serialization;

namespace Behaviours
{
	[ExecuteInEditMode]
	public class SinCosDistortionEffect : BaseCameraEffect {

        /// <summary>
        /// AX and AY default to 25 and BX and BY to 0.01. The material receives them unchanged,
        /// with no scaling done here.
        /// </summary>
        public float AX = 25.0f;
        public float AY = 25.0f;
        public float BX = 0.01f;
        public float BY = 0.01f;
        public float TimeScale = 1.0f;
        
        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Distortion/SinCosDistortion");
        }


        public override void updateShader()
        {
            material.SetFloat("_AX", AX);
            material.SetFloat("_AY", AY);
            material.SetFloat("_BX", BX);
            material.SetFloat("_BY", BY);
            material.SetFloat("_TimeScale", TimeScale);
        }

		public override void serialize(JsonSerializer dataSerializer)
		{
			base.serialize(dataSerializer);
			dataSerializer.add("_AX",AX);
			dataSerializer.add("_AY",AY);
			dataSerializer.add("_BX",BX);
			dataSerializer.add("_BY",BY);
			dataSerializer.add("_TimeScale",TimeScale);
		}
		protected override void _unSerializeImpl(JsonSerializer dataSerializer, bool atConstuct)
		{
			// Base state is restored before these fields, which matches serialize, since it also
			// writes the base data first.
			base._unSerializeImpl(dataSerializer, false);
			AX = dataSerializer.getFloat("_AX",0);
			AY = dataSerializer.getFloat("_AY",0);
			BX = dataSerializer.getFloat("_BX",0);
			BY = dataSerializer.getFloat("_BY",0);
			TimeScale = dataSerializer.getFloat("_TimeScale",0);
			if (atConstuct) 
			{
				onCreated ();
			}
		}
	}
}
