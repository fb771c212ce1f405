using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;

namespace JSFFileViewer
{
	/// <summary>
	/// custom lass to allow binding to the FlowDocument used in the MessageDetails RichText box
	/// </summary>
	public class BindableRichTextBox : RichTextBox
	{
		/// <summary>
		/// FlowDocument object to bind to
		/// </summary>
		public new FlowDocument Document
		{
			// The 'new' keyword hides RichTextBox.Document so XAML can bind to this dependency
			// property. The base Document is not a dependency property, so OnDocumentChanged
			// copies each new value into it.
			get { return (FlowDocument)GetValue(DocumentProperty); }
			set { SetValue(DocumentProperty, value); }
		}

		/// <summary>
		/// property of the BindableRichTextBox
		/// </summary>
		public static readonly DependencyProperty DocumentProperty =
		   DependencyProperty.Register("Document", typeof(FlowDocument), typeof(BindableRichTextBox), new FrameworkPropertyMetadata(null, OnDocumentChanged));

		/// <summary>
		/// method attached to the Document callback
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="args"></param>
		public static void OnDocumentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			((RichTextBox)obj).Document = (FlowDocument)args.NewValue;
		}
	}
}
