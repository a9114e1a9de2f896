/*
 * Parses a query-style string into a map from each name to its values in arrival order, and can
 * write it back as an escaped string or as a WWWForm for posting. The seq property and the "seq"
 * field are kept in step: parsing reads the number from the field, and setting the property
 * rewrites the field. Getters report a missing name as null, and the try forms turn that into a
 * false result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using lib.Consts;
using lib.utils;

// Named values as sent to and received from the game server: "a=1&b=x%20y&b=z" (a name may repeat).
public class URLVariables
{
	private const string SEQ = "seq";

	private readonly Dictionary<string, List<string>> _data = new Dictionary<string, List<string>>();
	private uint? _seq;

	public URLVariables(string inSource)
	{
		if (string.IsNullOrEmpty(inSource))
		{
			return;
		}
		foreach (string pair in inSource.Split('&'))
		{
			if (pair.Length == 0)
			{
				continue;
			}
			int equals = pair.IndexOf('=');
			// A pair with no '=' becomes a name with an empty value, so "flag&a=1" gives flag=""
			// and a="1".
			string name = Unescape(equals < 0 ? pair : pair.Substring(0, equals));
			AddField(name, equals < 0 ? string.Empty : Unescape(pair.Substring(equals + 1)));
		}
		// Only the first "seq" value counts; one that is missing or not an unsigned number leaves
		// seq null.
		_seq = checkSeq;
	}

	public Dictionary<string, List<string>> data
	{
		get { return _data; }
	}

	// The message's sequence number; setting it also sets the "seq" field that is sent.
	public uint? seq
	{
		get { return _seq; }
		set
		{
			_seq = value;
			// Removing first keeps a single "seq" value, and setting null drops the field
			// entirely.
			_data.Remove(SEQ);
			if (value != null)
			{
				AddField(SEQ, value.Value.ToString());
			}
		}
	}

	// The sequence number as the "seq" field holds it.
	public uint? checkSeq
	{
		get
		{
			string text;
			uint value;
			return tryGetSingleValue(SEQ, out text) && uint.TryParse(text, out value) ? value : (uint?)null;
		}
	}

	public void AddField(string inName, string inValue)
	{
		List<string> values;
		if (!_data.TryGetValue(inName, out values))
		{
			values = new List<string>();
			_data.Add(inName, values);
		}
		// A null value is stored as an empty string, so no stored value is ever null.
		values.Add(inValue ?? string.Empty);
	}

	// All values of a name, or null when it is missing (reported when exceptionIfMissing_).
	public List<string> getValues(string inName, bool exceptionIfMissing_ = false)
	{
		List<string> values;
		if (_data.TryGetValue(inName, out values))
		{
			return values;
		}
		if (exceptionIfMissing_)
		{
			// Even when asked to report a missing name, it only logs a warning and still returns
			// null.
			Common.OutputAppendText("URLVariables: missing value " + inName, (uint)LogLevel.WARNING);
		}
		return null;
	}

	public string getSingleValue(string inName, bool exceptionIfMissing_ = false)
	{
		List<string> values = getValues(inName, exceptionIfMissing_);
		return values != null && values.Count > 0 ? values[0] : null;
	}

	public int? getSingleIntValue(string inName, bool exceptionIfMissing_ = false)
	{
		int value;
		string text = getSingleValue(inName, exceptionIfMissing_);
		return text != null && int.TryParse(text, out value) ? value : (int?)null;
	}

	public bool tryGetSingleValue(string inName, out string outValue)
	{
		outValue = getSingleValue(inName);
		return outValue != null;
	}

	public bool tryGetSingleIntValue(string inName, out int outValue)
	{
		int? value = getSingleIntValue(inName);
		// outValue is 0 both when the name is missing and when its text is not an int, so check
		// the return value to tell these apart from a real 0.
		outValue = value ?? 0;
		return value != null;
	}

	public bool tryGetSingleIntValue(string inName, Action<int> inSetter)
	{
		int value;
		if (!tryGetSingleIntValue(inName, out value))
		{
			return false;
		}
		inSetter(value);
		return true;
	}

	public bool tryGetSingleBoolValue(string inName, out bool outValue)
	{
		string text = getSingleValue(inName);
		outValue = text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
		// "1" or "true" gives outValue true; "0" or "false" gives false with a true return; any
		// other text, or a missing name, returns false with outValue false.
		return outValue || text == "0" || string.Equals(text, "false", StringComparison.OrdinalIgnoreCase);
	}

	public WWWForm wwwForm
	{
		get
		{
			WWWForm form = new WWWForm();
			foreach (KeyValuePair<string, List<string>> field in _data)
			{
				// Each value becomes its own form field, so a repeated name is posted repeatedly.
				foreach (string value in field.Value)
				{
					form.AddField(field.Key, value);
				}
			}
			return form;
		}
	}

	public override string ToString()
	{
		StringBuilder text = new StringBuilder();
		foreach (KeyValuePair<string, List<string>> field in _data)
		{
			foreach (string value in field.Value)
			{
				// Names and values are percent-escaped, so "x y" is written as "x%20y" and reads
				// back the same through Unescape.
				text.Append(text.Length > 0 ? "&" : string.Empty).Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(value));
			}
		}
		return text.ToString();
	}

	private static string Unescape(string inText)
	{
		// '+' is turned into a space before percent-decoding, so a literal plus has to arrive as
		// "%2B".
		return Uri.UnescapeDataString(inText.Replace('+', ' '));
	}
}
