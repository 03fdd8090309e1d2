/*
 * A fixed-capacity page: Elements and References are parallel arrays of the given size, and Count
 * is the number of slots filled from index 0.
 */
namespace Jalbevio.Development.UIApplication
{
    public class SetupPage
    {
        public int Count;
        public SetupElementDef[] Elements;
        public object[] References;

        public SetupPage(int size)
        {
            Elements = new SetupElementDef[size];
            References = new object[size];
            Count = 0;
        }
    }
}
