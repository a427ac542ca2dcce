/*
 * Data record for one subtask: an id, an integer type code and string arguments.
 */
namespace jalterix
{
    public class Subtask
    {
        public const int TYPE_PREPARED_COMMANDS = 1;
        public const int TYPE_CUSTOM_ALERT = 2;

        public string id;
        public int type;
        public System.Collections.Generic.IEnumerable<string> args;
    }
}
