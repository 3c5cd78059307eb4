/*
 * The one place where the view models find their services, above all the IDialogService that
 * shows windows, message boxes and file pickers. The host registers the implementations at start
 * (the dialog service with the view's window mappings) before it creates the main view model;
 * tests register their own. One instance per service type; registering again replaces it.
 */
using System;
using System.Collections.Generic;

namespace EcViewModel.DialogService
{
    /// <summary>
    /// Registry of the services the view models use, one instance per service type.
    /// </summary>
    public static class ServiceLocator
    {
        #region M_Variables
        private static readonly Dictionary<Type, object> _SERVICES = new Dictionary<Type, object>();
        private static readonly object _LOCK = new object();
        #endregion

        /// <summary>
        /// Registers the instance of a service, replacing one registered before.
        /// </summary>
        /// <typeparam name="T">The service type the callers resolve, e.g. IDialogService.</typeparam>
        /// <param name="service">The implementation; null removes the registration.</param>
        public static void Register<T>(T service) where T : class
        {
            lock (_LOCK)
            {
                if (service == null)
                {
                    _SERVICES.Remove(typeof(T));
                }
                else
                {
                    _SERVICES[typeof(T)] = service;
                }
            }
        }

        /// <summary>
        /// Whether an instance of the service is registered.
        /// </summary>
        /// <typeparam name="T">The service type.</typeparam>
        public static bool IsRegistered<T>() where T : class
        {
            lock (_LOCK)
            {
                return _SERVICES.ContainsKey(typeof(T));
            }
        }

        /// <summary>
        /// Returns the registered instance of a service.
        /// </summary>
        /// <typeparam name="T">The service type.</typeparam>
        /// <returns>The instance.</returns>
        /// <exception cref="InvalidOperationException">Nothing is registered for the type.</exception>
        public static T Resolve<T>() where T : class
        {
            object service;
            lock (_LOCK)
            {
                if (!_SERVICES.TryGetValue(typeof(T), out service))
                {
                    throw new InvalidOperationException(String.Format(/*NOLOCK*/"ServiceLocator: no service registered for {0}", typeof(T).FullName));
                }
            }
            return (T)service;
        }
    }
}
