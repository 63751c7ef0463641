/*
 * Declares a log class whose only member is an empty constructor.
 */
namespace BririFen
{
    public class log
    {
        public log() { }
    }
}
