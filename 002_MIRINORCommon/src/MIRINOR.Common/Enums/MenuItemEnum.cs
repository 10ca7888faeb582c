/*
 * Identifies app menu destinations. Numbering starts at 1, so default(MenuItemEnum) is 0 and
 * matches no member.
 */
namespace MIRINOR.Common.Enums
{
    public enum MenuItemEnum
    {
        News = 1,
        Hotspot,
        HotspotList,
        HotspotMapDetail,
        Speedtest,
        MoreMenu,
        Tutorial,
        Notifications,
        UpdateContent,
        Setup,
        Faq,
        ContactUs,
        TermsOfUse,
        PrivacyPolicy,
        Diagnostics
    }

}
