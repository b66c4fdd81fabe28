/*
 * At start, sets each listed float property on this renderer's material, which gives the renderer
 * its own material instance.
 */
using UnityEngine;
using QUAMEBEX;

public class MaterialPropertySetter : MonoBehaviour
{
  public NameValue[] materialValues;

  void Start() {
    var renderer = GetComponent<Renderer>();
    for (int i = 0; i < materialValues.Length; i++)
      renderer.material.SetFloat(materialValues[i].name, materialValues[i].value);
  }
}
