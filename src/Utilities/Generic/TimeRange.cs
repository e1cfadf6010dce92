/*
 * Names four time spans to choose from: day, week, month, year.
 */
namespace Lorsalia.Utilities.Generic
{
    public enum TimeRange
    {
        Day,
        Week,
        Month,
        Year,
    }
}
