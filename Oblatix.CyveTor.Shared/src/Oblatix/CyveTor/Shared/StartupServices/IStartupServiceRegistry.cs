using System;
using System.Collections.Generic;

namespace Oblatix.CyveTor.Shared.StartupServices
{
    /// <summary>
    /// The startup services to run, in the order they start.
    /// </summary>
    public interface IStartupServiceRegistry
    {
        IReadOnlyList<Type> Services { get; }

        /// <summary>
        /// Adds the service at the end, or keeps its place when it is already registered.
        /// </summary>
        void RegisterOrUpdate<TService>() where TService : IStartupService;
    }
}
