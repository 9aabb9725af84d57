// Stand-in for DynamicDataDisplay, Microsoft Research's WPF chart library, which no registry here
// serves. It holds only what JX3NetAssist calls: the plotter's parts, which can be removed, and the
// data sources of its line graph. It is no renderer: nothing is drawn.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;
using Microsoft.Research.DynamicDataDisplay.DataSources;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]

namespace Microsoft.Research.DynamicDataDisplay
{
    public class ChartPlotter : Control
    {
        public readonly List<object> Children = new List<object>();

        public Legend Legend { get; private set; }
        public PlotterElement AxisGrid { get; private set; }
        public Axis VerticalAxis { get; private set; }
        public Axis HorizontalAxis { get; private set; }

        public ChartPlotter()
        {
            Legend = new Legend(this);
            AxisGrid = new PlotterElement(this);
            VerticalAxis = new Axis(this);
            HorizontalAxis = new Axis(this);
        }
    }

    public class PlotterElement
    {
        private readonly ChartPlotter plotter;

        public PlotterElement(ChartPlotter plotter)
        {
            this.plotter = plotter;
            plotter.Children.Add(this);
        }

        public void Remove()
        {
            plotter.Children.Remove(this);
        }
    }

    public class PenDescription
    {
        public string Description;

        public PenDescription(string description)
        {
            Description = description;
        }
    }

    public static class Plotter2DExtensions
    {
        /// <summary>
        /// This stub ignores pen and description, adds the data source itself to Children, and
        /// returns nothing. The library's AddLineGraph instead builds a line graph from the source,
        /// pen and description, adds that graph, and returns it.
        /// </summary>
        public static void AddLineGraph(this ChartPlotter plotter, IPointDataSource source, Pen pen, PenDescription description)
        {
            plotter.Children.Add(source);
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public enum AxisPlacement
    {
        Left,
        Right,
        Top,
        Bottom
    }

    public class Axis : PlotterElement
    {
        public AxisPlacement Placement { get; set; }

        public Axis(ChartPlotter plotter) : base(plotter)
        {
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Navigation
{
    public class Legend : PlotterElement
    {
        public Legend(ChartPlotter plotter) : base(plotter)
        {
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public interface IPointDataSource
    {
        event EventHandler DataChanged;
    }

    public class EnumerableDataSource<T> : IPointDataSource
    {
        public readonly IEnumerable<T> Data;
        public Func<T, double> XMapping, YMapping;
        public event EventHandler DataChanged;

        public EnumerableDataSource(IEnumerable<T> data)
        {
            Data = data;
        }

        public void SetXMapping(Func<T, double> mapping)
        {
            XMapping = mapping;
        }

        public void SetYMapping(Func<T, double> mapping)
        {
            YMapping = mapping;
        }

        public void RaiseDataChanged()
        {
            DataChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class CompositeDataSource : IPointDataSource
    {
        public readonly IPointDataSource[] Parts;
        public event EventHandler DataChanged;

        public CompositeDataSource(params IPointDataSource[] parts)
        {
            Parts = parts;
            foreach (var part in parts)
            {
                part.DataChanged += (sender, e) => DataChanged?.Invoke(this, e);
            }
        }
    }
}
