using UnityEngine;
using RootMotion.FinalIK;


/// <summary>
/// The carrot cursor: a rigidbody is pulled toward the mouse point and fed to the rabbit when held
/// near its snout.
/// </summary>
public class InteractiveCursor : MonoBehaviour
{
    

    public Transform objectToFollow;
    public Rigidbody cursorRB;
    public float maxForce = 50f;
    public float dampingDistance = 0.5f;
    public Camera cam;
    public bool canMove = true;

    public float nomDistance;
    public float noEatTime = 0.5f;

    public AudioClip carrotPop;
    private AudioSource src;

    public GiftManager giftManager;
    private float timer;
    // Start is called before the first frame update
    void Start()
    {
        giftManager = FindObjectOfType<GiftManager>();
        src=gameObject.AddComponent<AudioSource>();
        src.volume = 0.4f;
    }
    public void HideCursor()
    {
        canMove = false;
        cursorRB.gameObject.SetActive(false);
        cursorRB.isKinematic = true;

    }
    public void ShowCursor()
    {
        cursorRB.isKinematic = false;
        timer = 0;
        src.PlayOneShot(carrotPop);
        canMove = true;
        cursorRB.gameObject.SetActive(true);
    }
    public float zOffset;

    // Update is called once per frame
    void Update()
    {
        if (canMove)
        {
            timer += Time.deltaTime;
            // Get the mouse position in screen space
            Vector3 mousePos = Input.mousePosition;
            // The point is placed zOffset past the near clip plane so the carrot stays in front of
            // the camera.
            mousePos.z = cam.nearClipPlane + zOffset;

            // Convert the mouse position to a point on the game board
            Vector3 targetPosition = cam.ScreenToWorldPoint(mousePos);
            objectToFollow.position = targetPosition;
        }

    }
    void FixedUpdate()
    {
        // Calculate the distance between the two points
        Vector3 distanceVector = objectToFollow.position - cursorRB.transform.position;
        float distance = distanceVector.magnitude;

        // Calculate the force based on the distance and damping constant
        float force = Mathf.Clamp(maxForce * (distance / dampingDistance), 0, maxForce);

        // timer must exceed noEatTime after ShowCursor, so a carrot that pops up close to the
        // snout is not eaten straight away.
        if (canMove && Vector3.Distance(cursorRB.position, giftManager.rabbitSnoot.position) < nomDistance && timer > noEatTime)
        {
            giftManager.EatCarrot();
            timer = 0f;
        }

        // Apply the force to the object
        cursorRB.AddForce(distanceVector.normalized * force);
    }

}
