using System.Windows;
using System.Windows.Input;

namespace JSFFileViewer
{
	/// <summary>
	/// Interaction logic for WindowChart.xaml
	/// </summary>
	public partial class WindowChart : Window
	{
		/// <summary>
		/// the chart view model, DataContext of the window
		/// </summary>
		public ChartViewModel VM { get; } = new ChartViewModel();

		public WindowChart()
		{
			InitializeComponent();

			this.DataContext = VM;
		}

		/// <summary>
		/// handle resizing of chart image
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Chart_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			VM.SetImageSize(e);
		}

		/// <summary>
		/// handle mouse button on chart image: left zooms in, right zooms out
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Chart_MouseDown(object sender, MouseButtonEventArgs e)
		{
			VM.SetZoomParm(e, (int)e.GetPosition(imgChart).X);
		}

		/// <summary>
		/// handle click on a channel CheckBox of the legend
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Channel_Click(object sender, RoutedEventArgs e)
		{
			VM.ColorSelectionUpdate();
			VM.UpdateSelectAllId();
		}

		/// <summary>
		/// handle click on the select all channels CheckBox
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SelectAllId_Click(object sender, RoutedEventArgs e)
		{
			VM.ColorSelectionUpdate();
		}
	}
}
