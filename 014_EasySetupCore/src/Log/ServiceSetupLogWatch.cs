/*
 * Times one interval in whole seconds. StartTimeMeasure zeroes Time and starts a fresh stopwatch,
 * and StopTimeMeasure stops it and stores the rounded seconds in Time.
 */
namespace EasySetup.Core.Log
{
    public class ServiceSetupLogWatch
    {
        private System.Diagnostics.Stopwatch stopwatch;

        public int Time { get; set; }

        public ServiceSetupLogWatch()
        {
            this.Time = 0;
        }

        /// <summary>
        /// Start Time measure
        /// </summary>
        public void StartTimeMeasure()
        {
            this.Time = 0;
            this.stopwatch = new System.Diagnostics.Stopwatch();
            this.stopwatch.Start();
        }

        /// <summary>
        /// Stop Time measure
        /// </summary>
        public void StopTimeMeasure()
        {
            // Calling stop without a start, or calling it twice, leaves Time unchanged.
            if (this.stopwatch != null && this.stopwatch.IsRunning)
            {
                this.stopwatch.Stop();
                double time = this.stopwatch.Elapsed.TotalSeconds;
                // Math.Round rounds halves to even by default, so 2.5 s is stored as 2 and 3.5 s
                // as 4.
                this.Time = (int)System.Math.Round(time);
            }
        }
    }
}
