namespace MIRINOR.Common.Portable
{
    public interface ITimerService
    {
        /// <summary>
        /// Gets the policy.
        /// </summary>
        /// <value>The policy.</value>
        TimeoutPolicy Policy { get; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:MIRINOR.Common.Portable.ITimerService"/> running.
        /// </summary>
        /// <value><c>true</c> if running; otherwise, <c>false</c>.</value>
        bool Running { get; set; }
        /// <summary>
        /// Starts the timer.
        /// </summary>
        /// <param name="policy">Policy.</param>
        void Start(TimeoutPolicy policy = TimeoutPolicy.Long);
        /// <summary>
        /// Pauses the timer.
        /// </summary>
        void Pause();
    }

    public enum TimeoutPolicy
    {
        Long = 0,
        Short,
    }
}
