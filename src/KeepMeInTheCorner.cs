/*
 * Every frame, moves the object two units before the main camera at a viewport X that scales with
 * aspect, and makes its Y scale negative while mirroring is on.
 */
using UnityEngine;

public class KeepMeInTheCorner : MonoBehaviour
{
    GameManager gm;

    void Awake()
    {
        gm = GameManager.Instance;
    }

    void Update()
    {
        // An aspect of 0.5625 gives 0.5, the centre, and an aspect of 0.75 gives about 0.667.
        float viewportX = Camera.main.aspect / .5625f * .5f;

        transform.position = Camera.main.ViewportToWorldPoint(new Vector3(viewportX, .5f, 2));

        if (gm.mirrorFlipCameraBool)
        {
            Vector3 scale = transform.localScale;
            scale.y = -Mathf.Abs(scale.y);
            transform.localScale = scale;
        }
        else
        {
            Vector3 scale = transform.localScale;
            scale.y = Mathf.Abs(scale.y);
            transform.localScale = scale;
        }
    }
}
