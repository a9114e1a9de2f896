// Stand-in for the Unity engine (UnityEngine.UI): a value kept between a minimum and a maximum; a change invokes onValueChanged.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] private float _minValue;
		[SerializeField] private float _maxValue = 1f;
		[SerializeField] private float _value;

		public SliderEvent onValueChanged = new SliderEvent();

		public float value
		{
			get { return _value; }
			set
			{
				float v = Mathf.Clamp( value, _minValue, _maxValue );
				if( v == _value )
					return;
				_value = v;
				onValueChanged.Invoke( v );
			}
		}
	}
}
