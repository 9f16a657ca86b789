using System.Windows;

namespace evrorio.corelib.dragdrop
{
    /// <summary>
    /// What is dropped on an IDropable, and the effects the drag source allows.
    /// </summary>
    public sealed class DropInfo
    {
        public object Data { get; }

        public DragDropEffects AllowedEffects { get; }

        public DropInfo(object data, DragDropEffects allowedEffects)
        {
            Data = data;
            AllowedEffects = allowedEffects;
        }
    }
}
