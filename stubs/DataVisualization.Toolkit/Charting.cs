/*
 * Plain stand-in for the WPF toolkit's charting controls (System.Windows.Controls.DataVisualization
 * .Toolkit), which no package registry serves for this program. Chart and PieSeries keep the
 * toolkit's names and the members ResultView uses; nothing is drawn: the chart lists its title and
 * each point of each series as a line of text.
 */
namespace System.Windows.Controls.DataVisualization.Charting
{
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>A chart: shows its title and, for each series, one line per point.</summary>
    public class Chart : ContentControl
    {
        private object title;

        public Chart()
        {
            this.Series = new ObservableCollection<PieSeries>();
            this.Series.CollectionChanged += (sender, e) => this.Refresh();
        }

        public object Title
        {
            get
            {
                return this.title;
            }

            set
            {
                this.title = value;
                this.Refresh();
            }
        }

        public ObservableCollection<PieSeries> Series { get; private set; }

        private void Refresh()
        {
            var lines = new StackPanel();
            if (this.Title != null)
            {
                lines.Children.Add(new TextBlock { Text = this.Title.ToString(), FontWeight = FontWeights.Bold });
            }

            foreach (PieSeries series in this.Series)
            {
                foreach (object point in series.ItemsSource ?? new object[0])
                {
                    lines.Children.Add(new TextBlock
                    {
                        Text = Read(point, series.IndependentValuePath) + ": " + Read(point, series.DependentValuePath)
                    });
                }
            }

            this.Content = lines;
        }

        private static object Read(object point, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return point;
            }

            var property = point.GetType().GetProperty(path);
            return property == null ? null : property.GetValue(point, null);
        }
    }

    /// <summary>A pie series: its points are the ItemsSource items, read through the two paths.</summary>
    public class PieSeries
    {
        public IEnumerable ItemsSource { get; set; }

        public string IndependentValuePath { get; set; }

        public string DependentValuePath { get; set; }
    }
}
