/*
 * Runs coroutines on a separate proxy GameObject and keeps track of which are still running.
 * ICoroutineManagerImpl creates that proxy the first time it is asked for, with a CoroutineManager
 * on it. The manager wraps each enumerator in its own coroutine, which sets a flag when the
 * enumerator is done. Update, or a call to RunningCoroutines, moves finished wrappers from the
 * running list to the ended list and adjusts per-type counts. The counts are keyed by the
 * enumerator's runtime type, so all coroutines from one iterator method share a count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ICoroutineManagerImpl
{
    CoroutineManager coroutineManager;
    GameObject goManagerOwner;

    /// <summary>
    /// Private so that every instance gets an owner GameObject through the other constructor.
    /// </summary>
    private ICoroutineManagerImpl() { }
    public ICoroutineManagerImpl(GameObject go)
    {
        goManagerOwner = go;           
    }

    public int RunningCoroutines()
    {
        return GetCoroutineManager().RunningCoroutines();
    }

    public CoroutineManager GetCoroutineManager() 
    {
        if( coroutineManager == null )
        {   
            GameObject proxy = new GameObject( goManagerOwner.name + "CoroutineProxy" );
            // The proxy becomes a sibling of the owner, not a child, so deactivating the owner
            // does not deactivate the proxy through the hierarchy.
            proxy.transform.parent = goManagerOwner.transform.parent;

            coroutineManager = Helper.GetOrAddComponent<CoroutineManager>( proxy );
        }
        return coroutineManager;
    }
}

public class CoroutineManager : MonoBehaviour 
{
    class CoroutineWrapper
    {
        IEnumerator wrappedEnumerator;
        Type wrappedEnumeratorType;
        bool isRunning;
        Coroutine coroutineShell;
        int instanceID;

        public CoroutineWrapper(IEnumerator srcEnumerator, int instance, MonoBehaviour runProxy)
        {
            wrappedEnumerator = srcEnumerator;
            wrappedEnumeratorType = srcEnumerator.GetType();
            instanceID = instance;
            // Unity runs the wrapper up to its first yield inside StartCoroutine, so isRunning is
            // already set before the constructor returns, and is already false again if the
            // enumerator ends at once.
            coroutineShell = runProxy.StartCoroutine(CoroutineManagerWrapper());
        }

        public bool Running { get { return isRunning; } }

        public Coroutine CoroutineShell { get { return coroutineShell; } }

        IEnumerator CoroutineManagerWrapper() 
        {
            isRunning = true;
            while ( wrappedEnumerator != null && wrappedEnumerator.MoveNext() ) 
            {
                // Each value is passed straight back to Unity, so yields like WaitForSeconds
                // behave as they would if the enumerator had been started directly.
                yield return wrappedEnumerator.Current;
            } 
            isRunning = false;
        }

        public void IncrementCount(Dictionary<Type, int> instanceCounts)
        {
            if( ! instanceCounts.ContainsKey( wrappedEnumeratorType ) )
                instanceCounts[wrappedEnumeratorType] = 0;

            instanceCounts[wrappedEnumeratorType]++;
        }

        public void DecrementCount(Dictionary<Type, int> instanceCounts)
        {
            // A type that was never counted starts at 0 here, so its count can drop to -1.
            if( ! instanceCounts.ContainsKey( wrappedEnumeratorType ) )
                instanceCounts[wrappedEnumeratorType] = 0;

            instanceCounts[wrappedEnumeratorType]--;
        }

    }

    List<CoroutineWrapper> managedRunning = new List<CoroutineWrapper>();
    List<CoroutineWrapper> managedEnded = new List<CoroutineWrapper>();

    Dictionary<Type, int> instanceIDs = new Dictionary<Type, int>();
    Dictionary<Type, int> runningInstanceCounts = new Dictionary<Type, int>();
    Dictionary<Type, int> endedInstanceCounts = new Dictionary<Type, int>();
    List<CoroutineWrapper> deltaList = new List<CoroutineWrapper>();

    void Update()
    {
        DoUpdate();
    }

    /// <summary>
    /// Finished wrappers are gathered first and moved in a second pass, because removing them from
    /// managedRunning during the foreach would throw.
    /// </summary>
    void DoUpdate()
    {
        deltaList.Clear();
        foreach (CoroutineWrapper coroutineWrapper in managedRunning) 
        { 
            if (!coroutineWrapper.Running)
                deltaList.Add(coroutineWrapper);
        }

        foreach (CoroutineWrapper coroutineWrapper in deltaList) 
        {
            managedRunning.Remove(coroutineWrapper);
            managedEnded.Add(coroutineWrapper);

            coroutineWrapper.IncrementCount(endedInstanceCounts);
            coroutineWrapper.DecrementCount(runningInstanceCounts);
        }
    }

    public Coroutine StartManagedCoroutine(IEnumerator e)
    {
        Type wrappedType = e.GetType();
        int instance = CreateInstanceID( wrappedType );
        CoroutineWrapper newCoroutine = new CoroutineWrapper(e, instance, this);
        managedRunning.Add(newCoroutine);

        newCoroutine.IncrementCount(runningInstanceCounts);

        return newCoroutine.CoroutineShell;
    }

    int CreateInstanceID(Type e)
    {
        if( ! instanceIDs.ContainsKey( e ) ) 
            instanceIDs[e] = ZALVATIA.Rand.RandomInt();

        // The post-increment returns the stored value and keeps the next one: a seed of 100 gives
        // 100 on the first call and 101 on the second.
        int newInstanceID = instanceIDs[e]++;

        return newInstanceID;
    }

    public int RunningCoroutines()
    {
        // Sweeps first, so coroutines that finished since the last Update are not counted as
        // running.
        DoUpdate();

        return managedRunning.Count;
    }
}
