/*
 * Immutable pair of two HaiObject references, set once in the constructor.
 */
using ShanghaiLib;
using Beltelio;

public class HaiObjectPair
{
    public HaiObject hai1 { get; private set; }
    public HaiObject hai2 { get; private set; }

    public HaiObjectPair( HaiObject a, HaiObject b )
    {
        hai1 = a;
        hai2 = b;
    }
}
