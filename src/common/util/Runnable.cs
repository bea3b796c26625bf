namespace selnovia.common.util
{
    /// <summary>
    /// Work that can be run on a thread of the host's.
    /// </summary>
    public interface Runnable
    {
        void run();
    }
}
