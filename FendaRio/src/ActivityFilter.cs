/*
 * Holds a description string and a DT string as two settable properties.
 */
namespace FendaRio
{
    public class ActivityFilter
    {
        public string Description { get; set; }

        public string DT { get; set; }

    }
}
