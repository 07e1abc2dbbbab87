/*
 * A level as listed by the level server. CreateTime and UpdateTime are ticks, compared with the
 * downloaded file's LastWriteTime.Ticks.
 */
using System.Collections.Generic;

public class LayestaLevelDto
{
    public string Guid { get; set; }
    public string Title { get; set; }
    public string Designer { get; set; }
    public string SongArtist { get; set; }
    public string Difficulties { get; set; }
    public int DownloadCount { get; set; }
    public float Rating { get; set; }
    public long CreateTime { get; set; }
    public long UpdateTime { get; set; }
    public List<LevelRatingDto> Ratings { get; set; }
}
