namespace StreamerConfigUtility.Data;

/// <summary>
/// Represents a configuration retrieval failure caused by transport issues such as timeout or network interruption.
/// </summary>
public class ServerUnvailableException : ConfigException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ServerUnvailableException"/> class.
    /// </summary>
    /// <param name="message">The error message.</param>
    public ServerUnvailableException(string message)
        : base(message)
    {
    }
}
