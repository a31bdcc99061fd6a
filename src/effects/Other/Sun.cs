/*
 * Drives the ray shader found by name with a float X, two ray colours and two speeds. updateShader
 * pushes these to the material, and they are saved and restored as JSON, with the colours stored
 * as strings through SerializerHelper.
 */
using ni.camera.effects;
using UnityEngine;
using ni.serialization;

namespace Behaviours
{
	[ExecuteInEditMode]
	public class SunRaysEffect : BaseCameraEffect {

        public float X;
        /// <summary>
        /// Both colours have no initializer and start with all channels at 0 until they are set in
        /// the Inspector or loaded from JSON.
        /// </summary>
        public Color RayColor1;
        public Color RayColor2;
        public float Speed1 = 1.5f;
        public float Speed2 = 1.1f;
        
        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Sun/SunRays");
        }


        public override void updateShader()
        {
            material.SetFloat("_X", X);
            material.SetColor("_RayColor1", RayColor1);
            material.SetColor("_RayColor2", RayColor2);
            material.SetFloat("_Speed1", Speed1);
            material.SetFloat("_Speed2", Speed2);
        }

		public override void serialize(JsonSerializer dataSerializer)
		{
			base.serialize(dataSerializer);
			dataSerializer.add("_X",X);
			dataSerializer.add("_RayColor1",SerializerHelper.stringFromColor(RayColor1));
			dataSerializer.add("_RayColor2",SerializerHelper.stringFromColor(RayColor2));
			dataSerializer.add("_Speed1",Speed1);
			dataSerializer.add("_Speed2",Speed2);
		}
		protected override void _unSerializeImpl(JsonSerializer dataSerializer, bool atConstuct)
		{
			base._unSerializeImpl(dataSerializer, false);
			X = dataSerializer.getFloat("_X",0);
			RayColor1 = SerializerHelper.colorFromString(dataSerializer.getString("_RayColor1"));
			RayColor2 = SerializerHelper.colorFromString(dataSerializer.getString("_RayColor2"));
			Speed1 = dataSerializer.getFloat("_Speed1",0);
			Speed2 = dataSerializer.getFloat("_Speed2",0);
			// onCreated runs only when atConstuct is true, after both colours have been rebuilt
			// from their strings and both speeds have been read.
			if (atConstuct) 
			{
				onCreated ();
			}
		}
	}
}
