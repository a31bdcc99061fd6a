/*
 * Feeds the shader a cell size plus a ground colour and a shine colour, each split into separate
 * float channels. All eight floats are saved and loaded as JSON under keys that mirror the shader
 * property names, base data first.
 */
using ni.camera.effects;
using UnityEngine;
using ni.serialization;

namespace Behaviours
{
	[ExecuteInEditMode]
	public class WaterShineEffect : BaseCameraEffect {

        /// <summary>
        /// CellSize defaults to 8 within an Inspector range of 0..1000, and code or JSON loads can
        /// set values outside that range.
        /// </summary>
        [Range(0.0f, 1000.0f)]
        public float CellSize = 8.0f;
        /// <summary>
        /// The ground colour is given as three 0..1 channels rather than a Color, defaulting to
        /// 0.6, 0.6, 0.8, and each channel is sent as its own float.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float RedGround = 0.6f;
        [Range(0.0f, 1.0f)]
        public float GreenGround = 0.6f;
        [Range(0.0f, 1.0f)]
        public float BlueGround = 0.8f;
        /// <summary>
        /// The shine channels default to 0.85, 0.9 and 1.0, and AlphaShine at 0.1 is the only alpha
        /// for either colour.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float RedShine = 0.85f;
        [Range(0.0f, 1.0f)]
        public float GreenShine = 0.9f;
        [Range(0.0f, 1.0f)]
        public float BlueShine = 1.0f;
        [Range(0.0f, 1.0f)]
        public float AlphaShine = 0.1f;
        
        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Water/WaterShine");
        }


        public override void updateShader()
        {
            material.SetFloat("_CellSize", CellSize);
            material.SetFloat("_RedGround", RedGround);
            material.SetFloat("_GreenGround", GreenGround);
            material.SetFloat("_BlueGround", BlueGround);
            material.SetFloat("_RedShine", RedShine);
            material.SetFloat("_GreenShine", GreenShine);
            material.SetFloat("_BlueShine", BlueShine);
            material.SetFloat("_AlphaShine", AlphaShine);
        }

		public override void serialize(JsonSerializer dataSerializer)
		{
			base.serialize(dataSerializer);
			dataSerializer.add("_CellSize",CellSize);
			dataSerializer.add("_RedGround",RedGround);
			dataSerializer.add("_GreenGround",GreenGround);
			dataSerializer.add("_BlueGround",BlueGround);
			dataSerializer.add("_RedShine",RedShine);
			dataSerializer.add("_GreenShine",GreenShine);
			dataSerializer.add("_BlueShine",BlueShine);
			dataSerializer.add("_AlphaShine",AlphaShine);
		}
		protected override void _unSerializeImpl(JsonSerializer dataSerializer, bool atConstuct)
		{
			base._unSerializeImpl(dataSerializer, false);
			CellSize = dataSerializer.getFloat("_CellSize",0);
			RedGround = dataSerializer.getFloat("_RedGround",0);
			GreenGround = dataSerializer.getFloat("_GreenGround",0);
			BlueGround = dataSerializer.getFloat("_BlueGround",0);
			RedShine = dataSerializer.getFloat("_RedShine",0);
			GreenShine = dataSerializer.getFloat("_GreenShine",0);
			BlueShine = dataSerializer.getFloat("_BlueShine",0);
			AlphaShine = dataSerializer.getFloat("_AlphaShine",0);
			// onCreated follows only a construct-time load, once all eight fields hold the loaded
			// values.
			if (atConstuct) 
			{
				onCreated ();
			}
		}
	}
}
