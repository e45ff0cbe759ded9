// Stand-in for the serial link library Beltetro.SerialProtocol (not available): the field attributes of the controller's structures.
using System;

namespace Beltetro.SerialProtocol
{
	/// <summary>Describes a field of a controller structure.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class DescriptionAttribute : Attribute
	{
		public readonly string Description;

		public DescriptionAttribute(string description)
		{
			Description = description;
		}
	}

	/// <summary>Maximum length of a text field of a controller structure.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class MaxLengthAttribute : Attribute
	{
		public readonly int Length;

		public MaxLengthAttribute(int length)
		{
			Length = length;
		}
	}
}
