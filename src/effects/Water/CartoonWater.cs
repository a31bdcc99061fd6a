/*
 * Sets the water shader's wave speed, scale, falloff, spread, TTT, final alpha and two colours
 * from Inspector fields. The class adds only the shader lookup and updateShader, and defines no
 * JSON overrides of its own.
 */
using ni.camera.effects;
using UnityEngine;
using ni.serialization;

namespace Behaviours
{
	[ExecuteInEditMode]
	public class CartoonWaterEffect : BaseCameraEffect {

        [Range(0.0f, 1000.0f)]
        public float WaveSpeed = 0.85f;
        [Range(0.0f, 1000.0f)]
        public float Scale = 256f;
        [Range(0.0f, 1000.0f)]
        public float Falloff = 64f;
        [Range(0.0f, 1000.0f)]
        public float Spread = 10.0f;
        [Range(0.0f, 1000.0f)]
        public float TTT = 512.0f;

        [Range(0.0f, 1.0f)]
        public float FinalAlpha = 0.2f;

        /// <summary>
        /// Both colours have no initializer, so they start with all channels at 0 until they are
        /// set in the Inspector.
        /// </summary>
        public Color GroundColor;
        public Color ShineColor;

        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Water/CartoonWater");
        }


        public override void updateShader()
        {
            material.SetFloat("_WaveSpeed", WaveSpeed);
            material.SetFloat("_Scale", Scale);
            material.SetFloat("_Fallof", Falloff);
            material.SetFloat("_Spread", Spread);
            material.SetFloat("_TTT", TTT);
            material.SetColor("_GroundColor", GroundColor);
            material.SetColor("_ShineColor", ShineColor);
            material.SetFloat("_FinalAlpha", FinalAlpha);
        }

	}
}
