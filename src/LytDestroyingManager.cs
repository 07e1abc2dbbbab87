/*
 * Singleton that keeps four pools of particle effects, for perfect, good, flick-in and flick-out
 * hits. Start sets Instance and fills each pool with 20 instances of its prefab, parented under
 * this object. Each Play method takes the first idle component in its pool and plays it. When
 * every component is busy, the pool grows by one new instance. Instance stays null until Start has
 * run.
 */
using Schwarzer;
using System.Collections.Generic;
using UnityEngine;

public class LytDestroyingManager : MonoBehaviour
{
    static LytDestroyingManager instance;
    /// <summary>
    /// This is only the starting size of each pool; FindAvaliable adds instances beyond it on
    /// demand.
    /// </summary>
    int poolCapacity = 20;
    List<LytDestroyingComponent> perfects = new(20);
    List<LytDestroyingComponent> goods = new(20);
    List<LytDestroyingComponent> flickIns = new(20);
    List<LytDestroyingComponent> flickOuts = new(20);
    public static LytDestroyingManager Instance => instance;
    public GameObject Perfect, Good, FlickIn, FlickOut;
    void Start()
    {
        instance = this;
        PrepareDestroyingPool();
    }
    void EmptyDestroyingPool()
    {
        foreach (var i in perfects)
        {
            Destroy(i.gameObject);
        }
        foreach (var i in goods)
        {
            Destroy(i.gameObject);
        }
        foreach (var i in flickIns)
        {
            Destroy(i.gameObject);
        }
        foreach (var i in flickOuts)
        {
            Destroy(i.gameObject);
        }
    }
    void PrepareDestroyingPool()
    {
        for (int i = 0; i < poolCapacity; i++)
        {
            perfects.Add(Instantiate(Perfect, transform).GetComponent<LytDestroyingComponent>());
            goods.Add(Instantiate(Good, transform).GetComponent<LytDestroyingComponent>());
            flickIns.Add(Instantiate(FlickIn, transform).GetComponent<LytDestroyingComponent>());
            flickOuts.Add(Instantiate(FlickOut, transform).GetComponent<LytDestroyingComponent>());
        }
    }

    /// <summary>
    /// Scans the list in order and returns the first component not acquired. If none is free, it
    /// instantiates the prefab and adds it to the list, so the pool never shrinks and later calls
    /// can reuse the new entry.
    /// </summary>
    LytDestroyingComponent FindAvaliable(List<LytDestroyingComponent> list, GameObject prefabIfNotAvaliable)
    {
        foreach (var i in list)
        {
            if (!i.isAcquired)
            {
                return i;
            }
        }
        var avaliable = Instantiate(prefabIfNotAvaliable, transform).GetComponent<LytDestroyingComponent>();
        list.Add(avaliable);
        return avaliable;
    }
    /// <summary>
    /// The rotation argument is not passed on here or in PlayGood, so these effects play with the
    /// identity rotation.
    /// </summary>
    public void PlayPerfect(Vector3 position, Quaternion rotation)
    {
        FindAvaliable(perfects, Perfect).Play(position);
    }
    public void PlayGood(Vector3 position, Quaternion rotation)
    {
        FindAvaliable(goods, Good).Play(position);
    }
    /// <summary>
    /// Flick effects keep the note's rotation.
    /// </summary>
    public void PlayFlickIn(Vector3 position, Quaternion rotation)
    {
        FindAvaliable(flickIns, FlickIn).Play(position, rotation);
    }
    public void PlayFlickOut(Vector3 position, Quaternion rotation)
    {
        FindAvaliable(flickOuts, FlickOut).Play(position, rotation);
    }
}
