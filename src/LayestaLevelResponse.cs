/*
 * The level server's answer carrying one level, as after a rating is posted or fetched.
 */
public class LayestaLevelResponse : OSSAuthResponse
{
    public LayestaLevelDto Level { get; set; }
}
