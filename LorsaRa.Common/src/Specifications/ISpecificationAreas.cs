/*
 * A named, described item listing the areas it specifies and the areas that are required.
 */
using System.Collections.Generic;

namespace LorsaRa.Common.Specifications
{
  public interface ISpecificationAreas: INameDescription
  {
    #region Properties

    IEnumerable<object> SpecificationAreas { get; }
    IEnumerable<object> RequiredSpecificationAreas { get; }

    #endregion
  }
}
