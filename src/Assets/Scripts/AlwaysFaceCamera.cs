using UnityEngine;

public class AlwaysFaceCamera : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // Needs an enabled camera tagged MainCamera, else Camera.main is null.
        transform.rotation = Quaternion.LookRotation(Camera.main.transform.position - transform.position);
    }
}
