/*
 * Holds one mutable public integer count, which starts at zero.
 */
namespace Records
{
    class CounterRecord
    {
        public int Count;
    }
}
