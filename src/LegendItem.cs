/*
 * An immutable legend row: a field name, the highlight colour shown for it, and the text
 * explaining what that colour means.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace JSFFileViewer
{
	public class LegendItem
	{
		public LegendItem(string field, Color color, string description)
		{
			this.Field = field;
			this.Color = color;
			this.Description = description;
		}

		public string Field { get; private set; }
		public Color Color { get; private set; }
		public string Description { get; private set; }
	}
}
