/*
 * Holds the period definition for period-based providers; setFilterDefinition ignores a value that
 * isn't a PeriodFilterDefinition and keeps the current one.
 */
namespace com.zalrenex
{
    public abstract class PeriodGroupDataProvider
    {
    	protected PeriodFilterDefinition _definition;
        public IFilterDefinition getFilterDefinition()
        {
            return _definition;
        }
        public PeriodGroupDataProvider setFilterDefinition(IFilterDefinition value)
        {
            if (value is PeriodFilterDefinition) _definition = (PeriodFilterDefinition)value;
            return this;
        }
    }
}
