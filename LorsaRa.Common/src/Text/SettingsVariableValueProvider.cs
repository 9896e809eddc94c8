/*
 * Supplies variable values by looking names up in a required SettingsBase instance.
 */
using System;
using System.Configuration;


namespace LorsaRa.Common.Text
{
  public class SettingsVariableValueProvider : IVariableValueProvider
	{
    #region Properties

    public SettingsBase Settings { get { return _settings; } }

    #endregion

    #region Methods

    public SettingsVariableValueProvider(SettingsBase settings)
    {
      if (settings == null) throw new ArgumentNullException("settings");

      _settings = settings;
    }

    /// <summary>
    /// A private sentinel object tells a missing setting, returned as null, apart from a setting
    /// whose value is null, which is returned as an empty string.
    /// </summary>
    public object GetValue(string variableName)
		{
      object value = Common.Helper.Value(Settings, variableName, s_noValue);
      if (value == s_noValue) return null;
      if (value == null) return string.Empty;
			return value;
		}

    #endregion

    #region Fields

    private SettingsBase _settings;
    private static readonly object s_noValue = new object();

    #endregion
  }
}
