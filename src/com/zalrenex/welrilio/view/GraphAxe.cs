/*
 * Holds one graph axis's display settings: inversion, grid, optional bounds and a parent axis
 * name. JSON reading uses the marked constructor, while the other constructors start with both
 * flags off.
 */
using Newtonsoft.Json;
using com.zalrenex.welrilio.model;

namespace com.zalrenex.welrilio.view
{
    public class GraphAxe : GraphElement
    {
        // for serialization
        public bool? inverse { get; set; }
        public long? min { get; set; }
        public long? max { get; set; }
        public string parentAxeName { get; set; }
        public bool? showGrid { get; set; }

        [JsonConstructor]
        public GraphAxe(int index, string name, bool? inverse, bool? showGrid, string parentAxeName, long? min, long? max) : base(index, name)
        {
            this.inverse = inverse;
            this.showGrid = showGrid;
            this.parentAxeName = parentAxeName;
            this.min = min;
            this.max = max;
        }
        public GraphAxe(int index, string name) : base(index, name)
        {
            this.inverse = false;
            this.showGrid = false;
        }
        public GraphAxe(int index, string name, GraphAxe oldAxe) : this(index, name)
        {
            // Comparing with true turns a null flag on the old axis into false; the bounds and
            // parent name are not carried over.
            this.inverse = oldAxe.inverse == true;
            this.showGrid = oldAxe.showGrid == true;
        }
    }
}
