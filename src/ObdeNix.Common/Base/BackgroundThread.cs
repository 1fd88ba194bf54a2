/*
 * Runs an action on a background thread, which will not keep the process alive; Start can run only
 * once.
 */
using System;
using System.Threading;

namespace ObdeNix.Common.Base
{
    public class BackgroundThread
    {
        private readonly Thread _thread;

        public BackgroundThread(Action action)
        {
            _thread = new Thread(action.Invoke) { IsBackground = true };
        }

        public void Start()
        {
            _thread.Start();
        }
    }
}
