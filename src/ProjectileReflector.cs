/*
 * MonoBehaviour with no fields or callbacks; attaching it adds no behaviour.
 */
using UnityEngine;

public class ProjectileReflector : MonoBehaviour
{
}
