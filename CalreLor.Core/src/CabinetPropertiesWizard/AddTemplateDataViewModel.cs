/*
 * Collects a new template name as the Model string. OK is enabled only for a non-empty name that
 * no entry in CabinetTemplates already uses, and it navigates back with true.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using System;
using System.Linq;

namespace CalreLor.Core.CabinetPropertiesWizard
{
    public class AddTemplateDataViewModel : WindowViewModelBase<string>
    {
		private TemplateData[] _cabinetTemplates;

        public AddTemplateDataViewModel()
        {
			WindowTitle = ResourceValue<string>.GetValue("SaveAsTemplate");
			WindowIcon = "Add";
		}

		public TemplateData[] CabinetTemplates
		{
			get => _cabinetTemplates;
			set => SetValue(nameof(CabinetTemplates), _cabinetTemplates != value, value, ref _cabinetTemplates);
		}

		protected override void InitCommands()
		{
			Commands.Add(new Action(OnSave), new Func<bool>(OnCanSave), "OK", ResourceValue<string>.GetValue("UIDocuments_SaveCommand"), null);
		}

		private bool OnCanSave()
		{
			if (String.IsNullOrEmpty(Model)) return false;
			// Names are compared exactly and case-sensitively, so "A" passes when "a" exists; a
			// null CabinetTemplates skips this check.
			if (CabinetTemplates != null && CabinetTemplates.Any(t => t.Name == Model)) return false;
			return true;
		}

		private void OnSave()
		{
			NavigateBack(true);
		}
	}
}
