/*
 * Extends the 2D translate tool with an optional mode that moves along X in whole grid steps. Its
 * editor data holds TranslateUsingTE and an integer TEOffset. Changing TEOffset rewrites Offset as
 * TEOffset times the ModelGridStep application setting on X, with Y at zero. The tool lists
 * TEOffset among its editable properties only while TranslateUsingTE is on. It raises a change of
 * AvailableProperties whenever that flag toggles, so the property list is rebuilt.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using System.Collections.Generic;
using System.ComponentModel;
using static CalreLor.Core.Helper;

namespace CalreLor.Core.Project
{
	public class FrontViewTranslator : LorsaRa.Modelling.Scene.D2.Translator
	{
        #region nested types

		public class TranslatorEditorData : EditorData<Vector2>
		{
            public static IProperty TranslateUsingTEProperty;
            public static IProperty TEOffsetProperty;

			static TranslatorEditorData()
			{
				TranslateUsingTEProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<TranslatorEditorData>(nameof(TranslateUsingTE), true, false, new ResourceValue<string>("TranslateUsingTE"), null);
				TEOffsetProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<TranslatorEditorData>(nameof(TEOffset), true, false, new ResourceValue<string>("TEOffset"), null);
				// TEOffset changes by 1.0 per step.
				LorsaRa.Common.Metadata.StepChange[TEOffsetProperty.Metadata] = 1.0;
			}

			private int _teOffset;
			private bool _translateUsingTE;

			public bool TranslateUsingTE
			{
				get
				{
					return _translateUsingTE;
				}
				set
				{
					SetValue(nameof(TranslateUsingTE), _translateUsingTE != value, value, ref _translateUsingTE);
				}
			}

			public int TEOffset
			{
				get
				{
					return _teOffset;
				}
				set
				{
                    SetValue(nameof(TEOffset), _teOffset != value, value, ref _teOffset);
				}
			}

			protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
			{
				base.DoOnPropertyChanged(propertyName, newValue, oldValue);

				if (nameof(TEOffset) == propertyName)
				{
					// translate only allong X axis
					this.Offset = new Vector2(this.TEOffset * LorsaRa.Common.ApplicationSettings.Instance.GetValue<double>(ModelGridStepProperty), 0);
				}
			}

            public override void Reset()
            {
                base.Reset();

				// If TEOffset was not already 0, this also resets Offset to zero through
				// DoOnPropertyChanged.
				TEOffset = 0;
            }
        }
        #endregion

		public FrontViewTranslator()
		{
			base.EditorData = new TranslatorEditorData();
		}

		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				// The toggle is always listed, ahead of the base properties.
				yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(ObservableWithStateMachine<Vector2>.EditorDataProperty, TranslatorEditorData.TranslateUsingTEProperty);

				if ((this.EditorData as TranslatorEditorData).TranslateUsingTE)
				{
					yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(ObservableWithStateMachine<Vector2>.EditorDataProperty, TranslatorEditorData.TEOffsetProperty);
				}

				foreach (var p in base.AvailableProperties)
				{
					yield return p;
				}
			}
		}

		protected override void OnEditorDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnEditorDataPropertyChanged(sender, e);

            if (e.SinglePropertyName() == nameof(TranslatorEditorData.TranslateUsingTE))
            {
                // Lets bound views fetch the list again, since TEOffset appears or disappears with
                // the flag.
                OnPropertyChanged(nameof(AvailableProperties));
            }
		}
	}
}
