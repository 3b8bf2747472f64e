/*
 * Groups flags for stopping, restarting and reporting on a thread, each stored in a ThreadSafeBool
 * so every single get or set is locked, while LastError is a plain field with no lock.
 */
namespace CoreUtil
{
    public class ThreadShutdownState
    {
        public bool ShouldShutdown 
        { 
            get 
            { 
                return tsShouldShutdown.Get();
            }
            set 
            {
                tsShouldShutdown.Set( value );
            }
        }

        public bool ShouldRestart
        {
            get
            {
                return tsShouldRestart.Get();
            }
            set
            {
                tsShouldRestart.Set( value );
            }
        }

        public bool ForceImmediateShutdown 
        { 
            get 
            { 
                return tsForce.Get(); 
            } 
            set 
            { 
                tsForce.Set( value ); 
            } 
        }

        public bool ShutdownComplete
        {
            get
            {
                return tsShutdownComplete.Get();
            }
            set
            {
                tsShutdownComplete.Set( value );
            }
        }
       
        public bool Error
        {
            get
            {
                return tsError.Get();
            }
            set
            {
                tsError.Set( value );
            }
        }

        public string LastError;

        /// <summary>
        /// Each flag is set under its own lock, so another thread can see some flags cleared and
        /// others not yet; Error and LastError are left unchanged.
        /// </summary>
        public void Reset()
        {
            ShutdownComplete = false;
            ShouldRestart = false;
            ForceImmediateShutdown = false;
            ShouldShutdown = false;
        }

        /// <summary>
        /// Every flag starts false because the ThreadSafeBool default constructor leaves its bool
        /// unset.
        /// </summary>
        protected ThreadSafeBool tsShouldShutdown = new ThreadSafeBool();
        protected ThreadSafeBool tsShutdownComplete = new ThreadSafeBool();
        protected ThreadSafeBool tsError = new ThreadSafeBool();
        protected ThreadSafeBool tsShouldRestart = new ThreadSafeBool();
        protected ThreadSafeBool tsForce = new ThreadSafeBool();
    }
}
