/*
 * Spins a transform at a set angular velocity while the linked login page shows one of the chosen
 * page types, and resets its rotation whenever the page type changes. With no login page linked,
 * it spins whenever enabled. OnEnable records the starting local rotation before any reset, so
 * every later reset returns to it.
 */
using UnityEngine;

namespace MireVio.Rentadex.UI
{
  public class IconSpinner : MonoBehaviour
  {
    [SerializeField]
    private LoginPage loginPage;

    [SerializeField]
    private Transform target;

    [SerializeField]
    private LoginPageTypeFlags spinPageTypes;

    [Tooltip("The rate at which this object will rotate, measured in degrees per second along the Transform's local axes.")]
    [SerializeField]
    private Vector3 angularVelocity;

    public Transform Target
    {
      get
      {
        // Falls back to this component's own transform when no target is assigned.
        if (target == null)
        {
          return transform;
        }

        return target;
      }
    }

    private bool isSpinning;
    private Quaternion originalLocalRotation;

    public Vector3 AngularVelocity
    {
      get => angularVelocity;
      set => angularVelocity = value;
    }

    private void OnEnable()
    {
      originalLocalRotation = Target.localRotation;

      if (loginPage)
      {
        loginPage.onPageTypeSwitched += OnPageTypeSwitched;
      }
      else
      {
        OnPageTypeSwitched();
      }
    }

    private void OnDisable()
    {
      if (loginPage)
      {
        loginPage.onPageTypeSwitched -= OnPageTypeSwitched;
      }
      else
      {
        // Without a linked page, disabling still restores the recorded rotation.
        OnPageTypeSwitched();
      }
    }

    private void Update()
    {
      if (isSpinning)
      {
        float deltaTime = Time.deltaTime;
        // Scaling by frame time keeps the turn rate independent of frame rate; e.g. (0, 0, 90) at
        // 0.02 s per frame turns 1.8 degrees each frame.
        Target.rotation = Quaternion.Euler(angularVelocity * deltaTime) * Target.rotation;
      }
    }

    private void OnPageTypeSwitched()
    {
      if (loginPage)
      {
        // Spins only when the page's flag is in spinPageTypes; e.g. LoggingIn gives flag 2, which
        // matches a mask of LogIn|LoggingIn = 3.
        isSpinning = (loginPage.PageType.ToFlags() & spinPageTypes) != LoginPageTypeFlags.None;
      }
      else
      {
        isSpinning = true;
      }

      Target.localRotation = originalLocalRotation;
    }
  }
}
