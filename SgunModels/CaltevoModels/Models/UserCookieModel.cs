/*
 * Holds a guid string and a cookie string, with no behavior.
 */
namespace CaltevoModels.Models
{
    public class UserCookieModel
    {
        public string guid { get; set; }
        public string us_cookie { get; set; }
    }
}
