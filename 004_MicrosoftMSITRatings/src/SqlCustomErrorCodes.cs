namespace Microsoft.MSIT.Ratings
{
    /// <summary>
    /// The error numbers the RatingStore procedures raise (Sql/RatingStore.sql), as SqlException.Number.
    /// </summary>
    public enum SqlCustomErrorCodes
    {
        EvaluatedByRatingOwner = 50000,
        UserCannotEvaluateRatingMultipleTimes = 50001,
        UserAlreadyCreatedRating = 50003
    }

    /// <summary>
    /// The error number of a store that refuses the caller access to a content source.
    /// </summary>
    public enum RatingDataServiceException
    {
        NotAuthorized = 50004
    }
}
