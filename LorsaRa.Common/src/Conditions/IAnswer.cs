/*
 * Models weighted answers to conditions. An answer group pairs child condition-answer items with a
 * multi-operand logical operator, and an internal merger contract tests whether a list can be
 * merged and merges it.
 */
using System.Collections.Generic;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.Conditions
{
  public interface IAnswer
  {
    double Weight { get; }
  }

  public interface IAnswerGroup<T> : IAnswer, IChildren<IConditionAnswer<T>>
  {
    LogicalMultaryOperators Operation { get; }
  }

  interface IMerger<T>
  {
    #region Methods

    bool CanMerge(IList<T> list);
    void Merge(IList<T> list);

    #endregion
  }

  public interface IConditionAnswer<T>
  {
    ICondition<T> Condition { get; }
    IAnswer Answer { get; }
  }
}
