/*
 * Stretches the line's second point to just above the held player and restores its initial
 * position when nobody is held.
 */
using UnityEngine;

public class SuckerLineRenderer : MonoBehaviour
{
    [SerializeField] SuckerHandler suckerHandler;
    [SerializeField] LineRenderer lineRenderer;

    private Vector3 originalPosition;

    private void Start()
    {
        originalPosition = lineRenderer.GetPosition(1);
    }

    private void Update()
    {
        if (suckerHandler.IsHoldingPlayer())
        {
            Vector3 pos = suckerHandler.GetPlayerPosition();
            // The player's world position is converted into the line object's local space, then
            // raised one local unit by Vector3.up.
            Vector3 relativePos = lineRenderer.transform.InverseTransformPoint(pos);
            lineRenderer.SetPosition(1, relativePos + Vector3.up);
        }
        else
        {
            lineRenderer.SetPosition(1, originalPosition);
        }
    }
}
