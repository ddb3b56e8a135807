/*
 * Flies the camera freely: each physics step sums the held movement keys into one offset, then
 * turns by the mouse axes while the right mouse button is held. W/S, D/A and E/Q pair up along
 * forward, right and up, so holding both keys of a pair cancels to zero.
 */
using DefaultNamespace;
using UnityEngine;

namespace Common.Scripts
{

    /// <summary>
    /// Controls free camera movement with the keyboard and looking around with the mouse.
    /// </summary>
    public class CameraMoveScript : MonoBehaviour
    {
        private float speed = Constants.CAMERA_SPEED;
        private float sensitivity = Constants.CAMERA_SENSITIVITY;
        private Camera cam;

        private void Awake()
        {
            cam = GetComponent<Camera>();
        }

        private void FixedUpdate()
        {
            var move = Vector3.zero;

            if (Input.GetKey(KeyCode.W))
            {
                move += Vector3.forward * speed * Time.deltaTime;
            }

            if (Input.GetKey(KeyCode.S))
            {
                move -= Vector3.forward * speed * Time.deltaTime;
            }

            if (Input.GetKey(KeyCode.D))
            {
                move += Vector3.right * speed * Time.deltaTime;
            }

            if (Input.GetKey(KeyCode.A))
            {
                move -= Vector3.right * speed * Time.deltaTime;
            }

            if (Input.GetKey(KeyCode.E))
            {
                move += Vector3.up * speed * Time.deltaTime;
            }

            if (Input.GetKey(KeyCode.Q))
            {
                move -= Vector3.up * speed * Time.deltaTime;
            }

            // Translate defaults to local space, so W moves along the camera's current facing
            // rather than world forward.
            transform.Translate(move);

            if (Input.GetMouseButton(1))
            {
                // Mouse Y feeds the x Euler angle (pitch) and Mouse X the y angle (yaw), each
                // scaled by sensitivity.
                var mouseInput = new Vector3(Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse X"), 0f);
                transform.eulerAngles += sensitivity * mouseInput;
            }
        }
    }
}
