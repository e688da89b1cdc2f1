// Stand-in for the platform's code annotations: marker attributes with no behaviour.
using System;

namespace JetBrains.Annotations
{
	/// <summary>The value is never null.</summary>
	public sealed class NotNullAttribute : Attribute
	{
	}

	/// <summary>The value may be null.</summary>
	public sealed class CanBeNullAttribute : Attribute
	{
	}

	/// <summary>The symbol is used through reflection or by the platform.</summary>
	public sealed class UsedImplicitlyAttribute : Attribute
	{
	}
}
