/*
 * Draws the last 120 round-trip times as a single turquoise line on a chart stripped of legend,
 * grid and both axes. The x values stay 0 to 119 and only the y array changes; Update scrolls it
 * left one point and appends the newest value, and Clear flattens it, each then asking the chart
 * to redraw.
 */
using Microsoft.Research.DynamicDataDisplay;
using System.Collections.Generic;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;

namespace JX3NetAssist
{
    public class NetPlot
    {
        readonly int[] animatedX = new int[120];
        readonly int[] animatedY = new int[120];

        private ChartPlotter plotter;
        private int offset = 0;
        /// <summary>
        /// Wraps animatedY itself, so writes to that array show up once RaiseDataChanged is called.
        /// </summary>
        EnumerableDataSource<int> ySrc;

        public NetPlot(ChartPlotter plotter)
        {
            this.plotter = plotter;
            this.plotter.Legend.Remove();
            this.plotter.AxisGrid.Remove();
            this.plotter.VerticalAxis.Placement = AxisPlacement.Right;
            this.plotter.VerticalAxis.Remove();
            this.plotter.HorizontalAxis.Remove();

            for (int i = 0; i < animatedX.Length; i++)
            {
                animatedX[i] = i;
                animatedY[i] = 0;
            }
            var xSrc = new EnumerableDataSource<int>(animatedX);
            xSrc.SetXMapping(x => x);
            ySrc = new EnumerableDataSource<int>(animatedY);
            ySrc.SetYMapping(y => y);
            var composite = new CompositeDataSource(xSrc, ySrc);
            plotter.AddLineGraph(composite, new Pen(Brushes.Turquoise, 2), new PenDescription(" "));
        }

        public void Clear()
        {
            for (int i = 0; i < animatedX.Length; i++)
            {
                animatedY[i] = 0;
            }
            ySrc.RaiseDataChanged();
        }

        public void Update(int lastRtt)
        {
            offset = offset + 1;
            if (offset > animatedX.Length)
            {
                offset = 0;
            }

            // Drops the oldest value at position 0; e.g. after 121 updates the line shows updates
            // 2 to 121.
            for (int i = 0; i < animatedX.Length - 1; i++)
            {
                animatedY[i] = animatedY[i + 1];
            }
            animatedY[animatedY.Length - 1] = lastRtt;

            ySrc.RaiseDataChanged();
        }

    }
}
