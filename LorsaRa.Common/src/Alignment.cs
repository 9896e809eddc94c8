/*
 * Lists four alignment choices: Near, Far, Center and Stretch.
 */
namespace LorsaRa.Common
{
	public enum Alignment
	{
		Near,

		Far,

		Center,

		Stretch
	}
}
