/*
 * Pulses a sprite by oscillating its X and Y scale at different rates, and provides a coroutine
 * that fades its alpha to zero using the SpriteRenderer cached in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Rotator : MonoBehaviour
{
    SpriteRenderer sr;
    public float maxAmount = 1f;
    void Awake(){
        sr = GetComponent<SpriteRenderer>();
    }
    // Update is called once per frame
    void Update()
    {
        // PingPong stays within 0 to 0.2, so the scale runs from maxAmount - 0.2 up to maxAmount.
        float z = Mathf.PingPong(Time.time * 0.5f,0.2f) + maxAmount - 0.2f;
        float y = Mathf.PingPong(Time.time * 0.7f, 0.2f) + maxAmount - 0.2f;
        transform.localScale = new Vector3(z,y, transform.localScale.z);
    }
    public IEnumerator Vanish() {
        float scaleSpeed = 8;
        float timer = 0.0f;
        while (timer <= 1.0f) {
            // At speed 8 the fade ends in about 1/8 second, and Lerp clamps any overshoot past 1
            // to alpha 0.
            timer += Time.deltaTime * scaleSpeed;
            float alphaFadeout = Mathf.Lerp(1, 0, timer);
            Color c = sr.color;
            c.a = alphaFadeout;
            sr.color = c;
            yield return null;
        }
    }
}
