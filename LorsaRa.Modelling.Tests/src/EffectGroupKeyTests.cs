using LorsaRa.Modelling;
using LorsaRa.Modelling.Properties;
using LorsaRa.Modelling.Scene;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests
{
  /// <summary>
  /// Test class with no test methods yet, so it currently adds nothing to a run.
  /// </summary>
  [ TestClass ]
  public class EffectGroupKeyTests
  {
  } // End of class EffectGroupKeyTests
} // End of namespace LorsaRa.Modelling.Tests
