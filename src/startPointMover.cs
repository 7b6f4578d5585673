/*
 * Each frame, snaps this object onto whichever object tagged "car" or "oCar" is nearest to
 * parentCar. It stays where it is when neither tag exists.
 */
using Unity.Netcode;
using UnityEngine;
using System.Linq;

public class startPointMover : MonoBehaviour
{
    public Transform parentCar;
    void Update()
    {
        if (GameObject.FindWithTag("oCar") != null || GameObject.FindWithTag("car") != null)
        {
            GameObject parentGameObject = parentCar.gameObject;
            GameObject[] carObjects = GameObject.FindGameObjectsWithTag("car");
            GameObject[] oCarObjects = GameObject.FindGameObjectsWithTag("oCar");
            GameObject[] allCarObjects = carObjects.Concat(oCarObjects).ToArray();
            float shortestDistance = Mathf.Infinity;
            GameObject closestcar = null; 

            foreach (var car in allCarObjects)
            {
                float distance = Vector3.Distance(car.transform.position, parentGameObject.transform.position);
                // The strict comparison keeps the first object found when two are equally close.
                if (distance < shortestDistance)
                {
                    shortestDistance = distance;
                    closestcar = car;
                }
            }

            transform.position = closestcar.transform.position;
        }
    }
}
