/*
 * Holds a list of groups and tests whether any group passed to IsSatisfied, or any of its parents
 * up the chain, is one of those groups or is returned by ThisAndAllChildren for one of them. The
 * Group and Groups properties mirror each other. Setting Group makes Groups a one-element array,
 * or null. Setting Groups makes Group its single item, or null otherwise. Every change of Groups
 * rebuilds the _testedGroups lookup set, so IsSatisfied only walks Parent links and does set
 * lookups. GroupsNameCondition instead passes each group's name to an inner text condition.
 */
using System.Collections.Generic;
using AsSystem = System;
using LorsaRa.Data;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Containments;
using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Products.Properties;
using LorsaRa.Common.Collections;

namespace LorsaRa.Products.Conditions
{
    /// <summary>
    /// Condition to check if any group is in list
    /// </summary>
    public class GroupsCondition : Condition<IList<Data.Group>>
    {
        /// <summary>
        /// Flattened lookup set filled only inside the SetGroups callback from _groups, so it stays
        /// in step with Groups as long as changes go through SetGroups.
        /// </summary>
        private HashSet<Group> _testedGroups;
        private Group _group;
        private IList<Group> _groups;

        #region Constructors
        public GroupsCondition() : base(Resources.Groups)
        { 
            _testedGroups = new HashSet<Group>();    
        }
        #endregion

        public Group Group
        {
            get => _group;
            set
            {
                // SetGroup compares references and returns false for the same group, so Groups is
                // replaced only on a real change; setting g gives Groups {g}, setting null clears
                // Groups.
                if (SetGroup(value))
                {
                    SetGroups(value != null ? new Group[] { value } : null);
                }
            }
        }

        public IList<Group> Groups
        {
            get => _groups;
            set
            {
                // SetGroups also compares references, so assigning an equal but different list
                // still counts as a change and rebuilds the lookup set.
                if (!SetGroups(value))
                {
                    return;
                }
                Group group = null;
                // Group mirrors Groups only when exactly one item is listed; null, an empty list
                // or a longer list leaves Group null.
                if (value != null && value.Count == 1)
                {
                    group = value[0];
                }

                // The private SetGroup is called rather than the Group setter, so Groups is not
                // overwritten with a new one-element array.
                SetGroup(group);
            }
        }
        public override bool IsSatisfied(IList<Group> groups)
        {
            // No configured groups means no restriction, the same rule IsAlwaysSatisfied reports.
            if (Groups.IsNullOrEmpty())
            {
                return true;
            }

            if (groups == null)
            {
                return false;
            }

            for (int i = 0; i < groups.Count; i++)
            {
                Group group = groups[i];
                // Example: configured {A}, where A's children include B, and the input group C has
                // parent B; C is not in the set but B is, so the walk returns true.
                while (group != null)
                {
                    if (_testedGroups.Contains(group))
                    {
                        return true;
                    }
                    group = group.Parent;
                }
            }

            return false;
        }


        /// <summary>
        /// Both properties are written; on load the Activator sets Group first and Groups second,
        /// so the Groups value decides the final state of both.
        /// </summary>
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddReferenceType(Group, nameof(Group));
            data.AddArray(Groups, nameof(Groups));
        }

        public override bool IsAlwaysSatisfied()
        {
            return Groups.IsNullOrEmpty();
        }

        private bool SetGroup(Group group)
        {
            bool changed = group != _group;
            if (changed)
            {
                SetValue(nameof(Group), group, ref _group, true);
            }

            return changed;
        }

        private bool SetGroups(IList<Group> groups)
        {
            bool changed = groups != _groups;
            if (changed)
            {
                // The callback stores the list and rebuilds _testedGroups from scratch; a null
                // list leaves the set empty.
                SetValue(nameof(Groups), groups, _groups, (v) =>
                {
                    _groups = v;
                    _testedGroups.Clear();
                    if (_groups != null)
                    {
                        foreach (Group i in _groups)
                        {
                            foreach (Group child in i.ThisAndAllChildren())
                            {
                                _testedGroups.Add(child);
                            }
                        }
                    }
                }, true);
            }

            return changed;
        }

        public new class Activator : Condition<IList<Group>>.Activator 
        {
            public override object CreateObject(IDeserializationData data)
            {
                // Initializer order matters: Group is assigned first and may set Groups to
                // {Group}, then the stored Groups replaces it and resets Group to match.
                return new GroupsCondition
                {
                    Group = data.GetPropertyValue(nameof(GroupsCondition.Group), (Group)null),
                    Groups = data.GetPropertyValue(nameof(GroupsCondition.Groups), (IList<Group>)null),
                };
            }
        }
    }

    /// <summary>
    /// Condition to check that name of any group is satisfied by condition
    /// </summary>
    public class GroupsNameCondition : ConditionWithCondition<IList<Group>, string>
    {
        #region Constructors
        public GroupsNameCondition() : base(new TextCondition(), Resources.Groups)
        { }
        #endregion

        public override bool IsSatisfied(IList<Group> groups)
        {
            // If the inner text condition accepts everything, even a null or empty group list
            // passes.
            if(Condition.IsAlwaysSatisfied())
            {
                return true;
            }
            if (groups.IsNullOrEmpty())
            {
                return false;
            }
            for(int i=0; i<groups.Count; i++)
            {
                // The first group whose name, taken through CurrentOrDefault, satisfies the inner
                // condition makes the whole condition true.
                if(Condition.IsSatisfied(groups[i].Name.CurrentOrDefault()))
                {
                    return true;
                }
            }
            return false;
        }


        public new class Activator : ConditionWithCondition<IList<Group>, string>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new GroupsNameCondition();
            }
        }
    }
}
