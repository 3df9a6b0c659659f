// Stand-in for FullSerializer's [fsProperty]: serialises the marked field or property (even non-public),
// optionally under another name.
using System;

namespace FullSerializer
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class fsPropertyAttribute : Attribute
	{
		public string Name;

		public fsPropertyAttribute()
		{
		}
	}
}
