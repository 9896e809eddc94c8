/*
 * Computes the epsilon-1 correction by reading two diagrams on one page. The upper diagram
 * intersects a humidity ratio with an inlet air temperature; that point is transformed into the
 * lower diagram's coordinates; the lower diagram is then evaluated at the transformed X and the
 * exhaust air temperature. Vector2.Zero and NaN carry "no solution" between the steps, and any
 * exception inside a diagram lookup is turned into one of them. A static Instance is offered, but
 * each object builds its own diagram page.
 */
using static LorsaRa.Common.Qualities.SI.Base;
using static LorsaRa.Common.Qualities.SI.Derived;
using LorsaRa.Math;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.LinearAlgebra;
using System;

namespace LorsaRa.Physics.Flows.Characteristics.Recuperation
{
	public class EffectivityOneCorrection
	{
		#region Instance
		public static readonly EffectivityOneCorrection Instance = new EffectivityOneCorrection();
		#endregion

		DiagramEffectivityOneCorrection _diagram = null;

		public EffectivityOneCorrection()
		{
			/*
				Epsilon-1-Korrektur <=> Epsilon-W

				Es werden zwei Diagramme genutzt
				
				1. Einlasszustand der Luft am Entfeuchterrad.
				X-Achse ist die Feuchte (HumidityRatio)
				Y-Achse ist die Temperatur (Kelvin)

				2. Der Schnittpunkt wird in das untere Diagramm transformiert.
				Dort ergibt die transformierte Eintrittstemperatur zusammen mit der Austrittstemperatur
				die Epsilon-1-Korrektur (auf der Y-Achse).
			*/

			this._diagram = new DiagramEffectivityOneCorrection();
		}

		public Double CalculateEffectivityOneCorrection(Double humidityRatio, Double inletAirTemperature, Double exhaustAirTemperature)
		{
			var intersections = this._diagram.Upper.GetIntersectionOfHumidityRatioAtInletAirTemperature(humidityRatio, inletAirTemperature);
			// Zero means the upper lookup got a NaN input or found no point.
			if (intersections == Vector2.Zero)
			{
				return Double.NaN; // keine Lösung
			}

			// Schnittpunkt umrechen damit die absolute Temperatur verwendet werden kann
			var transformed = this._diagram.Transform(intersections, this._diagram.GetItemKey(this._diagram.Lower), this._diagram.GetItemKey(this._diagram.Upper));

			// The intersection is mapped by Transform, which is given the page keys of both
			// diagrams; a zero result again means no solution.
			if (transformed == Vector2.Zero)
			{
				return Double.NaN; // keine Lösung
			}

			// Only the transformed X coordinate is used; the exhaust temperature selects the curve
			// in the lower diagram.
			return this._diagram.Lower.GetEffectivity(transformed.X1, exhaustAirTemperature);
		}

		#region Diagram
		public class DiagramEffectivityOneCorrection : SplineSetsWithAxesPage
		{
			public static readonly Object UpperKey = nameof(DiagramEffectivityOneCorrection_Upper);
			public static readonly Object LowerKey = nameof(DiagramEffectivityOneCorrection_Lower);

			public DiagramEffectivityOneCorrection()
			{
				// Each diagram is stored under its own key, which Upper and Lower use to fetch it
				// back.
				this.Items.Add(UpperKey, new DiagramEffectivityOneCorrection_Upper());
				this.Items.Add(LowerKey, new DiagramEffectivityOneCorrection_Lower());
			}

			public DiagramEffectivityOneCorrection_Upper Upper => this.Items[UpperKey] as DiagramEffectivityOneCorrection_Upper;

			public DiagramEffectivityOneCorrection_Lower Lower => this.Items[LowerKey] as DiagramEffectivityOneCorrection_Lower;
		}

		public class DiagramEffectivityOneCorrection_Upper : PlacedSplineSetsWithAxes
		{
			public static readonly Object InletAirHumidityRatioKey = RelativeHumidity.Context;
			public static readonly Object InletAirTemperatureKey = Kelvin.Context;

			public static readonly Object MonitoredFunctionKey = "MonitoredFunction";

			internal DiagramEffectivityOneCorrection_Upper()
			{
				// Registers the axis and curve keys with null entries.
				this.XAxes[InletAirHumidityRatioKey] = null;
				this.YAxes[InletAirTemperatureKey] = null;
				this.SplineSets[MonitoredFunctionKey] = null;
			}

			public Vector2 GetIntersectionOfHumidityRatioAtInletAirTemperature(Double humidityRatio, Double inletAirTemperature)
			{
				if (Double.IsNaN(humidityRatio) || Double.IsNaN(inletAirTemperature))
				{
					return Vector2.Zero;
				}

				try
				{
					// Only the first intersection is used; if Intersect throws or returns nothing
					// to index, the catch returns Zero.
					var intersections = this.Intersect(InletAirHumidityRatioKey, humidityRatio, InletAirTemperatureKey, inletAirTemperature);
					return intersections[0];
				}
				catch (Exception)
				{
					return Vector2.Zero;
				}
			}
		}

		public class DiagramEffectivityOneCorrection_Lower : PlacedSplineSetsWithAxes
		{

			public static readonly Object EffectivityOneCorrectionKey = Effectivity.Context;
			public static readonly Object OutletAirTemperatureKey = Kelvin.Context;

			internal DiagramEffectivityOneCorrection_Lower()
			{
				this.YAxes[EffectivityOneCorrectionKey] = null;
				this.SplineSets[OutletAirTemperatureKey] = null;
			}

			public Double GetEffectivity(Double xPointCoordinate, Double outletAirTemperature)
			{
				if (Double.IsNaN(outletAirTemperature))
				{
					return Double.NaN;
				}

				try
				{
					// Reads the efficiency axis at x on the default X axis, on the curve keyed by
					// the Kelvin context; a null result or an exception yields NaN.
					var result = this.Evaluate(EffectivityOneCorrectionKey, DefaultXAxisKey, xPointCoordinate, OutletAirTemperatureKey, outletAirTemperature);
					return result?[0] ?? Double.NaN;
				}
				catch (Exception)
				{
					return Double.NaN;
				}
			}
		}
		#endregion
	}
}
