/*
 * Carries only an access token, which defaults to an empty string.
 */
namespace CheckLib
{
    public class AuthParam
    {
        public string AccessToken { get; set; } = "";
    }
}
