/*
 * Shows one news entry parsed from cached HTML text and sizes the row to fit it. Initialise sets
 * the side paddings from the parent's width. RunTimeReset runs the regex over the item's UrlData,
 * and for a new heading it fills the labels, waits a frame for layout, sums the element heights
 * into _initHeight and hands that to the parent collection. The banner then loads through a
 * URLLoader, and a successful load adds its scaled height. _urlImageState lets a reused row retry
 * a banner that failed or never finished loading.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Text.RegularExpressions;

public class ListItemNewsItemClass : ListItemBaseClass
{
	private enum ImageLoadedState
	{
		None,
		Loading,
		Loaded,
	}

	/// <summary>
	/// Width of the banner column that the padding centers inside a wider parent.
	/// </summary>
	private const float ASPECT_RATIO_16_9_WIDTH = 428.0f;

	[SerializeField]
	protected Text _newsHeadingLabel;
	[SerializeField]
	protected Text _newsDateLabel;
	[SerializeField]
	protected Text _newsBodyLabel;
	[SerializeField]
	protected Image _newsBannerImageLoader;
	[SerializeField]
	protected Image _newsGlowline;
	[SerializeField]
	protected VerticalLayoutGroup _newsBodyLayoutGroup;

	private float _initHeight;
	private ImageLoadedState _urlImageState;
	private string _imageURL;

	public override void Initialise ()
	{
		base.Initialise();
		_urlImageState = ImageLoadedState.None;

		float parentWidth = transform.parent.GetComponent<RectTransform>().rect.width;
		// For example, a parent 600 wide gives (600 - 428) * 0.5 = 86 on each side. A narrower
		// parent clamps this to 0 and gives the body text 21.4 rounded to 21 instead. At exactly
		// 428 the image padding is 0 and the text padding is 21.
		int imagePadding = Mathf.RoundToInt((parentWidth - ASPECT_RATIO_16_9_WIDTH) * 0.5f);

		if (imagePadding < 0) {
			imagePadding = 0;
		}

		int textPadding = parentWidth > ASPECT_RATIO_16_9_WIDTH ? 0 : Mathf.RoundToInt(21.4f);

		GetComponent<VerticalLayoutGroup> ().padding.left = imagePadding;
		GetComponent<VerticalLayoutGroup> ().padding.right = imagePadding;

		_newsBodyLayoutGroup.padding.left = textPadding;
		_newsBodyLayoutGroup.padding.right = textPadding;
	}

	public override void RunTimeReset()
	{
		if (Data != null) {
			ListItemDataNewsClass listItemData = (ListItemDataNewsClass)Data;
			string cachedJSONData = listItemData.UrlData;
			Match regexMatch = _imagePattern.Match(cachedJSONData); 
			// The groups are 1 heading, 2 image url, 3 timestamp and 4 body text, with the whole
			// match making five.
			if (regexMatch.Groups.Count == 5) {
				// The heading text is the change test. If it is unchanged, the row already shows
				// this entry, and only a banner that is neither loading nor loaded is requested
				// again.
				if (_newsHeadingLabel.text != regexMatch.Groups[1].Value) {
					StartCoroutine(SetNewsAndImage(regexMatch));
				}
				else if (_urlImageState == ImageLoadedState.None) {
					if (_imageURL != null) {
						LoadImageUrl(_imageURL);
					}
				}
			}
		}
		else {
			// Null data blanks every label and the banner.
			_newsHeadingLabel.text = null;
			_newsBannerImageLoader.sprite = null;
			_newsDateLabel.text = null;
			_newsBodyLabel.text = null;
		}
	}

	private void UpdateHeight()
	{
		// The accumulated height becomes the row's minimum, then the parent collection re-lays out
		// its rows.
		GetComponent<LayoutElement>().minHeight = _initHeight;
		transform.parent.GetComponent<ListCollectionBaseClass>().AdjustHeight();
	}

	private IEnumerator SetNewsAndImage(Match inNewsMatch)
	{
		_initHeight = _newsHeadingLabel.GetComponent<LayoutElement>().minHeight;
		_initHeight += _newsDateLabel.GetComponent<LayoutElement>().minHeight;
		_initHeight += _newsGlowline.GetComponent<LayoutElement>().minHeight;

		_newsHeadingLabel.text = inNewsMatch.Groups[1].Value;
		// Line breaks are stripped so the timestamp stays on one line.
		_newsDateLabel.text = inNewsMatch.Groups[3].Value.Replace("\n", string.Empty);
		_newsBodyLabel.text = inNewsMatch.Groups[4].Value;

		// Waiting until the end of the frame lets the body label's rect reflect the new text
		// before its height is added.
		yield return new WaitForEndOfFrame();
		_initHeight += _newsBodyLabel.GetComponent<RectTransform>().rect.height;

		UpdateHeight();

		_imageURL = inNewsMatch.Groups[2].Value; 
		LoadImageUrl(_imageURL);
	}

	private void LoadImageUrl(string inUrl)
	{
		_urlImageState = ImageLoadedState.Loading;

		URLLoader URLLoader = URLLoader.Make();
		URLLoader.LoadSucceededEvent += ImageLoadedHandler;
		// A failed load resets the state to None, so the next RunTimeReset tries again.
		URLLoader.LoadFailedEvent += (object sender, System.EventArgs e) => {
			_urlImageState = ImageLoadedState.None;
		};
		URLLoader.Load(inUrl);
	}

	private void ImageLoadedHandler(object sender, System.EventArgs e)
	{
		URLLoader URLLoader = sender as URLLoader;
		if (URLLoader != null && URLLoader.www != null) {
			Texture2D profilePic = URLLoader.www.texture;
			if (profilePic != null) {
				Rect newSizeRect = new Rect (0, 0, profilePic.width, profilePic.height);
				
				_newsBannerImageLoader.sprite = Sprite.Create (profilePic, newSizeRect, Vector2.one * 0.5f);
				
				float width = _newsBannerImageLoader.GetComponent<RectTransform>().rect.width;
				// The banner height keeps the texture's aspect at the banner's width. For example,
				// width 428 with an 856x480 texture gives 240.
				float height = (width / profilePic.width) * profilePic.height;
				_newsBannerImageLoader.GetComponent<LayoutElement>().preferredHeight = height;
				
				_initHeight += height;
				UpdateHeight();
				_urlImageState = ImageLoadedState.Loaded;
			}
			else {
				_urlImageState = ImageLoadedState.None;
			}
		}
		else {
			_urlImageState = ImageLoadedState.None;
		}
	}

	/// <summary>
	/// Singleline lets "." cross line breaks and IgnoreCase ignores tag case. Only image urls on
	/// the listed https hosts are captured as group 2.
	/// </summary>
	private static Regex	_imagePattern = new Regex(@"<span.+>(.+)</span>.+?<img.+(https://(?:www.news-one|www.news-two|code.news-three|test.news-three|news-three|www.news-four).example/(?:[0-9A-Za-z_]+|/|.)+?)(?:'|.)[ ]*/?>.+?<p.+?class=.timestamp.>(.+?)</p>.+?<p.+?class=.bodyText.>(.+?)</p>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
}
