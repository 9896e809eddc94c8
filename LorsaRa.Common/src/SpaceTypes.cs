/*
 * Absolute and relative space kinds, stored as a byte starting at 1.
 */
namespace LorsaRa.Common
{
	public enum SpaceTypes: byte
	{
		Absolute = 1
		, Relative = 2
	}
}
