/*
 * Holds the powerup type PlayerMovement reads when it touches this object.
 */
using UnityEngine;

public class PowerupEffectHandler : MonoBehaviour
{
    public PowerupTypes type;
}
