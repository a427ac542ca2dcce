namespace StreamerConfigUtility.Data;

/// <summary>
/// Represents a configuration retrieval failure caused by invalid JSON payload.
/// </summary>
public class JsonParseException : ConfigException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="JsonParseException"/> class.
    /// </summary>
    /// <param name="message">The error message.</param>
    public JsonParseException(string message)
        : base(message)
    {
    }
}
