/*
 * Dialog view model whose model is a single distance, shown as meters with a step of 1 and
 * confirmed by OK.
 */
using LorsaRa.Common.MVVM;
using static LorsaRa.Common.Qualities.SI.Base;
using PropertyMetadata = LorsaRa.Common.Metadata;

namespace LorsaRa.Modelling.IO;

public class ExpectedDistanceViewModel : WindowViewModelBase<double>
{
	#region Constructors

	/// <summary>
	/// Runs once per type, attaching the quality and step metadata to ModelProperty.
	/// </summary>
	static ExpectedDistanceViewModel()
	{
		PropertyMetadata.Quality[ModelProperty.Metadata] = Meter;
		PropertyMetadata.StepChange[ModelProperty.Metadata] = 1;
	}

	#endregion Constructors

	#region SimpleViewModelBase

	protected override void InitCommands() => Commands.AddOKCommand(OnOk);

	private void OnOk()
	{
		NavigateBack(true);
	}


	#endregion SimpleViewModelBase
}
