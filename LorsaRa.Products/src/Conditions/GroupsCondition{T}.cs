/*
 * Tests whether a set of groups meets a configured group selection, where each selected group also
 * matches through every group below it. Group and Groups are kept in step by their setters:
 * setting one group makes it the only entry of Groups, and a Groups list of exactly one entry also
 * fills Group. Changing Groups rebuilds a flattened array of the selected groups and their
 * descendants, which IsSatisfied searches. An empty selection accepts everything.
 */
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Data;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Factories;
using LorsaRa.Common.XML;
using LorsaRa.Products.Properties;

namespace LorsaRa.Products.Conditions
{
    public class GroupsCondition<T> : Condition<IEnumerable<Group>>
        where T : Product
    {
        /// <summary>
        /// Selected groups plus all their descendants, without duplicates; null while Groups is
        /// null.
        /// </summary>
        private Group[] _testedGroups;
        #region Fields

        private Group _group;
        private IEnumerable<Group> _groups;

        #endregion

        #region Construction

        public GroupsCondition()
        {
            this.Name = LorsaRa.Products.Properties.Resources.Groups;
        }

        #endregion

        #region Serilaization

        public class Activator : Condition<IEnumerable<Group>>.Activator
        {
            #region Methods

            public override object CreateObject(IDeserializationData data)
            {
                return new GroupsCondition<T>()
                {
                    Group = data.GetPropertyValue<Group>("Group", null),
                    Groups = data.GetPropertyValue<IEnumerable<Group>>("Groups", null)
                };
            }

            #endregion
        }

        #endregion

        #region Properties

        /// <summary>
        /// If set, it overrides the Groups property
        /// </summary>
        public Group Group
        {
            get
            {
                return _group;
            }
            set
            {
                // Groups is replaced only when the group really changed, and a null group clears
                // Groups too.
                if (SetGroup(value))
                    SetGroups(value != null ? value.ToEnumerable() : null);
            }
        }

        /// <summary>
        /// If set, the rule checks is any product is on any of the groups.
        /// </summary>
        public IEnumerable<Group> Groups
        {
            get
            {
                return _groups;
            }
            set
            {
                if (!SetGroups(value))
                    return;

                // Example: Groups of [A, B] leaves Group null, while Groups of [A] sets Group to
                // A.
                Group group = null;
                if (value != null && value.Count() == 1)
                    group = value.First();
                SetGroup(group);
            }
        }

        #endregion

        #region Methods

        public override bool IsSatisfied(IEnumerable<Group> item)
        {
            // No selection means no restriction, matching IsAlwaysSatisfied.
            if (Groups.IsNullOrEmpty())
                return true;

            if (item.IsNullOrEmpty())
                return false;

            // True as soon as any selected group or one of its descendants is found in the given
            // groups.
            return _testedGroups.Any(group => item.Contains(group,true));
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddReferenceType(Group, "Group");
            data.AddArray(Groups, "Groups");
        }

		public override bool IsAlwaysSatisfied()
		{
            return Groups.IsNullOrEmpty();
		}

        #endregion

        #region Private

        private bool SetGroup(Group group)
        {
            // Compared by reference; the result tells the caller whether a change was made, so it
            // can skip syncing the other property.
            var success = group != _group;
            if (success)
              SetValue("Group", group, _group, _ => _group = group, true);
            return success;
        }

        private bool SetGroups(IEnumerable<Group> groups)
        {
            var success = groups != _groups;
            if(success)
                SetValue("Groups", groups, _groups, _ =>
                {
                    _groups = groups;
                    // The expansion happens here, once per change, rather than on each IsSatisfied
                    // call.
                    if (_groups == null)
                        _testedGroups = null;
                    else
					_testedGroups = _groups.SelectMany(g=>g.ThisAndAllChildren()).Distinct().ToArray();
                }, true);
            return success;
        }

        #endregion

    }
}
