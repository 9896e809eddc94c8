/*
 * One-way multi-binding converter that takes exactly two values, an IProject and a
 * ProjectsViewModel, and returns the view model's GetProjectViewModel result. A wrong count or
 * wrong types yield null, and converting back throws.
 */
using System;
using System.Windows.Data;
using LorsaRa.Common;
using LorsaRa.Data.Project;

namespace LorsaRa.DesignCenter.Project
{
	public class ProjectToViewModelConverter : IMultiValueConverter
	{
		public static readonly ProjectToViewModelConverter Instance = new ProjectToViewModelConverter();

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if(values.Length != 2)
				return null;

			IProject project = values[0] as IProject;
			ProjectsViewModel vm = values[1] as ProjectsViewModel;

			if(project == null || vm == null)
				return null;

			return vm.GetProjectViewModel(project);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
