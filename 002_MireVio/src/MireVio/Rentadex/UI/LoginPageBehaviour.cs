/*
 * Marks a child object with the page types on which LoginPage shows it.
 */
using UnityEngine;

namespace MireVio.Rentadex.UI
{
  [DisallowMultipleComponent]
  public class LoginPageBehaviour : MonoBehaviour
  {
    [SerializeField]
    private LoginPageTypeFlags enabledFlags;

    public LoginPageTypeFlags EnabledFlags => enabledFlags;
  }
}
