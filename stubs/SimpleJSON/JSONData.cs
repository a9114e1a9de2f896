// Stand-in for SimpleJSON: a value node (string, or a number / true / false / null kept as written).
using System.Text;

namespace SimpleJSON
{
	public class JSONData : JSONNode
	{
		private string _data;
		private bool _raw;

		public JSONData(string inData)
		{
			_data = inData;
		}

		internal JSONData(string inData, bool inRaw)
		{
			_data = inData;
			_raw = inRaw;
		}

		public override string Value { get { return _data; } set { SetData(value, false); } }

		protected override void SetData(string inData, bool inRaw)
		{
			_data = inData;
			_raw = inRaw;
		}

		internal override void Write(StringBuilder inBuilder)
		{
			if (_raw)
			{
				inBuilder.Append(_data);
			}
			else
			{
				WriteString(inBuilder, _data);
			}
		}
	}
}
