/*
 * Carries a progress amount and its total, rejecting negative values and a current above the
 * total, and lets a receiver mark it cancelled through IsCanceled. Percent is a fraction, not a
 * percentage: 150 of 400 gives 0.375, and a zero total gives 0.
 */
namespace Com.VelneLia.AudioServer
{
    using System;

    internal sealed class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(float current, float total)
        {
            if (current < 0.0f) { throw new AudioServerException(string.Empty + "The specified current value (" + current + ") is invalid."); }
            if (total < 0.0f) { throw new AudioServerException(string.Empty + "The specified total value (" + total + ") is invalid."); }
            if (current > total) { throw new AudioServerException(string.Empty + "The specified current value (" + current + ") is larger than the specified total value (" + total + ")."); }
            this.Current = current;
            this.Total = total;
        }

        public float Current { get; private set; }

        public bool IsCanceled { get; private set; }

        public float Percent
        {
            get { return (this.Total > 0.0f) ? (this.Current / this.Total) : 0.0f; }
        }

        public float Total { get; private set; }

        public void Cancel()
        {
            this.IsCanceled = true;
        }
    }
}
