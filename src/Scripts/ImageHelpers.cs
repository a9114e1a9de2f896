/*
 * Composites textures pixel by pixel on the CPU and returns a new texture each time, leaving the
 * inputs unchanged. AlphaBlend lays one image over another using the top pixel's alpha.
 * BasedColouredAlphaBlend paints a flat base colour and tints it with a spot colour wherever one
 * texture has alpha. It then lays a second texture on top and takes the final alpha from a mask's
 * red channel.
 */
using System;
using UnityEngine;

public static class ImageHelpers {

	public static Texture2D AlphaBlend(Texture2D aBottom, Texture2D aTop) {

		if (aBottom.width != aTop.width || aBottom.height != aTop.height) {

			throw new System.InvalidOperationException("AlphaBlend only works with two equal sized images");

		}

		Color32[] c1 = aBottom.GetPixels32();
		Color32[] c2 = aTop.GetPixels32();
		var length = c1.Length;
		var cOut = new Color32[length];

		for (var n = 0; n < length; n++) {

			// Color32 converts to Color in the 0–1 range, so the blend works in floats. The
			// assignment at the end converts the result back to bytes.
			Color cb = c1[n];
			Color ct = c2[n];

			float a = ct.a;
			float invA = 1 - ct.a;
			float outA = a + invA * cb.a;
			// For example, a top alpha of 0.5 over an opaque bottom gives outA = 0.5 + 0.5 × 1 =
			// 1, so the result is an even mix of the two colours.
			Color mixC = (ct * a + cb * cb.a * invA) / outA;
			mixC.a = outA;
			cOut[n] = mixC;

		}

		Texture2D result = new Texture2D(aTop.width, aTop.height);
		result.SetPixels32(cOut);
		result.Apply();

		return result;

	}

	public static Texture2D BasedColouredAlphaBlend(Color baseColour, Color spotColour, Texture2D spotTexture, Texture2D overlayTexture, Texture2D inMaskTexture) {

		if (spotTexture.width != overlayTexture.width || spotTexture.height != overlayTexture.height) {

			throw new System.InvalidOperationException("BasedColouredAlphaBlend only works with two equal sized images");

		}

		Color[] pixels1 = spotTexture.GetPixels();
		Color[] pixels2 = overlayTexture.GetPixels();
		Color[] inMaskPixels = inMaskTexture.GetPixels();


		// Only the spot and overlay sizes are checked, so the loop stops at the shortest of the
		// three arrays, including the mask.
		var length = Mathf.Min(pixels1.Length, pixels2.Length);
		length = Mathf.Min(length, inMaskPixels.Length);
		Color[] outPixels = new Color[length];

		for (var n = 0; n < length; n++) {

			Color outColour = baseColour;
			Color c1 = pixels1[n];
			// Blends from the base colour to the spot colour by the spot alpha. At c1.a = 0.25 the
			// pixel is 25% spot and 75% base.
			outColour = spotColour * c1.a + outColour * (1 - c1.a);

			// Icing goes on top of pattern.
			Color c2 = pixels2[n];
			outColour = c2 * c2.a + outColour * (1 - c2.a);

			// Icing provides the alpha channel.
			outColour.a = inMaskPixels[n].r;

			outPixels[n] = outColour;
		}

		Texture2D result = new Texture2D(overlayTexture.width, overlayTexture.height);
		result.SetPixels(outPixels);
		result.Apply();

		return result;
	}
}
