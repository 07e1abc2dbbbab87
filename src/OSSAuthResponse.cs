/*
 * Common answer of the level server: whether the call succeeded, its error code and message, and
 * a URI where the call hands one out.
 */
public class OSSAuthResponse
{
    public bool Succeed { get; set; }
    public ErrorCode ErrorCode { get; set; }
    public string Message { get; set; }
    public string Uri { get; set; }
}
