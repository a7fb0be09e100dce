/*
 * Pairs a field name with its error message text.
 */
namespace ElviTor.Libs
{
    public class ErrorMessage
    {
        public string field { get; set; }

        public string message { get; set; }
    }
}
