namespace Microsoft.MSIT.Ratings.PropertyProviders
{
    /// <summary>
    /// The rating error numbers of the property providers' RatingServiceExceptions.
    /// </summary>
    public enum RatingMessages
    {
        InvalidLogon = 1000,
        GeneralError = 1001,
        ConfigError = 1002
    }
}
