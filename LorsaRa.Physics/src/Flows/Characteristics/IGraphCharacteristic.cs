/*
 * Contract for characteristics defined by a graph. It exposes the page with its spline sets, the X
 * and Y axes with their qualities and display names, the spline set in use, and whether values
 * between states may be interpolated.
 */
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Physics.Qualities;

namespace LorsaRa.Physics.Flows.Characteristics
{
    public interface IGraphCharacteristic : ICharacteristic, IValidStates<double>, INameDescription, IHaveAvailableProperties
    {
		SplineSetsWithAxesPage Page { get; }

		Axis XAxis { get;  }
		Axis YAxis  { get; }
        Common.Qualities.IQuality<double> XAxisQuality { get; }
        Common.Qualities.IQuality<double> YAxisQuality { get; }
        string XAxisName { get; }
        string YAxisName { get; }
        SplineSetInterpolation SplineSetInterpolation { get; }

        bool AllowStateInterpolation { get; }
    }
}
