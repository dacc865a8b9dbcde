/*
 * Abstract singleton base that routes StartCoroutine through a manager built on its GameObject in
 * Awake; ResourceBusy is true while any managed coroutine runs. Subclasses overriding Awake must
 * call base.Awake, or the manager stays null.
 */
using UnityEngine;
using System.Collections;

public abstract class ResourceController< T > : MonoSingleton< T >, ICoroutineManager where T : MonoSingleton< T >
{
    // ICoroutineManager stuff
    private ICoroutineManagerImpl myCoroutineManager;

    public virtual void Awake()
    {
        myCoroutineManager = new ICoroutineManagerImpl( this.gameObject );
    }

    public bool ResourceBusy()
    {
        return ( RunningCoroutines() > 0 );
    }

    /// <summary>
    /// Hides MonoBehaviour.StartCoroutine, so calls through this type are counted.
    /// </summary>
    public Coroutine StartCoroutine( IEnumerator e )
    {
        return GetCoroutineManager().StartManagedCoroutine( e );
    }

    public int RunningCoroutines()
    {
        return myCoroutineManager.RunningCoroutines();
    }

    public CoroutineManager GetCoroutineManager()
    {
        return myCoroutineManager.GetCoroutineManager();
    }
}
