/*
 * Draws the path formed by this object's child transforms in the editor as a closed loop. Each
 * node gets a small wire sphere and a line from the previous node, and the first node is joined to
 * the last.
 */
using System.Collections.Generic;
using UnityEngine;

public class Waypoint : MonoBehaviour
{
    List<Transform> nodes = new List<Transform>();
    public Color lineColor;

    private void OnDrawGizmos() // show waypoints in unity editor
    {
        Gizmos.color = lineColor;

        Transform[] pathTransforms = GetComponentsInChildren<Transform>();
        nodes = new List<Transform>();

        for (int i = 0; i < pathTransforms.Length; i++)
        {
            if (pathTransforms[i] != transform)
            {
                nodes.Add(pathTransforms[i]);
            }
        }

        for (int i = 0; i < nodes.Count; i++)
        {
            Vector3 currentNode = nodes[i].position;
            Vector3 previousNode = Vector3.zero;

            if (i > 0)
            {
                previousNode = nodes[i - 1].position;
            }
            else if (i == 0 && nodes.Count > 1)
            {
                // With a single node there is no previous one, so its line starts at the world
                // origin.
                previousNode = nodes[nodes.Count - 1].position;
            }

            Gizmos.DrawLine(previousNode, currentNode);
            Gizmos.DrawWireSphere(currentNode, 0.3f);
        }
    }
}
