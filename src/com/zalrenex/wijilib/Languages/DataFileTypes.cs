/*
 * Byte-backed kinds of data file: measure, auxiliary, home-rider, or empty.
 */
namespace com.zalrenex.wijilib.Languages
{
    public enum DataFileTypes : byte { Measure, Auxiliary, HomeRider, Empty}
}
