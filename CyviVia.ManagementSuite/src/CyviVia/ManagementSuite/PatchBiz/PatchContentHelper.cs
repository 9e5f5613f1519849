/*
 * Holds what filter checks share while a batch of content items is filtered.
 */
using System;
using System.Collections.Generic;

namespace CyviVia.ManagementSuite.PatchBiz
{
    public class PatchContentHelper : IDisposable
    {
        public Dictionary<string, object> Cache { get; } = new Dictionary<string, object>();

        public void Dispose()
        {
            Cache.Clear();
        }
    }
}
