using System.Collections;
using UnityEngine;

public interface ICoroutineManager
{
	Coroutine StartCoroutine(IEnumerator e);
	int RunningCoroutines();
	CoroutineManager GetCoroutineManager();
}
