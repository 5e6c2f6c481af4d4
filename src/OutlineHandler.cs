/*
 * Appends the outline material as an extra slot at start, then shows or hides the outline by
 * setting its _Scale to 1.05 or 0. Holding the object hides the outline and blocks SetOutline
 * until DropObject shows it again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class OutlineHandler : MonoBehaviour
{
  [SerializeField] Material outlineMaterial;
  Renderer materialRenderer;
  bool isHeld = false;


  // Start is called before the first frame update
  void Start()
  {
    ///turns on the hull
    List<Material> materials = new List<Material>();
    materialRenderer = GetComponent<Renderer>();
    materialRenderer.GetMaterials(materials);
    materials.Add(outlineMaterial);
    materialRenderer.SetMaterials(materials);
  }

  public void HoldObject()
  {
    Debug.Log("Holding object");
    UnsetOutline();
    isHeld = true;
  }

  public void DropObject()
  {
    Debug.Log("Dropping object");
    isHeld = false;
    SetOutline();
  }

  public void SetOutline()
  {
    if (isHeld)
    {
      return;
    }
    Debug.Log("Setting outline");
    // Index 1 is the appended outline only if the renderer started with exactly one material.
    materialRenderer.materials[1].SetFloat("_Scale", 1.05f);
  }

  public void UnsetOutline()
  {
    Debug.Log("Unsetting outline");
    materialRenderer.materials[1].SetFloat("_Scale", 0f);
  }
}
