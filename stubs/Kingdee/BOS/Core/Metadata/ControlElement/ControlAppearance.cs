// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ControlElement.ControlAppearance: the appearance of a control on a form's layout.
namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    public class ControlAppearance : Appearance
    {
        public string EntityKey { get; set; }

        // More visibility flags, one character ('1' on, '0' off) a BOSEnums.Enu_VisibleExtIndex place.
        public string VisibleExt { get; set; }

        public void SetVisibleExtValue(Kingdee.BOS.Core.Enums.BOSEnums.Enu_VisibleExtIndex index, bool value)
        {
            int place = (int)index;
            char[] flags = (this.VisibleExt ?? string.Empty).PadRight(place + 1, '0').ToCharArray();
            flags[place] = value ? '1' : '0';
            this.VisibleExt = new string(flags);
        }

        // The place of the control in its container, kept as text like its size.
        public LocaleValue Left { get; set; } = new LocaleValue();

        public LocaleValue Top { get; set; } = new LocaleValue();

        public int Vscroll { get; set; }

        public int Hscroll { get; set; }

        public string LockedExt { get; set; }

        // The control's place in the stacking order of its container.
        public int ZOrderIndex { get; set; }
    }
}
