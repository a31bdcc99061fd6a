/*
 * Feeds a shader with nine floats and one colour and saves and restores them as JSON.
 * updateOnAwake finds the shader by name, and updateShader pushes every field into the material.
 * serialize and _unSerializeImpl use the same keys in the same order, with the base data first.
 */
using ni.camera.effects;
using UnityEngine;
using ni.serialization;

namespace Behaviours
{
	[ExecuteInEditMode]
	public class CloudsEffect : BaseCameraEffect {

        public float Amount = 0.9f;
        public float Cloudiness = 1.0f;
        public float Direction = 0.0f;
        public float Transparancy = 0.25f;
        public float Switch0 = 0.0f;
        public float Switch1 = 0.0f;
        public float Switch2 = 0.0f;
        public float SwitchColor = 0.0f;
        /// <summary>
        /// Color has no initializer, so a newly added component starts at all four channels 0,
        /// transparent black, until it is set in the Inspector or loaded.
        /// </summary>
        public Color Color;
        public float Speed = 0.001f;
        
        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Clouds/Clouds");
        }


        public override void updateShader()
        {
            // Each key must match a property name in the shader, or the value set here never
            // reaches that shader property.
            material.SetFloat("_Amount", Amount);
            material.SetFloat("_Cloudiness", Cloudiness);
            material.SetFloat("_Direction", Direction);
            material.SetFloat("_Transparancy", Transparancy);
            material.SetFloat("_Switch0", Switch0);
            material.SetFloat("_Switch1", Switch1);
            material.SetFloat("_Switch2", Switch2);
            material.SetFloat("_SwitchColor", SwitchColor);
            material.SetColor("_Color", Color);
            material.SetFloat("_Speed", Speed);
        }

		public override void serialize(JsonSerializer dataSerializer)
		{
			base.serialize(dataSerializer);
			dataSerializer.add("_Amount",Amount);
			dataSerializer.add("_Cloudiness",Cloudiness);
			dataSerializer.add("_Direction",Direction);
			dataSerializer.add("_Transparancy",Transparancy);
			dataSerializer.add("_Switch0",Switch0);
			dataSerializer.add("_Switch1",Switch1);
			dataSerializer.add("_Switch2",Switch2);
			dataSerializer.add("_SwitchColor",SwitchColor);
			// The colour is stored as a string through SerializerHelper, and _unSerializeImpl
			// reads it back with colorFromString under the same key.
			dataSerializer.add("_Color",SerializerHelper.stringFromColor(Color));
			dataSerializer.add("_Speed",Speed);
		}
		protected override void _unSerializeImpl(JsonSerializer dataSerializer, bool atConstuct)
		{
			// The construct flag is withheld from the base, which leaves the onCreated call at the
			// end of this method to run after all ten fields are set.
			base._unSerializeImpl(dataSerializer, false);
			Amount = dataSerializer.getFloat("_Amount",0);
			Cloudiness = dataSerializer.getFloat("_Cloudiness",0);
			Direction = dataSerializer.getFloat("_Direction",0);
			Transparancy = dataSerializer.getFloat("_Transparancy",0);
			Switch0 = dataSerializer.getFloat("_Switch0",0);
			Switch1 = dataSerializer.getFloat("_Switch1",0);
			Switch2 = dataSerializer.getFloat("_Switch2",0);
			SwitchColor = dataSerializer.getFloat("_SwitchColor",0);
			Color = SerializerHelper.colorFromString(dataSerializer.getString("_Color"));
			Speed = dataSerializer.getFloat("_Speed",0);
			if (atConstuct) 
			{
				onCreated ();
			}
		}
	}
}
