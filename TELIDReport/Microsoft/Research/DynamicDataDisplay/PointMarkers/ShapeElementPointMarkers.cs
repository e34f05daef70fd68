namespace Microsoft.Research.DynamicDataDisplay.PointMarkers
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Shapes;
	using Microsoft.Research.DynamicDataDisplay.Charts;
	using DynamicDataDisplay.Charts;
	using System.Windows.Media.Animation;
	using DynamicDataDisplay.Common.Auxiliary;
	using DynamicDataDisplay.DataSources.MathExpressions;
	using Microsoft.Win32;

	/// <summary>Provides a triangle type of point marker for visualization ADO.NET data sources in <see cref="ChartPlotter"/>.</summary>
	public class TriangleElementPointMarker : ShapeElementPointMarker
	{
		/// <summary>
		/// Creates a marker shape and set its properties that was clreated from the <see cref="Marker"/> property (stored in ValueMarker attached property).
		/// </summary>
		/// <returns>Newly created marker. Null if the ValueMarker attached property has not been set.</returns>
		public override UIElement CreateMarker()
		{
			Polygon newTriangle = new Polygon();

			if (newTriangle.Points != null) newTriangle.Points.Clear();
			else newTriangle.Points = new PointCollection();
			// Vertices are centred on the polygon's origin, so the apex points up and the base
			// lies below. With Size 10 they are (5,5), (0,-5) and (-5,5).
			Point p1 = new Point(Size / 2, Size / 2);
			Point p2 = new Point(0, -Size / 2);
			Point p3 = new Point(-Size / 2, Size / 2);

			newTriangle.Points.Add(p1);
			newTriangle.Points.Add(p2);
			newTriangle.Points.Add(p3);

			newTriangle.Stroke = Brush;
			newTriangle.Fill = Fill;

			if (!string.IsNullOrEmpty(ToolTipText))
			{
				ToolTip tt = new ToolTip();
				tt.Content = ToolTipText;
				newTriangle.ToolTip = tt;
			}

			return newTriangle;
		}

		/// <summary>
		/// Configures visual properties of an element.
		/// </summary>
		/// <param name="marker">An element that needs to be configured.</param>
		public override void SetMarkerProperties(UIElement marker)
		{
			// The marker must be a Polygon, as CreateMarker returns; any other element throws
			// InvalidCastException.
			Polygon p = (Polygon)marker;

			p.Width = Size;
			p.Height = Size;
			p.Stroke = Brush;
			p.Fill = Fill;

			// When the text is null or empty, any tooltip already on the marker is left as it is.
			if (!string.IsNullOrEmpty(ToolTipText))
			{
				ToolTip tt = new ToolTip();
				tt.Content = ToolTipText;
				p.ToolTip = tt;
			}
		}

		/// <summary>
		/// Moves marker into appropriate screen position.
		/// </summary>
		/// <param name="marker">Marker to move.</param>
		/// <param name="screenPoint">Screen coordinates of a point, associated with a marker.</param>
		public override void SetPosition(UIElement marker, Point screenPoint)
		{
			// Left and Top place the polygon's origin, which is the triangle's centre, on the
			// screen point.
			Canvas.SetLeft(marker, screenPoint.X);
			Canvas.SetTop(marker, screenPoint.Y);
		}
	}
}
