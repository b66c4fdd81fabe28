/*
 * Stores a locale ID on its object for other code to read; it is empty by default.
 */
using UnityEngine;

public class Tooltip : MonoBehaviour
{
    public string localeID = string.Empty;
}
