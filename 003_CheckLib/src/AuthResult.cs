/*
 * Holds the outcome of authentication: the token, per-request character caps, a daily word
 * allowance with its remaining count, VIP status and user identity, each starting from a preset
 * default.
 */
namespace CheckLib
{
    public class AuthResult
    {
        public string AccessToken { get; set; } = "";
        public int CheckCharMax { get; set; } = 500;
        public int ReferenceTextMax { get; set; } = 2000;

        public int DayLimitWord { get; set; } = 20_000;
        public int DayLimitWordRemain { get; set; } = 20_000;

        public bool IsVip { get; set; } = false;
        public string VipEndDate { get; set; } = "";
        public string UserName { get; set; } = "";
        public int UserId { get; set; } = -1;
        
        public int? CheckTextLength { get; set; }
        public int? GenerateTextLength { get; set; }
    }
}
