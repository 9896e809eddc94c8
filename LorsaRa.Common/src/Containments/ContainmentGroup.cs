/*
 * Combines child containments under a logical operator, so a value is contained when all children
 * accept it (And) or when any child does (Or). The ChildrenWritable base holds the children. The
 * operator is serialized alongside them and restored by the nested Activator.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Containments
{
  public class ContainmentGroup<T> : ChildrenWritable<IContainment<T>>, IContainmentGroup<T> 
  {
    private LogicalMultaryOperators _operation;

    /// <summary>
    /// The params array is passed on as an IList, so both constructors share one path into the
    /// base.
    /// </summary>
    public ContainmentGroup(LogicalMultaryOperators operation, params IContainment<T>[] children)
      : this(operation, (IList<IContainment<T>>) children)
    {

    }

    public ContainmentGroup(LogicalMultaryOperators operation, IList<IContainment<T>> children = null)
      : base(children)
    {
      _operation = operation;
    }

    /// <summary>
    /// Used by the Activator, which then fills the children and the operator from deserialized
    /// data.
    /// </summary>
    protected ContainmentGroup()
      : base(null)
    { 

    }

    public LogicalMultaryOperators Operation
    {
      get { return _operation; }
      protected set
      {
        if (_operation != value)
        {
          SetValue(nameof(Operation), value, ref _operation);
        }
      }
    }
        
    /// <summary>
    /// An empty group contains every value, whatever the operator. And stops at the first child
    /// that rejects the value, and Or stops at the first child that accepts it. Any other operator
    /// throws NotImplementedException.
    /// </summary>
    public bool Contains(T value)
    {
      IList<IContainment<T>> children = this.Children;
      if (children.Count == 0) { return true; }

      switch (this.Operation)
      {
        case LogicalMultaryOperators.And:
          for (int i = 0; i < children.Count; i++)
          {
            if (children[i].Contains(value) == false)
            {
              return false;
            }
          }
          return true;

        case LogicalMultaryOperators.Or:
          for (int i = 0; i < children.Count; i++)
          {
            if (children[i].Contains(value))
            {
              return true;
            }
          }
          return false;

        default:
          throw new NotImplementedException();
      }
    }

    #region IXmlWritable Members

    public override void Serialize(ISerializationData data)
    {
      base.Serialize(data);
      data.AddValueType(_operation, "Operation");
    }

    #endregion

    public class Activator : ChildrenWritable<IContainment<T>>.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        return new ContainmentGroup<T>();
      }

      public override void FillProperties(IDeserializationData data, object item)
      {
        // The operator is written to the field directly, which skips the change check in the
        // Operation setter.
        base.FillProperties(data, item);
        ((ContainmentGroup<T>)item)._operation = (LogicalMultaryOperators)data.GetPropertyValue("Operation");
      }
    }
  }
}
