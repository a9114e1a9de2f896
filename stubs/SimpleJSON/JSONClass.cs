// Stand-in for SimpleJSON: an object node (keys in the order they were added).
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// An index out of range reads as a node equal to null here, not null as in SimpleJSON; an
	/// empty key in Add stays empty, where SimpleJSON uses a new GUID.
	/// </summary>
	public class JSONClass : JSONNode
	{
		private readonly Dictionary<string, JSONNode> _dict = new Dictionary<string, JSONNode>();

		public override JSONNode this[string inKey]
		{
			get
			{
				JSONNode node;
				return _dict.TryGetValue(inKey, out node) ? node : new JSONLazyCreator(this, inKey);
			}
			set { _dict[inKey] = value; }
		}

		public override JSONNode this[int inIndex]
		{
			get { return inIndex < 0 || inIndex >= _dict.Count ? new JSONLazyCreator(this, null) : _dict.ElementAt(inIndex).Value; }
			set
			{
				if (inIndex >= 0 && inIndex < _dict.Count)
				{
					_dict[_dict.ElementAt(inIndex).Key] = value;
				}
			}
		}

		public override int Count { get { return _dict.Count; } }

		public override IEnumerable<JSONNode> Children { get { return _dict.Values; } }

		public IEnumerable<string> keys { get { return _dict.Keys; } }

		public override bool ContainsKey(string inKey)
		{
			return _dict.ContainsKey(inKey);
		}

		public override void Add(string inKey, JSONNode inItem)
		{
			_dict[inKey ?? System.Guid.NewGuid().ToString()] = inItem;
		}

		internal override void Write(StringBuilder inBuilder)
		{
			inBuilder.Append('{');
			bool first = true;
			foreach (KeyValuePair<string, JSONNode> pair in _dict)
			{
				if (!first)
				{
					inBuilder.Append(',');
				}
				first = false;
				WriteString(inBuilder, pair.Key);
				inBuilder.Append(':');
				if (pair.Value is null)
				{
					inBuilder.Append("null");
				}
				else
				{
					pair.Value.Write(inBuilder);
				}
			}
			inBuilder.Append('}');
		}
	}
}
