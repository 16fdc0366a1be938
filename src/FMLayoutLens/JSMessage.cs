/*
 * A plain data holder that pairs an action name with its parameters string.
 */
using Foundation;

namespace FMLayoutLens
{
    public class JSMessage
    {
        public JSMessage()
        {
        }
        public string action { get; set; }
        public string parameters { get; set; }
    }
}
