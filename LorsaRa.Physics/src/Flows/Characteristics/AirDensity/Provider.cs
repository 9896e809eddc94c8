/*
 * Supplies the air density characteristic: by default it returns the shared table-based instance,
 * and subclasses can override GetCharacteristic.
 */
namespace LorsaRa.Physics.Flows.Characteristics.AirDensity
{
	public class Provider
	{
		public static Provider Instance = new Provider();

		protected Provider()
		{
		}

		public virtual ICharacteristic GetCharacteristic()
		{
			return TableAproximationCharacteristic.Instance;
		}
	}
}
