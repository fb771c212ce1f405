using System.Windows;
using System.Windows.Controls;

namespace JSFFileViewer
{
	/// <summary>
	/// Interaction logic for LogWindow.xaml
	/// </summary>
	public partial class LogWindow : Window
	{
		/// <summary>
		/// The window shares the caller's Logger as its DataContext rather than creating its own.
		/// </summary>
		public LogWindow(Logger vm) : base()
		{
			InitializeComponent();

			this.DataContext = vm;
		}
	}
}
