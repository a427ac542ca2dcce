/// <summary>
/// Creates one DefaultLibLogger on first access and hands that same instance to every later caller.
/// </summary>
public static class DefaultLibLoggerFactory
{
    private static DefaultLibLogger logger;

    public static DefaultLibLogger Logger
    {
        get
        {
            if (logger == null)
            {
                logger = new DefaultLibLogger();
            }

            return logger;
        }
    }
}
