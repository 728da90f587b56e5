/*
 * Each frame rotates every mesh[i] about its local Y axis by speed[i] degrees per second, so speed
 * needs at least as many entries as mesh.
 */
using UnityEngine;

public class ObjectRotation : MonoBehaviour
{
    [SerializeField]
    private GameObject[] mesh = null;

    [SerializeField]
    private float[] speed = null;

    // Use this for initialization
    void Start ()
    {
    }
    
    // Update is called once per frame
    void Update ()
    {
        for (int i = 0; i < mesh.Length; i++)
        {
            mesh[i].transform.Rotate(new Vector3(0,1,0),speed[i] * Time.deltaTime);
        }
    }
}
