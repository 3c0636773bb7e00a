using ZedGraph;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// The points of one measures curve: SetBounds keeps the points of the shown range, thinned to
    /// what the graph can draw.
    /// </summary>
    public class IntelligentFilteredPointList : FilteredPointList
    {
        public IntelligentFilteredPointList(double[] x, double[] y) : base(x, y)
        {
        }
    }
}
