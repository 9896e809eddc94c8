/*
 * Backs a dialog that asks for a group name, with cancel and finish commands whose finish result
 * is passed to NavigateBack. Each GroupName change is checked against UsedGroupNames and sets
 * InvalidityDescription, and finish is enabled only when the name is non-empty and that
 * description is empty. The finish button is labelled with the "SaveAndClose" resource when
 * editing an existing item and with "Add" otherwise.
 */
namespace CalreLor.Core
{
    using System;
    using LorsaRa.Common;
    using LorsaRa.Common.Collections;
    using LorsaRa.Common.MVVM;
    using LorsaRa.Math;
    using LorsaRa.Modelling.Materials;

    /// <summary>
    /// Represents the view-model for a window
    /// for the entering of new group name.
    /// </summary>
    public class NameInputViewModel : WindowViewModelBase<Object>
    {

        /// <summary>
        /// Chooses only the finish button's label in InitCommands; the validation is the same in
        /// both modes.
        /// </summary>
        bool   _usedToEditExistingItem;
        String _groupName;
        string[] _usedGroupNames;
        string _invalidityDescription; 

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="NameInputViewModel"/> class.
        /// </summary>
        /// <param name="title">The title of this window.</param>
        /// <param name="usedToEditExistingItem">Name of the group is editing existing group</param>
        public NameInputViewModel(String title, Boolean usedToEditExistingItem = false)
        {
            this.WindowTitle = title;
            _usedToEditExistingItem = usedToEditExistingItem;
           
            // Also asks for command refresh on GroupName changes, so the finish button's enabled
            // state follows the typed name.
            this.RefreshCommandsOnPropertyChange("GroupName");
        }

        public String GroupName
        {
            get { return _groupName; }
            set
            {
                SetValue("GroupName", _groupName != value,
                    value, ref _groupName, refreshCommandStatus: true);
            }
        }

        /// <summary>
        /// Must be set before the name is entered: only a GroupName change runs the duplicate
        /// check, so assigning this later does not revalidate the current name.
        /// </summary>
        public string[] UsedGroupNames
        {
            get => _usedGroupNames;
            set => SetValue("UsedGroupNames", _usedGroupNames != value, value, ref _usedGroupNames, refreshCommandStatus: true);
        }

        public string InvalidityDescription
        {
            get =>_invalidityDescription;
            set => SetValue("InvalidityDescription", _invalidityDescription != value, value, ref _invalidityDescription, refreshCommandStatus: true);
        }

        protected override void InitCommands()
        {
            LorsaRa.Common.MVVM.Helper.AddCancelCommand(Commands, this.OnCancel);
            if (_usedToEditExistingItem)

                Commands.Add(this.OnFinish, this.OnCanFinish,
                            "GoNextOrFinish",
                            ResourceValue<String>.GetValue("SaveAndClose"));
            else
                Commands.Add(this.OnFinish, this.OnCanFinish,
                            "GoNextOrFinish",
                            ResourceValue<String>.GetValue("Add"));
        }

        void OnCancel()
        {
            this.NavigateBack(false);
        }

        Boolean OnCanFinish()
        {
            // Blocks finish for a null or empty name, then allows it only when no invalidity
            // message is set.
            if (String.IsNullOrEmpty(this.GroupName))

                return false;
            if(String.IsNullOrEmpty(this.InvalidityDescription))
                return true;

            return false;
        }

        void OnFinish()
        {
            this.NavigateBack(true);          
        }

        protected override void DoOnPropertyChanged(String propertyName,
            Object newValue = null, Object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == "GroupName")
            {

                // Array.IndexOf compares the whole string exactly, so "Team" and "team " count as
                // different names; a null list disables the check.
                if(UsedGroupNames!= null && Array.IndexOf( UsedGroupNames,GroupName) >= 0)
                {
                    this.InvalidityDescription = ResourceValue<String>.GetValue("GroupNameAlreadyUsed");
                }
                else
                {
                    // Clearing the message re-enables finish once the name is no longer a
                    // duplicate.
                    this.InvalidityDescription = null;
                }
              
                
            }
        }
    }
}
