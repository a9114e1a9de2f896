/*
 * Shortens a UI Text so its content fits the rect width and ends with the given filler. It forces
 * a canvas update so the rect size is current, measures with the Text's cached generator, and
 * leaves the text unchanged when empty or already fitting.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class TextBoxExtensions
{
	public static void TruncateTextToAccomodateLengthWithFiller(this Text inTextBox, string inFillerString)
	{
		if (string.IsNullOrEmpty(inTextBox.text))
		{
			return;
		}

		Canvas.ForceUpdateCanvases ();

		string wholeString = inTextBox.text;
		RectTransform rectTransform = inTextBox.GetComponent<RectTransform> ();
		TextGenerator textGen = inTextBox.cachedTextGenerator;
		TextGenerationSettings settings = inTextBox.GetGenerationSettings(rectTransform.rect.size);
			
		float wholeStringPixelLength = textGen.GetPreferredWidth (wholeString, settings);
		float allowablePixelSize = rectTransform.rect.width * inTextBox.pixelsPerUnit;

		//If the string is short enough -> no-op.
		if (wholeStringPixelLength < allowablePixelSize)
		{
			return;
		}

		//Add each letter to the string until it becomes too long -> truncate.
		var smallerString = new StringBuilder(wholeString);
		var smallerStringWithFiller = new StringBuilder(string.Empty);
		// Tries prefixes of growing length plus the filler; at the first length n above zero that
		// is too wide, it keeps n-1 characters. If "Hell" plus filler overflows, the result is
		// "Hel" plus filler. If no prefix overflows, the last one tried is kept, which is all but
		// the final character.
		for (int numCharactersIncluded = 0; numCharactersIncluded < smallerString.Length; numCharactersIncluded++)
		{
			smallerStringWithFiller = new StringBuilder(smallerString.ToString (0, numCharactersIncluded));
			smallerStringWithFiller.Append (inFillerString);
			float stringLength = textGen.GetPreferredWidth (smallerStringWithFiller.ToString(), settings);
			if (stringLength > allowablePixelSize && numCharactersIncluded > 0)
			{
				smallerStringWithFiller = new StringBuilder(smallerString.ToString(0, numCharactersIncluded - 1));
				smallerStringWithFiller.Append (inFillerString);
				break;
			}
		}
			
		inTextBox.text = smallerStringWithFiller.ToString ();
	}
}
