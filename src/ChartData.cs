/*
 * Plain data holders for charting. A titled series has axis labels and points tagged by subsystem
 * and channel. Descriptors pair a display name with a reflected field, or a message id with its
 * runtime type.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace JSFFileViewer
{
	public class ChartData
	{
		public string Title { get; set; }
		public string LabelX { get; set; }
		public string LabelY { get; set; }

		public List<ChartPoint> Values { get; set; }
	}

	public class ChartPoint
	{
		public System.Windows.Point Point { get; set; }
		public int Subsystem { get; set; }
		public int Channel { get; set; }
	}

	public class ChartField
	{
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public FieldInfo FieldInfo { get; set; }
	}

	public class ChartType
	{
		public string Name { get; set; }
		public int MessageId { get; set; }
		public Type MessageType { get; set; }
	}
}
