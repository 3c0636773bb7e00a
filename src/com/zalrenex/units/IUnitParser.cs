namespace com.zalrenex.units
{
    /// <summary>
    /// Reads a unit from its text. The result takes the given abbreviation and name when the parser
    /// builds a new unit; on failure it returns null or throws a FormatException.
    /// </summary>
    public interface IUnitParser
    {
        Unit ParseUnit(string unitStr, string resultUnitAbbreviation, string resultUnitName, bool throwException);
    }
}
