// Stand-in for SimpleJSON: an array node.
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// Reading a string key gives a node equal to null, but writing one is ignored here, whereas
	/// SimpleJSON's array appends the value.
	/// </summary>
	public class JSONArray : JSONNode
	{
		private readonly List<JSONNode> _list = new List<JSONNode>();

		public override JSONNode this[int inIndex]
		{
			get { return inIndex < 0 || inIndex >= _list.Count ? new JSONLazyCreator(this, null) : _list[inIndex]; }
			set
			{
				if (inIndex < 0 || inIndex >= _list.Count)
				{
					_list.Add(value);
				}
				else
				{
					_list[inIndex] = value;
				}
			}
		}

		public override int Count { get { return _list.Count; } }

		public override IEnumerable<JSONNode> Children { get { return _list; } }

		public IEnumerator<JSONNode> GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		public override void Add(string inKey, JSONNode inItem)
		{
			_list.Add(inItem);
		}

		internal override void Write(StringBuilder inBuilder)
		{
			inBuilder.Append('[');
			for (int i = 0; i < _list.Count; i++)
			{
				if (i > 0)
				{
					inBuilder.Append(',');
				}
				if (_list[i] is null)
				{
					inBuilder.Append("null");
				}
				else
				{
					_list[i].Write(inBuilder);
				}
			}
			inBuilder.Append(']');
		}
	}
}
