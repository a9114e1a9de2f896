// Stand-in for SimpleJSON: what a missing key or index reads as; equals null, and writing through it creates it.
namespace SimpleJSON
{
	/// <summary>
	/// Reading AsInt, AsFloat or AsBool creates no node here, while SimpleJSON adds one holding 0
	/// or false.
	/// </summary>
	internal class JSONLazyCreator : JSONNode
	{
		private JSONNode _node;
		private readonly string _key;

		public JSONLazyCreator(JSONNode inNode, string inKey)
		{
			_node = inNode;
			_key = inKey;
		}

		private T Set<T>(T inValue) where T : JSONNode
		{
			if (_node is object)
			{
				if (_key == null)
				{
					_node.Add(inValue);
				}
				else
				{
					_node.Add(_key, inValue);
				}
				_node = null;
			}
			return inValue;
		}

		public override JSONNode this[int inIndex]
		{
			get { return new JSONLazyCreator(this, null); }
			set { Set(new JSONArray()).Add(value); }
		}

		public override JSONNode this[string inKey]
		{
			get { return new JSONLazyCreator(this, inKey); }
			set { Set(new JSONClass()).Add(inKey, value); }
		}

		public override void Add(JSONNode inItem)
		{
			Set(new JSONArray()).Add(inItem);
		}

		public override void Add(string inKey, JSONNode inItem)
		{
			Set(new JSONClass()).Add(inKey, inItem);
		}

		protected override void SetData(string inData, bool inRaw)
		{
			Set(new JSONData(inData, inRaw));
		}

		public override JSONArray AsArray { get { return Set(new JSONArray()); } }

		public override JSONClass AsObject { get { return Set(new JSONClass()); } }
	}
}
