/*
 * Moves the hologram camera between two preset views and the view it started in, tweening its
 * position, rotation and size together with DOTween over zoomTime using an in-out cubic ease.
 * Start copies the camera's pose and size into a child transform half a second after start, and
 * ZoomDefault moves back to that pose. The ThenReset methods zoom, wait zoomResetTime, then return
 * to the starting view.
 */
using DG.Tweening;
using MireVio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HologramZoom : MonoBehaviour
{
    public float zoomTime;
    public float zoomResetTime;
    public Transform zoomIn;
    public float zoomInSize;
    public Transform zoomOut;
    public float zoomOutSize;

    private Transform zoomDefault;
    private float zoomDefaultSize = 1f;
    private Coroutine zoomCoroutine;

    IEnumerator Start()
    {
        // The pose is read after a half-second unscaled wait, so the default view is wherever the
        // camera stands at that moment.
        yield return new WaitForSecondsRealtime(0.5f);

        if (HologramCamera.Instance != null)
        {
            zoomDefault = new GameObject("Zoom Default").transform;
            zoomDefault.SetParent(transform);
            zoomDefault.position = HologramCamera.Instance.transform.position;
            zoomDefault.rotation = HologramCamera.Instance.transform.rotation;
            zoomDefaultSize = HologramCamera.Instance.CameraProperties.Size;
        }
    }
    void Zoom(Transform zoomTransform, float zoomSize)
    {
        // Ignored while disabled or with no hologram camera on (the 2D window turns it off). Earlier
        // tweens are not killed, so a new zoom runs alongside any still in progress.
        if (!this.enabled || HologramCamera.Instance == null) return;

        DOTween.To(() => HologramCamera.Instance.CameraProperties.Size,
                x => { HologramCamera.Instance.CameraProperties.Size = x; },
                zoomSize,
                zoomTime)
            .SetEase(Ease.InOutCubic);

        HologramCamera.Instance.transform.DOMove(zoomTransform.position, zoomTime).SetEase(Ease.InOutCubic);
        HologramCamera.Instance.transform.DORotateQuaternion(zoomTransform.rotation, zoomTime).SetEase(Ease.InOutCubic);
    }
    public void ZoomIn()
    {
        Zoom(zoomIn, zoomInSize);
    }
    public void ZoomOut()
    {
        Zoom(zoomOut, zoomOutSize);
    }
    public void ZoomDefault()
    {
        Zoom(zoomDefault, zoomDefaultSize);
    }

    IEnumerator ZoomThenReset(Transform zoomTransform, float zoomSize)
    {
        Zoom(zoomTransform, zoomSize);
        yield return new WaitForSeconds(zoomResetTime);
        ZoomDefault();
    }
    public void ZoomInThenReset()
    {
        // Stopping the previous coroutine cancels its pending reset, so only the latest reset
        // happens, though tweens already started keep running.
        if (zoomCoroutine != null) StopCoroutine(zoomCoroutine);
        zoomCoroutine = StartCoroutine(ZoomThenReset(zoomIn, zoomInSize));
    }
    public void ZoomOutThenReset()
    {
        if (zoomCoroutine != null) StopCoroutine(zoomCoroutine);
        zoomCoroutine = StartCoroutine(ZoomThenReset(zoomOut, zoomOutSize));
    }
}
