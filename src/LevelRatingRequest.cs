/// <summary>
/// Plain settable data holder carrying a float rating and comment text for a level identified by a
/// GUID string.
/// </summary>
public class LevelRatingRequest
{
    public float Rating { get; set; }

    public string Comment { get; set; }

    public string LevelGuid { get; set; }
};
