/*
 * Plain settings holder with properties only and no behavior.
 */
namespace ValroZa
{
    public class Class_AppOption
    {
        public bool Yes_Bool { get; set; }
        /// <summary>
        /// Static, so one value is shared across all instances.
        /// </summary>
        public static bool No_Bool { get; set; }

        public string str_name { get; set; }
        public string Reference { get; set; }

        public string AppProductName { get; set; }
    }
}
