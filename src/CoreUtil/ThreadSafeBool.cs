/*
 * Wraps one bool so every Get and Set takes a lock on the instance, giving each thread the latest
 * stored value.
 */
namespace CoreUtil
{
    public class ThreadSafeBool
    {
        private bool internalBool;

        public ThreadSafeBool() { }
        public ThreadSafeBool( bool _initialValue )
        {
            internalBool = _initialValue;
        }

        public bool Get()
        {
            bool value;
            lock( this )
            {
                value = internalBool;
            }

            return value;
        }

        public void Set( bool value )
        {
            lock( this )
            {
                internalBool = value;
            }
        }
    }
}
