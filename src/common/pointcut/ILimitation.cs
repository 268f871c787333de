namespace common.pointcut
{
    /// <summary>
    /// Running value of one of a pointcut's limitations, e.g. the shares made so far; the caller sets it.
    /// </summary>
    public interface ILimitation
    {
        float currentValue { get; set; }
    }

    public class Limitation : ILimitation
    {
        public float currentValue { get; set; }
    }
}
