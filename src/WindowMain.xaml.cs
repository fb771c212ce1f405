using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace JSFFileViewer
{
	/// <summary>
	/// the JSFFileViewer Window class
	/// </summary>
	public partial class WindowMain : Window
	{
		private readonly MainViewModel _vm = new MainViewModel();
		private LogWindow logWin;

		public WindowMain()
		{
			InitializeComponent();

			// Named elements exist only after InitializeComponent. Starting hidden sets the header
			// to "Include Graph", which DisplayGraph relies on.
			this.HideDisplayGraph();

			this.DataContext = _vm;

			// The log window is modeless, so it would stay open after the main window closes
			// unless it is closed here.
			this.Closed += delegate(object s, EventArgs e)
			{
				if (this.logWin != null)
				{
					this.logWin.Close();
				}
				_vm.OnWindowClose();
			};
		}

		/// <summary>
		/// handle resizing of chart image
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void Image_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			_vm.ImageSizeChanged(e);
		}

		/// <summary>
		/// Collapse GraphOptions and GraphicDisplay grids to exclude graph
		/// </summary>
		public void HideDisplayGraph()
		{
			this.GraphOptions.Visibility = Visibility.Collapsed;
			this.GraphicDisplay.Visibility = Visibility.Collapsed;
			this.btnDisplayGraph.Header = "Include Graph";
		}

		/// <summary>
		/// handle menu About
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CopyrightInformation(object sender, RoutedEventArgs e)
		{
			MessageBox.Show("JSFFile Viewer Version 2022.123" + Environment.NewLine +
				"Copyright (c) 2013, 2015, 2016, 2018, 2022 ValdeNex" + Environment.NewLine + Environment.NewLine +
				"Mon-Fri. 8AM-5PM EST: +1-555-010-0100" + Environment.NewLine + "After Business Hours: +1-555-010-0199" + Environment.NewLine + "www.vendor.example");
		}

		/// <summary>
		/// handle menu File-Exit
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ExitProgram(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}

		/// <summary>
		/// handle menu Include/Exclude Graph
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DisplayGraph(object sender, RoutedEventArgs e)
		{
			// The header text is the only toggle state. It must exactly match the strings set here
			// and in HideDisplayGraph.
			if ((string)this.btnDisplayGraph.Header == "Include Graph")
			{
				this.GraphOptions.Visibility = Visibility.Visible;
				this.GraphicDisplay.Visibility = Visibility.Visible;
				this.btnDisplayGraph.Header = "Exclude Graph";
			}
			else
			{
				this.GraphOptions.Visibility = Visibility.Collapsed;
				this.GraphicDisplay.Visibility = Visibility.Collapsed;
				this.btnDisplayGraph.Header = "Include Graph";
			}
		}

		/// <summary>
		/// handle menu Help-Legend
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OpenLegendWindow(object sender, RoutedEventArgs e)
		{
			LegendWindow legend = new LegendWindow();

			// This is a modal dialog, and each call builds a new window.
			legend.ShowDialog();
		}

		/// <summary>
		/// handle menu Log
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OpenLog(object sender, RoutedEventArgs e)
		{
			// Only one log window is kept. The Closed handler clears the field because a closed
			// WPF window cannot be shown again, so the next call creates a new one.
			if (this.logWin == null)
			{
				this.logWin = new LogWindow(_vm.Logger);
				this.logWin.Closed += delegate(object s, EventArgs ce)
				{
					this.logWin = null;
				};
			}

			// Show and Activate do not restore a minimized window, so its state is reset first.
			if (this.logWin.WindowState == WindowState.Minimized)
			{
				this.logWin.WindowState = WindowState.Normal;
			}

			this.logWin.Show();
			this.logWin.Activate();
		}

		/// <summary>
		/// handle click on first ListBox CheckBoxes  (subsystems)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FilterClickedSS(object sender, RoutedEventArgs e)
		{
			// Keeps the selected message visible after the filter changes the list.
			MessageListBox.ScrollIntoView(_vm.SelectedMessageHeader);
			_vm.UpdateSelectAllSS();
		}

		/// <summary>
		/// handle click on second ListBox CheckBoxes (channels)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FilterClickedCh(object sender, RoutedEventArgs e)
		{
			MessageListBox.ScrollIntoView(_vm.SelectedMessageHeader);
			_vm.UpdateSelectAllCh();
		}

		/// <summary>
		/// handle click on third ListBox CheckBoxes (message ids)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FilterClickedId(object sender, RoutedEventArgs e)
		{
			MessageListBox.ScrollIntoView(_vm.SelectedMessageHeader);
			_vm.UpdateSelectAllId();
		}
	}
}
