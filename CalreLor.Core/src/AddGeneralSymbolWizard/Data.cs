/*
 * Backs a symbol-picking window that holds the caller's symbol list, a window title and an
 * optional text entry, while the chosen symbol lives in Model. Both Add commands are enabled only
 * while Model is set and close the window with a true result. Cancel closes it with false.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalreLor.Core.AddGeneralSymbolWizard
{
    public class Data : WindowViewModelBase<ISceneNode<Vector2>>
    {
        private IList<ISceneNode<Vector2>> _symbols;
        private string _text;

        public Data(IList<ISceneNode<Vector2>> symbols, string title, bool showTextField)
        {
            // A null list is rejected here, so Symbols stays non-null until Clear runs.
            ValidationHelper.ValidateNonNullArgument(symbols, "symbols");

            WindowTitle = title;
            _symbols = symbols;
            ShowTextField = showTextField;
        }

        public IList<ISceneNode<Vector2>> Symbols
        {
            get { return _symbols; }
        }

        public string Text
        {
            get { return _text; }
            set { SetValue(nameof(Text), _text != value, value, ref _text); }
        }

        public bool ShowTextField { get; }

        public override void Clear()
        {
            base.Clear();
            // After Clear, both Symbols and the selection are null, so the Add commands report
            // that they cannot run.
            _symbols = null;
            Model = null;
        }

        protected override void InitCommands()
        {
            Commands.AddCancelCommand(OnCancel);
            Commands.AddAddCommand(OnAdd, OnCanAdd);
            Commands.Add(OnAddWithDelay, OnCanAdd, "AddWithDelay", ResourceValue<string>.GetValue("Add"), null);
        }

        private bool OnCanAdd()
        {
            return Model != null;
        }

        private void OnAdd()
        {
            NavigateBack(true);
        }

        private void OnCancel()
        {
            NavigateBack(false);
        }

        /// <summary>
        /// Checks the left mouse button up to ten times and waits 50 ms only when it is down. A
        /// button held throughout delays closing by about 10 × 50 = 500 ms, and a released button
        /// lets the loop finish at once.
        /// </summary>
        private async void OnAddWithDelay()
        {
            for (int i = 0; i < 10; i++)
            {
                if (NavigationService.Current.IsMouseLeftButtonDown())
                {
                    await Task.Delay(50);
                }
            }

            NavigateBack(true);
        }
    }
}
