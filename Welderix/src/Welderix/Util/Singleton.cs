/*
 * Hands out one shared T per closed type, held in a nested class's static field.
 */
namespace Welderix.Util {

public class Singleton<T> where T : new() {
    private Singleton() {}

    public static T Instance {
        get {
            return Nested.instance;
        }
    }

    /* http://en.wikipedia.org/wiki/Singleton_pattern#The_Inner_Class_Reference_to_a_Singleton_Instance*/
    private class Nested {
        /// <summary>
        /// A value-type T yields default(T); a reference type gets new T().
        /// </summary>
        internal static readonly T instance = (default(T) != null ? default(T) : new T());
    }
}

}
