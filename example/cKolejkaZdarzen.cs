using System;
using System.Collections.Concurrent;
using System.Threading;

namespace TorsaRen.Example
{
    /// <summary>
    /// Plays the UI thread of the Windows Forms program: the events that Dralerix and cParamListHandling
    /// post run one at a time, in order, on the thread that calls Pump.
    /// </summary>
    public class cKolejkaZdarzen : SynchronizationContext
    {
        private BlockingCollection<Action> Kolejka = new BlockingCollection<Action>();

        public override void Post(SendOrPostCallback d, object state)
        {
            Kolejka.Add(() => d(state));
        }

        /// <summary>
        /// Runs the posted events until Done gives true, checked at least every 50 ms; false when Ms milliseconds pass first.
        /// </summary>
        public bool Pump(Func<bool> Done, int Ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(Ms);
            while (!Done())
            {
                int left = (int)(end - DateTime.Now).TotalMilliseconds;
                Action action;
                if (left <= 0) return false;
                if (Kolejka.TryTake(out action, Math.Min(left, 50))) action();
            }
            return true;
        }
    }
}
