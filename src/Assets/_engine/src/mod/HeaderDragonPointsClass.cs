/*
 * Header label that shows the dragon point total and redraws when game data raises its dragon
 * points event. Tapping toggles a tooltip whose container is the tooltip text's parent, and the
 * tooltip is hidden when the component is disabled. The event handler is removed on destroy.
 */
using UnityEngine ;
using UnityEngine.UI ;

using System ;

public class HeaderDragonPointsClass : MonoBehaviour {

	[SerializeField] private Text _label ;
	[SerializeField] private Text _tooltipText ;

	public void Initialise() {
		// Removing before adding keeps repeated Initialise calls from subscribing twice. The
		// button listener below follows the same pattern.
		GameClass.Obj.GameData.EVENT_DRAGON_POINTS_UPDATE -= DragonPointsUpdateHandler ;
		GameClass.Obj.GameData.EVENT_DRAGON_POINTS_UPDATE += DragonPointsUpdateHandler ;
		DragonPointsUpdateHandler( this, null ) ;
		
		_tooltipText.text =  lib.locale.Loc.T( "Earn Dragon Points by ascending Koi and completing collections.", "IDS_DRAGON_PTS_DESC" ) ;

		// add show tooltip button
		Button button = GetComponent<Button>();
		button.onClick.RemoveListener( ShowToolTip );
		button.onClick.AddListener( ShowToolTip );
	}
	
	/// <summary>
	/// Writes the label directly. The next update event overwrites it with the game data total.
	/// </summary>
	public void UpdateValue( int inValue ) {
		_label.text = inValue.ToString() ;
	}	

	private void DragonPointsUpdateHandler( object sender, EventArgs e ) {
		_label.text = GameClass.Obj.GameData.DragonPoints.ToString() ;
	}
	
	private void ShowToolTip(){
		GameObject tooltipContainer = _tooltipText.transform.parent.gameObject ;
		tooltipContainer.SetActive( ! tooltipContainer.activeSelf );
	}
	
	public void HideToolTip(){
		GameObject tooltipContainer = _tooltipText.transform.parent.gameObject ;
		tooltipContainer.SetActive( false );
	}
	
	/// <summary>
	/// Hides the tooltip so it is closed when the header is enabled again.
	/// </summary>
	private void OnDisable(){
		HideToolTip();
	}
	
	private void OnDestroy(){
		GameClass.Obj.GameData.EVENT_DRAGON_POINTS_UPDATE -= DragonPointsUpdateHandler ;
	}
} 
