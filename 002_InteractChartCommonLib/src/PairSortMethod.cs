/*
 * Enumeration of two pair sort choices: First and Second.
 */
namespace InteractChartCommonLib
{
    public enum PairSortMethod { First, Second };
}
