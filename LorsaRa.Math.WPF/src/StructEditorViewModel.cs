using System.Collections.Generic;
using System.Windows;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.UI.WPF.MVVM;

namespace LorsaRa.Math.WPF
{
    /// <summary>
    /// Edits a struct through one dependency property per field: a new Model fills the fields, and
    /// each changed field rebuilds Model.
    /// </summary>
    public abstract class StructEditorViewModel<M> : ViewModelBase<M>, IHaveAvailableProperties
        where M : struct
    {
        public abstract IEnumerable<IProperty> AvailableProperties { get; }

        protected override void InitCommands()
        {
        }

        protected override void OnModelChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnModelChanged(e);
            if (e.NewValue is M)
                FillValueProperties((M)e.NewValue);
        }

        protected static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((StructEditorViewModel<M>)d).SetValuePropertyToValue(e);
        }

        protected abstract void FillValueProperties(M value);

        protected abstract void SetValuePropertyToValue(DependencyPropertyChangedEventArgs e);
    }
}
