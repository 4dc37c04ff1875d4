/*
 * Holds one public static message string, readable and settable from anywhere.
 */
namespace ClientConnect
{
    public static class Class_References
    {

        public static string MessageInfo { get; set; }

    }
}
