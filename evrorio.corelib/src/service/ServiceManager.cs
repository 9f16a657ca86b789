using System;
using System.Collections.Generic;
using evrorio.annotations;

namespace evrorio.corelib.service
{
    /// <summary>
    /// Holds one instance of each service, keyed by the static type it was registered under.
    /// </summary>
    public static class ServiceManager
    {
        private static readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

        /// <summary>
        /// A later registration under the same type replaces the earlier one.
        /// </summary>
        public static void Register<T>([NotNull] T instance) where T : class
        {
            lock (Services)
            {
                Services[typeof(T)] = instance;
            }
        }

        /// <summary>
        /// Returns null when nothing is registered under T.
        /// </summary>
        [CanBeNull]
        public static T GetInstance<T>() where T : class
        {
            lock (Services)
            {
                return Services.TryGetValue(typeof(T), out var instance) ? (T)instance : null;
            }
        }
    }
}
