/*
 * Contract for computing air density from air temperature and static pressure.
 */
namespace LorsaRa.Physics.Flows.Characteristics.AirDensity
{
	public interface ICharacteristic
	{
		double AirDensity(double airTemperature, double staticPressure);
	}
}
