// Stand-in for the Unity engine (UnityEngine): the inspector and serialization attributes the scripts carry.
using System;

namespace UnityEngine
{
	[AttributeUsage( AttributeTargets.Field )]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage( AttributeTargets.Field )]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage( AttributeTargets.Field, AllowMultiple = true )]
	public sealed class HeaderAttribute : Attribute
	{
		/// <summary>
		/// The header text is dropped in this stub, unlike Unity, which keeps it in the attribute's
		/// header field.
		/// </summary>
		public HeaderAttribute( string header ) { }
	}

	[AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type m_Type0;

		public RequireComponent( Type requiredComponent ) { m_Type0 = requiredComponent; }
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage( AttributeTargets.Field, AllowMultiple = true )]
	public sealed class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute( string oldName ) { }
	}
}
