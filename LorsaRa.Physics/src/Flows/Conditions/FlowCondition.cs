/*
 * Abstract base for a condition over connection ports, tested by pushing input flows along
 * connection paths under its own context string. Prepare writes each tagged input flow from the
 * held multi-flow data onto the input port of the matching path. Callers such as
 * Helper.IsSatisfiedOutput then solve the flow network, let the subclass judge the result in
 * IsSatisfiedOutput, and call ClearFlow to remove this context's flow from both ends of every
 * path. When the MultiFlowData property changes, each entry with a writable context gets a context
 * built from this condition's context string.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using LorsaRa.Physics.Flows.Conditions.Pressure;
using LorsaRa.Physics.Flows.Connections;

using System;
using System.Collections.Generic;

namespace LorsaRa.Physics.Flows.Conditions
{
  public abstract class FlowCondition : Condition<IEnumerable<IConnectionPort>>, IFlowCondition
  {
    private IMultiFlowData _multiFlowData;
    private string _context;

    public FlowCondition(string name, string context, IMultiFlowData data)
      : base(name)
    {
      // The data must be non-null, but the context string is stored without any check.
      Common.ValidationHelper.ValidateNonNullArgument(data, "data");
      this._multiFlowData = data;
      this._context = context;

      // Registers the data under the MultiFlowData property name, so DoOnPropertyChanged reacts to
      // it under that name.
      RegisterSubChange(true, _multiFlowData, Reflector.Property<IFlowCondition, IMultiFlowData>(x => x.MultiFlowData));
    }

    public IMultiFlowData MultiFlowData
    {
      get { return _multiFlowData; }
      set
      {
        Common.ValidationHelper.ValidateNonNullArgument(value, "MultiFlowData");
        // Assigning the instance already held returns early and raises no change.
        if (value == _multiFlowData)
          return;
        SetValue(Reflector.Property<IFlowCondition, IMultiFlowData>(x => x.MultiFlowData), value, ref _multiFlowData, true);
      }
    }

    public string Context => _context;

    public virtual bool Prepare(IEnumerable<ConnectionPath> connectionPaths)
    {
      // Only a path whose connections all carry the tag gets that tag's input flow. Tags with no
      // matching path are skipped, and this base version always reports success.
      foreach (var flowConnectionTag in MultiFlowData.MultiData.Keys)
      {
        var connectionPath = connectionPaths.FindAlongFlowTag(flowConnectionTag);
        if (connectionPath != null)
        {
          var inFlow = MultiFlowData.MultiData[flowConnectionTag].Input;
          connectionPath.Input.SetFlow(inFlow, Context);
        }
      }
      return true;
    }

    public virtual void ClearFlow(IEnumerable<ConnectionPath> connectionPaths)
    {
      // The property is scoped to this condition's context, so flows stored under other contexts
      // on the same ports are left in place.
      var dynamicProperty = Connections.Helper.FlowProperty.ForContext(Context);
      foreach (var path in connectionPaths)
      {
        path.Input.ClearValue(dynamicProperty);
        path.Output.ClearValue(dynamicProperty);
      }
    }

    public override bool IsAlwaysSatisfied()
    {
      return false;
    }

    public override void Serialize(ISerializationData data)
    {
      base.Serialize(data);
      data.Add(this.MultiFlowData, "MultiFlowData", SerializationType.Attribute);
      data.Add(Context, "Context", SerializationType.Attribute);
    }

    public abstract bool IsSatisfiedOutput(IEnumerable<ConnectionPath> connectionPaths);

    protected override object DoClone(object context)
    {
      var result = base.DoClone(context) as FlowCondition;
      // Cloning overwrites parent class references to the original. So set to null first.
      result._multiFlowData = null;
      result._context = null;

      // The clone takes the value from CloneOrDefault and registers it itself, so sub-changes of
      // its data reach the clone rather than the original.
      result._multiFlowData = MultiFlowData.CloneOrDefault(default(IMultiFlowData));
      result._context = Context;

      result.RegisterSubChange(true, result._multiFlowData, Reflector.Property<IFlowCondition, IMultiFlowData>(x => x.MultiFlowData));

      return result;
    }

    protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
    {
      base.DoOnPropertyChanged(propertyName, newValue, oldValue);
      if (propertyName == Reflector.Property<IFlowCondition, IMultiFlowData>(x => x.MultiFlowData))
      {
        // Entries that do not implement IHaveContextWritable<string> are left unchanged. The
        // others get a context using this condition's context string for both arguments.
        foreach (var data in MultiFlowData.MultiData.Values)
        {
          if (data is IHaveContextWritable<string>)
            ((IHaveContextWritable<string>)data).Context = new Common.Contexts.Context<string>(Context, Context);
        }
      }
    }
  }
}
