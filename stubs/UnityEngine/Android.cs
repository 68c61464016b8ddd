// Stand-in for Unity's Android bridge (AndroidJavaObject / AndroidJavaClass): no Java side exists;
// every call is recorded in AndroidJavaObject.calls as "Class.method(args)" and answers the default value.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : System.IDisposable
    {
        public static readonly List<string> calls = new List<string>();

        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            Record("<init>", args);
        }

        void Record(string method, object[] args)
        {
            calls.Add(className + "." + method + "(" + string.Join(", ", (args ?? new object[0]).Select(a => a == null ? "null" : a.ToString())) + ")");
        }

        public void Call(string methodName, params object[] args) { Record(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { Record(methodName, args); return default(T); }
        public void CallStatic(string methodName, params object[] args) { Record(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { Record(methodName, args); return default(T); }
        public T GetStatic<T>(string fieldName) { Record(fieldName, null); return default(T); }
        /// <summary>
        /// Releases nothing, whereas Unity's Dispose frees the reference to the Java object.
        /// </summary>
        public void Dispose() {}
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) {}
    }
}
