using System.Windows.Controls;

namespace CalreLor.Core.WPF
{
	/// <summary>
	/// The main window's page. The window navigates from it to the print preview and back.
	/// </summary>
	public class MainPageBase : Page
	{
	}
}
