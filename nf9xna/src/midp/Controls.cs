/*
 * Abstract base for objects that return a Control chosen by a type-name string.
 */
using midp;

namespace midp
{
    public abstract class Controllable
    {
       public abstract Control getControl(string controlType);
    }
    
    public class Control
    {
    }
}
