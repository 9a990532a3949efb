// Stand-in for PimDeWitte's UnityMainThreadDispatcher (not its code): any thread enqueues work, and
// the dispatcher's Update runs it on the main thread (coroutines are started on the dispatcher).
// Instance() throws when the scene holds no dispatcher, as the original does.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PimDeWitte.UnityMainThreadDispatcher
{
    public class UnityMainThreadDispatcher : MonoBehaviour
    {
        static readonly Queue<Action> queue = new Queue<Action>();
        static UnityMainThreadDispatcher instance;

        public static UnityMainThreadDispatcher Instance()
        {
            if (!instance)
                throw new Exception("UnityMainThreadDispatcher could not find the UnityMainThreadDispatcher object. Please ensure you have added the MainThreadExecutor Prefab to your scene.");
            return instance;
        }

        void Awake()
        {
            if (!instance)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }

        void Update()
        {
            lock (queue)
                while (queue.Count > 0) queue.Dequeue().Invoke();
        }

        public void Enqueue(IEnumerator action)
        {
            lock (queue) queue.Enqueue(() => StartCoroutine(action));
        }

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }
    }
}
