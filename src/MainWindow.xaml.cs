namespace JSFFileViewer
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MainWindow"/> class.
    /// </summary>
    public MainWindow()
    {
      // Must run first, because XAML-named fields stay null until InitializeComponent assigns
      // them.
      this.InitializeComponent();
      this.Dg.AutoGenerateColumns = true;
    }
  }
}
