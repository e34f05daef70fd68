using System;
using System.Collections.Generic;
using Microsoft.Research.DynamicDataDisplay;

namespace TELIDReport
{
	/// <summary>One point of a curve: the value and the local time it was logged</summary>
	public class ValuePoint
	{
		/// <summary>
		/// Settable because UpdateLines and the TELID® 332 mapping in SetCurves rewrite points in
		/// place after the graphs are built.
		/// </summary>
		public double Value { get; set; }
		public DateTime Date { get; set; }

		public ValuePoint(double _value, DateTime _date)
		{
			Value = _value;
			Date = _date;
		}
	}

	/// <summary>One curve</summary>
	public class SerieOfValues
	{
		/// <summary>
		/// Points are plotted in list order, so they are expected in time order.
		/// </summary>
		public List<ValuePoint> ValueList { get; } = new List<ValuePoint>();

		public SerieOfValues() { }

		public SerieOfValues(ValuePoint[] _values)
		{
			ValueList.AddRange(_values);
		}
	}

	/// <summary>The curves of one dataset</summary>
	public class HeaderLogValues
	{
		public List<SerieOfValues> SeriesList { get; } = new List<SerieOfValues>();
	}

	/// <summary>Event and status lines with the value range they span</summary>
	public class EventLineValues
	{
		public List<SerieOfValues> EventLines { get; } = new List<SerieOfValues>();
		/// <summary>
		/// The Y values the event points currently carry. Rescaling finds points by exact equality
		/// with these, so points and fields must always change together.
		/// </summary>
		public double current_max;
		public double current_min;

		/// <summary>
		/// Leaves current_max and current_min as they were.
		/// </summary>
		public void Clear()
		{
			EventLines.Clear();
		}
	}

	/// <summary>A legend entry and the line graphs it shows or hides</summary>
	public class LineGraphData
	{
		public int LineIndex { get; set; }
		public string LineName { get; set; }
		public double MaxValue { get; set; }
		public double MinValue { get; set; }
		public bool Visible { get; set; }
		public bool IsEventLine { get; set; }
		public List<LineGraph> Lines { get; } = new List<LineGraph>();
	}
}
