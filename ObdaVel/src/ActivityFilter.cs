/*
 * Holds an activity entry's description and date-time, both as strings.
 */
namespace ObdaVel
{
    public class ActivityFilter
    {
        public string Description { get; set; }

        public string DT { get; set; }
    }
}
