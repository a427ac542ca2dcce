namespace StreamerConfigUtility.Data;

/// <summary>
/// Represents a configuration retrieval failure caused by an unexpected non-categorized error.
/// </summary>
public class UnexpectedException : ConfigException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="UnexpectedException"/> class.
    /// </summary>
    /// <param name="message">The error message.</param>
    public UnexpectedException(string message)
        : base(message)
    {
    }
}
