using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PossibleOffspringsDiagramClass : MonoBehaviour
{
	private const float PARENT_FISH_POSITION_Y = 35;
	
	[SerializeField] protected RectTransform _parentsPanel;
	protected List<GeneticsClass> _parentData;
	[SerializeField] protected Text _parentsLabel;
	protected List<FishAnimationClass> _parentFishList;
	[SerializeField] protected Text _possibleOffspringsLabel;
	protected List<FishAnimationClass> _possibleOffsprings;
	protected List<Image> _tickImageUiList;
	[SerializeField] protected Text _legendTickLabel;
	
	protected List<GeneticsClass> _permutations;
	protected float _timeToNextCreation = 0f;
	protected bool _hasInit = false;
	
	public void SetActive(bool inActive)
	{
		if(_hasInit == false)
		{
			Initialise();
		}
		
		if(inActive == true)
		{
			_permutations = CreateOffspringPermutations();
			for(int i = _permutations.Count - 1; i >= 0; --i)
			{
				_possibleOffsprings[i].transform.parent.gameObject.SetActive(true);
				_tickImageUiList[i].gameObject.SetActive(false);
			}
			HideFish();
			StartCoroutine( UpdateAndShowFish() );
		}
		else
		{
			StopAllCoroutines();
			for(int i = _possibleOffsprings.Count - 1; i >= 0; --i)
			{
				_possibleOffsprings[i].transform.parent.gameObject.SetActive(false);
			}
			HideFish();
		}
	}

	void HideFish()
	{
		for(int i = _parentFishList.Count - 1; i >= 0; --i)
		{
			_parentFishList[i].gameObject.SetActive(false);
		}
		for(int i = _possibleOffsprings.Count - 1; i >= 0; --i)
		{
			_possibleOffsprings[i].gameObject.SetActive(false);
		}
	}
	protected void Initialise()
	{
		_parentsLabel.text = lib.locale.Loc.T("Parents", "IDS_POSSIBLE_OFFSPRING_PARENTS");
        _possibleOffspringsLabel.text = lib.locale.Loc.T("Possible Offspring", "IDS_POSSIBLE_OFFSPRING");
        _legendTickLabel.text = lib.locale.Loc.T("means Koi is in your collection", "IDS_POSSIBLE_OFFSPRING_KOI_IN_COLLECTION");
		
		_parentFishList = new List<FishAnimationClass>();
		_possibleOffsprings = new List<FishAnimationClass>();
		_tickImageUiList = new List<Image>();
		
		FishAnimationClass[] components = GetComponentsInChildren<FishAnimationClass>(true);
		for(int i = 0, max = components.Length; i < max; ++i)
		{
			if (i < 2)
			{
				_parentFishList.Add(components[i]);
			}
			else
			{
				_possibleOffsprings.Add(components[i]);
				_tickImageUiList.Add(components[i].transform.parent.GetComponentInChildren<Image>());
			}
		}
		
		_hasInit = true;
	}
	
	public void SetParentData(string inParent1Data, string inParent2Data)
	{
		_parentData = new List<GeneticsClass>();
		_parentData.Add( GeneticsClass.MakeFromString(inParent1Data) );
		_parentData.Add( GeneticsClass.MakeFromString(inParent2Data) );
		_parentData[0].SVR_xp = "0";
        _parentData[1].SVR_xp = "0";
	}
	
	private List<GeneticsClass> CreateOffspringPermutations()
	{
		List<GeneticsClass> results = new List<GeneticsClass>();
		
		for (int baseColor = 0; baseColor < _parentData.Count; ++baseColor)
		{
			if (baseColor > 0 && _parentData[baseColor].ColourBaseIndex == _parentData[baseColor - 1].ColourBaseIndex) { continue; }		// no possible Offspring with this pattern could be different -> skip!

			for (int spotColor = 0; spotColor < _parentData.Count; ++spotColor)
			{
				if (spotColor > 0 && _parentData[spotColor].ColourSpotIndex == _parentData[spotColor - 1].ColourSpotIndex) { continue; }		// no possible Offspring with this pattern could be different -> skip!

				for (int skin = 0; skin < _parentData.Count; ++skin)
				{
					if (skin > 0 && _parentData[skin].SkinPatternIndex == _parentData[skin - 1].SkinPatternIndex) { continue; }		// no possible Offspring with this pattern could be different -> skip!

					GeneticsClass geneticsClass = new GeneticsClass();

					geneticsClass.InitialiseFromSkin(_parentData[skin].SkinPatternIndex, _parentData[baseColor].ColourBaseIndex, _parentData[spotColor].ColourSpotIndex, 0);
					results.Add(geneticsClass);
				}
			}
		}
		return results;
	}

	private IEnumerator UpdateAndShowFish()
	{
		int parentCount = _parentData.Count;
        for(int i = 0; i < parentCount; i++)
		{	
			FishAnimationClass parentFish = null;
			if( _parentFishList.Count > i && _parentFishList[i] != null )
			{
				parentFish = _parentFishList[i];
				GeneticsClass parent = _parentData[i];
		        parentFish.Initialise(parent.SkinPatternIndex, parent.ColourBaseIndex, parent.ColourSpotIndex, false, false, true);
				parentFish.gameObject.SetActive(true);
				FadeInFish(parentFish);
				parentFish.ForceFinUpdate();
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		//only the offspring can be uncollected
		GameDataClass gameData = GameClass.Obj.GameData;
		int offspringCount = _permutations.Count;
		for (int i = 0; i < offspringCount; ++i)
		{
			GeneticsClass permutation = _permutations[i];
			
			Image tickImage = null;
			FishAnimationClass offspring = null;
			if( _tickImageUiList.Count > i && _tickImageUiList[i] != null )
			{
				tickImage = _tickImageUiList[i].GetComponentInChildren<Image>(true);
				offspring = _possibleOffsprings[i];
		        offspring.Initialise(permutation.SkinPatternIndex, permutation.ColourBaseIndex, permutation.ColourSpotIndex, false, false, true);
				offspring.gameObject.SetActive(true);
				FadeInFish(offspring);
				offspring.ForceFinUpdate();
				
				tickImage.gameObject.SetActive( gameData.HaveFishInCollection(permutation) );
			}
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	protected void FadeInFish(FishAnimationClass inFish)
	{
		const float DURATION = 0.2f;
		Tween tween = new Tween(inFish, DURATION, lib.utils.Common.Transitions.LINEAR, true);
		inFish.alpha = 0f;
		tween.fadeTo(1);
		tween.Activate();
	}
}
