// Stands in for cakeslice's outline effect: a plain component marking its object as outlined while
// enabled; it draws nothing.
using UnityEngine;

namespace cakeslice
{
    public class Outline : MonoBehaviour
    {
    }
}
