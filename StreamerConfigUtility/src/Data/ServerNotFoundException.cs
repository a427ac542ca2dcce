namespace StreamerConfigUtility.Data;

/// <summary>
/// Represents a configuration retrieval failure caused by a missing remote resource.
/// </summary>
public class ServerNotFoundException : ConfigException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ServerNotFoundException"/> class.
    /// </summary>
    /// <param name="message">The error message.</param>
    public ServerNotFoundException(string message)
        : base(message)
    {
    }
}
