/*
 * Shows a hidden IMGUI debug overlay that tap sequences switch on and off. InputToNumpadInt maps
 * each left click to a cell 1–9 of a 3×3 screen grid, Update adds that number to four input lists,
 * and each Check method matches its list against its own sequence to toggle the main, detailed,
 * game-object or logging panel. Other scripts push text through the static Add methods into three
 * dictionaries and a capped log list, and OnGUI joins these into labels on every GUI call. Log
 * entries also build up in a buffer that SaveFile writes to ConsoleLog.txt under
 * persistentDataPath.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;


public class DebugToolOverlay : MonoBehaviour
{
	[SerializeField]
	private bool		_backgroundLogging = true;

	[SerializeField]
	private bool		_panelActive;

	[SerializeField]
	private bool		_isDetailedPanelActive;

	[SerializeField]
	private bool		_isGameObjectsPanelActive;

	[SerializeField]
	private bool		_isLoggingPanelActive;

	private Vector2		scrollPosition = Vector2.zero;

	/// <summary>
	/// Sole instance, set in Awake; every static Is...Active property reads and writes through it,
	/// so those properties fail if used before Awake runs.
	/// </summary>
	private static DebugToolOverlay _obj = null;
	private static DebugToolBaseClass[] Scripts;
	public static Texture2D TintedBackground;

	/// <summary>
	/// Counts down only while the main input holds taps, and is reset to 3 whenever that input is
	/// cleared, so all six main taps must land within 3 seconds of the first.
	/// </summary>
	private static float			_panelCountDown = 3.0f;
	/// <summary>
	/// Each sequence lists grid cell numbers from InputToNumpadInt; its input list is cleared as
	/// soon as it stops matching or is completed, so it never grows past the sequence length.
	/// </summary>
	private static int[] 			_panelOverlayPassword = new int[] { 1, 7, 1, 8, 1, 9 };
	private static int[]			_detailedPanelOverlayPassword = new int[] { 5, 5, 6, 6 };
	private static int[]			_gameObjectsPanelOverlayPassword = new int[] { 5, 4, 9, 1 };
	private static int[]			_loggingPanelPassword = new int[] { 1, 1, 4, 1 };

	private static List<int>		_panelPasswordInput = new List<int>();
	private static List<int>		_detailedPanelPasswordInput = new List<int>();
	private static List<int>		_gameObjectsPanelPasswordInput = new List<int>();
	private static List<int>		_loggingPanelPasswordInput = new List<int>();


	private static string			_guiFrameString = string.Empty;
	private static string			_guiLoggingString = string.Empty;

	private static Dictionary<string, string>	_debugStringsDictionary = new Dictionary<string, string>();
	private static Dictionary<string, string>	_debugDetailsStringsDictionary = new Dictionary<string, string>();
	private static Dictionary<string, string> _debugGameObjectsStringsDictionary = new Dictionary<string, string>();
	private static List<string>	_debugLoggingList = new List<string>();

	private static int w = Screen.width, h = Screen.height;

	private static string _outputLogFileDestination = "ConsoleLog.txt";
	private static string _outputString = string.Empty;
	private static FileInfo _logFile;
	
	public static bool IsDetailedPanelActive
	{
		get { return _obj._isDetailedPanelActive; }
		set { _obj._isDetailedPanelActive = value;}
	}

	public static bool IsPanelActive
	{
		get { return _obj._panelActive;}
		set { _obj._panelActive = value;}
	}

	public static bool IsLoggingPanelActive
	{
		get { return _obj._isLoggingPanelActive; }
		set { _obj._isLoggingPanelActive = value; }
	}
	
	public static bool IsGameObjectsPanelActive
	{
		get { return _obj._isGameObjectsPanelActive; }
		set { _obj._isGameObjectsPanelActive = value; }
	}

	private void Awake ()
	{
		_obj = this;
		_logFile = new FileInfo(Path.Combine(Application.persistentDataPath, _outputLogFileDestination));
	}

	private void Start ()
	{}

	private void Update ()
	{
		if (_panelPasswordInput.Count > 0)
		{
			_panelCountDown -= Time.deltaTime;

			if (_panelCountDown <= 0.0f)
			{
				_panelPasswordInput.Clear();
				_panelCountDown = 3.0f;
			}
		}

		// Every click feeds all four lists, so one tap can advance several sequences at once.
		if (Input.GetMouseButtonDown(0))
		{
			int tempInput = InputToNumpadInt();

			_panelPasswordInput.Add(tempInput);
			_detailedPanelPasswordInput.Add(tempInput);
			_gameObjectsPanelPasswordInput.Add(tempInput);
			_loggingPanelPasswordInput.Add(tempInput);

			CheckInputToEnableDebug();
			CheckInputToEnableDetailedDebug();
			CheckInputToEnableGameObjectsDebug();
			CheckInputToEnableLogging();
		}
	}


	/// <summary>
	/// Compares taps position by position. The first mismatch discards the whole input, including
	/// the wrong tap, so entering 5,5,5 leaves the list empty rather than restarting it at 5. A
	/// full four-tap match toggles the detailed panel.
	/// </summary>
	public static void CheckInputToEnableDetailedDebug()
	{
		int tempIncrementor = 0;

		for (int i = 0; i < _detailedPanelPasswordInput.Count; i++)
		{
			if (_detailedPanelPasswordInput[i] != _detailedPanelOverlayPassword[i])
			{
				_detailedPanelPasswordInput.Clear();
				tempIncrementor = 0;
				break;
			}

			tempIncrementor++;
		}

		if(tempIncrementor == _detailedPanelOverlayPassword.Length)
		{
			IsDetailedPanelActive = !IsDetailedPanelActive;
			_detailedPanelPasswordInput.Clear();
			tempIncrementor = 0;
		}
	}

	/// <summary>
	/// Same matching as the detailed check, but a full match toggles the game-object panel.
	/// </summary>
	public static void CheckInputToEnableGameObjectsDebug()
	{
		int tempIncrementor = 0;
		for (int i = 0; i < _gameObjectsPanelPasswordInput.Count; i++)
		{
			if (_gameObjectsPanelPasswordInput[i] != _gameObjectsPanelOverlayPassword[i])
			{
				_gameObjectsPanelPasswordInput.Clear();
				tempIncrementor = 0;
				break;
			}

			tempIncrementor++;
		}

		if (tempIncrementor == _loggingPanelPassword.Length)
		{
			IsGameObjectsPanelActive = !IsGameObjectsPanelActive;
			_gameObjectsPanelPasswordInput.Clear();
			tempIncrementor = 0;
		}
	}


	/// <summary>
	/// Unlike the other checks, this one also restarts the 3-second countdown whenever it clears
	/// the input, whether after a mismatch or a full match.
	/// </summary>
	private void CheckInputToEnableDebug()
	{
		int tempIncrementor = 0;
		for (int i = 0; i < _panelPasswordInput.Count; i++)
		{
			if (_panelPasswordInput[i] != _panelOverlayPassword[i])
			{
				_panelPasswordInput.Clear();
				tempIncrementor = 0;
				_panelCountDown = 3.0f;
				break;
			}

			tempIncrementor++;
		}

		if (tempIncrementor == _panelOverlayPassword.Length)
		{
			IsPanelActive = !IsPanelActive;
			_panelPasswordInput.Clear();
			_panelCountDown = 3.0f;
		}

	}

	/// <summary>
	/// On a full match, toggles the logging panel and logs persistentDataPath, the folder SaveFile
	/// writes to.
	/// </summary>
	private void CheckInputToEnableLogging()
	{
		int tempIncrementor = 0;
		for (int i = 0; i < _loggingPanelPasswordInput.Count; i++)
		{
			if (_loggingPanelPasswordInput[i] != _loggingPanelPassword[i])
			{
				_loggingPanelPasswordInput.Clear();
				tempIncrementor = 0;
				break;
			}

			tempIncrementor++;
		}

		if (tempIncrementor == _loggingPanelPassword.Length)
		{
			IsLoggingPanelActive = !IsLoggingPanelActive;
			_loggingPanelPasswordInput.Clear();
			tempIncrementor = 0;
			Debug.Log(Application.persistentDataPath);
		}
	}

	/// <summary>
	/// Splits a span into thirds: for a size of 900, positions below 300 give 0, positions below
	/// 600 give 1, and the rest give 2.
	/// </summary>
	private int GetRowOrCol(float inPos, float inSize)
	{
		int value;
		if (inPos < inSize / 3.0f)
		{
			value = 0;
		}
		else if (inPos < inSize / 3.0f * 2.0f)
		{
			value = 1;
		}
		else
		{
			value = 2;
		}

		return value;
	}



	/// <summary>
	/// Mouse coordinates start at the bottom-left, so row 0 is the bottom third. Cells run 1–3
	/// across the bottom and 7–9 across the top; top-left is 2*3+0+1 = 7.
	/// </summary>
	private int InputToNumpadInt()
	{
		int row = GetRowOrCol(Input.mousePosition.y, h);
		int col = GetRowOrCol(Input.mousePosition.x, w);

		int tempIndex = (row * 3) + col + 1;
		return tempIndex;
	}


	/// <summary>
	/// Rebuilds the text from the static collections on every call and shows one view: the main
	/// values plus the log newest first, the detailed values alone, or the game-object counts
	/// alone. With both the detailed and game-object flags set, only the background is drawn.
	/// </summary>
	private void OnGUI()
	{

        if (IsPanelActive)
		{
            _guiFrameString = string.Empty;
            _guiLoggingString = string.Empty;
			if (!IsDetailedPanelActive && !IsGameObjectsPanelActive)
			{
				if(_debugStringsDictionary != null)
				{
					foreach (var pair in _debugStringsDictionary)
					{
						_guiFrameString += pair.Key + pair.Value + "\n";
					}
				}

                if (_debugLoggingList != null && _debugLoggingList != null)
                {
                    for (int i = _debugLoggingList.Count - 1; i >= 0; i--)
                    {
                        _guiLoggingString += _debugLoggingList[i] + "\n\n";
                    }
                }

			}
			else if (!IsGameObjectsPanelActive && IsDetailedPanelActive)
			{
				if(_debugDetailsStringsDictionary != null)
				{
					foreach (var pair in _debugDetailsStringsDictionary)
					{
						_guiFrameString += pair.Key + pair.Value + "\n";
					}
				}
			}
			else if (IsGameObjectsPanelActive && !IsDetailedPanelActive && _debugGameObjectsStringsDictionary != null)
			{
				foreach (var pair in _debugGameObjectsStringsDictionary)
				{
					_guiFrameString += pair.Key + pair.Value + "\n";
				}
			}

            GUI.DrawTexture(new Rect(0, 0, w, h), TintedBackground, ScaleMode.StretchToFill, true, 10.0f);
			 
            GUIStyle leftAlignedStyle = new GUIStyle();
            leftAlignedStyle.alignment = TextAnchor.UpperLeft;
            leftAlignedStyle.normal.textColor = new Color(0.0f, 0.0f, 0.5f, 1.0f);
            leftAlignedStyle.wordWrap = true;

            // Measured with the default label skin at 300 px wide rather than the custom style,
            // then doubled for the scroll content and the label.
            float tempLabel = GUI.skin.label.CalcHeight(new GUIContent(_guiFrameString), 300.0f);
			// Integer division, so a 1080-pixel-high screen gives font size 21.
			leftAlignedStyle.fontSize = h * 2 / 100;

            // The log text is only filled in the main view, so in the detailed or game-object view
            // this area stays empty. Both scroll views share scrollPosition.
            if (!IsLoggingPanelActive)
            {
				scrollPosition = GUI.BeginScrollView(new Rect(0f, 0f, w, h), scrollPosition, new Rect(0, 0, 220, tempLabel * 2.0f));
				GUI.skin.verticalScrollbar.fixedWidth = w * 0.05f;
				GUI.skin.verticalScrollbarThumb.fixedWidth = w * 0.05f;

				Rect tempLabelPos = new Rect(0.0f, 0.0f, w, tempLabel * 2.0f);
				GUI.Label(tempLabelPos, _guiFrameString, leftAlignedStyle);

				GUI.EndScrollView();
            }
            else
            {
                Rect tempLabelPos = new Rect(0.0f, 0.0f, w, tempLabel * 2.0f);
                GUI.Label(tempLabelPos, _guiFrameString, leftAlignedStyle);


                tempLabel = GUI.skin.label.CalcHeight(new GUIContent(_guiLoggingString), 300.0f);
                GUI.BeginGroup(new Rect(0.0f, 0.0f, w, h * 2));
                // For h = 1080 this gives 11, and the log scroll area spans y 340 to 880.
                leftAlignedStyle.fontSize = h / 95;

                scrollPosition = GUI.BeginScrollView(new Rect(0f, h / 2.0f - 200, w, h / 2.0f), scrollPosition, new Rect(0, 0, 220, tempLabel));
                GUI.skin.verticalScrollbar.fixedWidth = w * 0.05f;
                GUI.skin.verticalScrollbarThumb.fixedWidth = w * 0.05f;

                tempLabelPos = new Rect(0.0f, 0.0f, 0.9f * w, tempLabel * 2.0f);
                GUI.Label(tempLabelPos, _guiLoggingString, leftAlignedStyle);
                GUI.EndScrollView();
                GUI.EndGroup();
            }

			
		}
	}

	/// <summary>
	/// Inserts the key or overwrites its value; the key itself is drawn as the label, so callers
	/// such as DebugToolMs end their keys with a colon.
	/// </summary>
	public static void AddValueToExistingKey(string inKey, string inValue = "")
	{
		if (!_debugStringsDictionary.ContainsKey(inKey))
		{
			_debugStringsDictionary.Add(inKey, inValue);
		}
		else
		{
			_debugStringsDictionary[inKey] = inValue;
		}

	}

	public static void AddValueToDetailedKey(string inKey, string inValue = "")
	{
		if (!_debugDetailsStringsDictionary.ContainsKey(inKey))
		{
			_debugDetailsStringsDictionary.Add(inKey, inValue);
		}
		else
		{
			_debugDetailsStringsDictionary[inKey] = inValue;
		}
	}

	/// <summary>
	/// Works as a counter. The first call stores inValue; later calls ignore inValue and add one to
	/// the stored number, so int.Parse throws if the first value was not an integer string.
	/// </summary>
	public static void AddValueToGameObjectsKey(string inKey, string inValue = "1")
	{
		if (!_debugGameObjectsStringsDictionary.ContainsKey(inKey))
		{
			_debugGameObjectsStringsDictionary.Add(inKey, inValue);
		}
		else
		{
			int tempValue = int.Parse(_debugGameObjectsStringsDictionary[inKey]);
			tempValue++;
            _debugGameObjectsStringsDictionary[inKey] = tempValue.ToString();
		}
	}

	/// <summary>
	/// Keeps at most 20 entries: the 21st call clears the whole list and then adds its entry,
	/// leaving one. Only inValue goes into the file buffer, which grows without limit and is
	/// written out in full on each call.
	/// </summary>
	public static void AddValueToLoggingKey(string inKey, string inLogType, string inValue = "")
	{
		if (_debugLoggingList.Count < 20)
		{
			_debugLoggingList.Add(inKey + inValue);
		}
		else
		{
			ClearAllDebuggingInfo(1);
			_debugLoggingList.Add(inKey + inValue);
		}

		_outputString += inValue + "\n";
		SaveFile();
	}

	/// <summary>
	/// 0 clears the game-object counts, 1 the log list and 2 the main values; any other value does
	/// nothing, and the detailed dictionary is never cleared here.
	/// </summary>
	public static void ClearAllDebuggingInfo(int inValue)
	{
		switch (inValue)
		{
			case 0:
				_debugGameObjectsStringsDictionary.Clear();
				break;
			case 1:
				_debugLoggingList.Clear();
				break;
			case 2:
				_debugStringsDictionary.Clear();
				break;
		}

	}

	/// <summary>
	/// Replaces the file with the whole buffer each time. Any exception, including a null _logFile
	/// before Awake, is swallowed.
	/// </summary>
	private static void SaveFile()
	{
		try
		{
			StreamWriter file;
			if (!_logFile.Exists)
			{
				file = _logFile.CreateText();
			}
			else
			{
				_logFile.Delete();
				file = _logFile.CreateText();
			}
			file.WriteLine(_outputString);
			file.Close();
		}
		catch
		{
			//if this doesnt work, I don't care.
		}
	}

	private void OnApplicationQuit()
	{
		SaveFile();
	}

}
