/*
 * Drop target contract: data type, readiness, an acceptance check and performing drops.
 */
using System;

namespace evrorio.corelib.dragdrop.abstracts
{
    public interface IDropable
    {
        Type DataType { get; }

        bool IsReady { get; }

        bool CanDrop(object data);

        void Drop(DropInfo info);
    }
}
