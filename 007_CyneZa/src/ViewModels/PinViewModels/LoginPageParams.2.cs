/*
 * Holds a resume flag, a link-opened flag and a scanned link string.
 */
namespace CyneZa.ViewModels.PinViewModels;

public class LoginPageParams
{
    public bool IsResume { get; set; }
    public bool IsOpenedWithLink { get; set; }
    public string ScannedLink { get; set; }
}
