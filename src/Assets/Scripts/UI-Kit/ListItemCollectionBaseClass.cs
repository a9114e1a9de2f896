/*
 * Empty MonoBehaviour base with no fields or behaviour of its own.
 */
using UnityEngine;

public class ListItemCollectionBaseClass : MonoBehaviour
{
}
