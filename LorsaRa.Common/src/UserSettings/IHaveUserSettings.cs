/*
 * Objects identified by Id add their settings to a caller-supplied list and take settings back in.
 */
using System.Collections.Generic;

namespace LorsaRa.Common.UserSettings
{
	public interface IHaveUserSettings
	{
		string Id { get; }

		void GetUserSettings(List<IUserSettings> userSettings);
		void ProcessUserSettings(IEnumerable<IUserSettings> userSettings);
	}
}
