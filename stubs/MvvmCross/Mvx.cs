// Replacement of MvvmCross 5's IoC container (MvvmCross.Platform.Mvx): called members only.
using System;
using System.Collections.Generic;

namespace MvvmCross.Platform
{
    public static class Mvx
    {
        static readonly Dictionary<Type, Func<object>> registry = new Dictionary<Type, Func<object>>();

        public static T Resolve<T>() where T : class
        {
            Func<object> factory;
            lock (registry)
            {
                // An unregistered type throws InvalidOperationException in this stub, where
                // MvvmCross throws its own MvxIoCResolveException.
                if (!registry.TryGetValue(typeof(T), out factory))
                    throw new InvalidOperationException("Nothing is registered for " + typeof(T).FullName);
            }
            return (T)factory();
        }

        /// <summary>A new TType for each Resolve.</summary>
        public static void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface, new()
        {
            // Only a parameterless constructor is used here, where MvvmCross fills constructor
            // parameters from the container.
            Register(typeof(TInterface), () => new TType());
        }

        public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
        {
            Register(typeof(TInterface), () => instance);
        }

        /// <summary>The constructor runs once, at the first Resolve.</summary>
        public static void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            var lazy = new Lazy<TInterface>(constructor);
            Register(typeof(TInterface), () => lazy.Value);
        }

        static void Register(Type type, Func<object> factory)
        {
            lock (registry)
                registry[type] = factory;
        }
    }
}
