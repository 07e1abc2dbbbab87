/*
 * The signed-in account of the level server, read by LayestaSystem from Settings/UserInfo.json.
 */
public class FanmadeServerUserInfo
{
    public string AccessToken;
    public string Id;
    public string Username;
}
