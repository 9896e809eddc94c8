using System.Collections.Generic;
using System.Windows;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.UI.WPF.MVVM;

namespace LorsaRa.Math.WPF
{
    /// <summary>
    /// Edits a struct through one dependency property per field: a new Model fills the fields, an
    /// edited field rebuilds Model.
    /// </summary>
    public abstract class StructEditorViewModel<M> : ViewModelBase<M>, IHaveAvailableProperties
        where M : struct
    {
        protected bool SkipValuePropertyChanged { get; private set; }

        public abstract IEnumerable<IProperty> AvailableProperties { get; }

        protected override void InitCommands()
        {
        }

        protected override void OnModelChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnModelChanged(e);
            if (e.NewValue is M)
            {
                // The fields are being filled from Model, not edited, so Model is not rebuilt from them.
                SkipValuePropertyChanged = true;
                FillValueProperties((M)e.NewValue);
                SkipValuePropertyChanged = false;
            }
        }

        protected static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = (StructEditorViewModel<M>)d;
            if (!viewModel.SkipValuePropertyChanged)
                viewModel.SetValuePropertyToValue(e);
        }

        protected abstract void FillValueProperties(M value);

        protected abstract void SetValuePropertyToValue(DependencyPropertyChangedEventArgs e);
    }
}
