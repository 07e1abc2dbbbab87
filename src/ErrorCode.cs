/*
 * Server error codes and song-list sort orders. Each error has an explicit value, grouped as 0 and
 * negatives for common errors, then 1xx, 2xx and 3xx for each source, so reordering members never
 * changes a code.
 */
public enum ErrorCode
{
    // Common error
    NotSet = 0,
    InvalidAuth = -1,
    Banned = -2,

    // Schwarzer error
    SchwarzerUserNotExist = 100,
    WrongPassword = 101,
    UserIsNotLevelCreator = 102,
    OSSAuthError = 103,
    InvalidType = 104,
    LevelNotFound = 105,
    MissingInfo = 106,
    RatingNotFound = 107,
    BillboardUpToDate = 108,

    // Private server error
    IntervalLimit = 201,
    LayestaUserNotFound = 202,
    InvalidDto = 203,

    // Layesta Rating error
    InvalidRating = 301

}

/// <summary>
/// Sort orders for song lists. TimeR is listed next to Time as its own member.
/// </summary>
public enum SortMode
{
    Time,
    TimeR,
    Download,
    Alphabet,
    Rating,
}
