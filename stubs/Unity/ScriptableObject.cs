// Stand-in for UnityEngine.ScriptableObject (not Unity's code): a data object that is no component;
// CreateInstance calls its Awake and OnEnable as Unity does.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)System.Activator.CreateInstance(typeof(T), true);
            foreach (var message in new[] { "Awake", "OnEnable" })
                StandIn.Engine.Guard(() => StandIn.Messages.Find(typeof(T), message)?.Invoke(so, null));
            return so;
        }
    }
}
