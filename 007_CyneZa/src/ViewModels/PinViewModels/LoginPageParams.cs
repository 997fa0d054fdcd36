/*
 * Plain data carrier holding two flags and a scanned link string, with no behaviour.
 */
namespace CyneZa.ViewModels.PinViewModels
{
    public class LoginPageParams
    {
        public bool IsResume { get; set; }

        public bool IsOpenedWithLink { get; set; }

        public string ScannedLink { get; set; }
    }
}
