using UnityEngine;

// Marks a string field that holds an asset's GUID.
public class UniqueIdentifierAttribute : PropertyAttribute
{
}
