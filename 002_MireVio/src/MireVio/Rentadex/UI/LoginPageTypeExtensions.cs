/*
 * Maps each login page type to its single flag bit so pages can be tested against masks; None,
 * NoInternetError and any unlisted value map to None, which matches no mask.
 */
namespace MireVio.Rentadex.UI
{
  public static class LoginPageTypeExtensions
  {
    public static LoginPageTypeFlags ToFlags(this LoginPageType pageType)
    {
      switch (pageType)
      {
        case LoginPageType.LogIn:
          return LoginPageTypeFlags.LogIn;
        case LoginPageType.LoggingIn:
          return LoginPageTypeFlags.LoggingIn;
        case LoginPageType.NoAccess:
          return LoginPageTypeFlags.NoAccess;
        case LoginPageType.Error:
          return LoginPageTypeFlags.Error;
        case LoginPageType.Success:
          return LoginPageTypeFlags.Success;
        default:
          return LoginPageTypeFlags.None;
      }
    }
  }
}
