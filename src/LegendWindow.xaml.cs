/*
 * Builds a fixed list of legend rows, sorts it by field name, and exposes it through LegendList,
 * with the window as its own data context. The rows describe the background colours that
 * MessageDetailsConverter paints on message detail lines. The list is filled and sorted before the
 * data context is set, so the binding reads the final order. A plain List raises no change
 * notifications, so rows added after construction would not appear.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;

namespace JSFFileViewer
{
	/// <summary>
	/// Interaction logic for LegendWindow.xaml
	/// </summary>
	public partial class LegendWindow : Window
	{
		/// <summary>
		/// Being readonly, this can only be reassigned in the constructor, which replaces it once
		/// with the sorted copy.
		/// </summary>
		private readonly List<LegendItem> legendList = new List<LegendItem>();

		public LegendWindow()
		{
			InitializeLegendList();

			// OrderBy is a stable sort, so rows that share a field keep their insertion order; the
			// two GroupCoordX rows stay red first, then yellow.
			this.legendList = this.legendList.OrderBy(o => o.Field).ToList();

			InitializeComponent();

			// The window binds to itself so the XAML can read LegendList directly.
			this.DataContext = this;
		}

		public IEnumerable<LegendItem> LegendList
		{
			get { return this.legendList; }
		}

		/// <summary>
		/// Colours follow the converter's rules. Red marks out-of-order or bad values, the
		/// (255,190,0) orange marks order by message source or suspect values, and yellow marks a
		/// cleared validity bit. The text is not read by the converter, so a changed rule there
		/// needs a matching edit here.
		/// </summary>
		private void InitializeLegendList()
		{
			this.legendList.Add(new LegendItem("TimeSince1970", Colors.Red, "Sonar or Bathy data message is out of order in time by subsystem"));
			this.legendList.Add(new LegendItem("PingNumber", Colors.Red, "Sonar or Bathy data message is out of order in ping number by subsystem"));
			// This orange is the same RGB value the converter uses, so both views show one colour.
			this.legendList.Add(new LegendItem("MessageSource", Color.FromRgb(255, 190, 0), "2xxx message is out of order in time by MessageSource"));

			this.legendList.Add(new LegendItem("NumberOfSamples", Colors.Red, "Invalid value in Bathy data message"));

			this.legendList.Add(new LegendItem("GroupCoordX", Colors.Red, "Invalid value in Sonar data message"));
			this.legendList.Add(new LegendItem("GroupCoordX", Colors.Yellow, "Not available in Sonar data message"));
			this.legendList.Add(new LegendItem("GroupCoordY", Colors.Red, "Invalid value in Sonar data message"));
			this.legendList.Add(new LegendItem("GroupCoordY", Colors.Yellow, "Not available in Sonar data message"));
			this.legendList.Add(new LegendItem("NMEACourse", Colors.Yellow, "Not available in Sonar data message"));
			this.legendList.Add(new LegendItem("NMEASpeed", Colors.Yellow, "Not available in Sonar data message"));
			this.legendList.Add(new LegendItem("Heading", Color.FromRgb(255, 190, 0), "Invalid value in Sonar data message"));
			this.legendList.Add(new LegendItem("Heading", Colors.Yellow, "Not available in Sonar data message"));
			this.legendList.Add(new LegendItem("Pressure", Colors.Yellow, "Not available in Sonar data message"));
			this.legendList.Add(new LegendItem("Pitch", Colors.Yellow, "Not available in Sonar data message"));
			this.legendList.Add(new LegendItem("Roll", Colors.Yellow, "Not available in Sonar data message"));
			this.legendList.Add(new LegendItem("Altitude", Colors.Yellow, "Not available in Sonar data message"));
			this.legendList.Add(new LegendItem("WaterTemperature", Colors.Yellow, "Not available in Sonar data message"));
			this.legendList.Add(new LegendItem("Depth", Colors.Yellow, "Not available in Sonar data message"));
			this.legendList.Add(new LegendItem("Annotation", Colors.Yellow, "Not available in Sonar data message"));
			this.legendList.Add(new LegendItem("CableOut", Colors.Yellow, "Not available in Sonar data message"));
			this.legendList.Add(new LegendItem("KP", Colors.Yellow, "Not available in Sonar data message"));
			this.legendList.Add(new LegendItem("SoundSpeed", Colors.Yellow, "Not available in Sonar data message"));
			this.legendList.Add(new LegendItem("DataFormat", Color.FromRgb(255, 190, 0), "Compressed data format in Sonar data message"));
			this.legendList.Add(new LegendItem("PulsePower", Color.FromRgb(255, 190, 0), "Invalid value in Sonar data message"));
			this.legendList.Add(new LegendItem("ADCMax", Colors.Red, "Bad value in Sonar data message"));
			this.legendList.Add(new LegendItem("Samples", Colors.Red, "Invalid value in Sonar data message"));

			this.legendList.Add(new LegendItem("GGAStatus", Colors.Yellow, "Not available in Bathy status message"));
			this.legendList.Add(new LegendItem("GGKStatus", Colors.Yellow, "Not available in Bathy status message"));
			this.legendList.Add(new LegendItem("Satellites", Colors.Yellow, "Not available in Bathy status message"));
			this.legendList.Add(new LegendItem("DilutionOfPrecision", Colors.Yellow, "Not available in Bathy status message"));
		}
	}
}
