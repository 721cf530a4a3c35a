/*
 * An empty public class with only a parameterless constructor.
 */
namespace com.galnotia.sw.core
{
    public class BaseClass
    {
        public BaseClass()
        { }
    }
}
