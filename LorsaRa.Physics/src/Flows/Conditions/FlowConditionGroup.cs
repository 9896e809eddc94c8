/*
 * Combines several flow conditions with a logical And and evaluates them as one unit over a set of
 * ports. IsSatisfied passes the ports to Helper.IsSatisfiedOutput, which collects input/output
 * connection paths into a reused list and lets the group Prepare them. It then solves the flows in
 * the group's context, checks each enabled child's output, and always clears the context's flows
 * in a finally block. The group holds one multi-flow data instance and pushes it to its children
 * when it is set and when the group reports a change to it, so the children read the group's data.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Events;
using LorsaRa.Physics.Flows.Connections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Physics.Flows.Conditions
{
  public class FlowConditionGroup : ConditionGroupBase<IEnumerable<IConnectionPort>>, IFlowCondition
  {
    private string _context;
    private IMultiFlowData _multiFlowData;
    private IFlowCondition[] _children;

    /// <summary>
    /// Scratch list filled during each IsSatisfied call and emptied afterwards. Each clone gets its
    /// own list.
    /// </summary>
    private List<ConnectionPath> _inputsAndOutputs = new List<ConnectionPath>();

    public FlowConditionGroup(string context, IMultiFlowData flowData, IFlowCondition[] children)
    {
      ValidationHelper.ValidateNonNullArgument(flowData, "flowData");
      // At least one child is required.
      ValidationHelper.ValidateNonNullOrEmptyArgument(children, "children");

      this._context = context;
      this._multiFlowData = flowData;
      this._children = children;

      RegisterSubChange(true, _multiFlowData, Reflector.Property<IFlowCondition, IMultiFlowData>(x => x.MultiFlowData));
    }

    public string Context => _context;

    public IMultiFlowData MultiFlowData
    {
      get { return _multiFlowData; }
      set
      {
        ValidationHelper.ValidateNonNullArgument(value, "MultiFlowData");
        // The change notice is raised only for a new instance, but the value is handed to every
        // child even when it is unchanged.
        SetValue(Reflector.Property<IFlowCondition, IMultiFlowData>(x => x.MultiFlowData), value != _multiFlowData, value, ref _multiFlowData, true);
        foreach (var child in Children)
          (child as IFlowCondition).MultiFlowData = value;
      }
    }

    protected override IEnumerable<ICondition<IEnumerable<IConnectionPort>>> ChildrenInternal => _children;

    public bool Prepare(IEnumerable<ConnectionPath> connectionPaths)
    {
      // If there is a 'first' pressure condition that is active then this condition needs to
      // delegate the preparation to that converter. Otherwise this condition will prepare the input flow
      // itself.
      var pressureConverter = Enumerable.OfType<Pressure.Condition>(Children.Enabled(false).Unwrap(false, true)).FirstOrDefault();
      // When an enabled pressure condition exists, its Prepare result is returned and the group
      // writes no input flows itself.
      if (pressureConverter != null)
        return pressureConverter.Prepare(connectionPaths);

      // Same preparation as FlowCondition.Prepare: each tag's input flow goes onto the input port
      // of the first path whose connections all carry that tag.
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

    public void ClearFlow(IEnumerable<ConnectionPath> connectionPaths)
    {
      var dynamicProperty = Connections.Helper.FlowProperty.ForContext(Context);
      foreach (var path in connectionPaths)
      {
        // Clears through the port's DP with ClearValueFast, not through ClearValue.
        path.Input.DP.ClearValueFast(dynamicProperty);
        path.Output.DP.ClearValueFast(dynamicProperty);
      }
    }

    public bool IsSatisfiedOutput(IEnumerable<ConnectionPath> connectionPaths)
    {
      // Children that are IEnableable and disabled are skipped, and the others must all pass. For
      // example, if the second of three enabled children returns false, the third is never
      // checked. With no checked child, the result is true.
      foreach (var element in Children)
      {
        if (element is IEnableable == false || (element as IEnableable).IsEnabled)
        {
          var subCondition = element as IFlowCondition;
          if (subCondition != null)
          {
            var satisfied = false;
            try
            {
              satisfied = subCondition.IsSatisfiedOutput(connectionPaths);
            }
            catch (Exception e)
            {
              // A child that throws is logged and treated as unsatisfied, so the group fails.
              ApplicationLog.Instance.AddException(e);
            }
            if (!satisfied)
              return false;
          }
        }
      }
      return true;
    }

    public override bool IsSatisfied(IEnumerable<IConnectionPort> ports)
    {
      // An IList is used as given; any other sequence is copied once into an array.
      var ports2 = ports as IList<IConnectionPort> ?? ports.ToArray();
      var result = Helper.IsSatisfiedOutput(this, ports2, _inputsAndOutputs);
      // Emptied after each call so the next evaluation starts with no paths.
      _inputsAndOutputs.Clear();
      return result;
    }

    protected override object DoClone(object context)
    {
      var result = base.DoClone(context) as FlowConditionGroup;
      // Children and data are cloned, then each cloned child is pointed at the clone's data rather
      // than the original's.
      result._children = _children.Select(c => c.CloneOrDefault((IFlowCondition)null)).ToArray();
      result._multiFlowData = _multiFlowData.CloneOrDefault((IMultiFlowData)null);
      foreach (var child in result._children)
        child.MultiFlowData = result._multiFlowData;
      result._inputsAndOutputs = new List<ConnectionPath>();

      result.RegisterSubChange(true, result._multiFlowData, Reflector.Property<IFlowCondition, IMultiFlowData>(x => x.MultiFlowData));
      return result;
    }

    protected override void DoOnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {
      base.DoOnPropertyChanged(e);
      if (e.SinglePropertyName() == Reflector.Property<IFlowCondition, IMultiFlowData>(x => x.MultiFlowData))
      {
        foreach (var child in Children)
          SetDataToCondition(child);
      }
    }

    /// <summary>
    /// Default hands every port to every condition; subclasses may narrow it.
    /// </summary>
    protected virtual IEnumerable<IConnectionPort> GetPortsForCondition(IEnumerable<IConnectionPort> allPorts, IFlowCondition condition)
    {
      return allPorts;
    }

    protected override LogicalMultaryOperators GetOperation()
    {
      return LogicalMultaryOperators.And;
    }

    private void SetDataToCondition(ICondition<IEnumerable<IConnectionPort>> condition)
    {
      // Looks through wrappers around the child and gives the data to the first flow condition
      // found. A child with none is left alone.
      var flowCondition = condition.UnwrapAll(true).OfType<IFlowCondition>().FirstOrDefault();
      if (flowCondition != null)
        flowCondition.MultiFlowData = MultiFlowData;
    }
  }

  /// <summary>
  /// Runs one full evaluation of a flow condition: find paths, prepare, solve in the condition's
  /// context, test, then clear.
  /// </summary>
  public static class Helper
  {
    public static bool IsSatisfiedOutput(IFlowCondition condition, IList<IConnectionPort> ports, List<ConnectionPath> inputsAndOutputs)
    {
      // Null or empty ports give false before any path is collected, so nothing needs clearing.
      if (ports.IsNullOrEmpty())
        return false;
      Common.Connections.Helper.FindInputsAndOutputs(ports, inputsAndOutputs, null);
      try
      {
        // A false Prepare ends the check as unsatisfied, and the finally block still clears the
        // flows.
        if (!condition.Prepare(inputsAndOutputs))
          return false;
        FlowConnectionReactor.Solve(inputsAndOutputs, null, condition.Context);
        return condition.IsSatisfiedOutput(inputsAndOutputs);
      }
      catch (Exception e)
      {
        // Any exception from preparing, solving or testing is logged and reported as unsatisfied.
        ApplicationLog.Instance.AddException(e);
        return false;
      }
      finally
      {
        // Runs on every exit after the paths are found, so no flow under this context stays on the
        // ports.
        condition.ClearFlow(inputsAndOutputs);
      }
    }
  }
}
