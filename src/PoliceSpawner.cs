using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chase mode: once the race runs, police cars come one at a time behind the target and drive at
/// it.
/// </summary>
public class PoliceSpawner : MonoBehaviour
{
    // Laid out as a race car.
    public GameObject PolicePrefab;
    const float SpawnDistance = 40;

    List<CarGameManager> police = new List<CarGameManager>();

    public void StartSpawning(int maxCars, int interval, Transform target, RCC_AIWaypointsContainer container, int difficult, LevelManager lm)
    {
        StartCoroutine(Spawning(maxCars, interval, target, container, difficult, lm));
    }

    IEnumerator Spawning(int maxCars, int interval, Transform target, RCC_AIWaypointsContainer container, int difficult, LevelManager lm)
    {
        while (police.Count < maxCars)
        {
            while (!lm.game)
            {
                yield return null;
            }
            Spawn(target, container, difficult, lm);
            yield return new WaitForSeconds(interval);
        }
    }

    void Spawn(Transform target, RCC_AIWaypointsContainer container, int difficult, LevelManager lm)
    {
        Vector3 pos = target.position - target.forward * SpawnDistance + target.right * Random.Range(-10f, 10f);
        CarGameManager c = Instantiate(PolicePrefab, pos, Quaternion.LookRotation(target.position - pos)).GetComponent<CarGameManager>();
        SetLayer(c.transform);
        c.lm = lm;
        c.isBot = true;
        c.Setup();
        // Each difficulty step makes them 10% faster.
        c.carController.engineTorque *= 1 + difficult * 0.1f;
        c.carController.maxspeed *= 1 + difficult * 0.1f;
        c.ai.Racer = (RCC_AICarController.RacerType)Mathf.Clamp(difficult, 0, 2);
        // The container's target is the player, so they drive at it.
        c.ai.waypointsContainer = container;
        c.ai.EnableMe();
        c.carController.canControl = true;
        police.Add(c);
    }

    void SetLayer(Transform t)
    {
        t.gameObject.layer = 10;
        for (int i = 0; i < t.childCount; i++)
        {
            SetLayer(t.GetChild(i));
        }
    }

    public void FinishChase()
    {
        StopAllCoroutines();
        for (int i = 0; i < police.Count; i++)
        {
            police[i].carController.canControl = false;
        }
    }
}
