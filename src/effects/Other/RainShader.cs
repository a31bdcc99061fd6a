/*
 * Attaches the shader it finds by name and has no parameters of its own. updateShader sets
 * nothing, serialization stores only what the base stores, and onCreated follows a load at
 * construction time.
 */
using ni.camera.effects;
using UnityEngine;
using ni.serialization;

namespace Behaviours
{
	[ExecuteInEditMode]
	public class RainEffect : BaseCameraEffect {

        
        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Other/RainShader");
        }


        public override void updateShader()
        {

        }

		public override void serialize(JsonSerializer dataSerializer)
		{
			base.serialize(dataSerializer);
		}
		protected override void _unSerializeImpl(JsonSerializer dataSerializer, bool atConstuct)
		{
			base._unSerializeImpl(dataSerializer, false);
			if (atConstuct) 
			{
				onCreated ();
			}
		}
	}
}
