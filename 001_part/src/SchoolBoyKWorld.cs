/*
 * Scrolls the ground and sky texture offsets every frame, scaled by speed. StartMoving and
 * StopMoving tween speed to 1 or 0 over tweenDuration.
 */
using DG.Tweening;
using UnityEngine;

public class SchoolBoyKWorld : MonoBehaviour
{
    public MeshRenderer groundRenderer;
    public MeshRenderer skyRenderer;
    public float groundSpeed;
    public Vector2 skySpeed;

    private float speed = 1;

    public float tweenDuration;

    private void Update()
    {
        groundRenderer.material.mainTextureOffset += new Vector2(0, groundSpeed * speed) * Time.deltaTime;
        // The sky's vertical scroll combines the scaled ground speed with its own y rate. skySpeed
        // is not scaled, so the sky keeps drifting when speed is 0.
        skyRenderer.material.mainTextureOffset += new Vector2(skySpeed.x, groundSpeed * speed + skySpeed.y) * Time.deltaTime;
    }

    public void StartMoving()
    {
        DOTween.To(() => speed, x => speed = x, 1, tweenDuration);
    }

    public void StopMoving()
    {
        DOTween.To(() => speed, x => speed = x, 0, tweenDuration);
    }
}
