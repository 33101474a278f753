/*
 * An image effect that hands two ramp textures and a blend factor to the material's shader and
 * renders the camera image through it. ColorCorrectionController sets the blend factor and decides
 * which instance is enabled.
 */
using System;
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class ColorCorrectionRampLerp : ImageEffectBase
	{			
		public Texture textureRamp1;
		public Texture textureRamp2;
		
		[Range(0f,1f)]
		public float lerpValue = 0f;

		// Called by camera to apply image effect
		void OnRenderImage (RenderTexture source, RenderTexture destination)
		{
			material.SetTexture ("_RampTex0", textureRamp1);
			material.SetTexture ("_RampTex1", textureRamp2);
			material.SetFloat("_LerpVal", lerpValue);
			Graphics.Blit (source, destination, material);
		}
	}
}
