/*
 * Drag source contract: data type, readiness and removing dragged data.
 */
using System;

namespace evrorio.corelib.dragdrop.abstracts
{
    public interface IDragable
    {
        Type DataType { get; }

        bool IsReady { get; }

        void Remove(object data);
    }
}
