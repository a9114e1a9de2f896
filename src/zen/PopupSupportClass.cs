/*
 * Shows the player's support conversation and sends new messages. Show subscribes to the
 * support-history response and requests it, and StartHide unsubscribes, so the handler reacts only
 * while the popup is up. The handler fills in the saved email if the field is blank and enables
 * sending. It then builds the log from Base64-decoded messages up to a character limit and scrolls
 * to the bottom. Sending appends the message to the log locally, and Update manages both fields'
 * placeholders each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using lib.locale;

/// <summary>
/// Popup support class is responsible for sending client live ops.
/// This class will communicate with ServerClass to get server support messages, create
/// support ticket and send customer ticket messages as well as player email.
/// </summary>
public class PopupSupportClass : PopupBaseClass {
	
#region Inspector variables
	[SerializeField]
	private InputField _email = null;
	
	[SerializeField]
	private Text _emailPlaceHolder = null;
	
	[SerializeField]
	private InputField _input = null;
	
	[SerializeField]
	private Text _inputPlaceHolder = null;
	
	[SerializeField]
	private Text _log = null;
	
	[SerializeField]
	private Button _sendButton = null;

	[SerializeField]
	protected Text _emailLabel = null;
	
	[SerializeField]
	private Text _buildInfoWarningLabel = null;

	[SerializeField]
	private Button _buildInfoButton = null;

	[SerializeField]
	private Text _buildInfoButtonText = null;
#endregion

#region Member variables
	/// <summary>
	/// Set once a blank, unfocused field has been cleared and its placeholder shown, so Update does
	/// this once per loss of focus rather than every frame.
	/// </summary>
	private bool _emailReset;
	private bool _inputReset;
	/// <summary>
	/// Upper bound on the decoded characters of history placed in the log.
	/// </summary>
	private const int TEXT_LENGTH_LIMIT = 12000;
#endregion
	
#region Unity and Initialisation
	protected override void Initialise() {
		_title.text = lib.locale.Loc.T("Support", "IDS_SUPPORT_TITLE", new string[0]);

		base.Initialise();

		_emailLabel.text = lib.locale.Loc.T("Email:", "IDS_SUPPORT_EMAIL", new string[0]);
		_log.text = lib.locale.Loc.T("Loading...", "IDS_SUPPORT_LOADING", new string[0]);
		
		_emailPlaceHolder.text = lib.locale.Loc.T("Your Email", "IDS_YOUR_EMAIL", new string[0]);
		_inputPlaceHolder.text = lib.locale.Loc.T("Type your message here", "IDS_TYPE_YOUR_MSG", new string[0]);
		_sendButton.GetComponentInChildren<Text>().text = lib.locale.Loc.T("Send", "IDS_SUPPORT_SEND_BUTTON", new string[0]);

		_sendButton.GetComponent<Button>().onClick.AddListener(SendButtonTriggeredHandler);
		
		// Stays disabled until an "ok" history response arrives.
		_sendButton.interactable = false;

		_buildInfoWarningLabel.text = lib.locale.Loc.T("Tap to copy the player ID below and paste it somewhere safe.", "IDS_BUILD_INFO_WARNING_LABEL", new string[0]);
		_buildInfoButtonText.text = GameClass.BuildInfo;
		_buildInfoButton.onClick.AddListener(GameClass.OnBuildInfoLabelTriggered);
	}

	public override void Show() {
		base.Show();
		GameClass.Obj.ServerPhp.ServerResponseGetSupportHistory += GetSupportHistory_CompleteHandler;
		GameClass.Obj.ServerPhp.GetSupportHistory();
	}

	public override void StartHide() {
		GameClass.Obj.ServerPhp.ServerResponseGetSupportHistory -= GetSupportHistory_CompleteHandler;
		base.StartHide();
	}
#endregion
	
#region Update
	private void Update() {
		if (_email.isFocused) {
			_emailPlaceHolder.gameObject.SetActive(false);
			_emailReset = false;
		}
		else if (IsNullOrWhiteSpace(_email.text) && !_emailReset) {
			_email.text = string.Empty;
			_emailReset = true;
			_emailPlaceHolder.gameObject.SetActive(true);
		}

		if (_input.isFocused) {
			_inputPlaceHolder.gameObject.SetActive(false);
			_inputReset = false;
		}
		else if (IsNullOrWhiteSpace(_input.text) && !_inputReset) {
			_input.text = string.Empty;
			_inputReset = true;
			_inputPlaceHolder.gameObject.SetActive(true);
		}
	}
#endregion
	
#region Request Response
	private void GetSupportHistory_CompleteHandler(object sender, ServerResponseEventArgs inEvent) {
		URLVariables response = inEvent.data;
		if (response.getSingleValue("result") == "ok") {
			bool offline = false;
			// An "ok" result flagged offline shows an alert whose close callback hides the popup,
			// and skips the rest.
			if(response.tryGetSingleBoolValue("offline", out offline) && offline){
				AlertManager.ShowAlertOk(Loc.T("There is no connection to the Server at the moment. Please try again when you have a connection.", "IDS_SUPPORT_NO_CONNECTION_MESSAGE", new string[0]), 
				                         null, AlertClass.Type.ALERT_INFO, StartHide);
				return;
			}
			
			// The server's email only fills a blank field, so text the player typed is kept.
			if (response.getSingleValue("email") != string.Empty && IsNullOrWhiteSpace(_email.text)) {
				_email.text = Base64.decode(response.getSingleValue("email"));
			}
			
			SimpleJSON.JSONNode supportHistory = SimpleJSON.JSON.Parse(response.getSingleValue("data"));
			string formattedMessage = string.Empty;
			int totalChars = 0;

			_sendButton.interactable = true;

			// sorted by created time, latest first
			List<SimpleJSON.JSONNode> sortedList = supportHistory.Children.OrderByDescending(o=>o["created"].AsInt).ToList();

			// Messages are walked newest first and each is prepended, so the log reads oldest to
			// newest while the limit keeps the newest. Entries missing admin, text or created are
			// skipped.
			foreach (SimpleJSON.JSONNode message in sortedList) {
				if (message.ContainsKey("admin") && message.ContainsKey("text") && message.ContainsKey("created")) {
					string decodedMessage = Base64.decode(message["text"].Value);
					int decodedLength = decodedMessage.Length;
					// Stops at the first message that would reach the limit. With 11,000
					// characters kept, a 1,000-character message ends the loop, even if older
					// shorter ones would fit.
					if (totalChars + decodedLength < TEXT_LENGTH_LIMIT) {
						totalChars += decodedLength;
						formattedMessage = FormatMessage(message["admin"].AsInt != 0, decodedMessage, message["created"].AsInt) + formattedMessage;
					}
					else {
						break;
					}
				}
			}

			_log.text = formattedMessage;
			ScrollToBottom();
		}
	}
	
	private void ScrollToBottom() {
		// Forces the layout first so the rect heights read below are current.
		_log.GetComponent<ContentSizeFitter>().SetLayoutVertical();
		
		RectTransform logTrans = _log.GetComponent<RectTransform>();
		float parentHeight = _log.transform.parent.GetComponent<RectTransform>().rect.height;
		float logHeight = logTrans.rect.height;
		if (logHeight > parentHeight) {
			Vector3 pos = logTrans.anchoredPosition3D;
			// Shifts the log up by its overflow, e.g. a 900-high log in a 600-high parent gets y =
			// 300. Logs that fit are left in place.
			pos.y = logHeight - parentHeight;
			logTrans.anchoredPosition3D = pos;
		}
	}
	
	private void SendButtonTriggeredHandler() {
		// Only an empty message is ignored here.
		if (!string.IsNullOrEmpty(_input.text)) {
			GameClass.Obj.ServerPhp.SendSupportMessage(_email.text, _input.text);
			// The sent message is added locally with the current server time, so FormatMessage
			// labels it as recent.
			_log.text += FormatMessage(false, _input.text, GameClass.Obj.ServerTimeNow);
			ScrollToBottom();
			_input.text = string.Empty;
		}
	}
	
	private string FormatMessage(bool inAdmin, string inMessage, int inServerTimeOfMessageCreation) {
		int diff = GameClass.Obj.ServerTimeNow - inServerTimeOfMessageCreation;
		string time;

		// A difference under 5 shows the "Recently" text, and larger ones go through
		// DelayToString.
		if (diff < 5) {
			time = Loc.T("Recently", "IDS_RECENTLY", new string[0]);
		}
		else {
			time = lib.utils.Common.DelayToString(diff);
		}

		string userType = inAdmin ? Loc.T("Support", "IDS_SUPPORT", new string[0]) : Loc.T("You", "IDS_YOU", new string[0]);
		// Rich-text tags set the header's colour and size, and two newlines separate entries.
		string result = "<color=#000000><size=14>" + userType + " (" + time + "):</size></color>\n" + inMessage + "\n\n";
		return result;
	}

	/// <summary>
	/// Indicates whether the specified value is null, empty or only white space.
	/// </summary>
	/// <returns><c>true</c> if the specified value is null, empty or only white space; otherwise, <c>false</c>.</returns>
	/// <param name="value">Value.</param>
	private bool IsNullOrWhiteSpace(string value) {
		// Null counts as blank, and so does an empty string, because the loop never runs.
		if(value != null)
		{
			for(int i = 0; i < value.Length; i++)
			{
				if(!char.IsWhiteSpace(value[i]))
				{
					return false;
				}
			}
		}
		return true;
	}
#endregion
}
