// Stand-in for SimpleJSON: the node base class with SimpleJSON's rules (a missing key reads as a node equal to null).
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// AsInt and AsFloat parse and format with the invariant culture here, where SimpleJSON uses
	/// the current culture.
	/// </summary>
	public class JSONNode
	{
		public virtual JSONNode this[int inIndex] { get { return new JSONLazyCreator(this, null); } set { } }

		public virtual JSONNode this[string inKey] { get { return new JSONLazyCreator(this, inKey); } set { } }

		public virtual string Value { get { return ""; } set { SetData(value, false); } }

		public virtual int Count { get { return 0; } }

		public virtual IEnumerable<JSONNode> Children { get { yield break; } }

		public virtual bool ContainsKey(string inKey)
		{
			return false;
		}

		public virtual void Add(string inKey, JSONNode inItem)
		{
		}

		public virtual void Add(JSONNode inItem)
		{
			Add(null, inItem);
		}

		protected virtual void SetData(string inData, bool inRaw)
		{
		}

		public virtual JSONArray AsArray { get { return this as JSONArray; } }

		public virtual JSONClass AsObject { get { return this as JSONClass; } }

		public int AsInt
		{
			get { int v; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; }
			// Like the AsFloat and AsBool setters, this sets a raw value that is written unquoted,
			// while SimpleJSON sets it as a string and writes it in quotes.
			set { SetData(value.ToString(CultureInfo.InvariantCulture), true); }
		}

		public float AsFloat
		{
			get { float v; return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f; }
			set { SetData(value.ToString("R", CultureInfo.InvariantCulture), true); }
		}

		public bool AsBool
		{
			get { bool v; return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value); }
			set { SetData(value ? "true" : "false", true); }
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		public string ToJSON(int inPrefix)
		{
			return ToString();
		}

		internal virtual void Write(StringBuilder inBuilder)
		{
			inBuilder.Append("null");
		}

		internal static void WriteString(StringBuilder inBuilder, string inText)
		{
			inBuilder.Append('"').Append(System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping.Encode(inText ?? "")).Append('"');
		}

		public static implicit operator JSONNode(string inText)
		{
			return new JSONData(inText);
		}

		public static implicit operator string(JSONNode inNode)
		{
			return inNode == null ? null : inNode.Value;
		}

		public static bool operator ==(JSONNode inA, object inB)
		{
			if (inB is null && inA is JSONLazyCreator)
			{
				return true;
			}
			return ReferenceEquals(inA, inB);
		}

		public static bool operator !=(JSONNode inA, object inB)
		{
			return !(inA == inB);
		}
	}
}
