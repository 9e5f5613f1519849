/*
 * Declares a read-write contract for the settings of a desktop window: title text and color, image
 * file paths, on/off flags for resizing, closing, navigation and content kinds, a default view and
 * tile option, and a branding font.
 */
using System.Drawing;

namespace PanelManager.AgentSettings
{
    public interface DMDesktopControlsDataProvider
    {
        string ApplicationTitle { get; set; }
        string WindowTitle { get; set; }
        Color ApplicationTitleColor { get; set; }
        string LDIconPath { get; set; }
        string CorpLogoPath { get; set; }
        string BackgroundPath { get; set; }
        string ApplicationBackgroundPath { get; set; }

        bool AllowResize { get; set; }        
        bool AllowClose { get; set; }
        bool ShowNavigation { get; set; }
        bool LaunchMaximized { get; set; }
        bool AllowApps { get; set; }
        bool AllowDocs { get; set; }
        bool AllowLinks { get; set; }
        bool AutoOpenSearch { get; set; }

        PortalManagerBehavior.ViewTypeOptions DefaultViewTypeAutoOpenOption { get; set; }
        PortalManagerBehavior.TileDisplayOptions DefaultDisplayOption { get; set; }

        /// <summary>
        /// Font name, style and size are all typed as strings, so any parsing into a usable font
        /// falls to the code consuming them.
        /// </summary>
        string BrandingFontName { get; set; }
        string BrandingFontStyle { get; set; }
        string BrandingFontSize { get; set; }
    }
}
