/*
 * Binds a child Toggle to the user's permanent-login flag. When the flag flips and the 2D UI
 * exists, it runs a relogin coroutine. Turning the flag on logs out, raises PermanentRelogin and
 * starts login again; turning it off clears the stored refresh token.
 */
using System.Collections;
using MireVio.Blocks;
using MireVio.Rentadex.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PermanentLoginHandler : MonoBehaviour
{
    private Toggle toggle;
    private LoginPage loginPage;
    private Evtalix2DUI evtalix2DUI;
    public UnityAction PermanentRelogin;

    private void Awake()
    {
        toggle = GetComponentInChildren<Toggle>();
        toggle.onValueChanged.AddListener(OnValueChanged);
        evtalix2DUI = FindObjectOfType<Evtalix2DUI>();
        loginPage = FindObjectOfType<LoginPage>();

    }

    private void OnEnable()
    {
        UpdateToggle();
    }
    
    void OnValueChanged(bool value)
    {
        // Values equal to the stored flag are ignored, so UpdateToggle syncing the toggle on
        // enable does not trigger a relogin.
        if(value != MireVioUser.isPermanentLogin)
        {
            MireVioUser.isPermanentLogin = value;
            if(evtalix2DUI){
                StartCoroutine(Relogin());
            }
        } 
    }

    IEnumerator Relogin()
    {
        if(MireVioUser.isPermanentLogin)
        {
            yield return evtalix2DUI.OnLogout();
            PermanentRelogin?.Invoke();
            // Looked up again after logout rather than reusing the one found in Awake.
            loginPage = FindObjectOfType<LoginPage>();
            loginPage.InspectorStartLogin();
            yield break;
        }
        MireVioUser.RefreshToken = null;
    }

    void UpdateToggle()
    {
        if (toggle == null)
        {
            Debug.LogError("No always listening toggle found");
            return;
        }
        toggle.isOn = MireVioUser.isPermanentLogin;
    }



}
