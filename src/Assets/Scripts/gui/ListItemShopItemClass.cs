/*
 * Simple shop entry filled once in Initialise, not on reset: it copies label and price from
 * ListItemDataShopItemClass and sets the icon only when one is given.
 */
using UnityEngine;
using UnityEngine.UI;
using lib;


using lib.locale;
using Facebook.Unity;


public class ListItemShopItemClass : ListItemBaseClass 
{
	[SerializeField]
	private Image _iconImage;
	
	[SerializeField]
	private Text _nameLabel;
	
	[SerializeField]
	private Text _priceLabel;

	public override void Initialise()
	{
		base.Initialise();
		
		if (Data != null)
		{
			ListItemDataShopItemClass data = (ListItemDataShopItemClass)Data;
			
			_nameLabel.text = data.Label;
			_priceLabel.text = data.Price + "";
			
			if (data.Icon != null)
			{
				_iconImage.sprite = data.Icon;
			}
		}
	}
}
