/*
 * Sends a 0..1 range and a four-component adjust vector to the shader found by name. serialize and
 * _unSerializeImpl save and restore the two range bounds as JSON.
 */
using ni.camera.effects;
using UnityEngine;
using ni.serialization;

namespace Behaviours
{
	[ExecuteInEditMode]
	public class HsbaEffect : BaseCameraEffect {

        [Range(0.0f,1.0f)]
        public float HslRangeMin;
        [Range(0.0f,1.0f)]
        public float HslRangeMax = 1;
        /// <summary>
        /// The default has w set to 1 and x, y and z at 0, and updateShader sends all four
        /// components as one vector.
        /// </summary>
        public Vector4 HslaAdjust = new Vector4 (0,0,0, 1);

        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Other/HSBA");
        }


        public override void updateShader()
        {
            // Min defaults to 0 and max to 1, so the whole 0..1 range is passed unless it is
            // narrowed in the Inspector.
            material.SetFloat ("_HSLRangeMin", HslRangeMin);
            material.SetFloat("_HSLRangeMax", HslRangeMax);
            material.SetVector("_HSLAAdjust", HslaAdjust);
        }

		public override void serialize(JsonSerializer dataSerializer)
		{
			base.serialize(dataSerializer);
			dataSerializer.add("_HSLRangeMin",HslRangeMin);
			dataSerializer.add("_HSLRangeMax",HslRangeMax);
		}
		protected override void _unSerializeImpl(JsonSerializer dataSerializer, bool atConstuct)
		{
			base._unSerializeImpl(dataSerializer, false);
			HslRangeMin = dataSerializer.getFloat("_HSLRangeMin",0);
			HslRangeMax = dataSerializer.getFloat("_HSLRangeMax",0);
			if (atConstuct) 
			{
				onCreated ();
			}
		}
	}
}
