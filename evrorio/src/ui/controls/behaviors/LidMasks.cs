using System;

namespace evrorio.ui.controls.behaviors
{
    /// <summary>
    /// The bindings that <see cref="LidBehavior" /> leaves out.
    /// </summary>
    [Flags]
    public enum LidMasks
    {
        None = 0,
        Text = 1,
        ToolTip = 2
    }
}
