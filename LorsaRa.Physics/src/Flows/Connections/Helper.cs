/*
 * Static extensions that keep flow data on ports and connections as dynamic properties: a
 * context-scoped Flow and a valid-flow interval per port, and a flow connection tag per
 * connection. The tags classify ports as air inlet or outlet, water, water cooling or direct
 * evaporation, and locate the connection path for a tag. Other helpers find flow processors and
 * characteristics on a connection's FlowConnectionReactor. A handler on the Flow property keeps
 * derived values in step: speed comes from volume flow and the port's region area, then dynamic
 * and total pressure are recomputed.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Events;
using LorsaRa.Physics.Flows.Characteristics.Pressure;
using LorsaRa.Physics.Flows.Connections;
using LorsaRa.Physics.Flows.Intervals;
using LorsaRa.Physics.Materials.Intervals;
using LorsaRa.Physics.Properties;
using LorsaRa.Math.Connections;
using LorsaRa.Math.LinearAlgebra.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Physics.Flows.Connections
{
  public static class Helper
  {
    public static readonly DynamicProperty ValidFlowProperty;
    public static readonly DynamicProperty FlowProperty;
    public static readonly DynamicProperty FlowConnectionTagProperty;

    /// <summary>
    /// Registers the shared properties once per process and attaches OnFlowPropertyChanged to the
    /// Flow property, so flow changes on ports under any context pass through it.
    /// </summary>
    static Helper()
    {
      ValidFlowProperty = DynamicProperty.Register<IFlowInterval>("ValidFlow", default(IFlowInterval), true, default(DynamicProperty.CoerceWriteValueDelegate), true);
      Common.Metadata.Name[ValidFlowProperty.Metadata] = Resources.ValidFlow_Name;

      FlowProperty = DynamicProperty.Register<Flow>("Flow", default(Flow), false, default(DynamicProperty.CoerceWriteValueDelegate), true);
      FlowProperty.PropertyChanged += OnFlowPropertyChanged;

      // A connection without a tag reads the empty string.
      FlowConnectionTagProperty = DynamicProperty.Register<string>("FlowConnectionTag", string.Empty, true, null, true);
    }

    #region Port Operators

    public static double EffectiveArea(this IHaveDynamicProperties item)
    {
      // Ports without a region report 0, which OnFlowPropertyChanged treats as having no usable
      // area.
      IRegion region = item.Value<IRegion>(RegionConnectionReactor.RegionProperty);
      if (region != null)
        return region.Area;
      return 0.0;
    }

    public static Flow GetFlow(this IConnectionPort port, string context)
    {
      // Each context has its own Flow slot on the port, so conditions evaluated in different
      // contexts do not overwrite each other's flows.
      return port.Value<Flow>(FlowProperty.ForContext(context));
    }

    public static void SetFlow(this IConnectionPort port, Flow flow, string contextId)
    {
      port.SetValue<Flow>(FlowProperty.ForContext(contextId), flow);
    }

    public static void SetFlowFast(this DynamicProperties port, Flow flow, string contextId)
    {
      port.SetValueFast(FlowProperty.ForContext(contextId), flow);
    }

    public static IFlowInterval GetValidFlow(this IConnectionPort port)
    {
      return port.Value<IFlowInterval>(ValidFlowProperty);
    }

    public static IFlowInterval GetOrCreateValidFlow(this IConnectionPort port)
    {
      // Creates an empty interval on first use and stores it on the port, so later calls return
      // that same instance.
      var value = port.GetValidFlow();
      if (value == null)
      {
        value = new FlowInterval(new MaterialInterval());
        port.SetValidFlow(value);
      }
      return value;
    }

    public static void SetValidFlow(this IConnectionPort port, IFlowInterval value)
    {
      port.SetValue<IFlowInterval>(ValidFlowProperty, value);
    }

    public static void SetValidFlowFast(this IConnectionPort port, IFlowInterval value)
    {
      port.DP.SetValueFast(ValidFlowProperty, value);
    }

    public static string FlowConnectionTag(this IConnection connection)
    {
      return connection.Value<string>(FlowConnectionTagProperty);
    }

    public static void SetFlowConnectionTagFast(this IConnection connection, string flowConnectionTag)
    {
      connection.DP.SetValueFast(FlowConnectionTagProperty, flowConnectionTag);
    }

    public static string FirstFlowConnectionTag(this IEnumerable<IConnection> connections)
    {
      // Returns the first tag in sequence order that is neither null nor empty. It returns null
      // when there is none, including for an empty sequence.
      foreach (var connection in connections)
      {
        var platinumLine = connection.FlowConnectionTag();
        if (!string.IsNullOrEmpty(platinumLine))
          return platinumLine;
      }
      return null;
    }

    #endregion Port Operators

    #region Air Flow Port Operators

    public static bool IsAirFlowPort(this IConnectionPort port)
    {
      // A port with null Connections is not an air port, and connections whose tag is null never
      // match.
      return port.Connections?.Any(c =>
      {
        var tag = c.FlowConnectionTag();
        if (tag == null)
          return false;
        return tag == Flows.Helper.AirInletFlowConditionTag || tag == Flows.Helper.AirOutletFlowConditionTag;
      }) ?? false;
    }

    public static bool IsAirInletFlowPort(this IConnectionPort port)
    {
      return port.Connections?.Any(c => c.FlowConnectionTag() == Flows.Helper.AirInletFlowConditionTag) ?? false;
    }

    public static bool IsAirOutletFlowPort(this IConnectionPort port)
    {
      return port.Connections?.Any(c => c.FlowConnectionTag() == Flows.Helper.AirOutletFlowConditionTag) ?? false;
    }

    #endregion Air Flow Port Operators

    #region Water Flow Port Operators

    public static bool IsWaterFlowPort(this IConnectionPort port)
    {
      return port.Connections?.Any(c =>
      {
        var tag = c.FlowConnectionTag();
        if (tag == null)
          return false;
        return tag == Flows.Helper.WaterFlowConditionTag;
      }) ?? false;
    }

    public static bool IsWaterCoolingFlowPort(this IConnectionPort port)
    {
      return port.Connections?.Any(c =>
      {
        var tag = c.FlowConnectionTag();
        if (tag == null)
          return false;
        return tag == Flows.Helper.WaterCoolingFlowConditionTag;
      }) ?? false;
    }

    public static bool IsDirectEvaporationFlowPort(this IConnectionPort port)
    {
      return port.Connections?.Any(c =>
      {
        var tag = c.FlowConnectionTag();
        if (tag == null)
          return false;
        return tag == Flows.Helper.DirectEvaporationConditionTag;
      }) ?? false;
    }

    #endregion Water Flow Port Operators

    #region ConnectionPath Operators

    public static ConnectionPath FindAlongFlowTag(this IEnumerable<ConnectionPath> paths, string flowConnectionPath)
    {
      foreach (var path in paths)
      {
        // A path matches only when every connection carries exactly this tag, and the first match
        // in order wins. All is true for an empty list, so a path with no connections matches any
        // tag.
        if (path.Connections.All(c => c.FlowConnectionTag() == flowConnectionPath))
          return path;
      }
      return null;
    }

    #endregion ConnectionPath Operators

    public static T Processor<T>(this IConnection connection) where T : class, IFlowProcessor
    {
      var sensorReactor = connection.Reactor as FlowConnectionReactor;
      // Returns null when the connection's reactor is not a FlowConnectionReactor or has no
      // processors. Otherwise it returns the first processor of type T in array order.
      if (sensorReactor == null || sensorReactor.FlowProcessors == null)
        return default(T);
      for (int i = 0; i < sensorReactor.FlowProcessors.Length; ++i)
      {
        if (sensorReactor.FlowProcessors[i] is T processor)
          return processor;
      }
      return default(T);
    }

    public static IEnumerable<T> Processors<T>(this IConnection connection) where T : class, IFlowProcessor
    {
      var sensorReactor = connection.Reactor as FlowConnectionReactor;
      // Returns null, not an empty sequence, when there is no flow reactor or processor array, so
      // callers must check for null.
      if (sensorReactor == null || sensorReactor.FlowProcessors == null)
        return null;
      return sensorReactor.FlowProcessors.OfType<T>();
    }

    public static T GetCharacteristic<T>(this IConnection connection) where T : class
    {
      var reactor = connection.Reactor as FlowConnectionReactor;
      if (reactor == null || reactor.FlowProcessors == null)
        return default(T);
      for (int i = 0; i < reactor.FlowProcessors.Length; ++i)
      {
        // A matching processor with a null characteristic is skipped, and the search continues
        // with the next one.
        if (reactor.FlowProcessors[i] is FlowPropertyProcessor<T> processor)
        {
          var result = processor.Characteristic;
          if (result != null)
            return result;
        }
      }
      return default(T);
    }

    public static bool HasActivePressureCharacteristic(this IConnection connection)
    {
      var temp = connection.GetCharacteristic<Characteristics.Pressure.ICharacteristic>();
      // A connection without a pressure characteristic counts as inactive.
      return temp != null && temp.IsActive;
    }

    public static EventArgs DependsOnConnectionArguments(this EventArgs e, IConnection connection = null)
    {
      // Returns null unless the remaining arguments are an int-indexed sub-property that
      // IsIndexerSubProperty accepts for the connection. Otherwise it returns the next level of
      // sub-arguments.
      EventArgs args = e.WhereParentPropertyName("DependsOn").SubArguments();
      if (!args.IsIndexerSubProperty<int>(connection))
        return null;
      return args.SubArguments();
    }

    public static double CalculateDynamicPressure(double staticPressure, double speed)
    {
      // Returns half the first argument times the speed squared. For example, 1.2 and 10 give 0.5
      // × 1.2 × 100 = 60, and a speed of 0 gives 0.
      return 0.5 * staticPressure * (speed * speed);
    }

    public static double CalculateTotalPressure(double staticPressure, double dynamicPressure)
    {
      return staticPressure + dynamicPressure;
    }

    private static void Validate(this IConnectionPort port)
    {
      if (!(port is ConnectionPort))
        throw new ArgumentException("Unsupported port implementation");
    }

    private static void OnFlowPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      var property = e.DynamicProperty();
      // Reacts only to context variants of FlowProperty whose sender is a ConnectionPort.
      if (property.IsNull() || property.DefaultContextProperty != Flows.Connections.Helper.FlowProperty)
        return;
      var port = sender as ConnectionPort;
      if (port.IsNull())
        return;
      // Sub-arguments mean a value inside the stored Flow changed. Without them, the whole Flow
      // object on the port was replaced.
      if (e.SubArguments() != null)
      {
        var e1 = e as DynamicProperties.SubPropertyChangedEventArgs;
        if (e1.IsNull())
          return;
        var flow = e1.Sender as Flow;
        if (flow.IsNull())
          return;
        var e2 = e.LastSubArguments() as DynamicProperties.PropertyChangedEventArgs;
        if (e2.IsNull())
          return;
        var property2 = e2.Property;
        // A static pressure change leaves speed as stored and refreshes the dynamic pressure and
        // the total.
        if (property2 == Flows.Helper.StaticPressureProperty ||
            property2 == Flows.Helper.AtmosphericPressureProperty ||
            property2 == Flows.Helper.SpeedProperty)
        {
          Flows.Connections.Helper.CalculateAndSetDynamicAndTotalPressures(flow);
        }
        else if (property2 == Flows.Helper.VolumeFlowProperty)
        {
          // A volume flow change re-derives the speed from the port's area first, because the
          // pressures below read that speed.
          Flows.Connections.Helper.CalculateAndSetSpeed(flow, port.EffectiveArea());
          Flows.Connections.Helper.CalculateAndSetDynamicAndTotalPressures(flow);
        }
      }
      else
      {
        var e2 = e as DynamicProperties.PropertyChangedEventArgs;
        // A replacement is handled only when the arguments carry both a new and an old value.
        if (e2.IsNull() || e2.HasNewAndOldValue == false)
          return;
        var flow = e2.NewValue as Flow;
        if (flow.IsNull())
          return;
        var area = port.EffectiveArea();
        // For example, a volume flow of 2 over an area of 0.5 gives a speed of 4, and then a
        // dynamic pressure of 0.5 × static × 16.
        if (area > 0)
        {
          Flows.Connections.Helper.CalculateAndSetSpeed(flow, area);
          Flows.Connections.Helper.CalculateAndSetDynamicAndTotalPressures(flow);
        }
        else
        {
          // With no positive area, speed, dynamic pressure and total pressure are marked NaN,
          // while static pressure keeps its value.
          flow.DP.SetValueFast(Flows.Helper.SpeedProperty, double.NaN);
          flow.DP.SetValueFast(Flows.Helper.DynamicPressureProperty, double.NaN);
          flow.DP.SetValueFast(Flows.Helper.TotalPressureProperty, double.NaN);
        }
      }
    }

    private static void CalculateAndSetSpeed(Flow flow, double effectiveArea)
    {
      var volumeFlow = Flows.Helper.VolumeFlow(flow);
      // A NaN area or volume flow gives a NaN speed instead of a computed quotient.
      var speed = (double.IsNaN(effectiveArea) || double.IsNaN(volumeFlow)) ? double.NaN : volumeFlow / effectiveArea;
      flow.DP.SetValueFast(Flows.Helper.SpeedProperty, speed);
    }

    private static void CalculateAndSetDynamicAndTotalPressures(Flow flow)
    {
      var staticPressure = Flows.Helper.StaticPressure(flow);
      var dynamicPressure = Flows.Connections.Helper.CalculateDynamicPressure(staticPressure, Flows.Helper.Speed(flow));
      var totalPressure = Flows.Connections.Helper.CalculateTotalPressure(staticPressure, dynamicPressure);
      flow.DP.SetValueFast(Flows.Helper.TotalPressureProperty, totalPressure);
      flow.DP.SetValueFast(Flows.Helper.DynamicPressureProperty, dynamicPressure);
    }
  }

  /// <summary>
  /// Pairs a property name with a value. Both are set only in the constructor, because the setters
  /// are private.
  /// </summary>
  public class PropertyValue
  {
    public PropertyValue(string propertyName, object value)
    {
      this.PropertyName = propertyName;
      this.Value = value;
    }

    public string PropertyName { get; private set; }

    public object Value { get; private set; }
  }
}
