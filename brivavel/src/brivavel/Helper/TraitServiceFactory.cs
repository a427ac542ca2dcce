/*
 * Holds one lazily created TraitService that is built on first access to Instance and shared
 * afterwards.
 */
using System;
using brivavel.Service;

namespace brivavel.Helper
{
    public static class TraitServiceFactory
    {
        public static TraitService Instance => instance.Value;

        private static readonly Lazy<TraitService> instance = new Lazy<TraitService>();
    }
}
