using System;
using System.IO;
using System.Reflection;

namespace LorsaRa.Common
{
  public class AssemblyInfo
  {
    #region ctor
    public AssemblyInfo(Assembly assembly)
    {
      if (assembly == null)
        throw new ArgumentNullException(nameof(assembly));
      _assembly = assembly;
    }
    #endregion

    #region Private fields
    private Assembly _assembly;
    #endregion

    #region Public properties
    public string Name
    {
      get;
      set;
    }

    public string Description
    {
      get;
      set;
    }

    public string Version
    {
      get;
      set;
    }

    public Assembly Assembly => _assembly;
    public AssemblyName AssemblyName => Assembly.GetName();
    public string Folder => System.IO.Path.GetDirectoryName(Path);
    public string Path => Assembly.Location;
    #endregion
  }
}
