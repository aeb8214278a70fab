// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ControlElement.DockEnums: how a control docks in its container (Appearance.Dock).
namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    public enum DockEnums
    {
        DockNone = 0,
        DockTop = 1,
        DockBottom = 2,
        DockLeft = 3,
        DockRight = 4,
        DockFill = 5
    }
}
