/*
 * Keeps an ordered list of item components under this object and manages their data and fading.
 * When the object also has a VerticalLayoutGroup, it manages their height and scroll position too.
 * Initialise must run first, because AddItem, Count and GetItem use _itemList with no null check;
 * it collects existing child items only once. Height counts only items that hold data, so clearing
 * data shrinks the list at the next AdjustHeight.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ListCollectionBaseClass : EasyMonoBehaviour {
	protected List<ListItemBaseClass> _itemList;
	
	bool _isVerticalCollection;
	float _screenHeight;
	
	public virtual void Initialise() {
		if(_itemList == null) {
			_itemList = new List<ListItemBaseClass>();
			ListItemBaseClass[] items = GetComponentsInChildren<ListItemBaseClass>(true);
			foreach(ListItemBaseClass item in items) {
				_itemList.Add(item);
			}
			// Only a VerticalLayoutGroup marks the list as vertical; the rect height read here is
			// the visible area that ScrollToBottom compares against.
			_isVerticalCollection = (GetComponent<VerticalLayoutGroup>() != null);
			if(_isVerticalCollection) {
				_screenHeight = GetComponent<RectTransform>().rect.height;
			}
		}
	}
	private void ClearAllData() {
		if(_itemList != null) {
			for(int i = _itemList.Count - 1; i >= 0; i--) {
				_itemList[i].Data = null;
			}
		}
	}
	/// <summary>
	/// Destroys every item's GameObject and leaves an empty list; it does nothing if Initialise
	/// never ran.
	/// </summary>
	public void RunTimeReset() {
		if(_itemList != null) {
			for(int i = _itemList.Count-1; i >= 0; i--) {
				GameObject.Destroy(_itemList[i].gameObject);
			}
			_itemList.Clear();
			_itemList = null;
			_itemList = new List<ListItemBaseClass>();
		}
	}
	
	// Add Items
	public void AddItem(ListItemBaseClass inItem, bool inScrollToBottom = false, bool inSetHeight = true) {
		_itemList.Add(inItem);
		if(inItem.isActiveAndEnabled) {
			inItem.FadeIn();
		}
		if(_isVerticalCollection) {
			if(inSetHeight) {
				AdjustHeight();
			}
			if(inScrollToBottom) {
				ScrollToBottom();
			}				
		}
	}
	public void AddList(List<ListItemBaseClass> inItemList) {
		_itemList.AddRange(inItemList);
	}
	
	// Remove Items
	public void ReplaceData(int inIndex, ListItemDataBaseClass inData) {
		if(inIndex < _itemList.Count) {
			// Existing data is set to null before the new data, so the item's Data setter always
			// sees a clear first; an index past the end is ignored.
			if(_itemList[inIndex].Data != null) {
				_itemList[inIndex].Data = null;
			}
			_itemList[inIndex].Data = inData;
		}
	}
	public void RemoveItem(ListItemBaseClass inItem) {
		bool success = _itemList.Remove(inItem);
	}
	
	public virtual void AdjustHeight() {
		if(_isVerticalCollection) {
			Vector2 sizeDelta = GetComponent<RectTransform>().sizeDelta;
			int numItems = NumItemsWithData;
			// Height is spacing times the number of items with data, plus the LayoutElement
			// minHeight of each of the first that many entries. For example, 3 items of 100 with
			// spacing 10 give 330. This relies on items with data sitting at the front of the
			// list.
			sizeDelta.y = ((numItems) * GetComponent<VerticalLayoutGroup>().spacing);
			for(int i = numItems-1; i >= 0; i--) {
				sizeDelta.y += _itemList[i].GetComponent<LayoutElement>().minHeight;
			}
			GetComponent<RectTransform>().sizeDelta = sizeDelta;
		}
	}
	public void SetHeightToNonScrollable() {
		if(_isVerticalCollection) {
			Vector2 sizeDelta = GetComponent<RectTransform>().sizeDelta;
			sizeDelta.y = 0;
			GetComponent<RectTransform>().sizeDelta = sizeDelta;
		}
	}
	private void ScrollToTop() {
		Vector3 position = GetComponent<RectTransform>().anchoredPosition3D;
		position.y = 0;
		GetComponent<RectTransform>().anchoredPosition3D = position;
	}
	private void ScrollToBottom() {
		float y = GetComponent<RectTransform>().sizeDelta.y;
		// Scrolls only when content is taller than the view: content of 1200 in a view of 800
		// moves the anchored position up by 400 and sets x and z to zero.
		if(y > _screenHeight) {
			float difference = (y - _screenHeight);
			GetComponent<RectTransform>().anchoredPosition3D = Vector3.up * difference;
		}
	}
	protected virtual void OnDisable() {
		// When the component itself is disabled, enabled is already false. So this runs only when
		// the GameObject is deactivated while the component stays enabled.
		if(enabled) {
			ClearAllData();
			if(_isVerticalCollection) {
				ScrollToTop();
			}
		}
	}
	
	public virtual void ShowList(float inDelayTime = 0f) {
		if(_itemList != null) {
            int count = _itemList.Count;
			for(int i = 0; i < count; i++) {
				// Each item fades in one step later than the one before: a delay of 0.1 shows
				// items at 0.1, 0.2 and 0.3 seconds. The index is checked again after the wait.
				StartCoroutine(ShowItemAfterDelay(i, inDelayTime * (i+1)));
			}
		}
	}
	public void HideListAndClearData() {
		if(_itemList != null && _itemList.Count > 0) {
			// Items stay in the list; they are only hidden, made non-interactive and emptied of
			// data.
			for(int i = _itemList.Count-1; i >= 0; i--) {
				_itemList[i].StopFading();
				_itemList[i].alpha = 0;
				_itemList[i].GetComponent<CanvasGroup>().interactable = false;
				_itemList[i].Data = null;
			}
		}
	}
	public void ShowItem(int inIndex) {
		if(inIndex >= 0 && _itemList != null && inIndex < _itemList.Count) {
			_itemList[inIndex].FadeIn();
			this.AdjustHeight();
		}
	}
	private IEnumerator ShowItemAfterDelay(int inIndex, float inDelayTime) {
		yield return new WaitForSeconds(inDelayTime);
		if(inIndex < _itemList.Count) {
			_itemList[inIndex].FadeIn();
		} else {
			yield return null;
		}
	}
	public ListItemBaseClass GetItem(int inIndex) {
		ListItemBaseClass item = null;
		if(inIndex >= 0 && _itemList.Count > inIndex) {
			item = _itemList[inIndex];
		} else {
			// An out-of-range index is reported through HandleError and null is returned.
			GameClass.HandleError("[ListCollectionBaseClss.GetItem()] Attempting to grab negative Index or it is out of range. Index="+inIndex+", Count="+_itemList.Count, true);
		}
		return item;
	}
	public int GetIndex(ListItemBaseClass inItem) {
		int index = -1;
		if(_itemList.Contains(inItem)) {
			index = _itemList.IndexOf(inItem);
		}
		return index;
	}
	public int Count { get { return _itemList.Count; } }
	public int NumItemsWithData {
		get {
			int numItemsWithData = 0;
			for(int i = _itemList.Count-1; i >= 0; i--) {
				if(_itemList[i].Data != null) {
					numItemsWithData++;
				}
			}
			return numItemsWithData;
		}
	}
}
