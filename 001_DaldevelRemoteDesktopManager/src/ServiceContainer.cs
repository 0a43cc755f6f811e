/*
 * Maps each Type key to one IService in a static dictionary. Register replaces any earlier entry
 * for that key, and Resolve yields null for an unknown key.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager
{
    public static class ServiceContainer
    {
        private static readonly Dictionary<Type, IService> Instances = new Dictionary<Type, IService>();

        public static void Register(Type registerType, IService instance)
        {
            if (Instances.ContainsKey(registerType))
            {
                Instances.Remove(registerType);
            }
            Instances.Add(registerType, instance);
        }

        public static IService Resolve(Type resolveType)
        {
            IService ret = null;

            if (Instances.ContainsKey(resolveType))
            {
                ret = Instances[resolveType];
            }

            return ret;
        }

        /// <summary>
        /// A null result passes the cast unchanged; an instance that does not implement T throws
        /// InvalidCastException.
        /// </summary>
        public static T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }
    }
}
