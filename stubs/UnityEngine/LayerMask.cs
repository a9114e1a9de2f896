// Stand-in for the Unity engine (UnityEngine): layer masks and the project's named layers.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly List<string> _layerNames = new List<string>
		{
			"Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null
		};

		private int _mask;

		public int value
		{
			get { return _mask; }
			set { _mask = value; }
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			int layer = _layerNames.IndexOf(layerName);
			if (layer >= 0)
			{
				return layer;
			}
			if (_layerNames.Count >= 32)
			{
				return -1;
			}
			// An unknown name is added here as a new layer, while Unity gives -1.
			_layerNames.Add(layerName);
			return _layerNames.Count - 1;
		}

		public static implicit operator int(LayerMask mask) { return mask._mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { _mask = intVal }; }
	}
}
