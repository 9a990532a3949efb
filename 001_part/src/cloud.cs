/*
 * Moves each cloud along local x at speed units per second. Once a cloud passes maxX, it jumps to
 * its starting position shifted by offset.
 */
using System.Collections.Generic;
using UnityEngine;

public class cloud : MonoBehaviour
{
    public float speed = 1;
    public Transform[] clouds;
    public float maxX;

    public float offset;
    private List<Vector3> originalPos = new List<Vector3>();
    private Vector3 newposition;


    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < clouds.Length; i++)
        {
           // The start positions are captured once and matched to clouds by index.
           originalPos.Add(clouds[i].localPosition);
        }

    }

    // Update is called once per frame
    void Update()
    {
     
 

        for (int i = 0; i < clouds.Length; i++)
         {

             newposition = new Vector3(clouds[i].localPosition.x + Time.deltaTime * speed,clouds[i].localPosition.y,clouds[i].localPosition.z);
             clouds[i].localPosition = newposition;

             if (clouds[i].localPosition.x > maxX)
             {
                 // For example, a cloud that started at x = -5 with an offset of -3 reappears at x
                 // = -8, whatever x it had just reached.
                 clouds[i].localPosition = originalPos[i] + new Vector3 (offset,0,0);
             }

         }

    }
}
