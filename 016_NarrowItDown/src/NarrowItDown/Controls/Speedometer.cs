/*
 * Estimates a rate of change from the most recent step. Each update records the change in value
 * and the wall-clock time since the previous update that landed on a different tick. CurrentSpeed
 * divides the two. Reset starts over with a zero interval, so SpeedDefined stays false until a
 * later update falls on another clock tick.
 */
namespace NarrowItDown.Controls
{
    // This class allows us to track the speed of different parts of the application
    // The speed of the spinning wheel for example. 
    public class Speedometer
    {
        public Speedometer()
        {
            Reset(0);
        }

        public void Reset(double fValue)
        {
            // Resetting the timestamp means the next update measures its interval from this call.
            _lastUpdate         = System.DateTime.Now;
            _lastValue          = fValue; 
            _lastIncrement      = 0;
            _lastInterval       = new System.TimeSpan(0);
        }

        public void UpdateIncrement(double fDeltaValue)
        {
            System.DateTime newUpdateTime = System.DateTime.Now;
            // When two updates share a clock tick, the previous interval is kept rather than
            // becoming zero, while the increment is still replaced.
            if (newUpdateTime.Ticks != _lastUpdate.Ticks)
            {
                _lastInterval = newUpdateTime.Subtract(_lastUpdate);
                _lastUpdate = newUpdateTime;
            }
            _lastValue += fDeltaValue;
            // Only the latest step counts. For example, 10 units over 0.02 s gives a speed of 500
            // per second.
            _lastIncrement   = fDeltaValue;
        }

        public void Update(double fNewValue)
        {
            System.DateTime newUpdateTime = System.DateTime.Now;
            if (newUpdateTime.Ticks != _lastUpdate.Ticks)
            {
                _lastInterval = newUpdateTime.Subtract(_lastUpdate);
                _lastUpdate = newUpdateTime;
            }
            // Update takes an absolute value and derives the step from the stored one, while
            // UpdateIncrement takes the step directly.
            _lastIncrement = fNewValue - LastValue;
            _lastValue = fNewValue; 
        }

        // Properties
        public double LastValue
        { get { return _lastValue; } }

        /// <summary>
        /// Right after Reset the interval is zero, so callers check SpeedDefined before using this.
        /// </summary>
        public double CurrentSpeed
        { get { return _lastIncrement / _lastInterval.TotalSeconds; } }

        public bool SpeedDefined
        { get { return _lastInterval.TotalSeconds > 0.00001; } }

        private System.DateTime _lastUpdate;
        private double          _lastValue;
        private double          _lastIncrement;
        private System.TimeSpan _lastInterval;
    }
}
