using AssetBundles;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using lib.locale;

public class ListItemFriendBaseClass : ListItemBaseClass
{
	/***************************/
	[SerializeField] protected Image _friendImage = null;
	[SerializeField] protected Text _friendNameLabel = null;
	[SerializeField] protected Button _actionButton = null;
	[SerializeField] protected Text _actionButtonText = null;

	/***************************/
	public override void Initialise()
	{
		base.Initialise();

		_actionButton.onClick.AddListener(GameController.Obj.GenericButtonClickHandler);
	}

	/***************************/
	virtual public void ActionButtonHandler()
	{
	}

	/***************************/
	virtual public void UpdateNameAndImage()
	{
		ListItemDataFriendClass lData = (ListItemDataFriendClass)Data;

		SetImage(lData.ImageUrl, lData.ProfileSprite);

		_friendNameLabel.text = !string.IsNullOrEmpty(lData.Name) ? lData.Name : Loc.T("A friend", "IDS_A_FRIEND");
	}

	/***************************/
	protected void SetImage(string inImageUrl, Sprite inSprite = null)
	{
		if (string.IsNullOrEmpty(inImageUrl) == false && Application.internetReachability != NetworkReachability.NotReachable)
		{
			StartCoroutine(LoadProfilePic(inImageUrl));
		}
		else
		{
			if (inSprite == null)
			{
				inSprite = AssetBundleManager.LoadSprite("zkassets", "profileImgDefault");
			}

			_friendImage.sprite = inSprite;
		}
	}

	/***************************/
	private IEnumerator LoadProfilePic(string inUrl)
	{
		WWW lDownLoadWWW = new WWW(inUrl);
		yield return lDownLoadWWW;

		Texture2D lProfileImage = lDownLoadWWW.texture;
		_friendImage.sprite = Sprite.Create(lProfileImage, new Rect(0, 0, lProfileImage.width, lProfileImage.height), new Vector2(0.5f, 0.5f));
	}

	/***************************/
	protected override void OnDisable()
	{
		if (this.enabled == true)
		{
			StopAllCoroutines();
		}
		base.OnDisable();
	}

	/***************************/
	public override void FadeIn()
	{
		base.FadeIn();
		if (_friendNameLabel != null)
		{
			_friendNameLabel.TruncateTextToAccomodateLengthWithFiller("...");
		}
	}
}
